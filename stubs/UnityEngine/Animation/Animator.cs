// Stand-in for Unity's Animator: keeps parameters by name, layer weights and states. A controller's listed
// states run their behaviours each frame, play their clip over its length (a clip of no length ends at
// once), send its events to the object's scripts as they pass, and follow their transitions.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
        public string name = "";
        public AnimatorControllerParameterType type;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;
        public int nameHash { get { return Animator.StringToHash(name); } }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        internal string layerName;
        internal int shortHash;
        internal float time;
        internal float clipLength;
        internal bool looping;

        public int shortNameHash { get { return shortHash; } }
        public int fullPathHash { get { return stateName == null ? shortHash : Animator.StringToHash(layerName + "." + stateName); } }
        public int nameHash { get { return fullPathHash; } }
        public float normalizedTime { get { return clipLength > 0f ? time : Math.Max(1f, time); } }
        public float length { get { return clipLength; } }
        public float speed { get; internal set; }
        /// <summary>
        /// Always 1 in this stub, whereas Unity gives the value of the parameter the state uses as
        /// its speed multiplier.
        /// </summary>
        public float speedMultiplier { get { return 1f; } }
        /// <summary>
        /// Always 0 here, and IsTag below always returns false; in Unity both follow the tag set on
        /// the state.
        /// </summary>
        public int tagHash { get { return 0; } }
        public bool loop { get { return looping; } }
        public bool IsName(string name) { return !string.IsNullOrEmpty(stateName) && (name == stateName || name == layerName + "." + stateName); }
        public bool IsTag(string tag) { return false; }
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
        public float weight { get; internal set; }
    }

    public class Animator : Behaviour
    {
        sealed class Layer
        {
            internal float weight;
            internal string state;
            internal int hash;
            internal float time;
            internal RuntimeAnimatorController.State entered;
        }

        RuntimeAnimatorController controller;
        public float speed = 1f;
        readonly Dictionary<string, AnimatorControllerParameter> values = new Dictionary<string, AnimatorControllerParameter>();
        readonly Dictionary<int, Layer> layers = new Dictionary<int, Layer>();
        readonly Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]> behaviours = new Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]>();
        readonly List<string> firedTriggers = new List<string>();

        public Animator()
        {
            StandInDriver.Poll(() =>
            {
                if (ReferenceEquals(owner, null)) return true;
                if (destroyed) return false;
                if (isActiveAndEnabled) Update(Time.deltaTime);
                return true;
            });
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                if (ReferenceEquals(controller, value)) return;
                foreach (int i in layers.Keys.ToList()) Leave(i, layers[i]);
                controller = value;
                values.Clear();
                layers.Clear();
                behaviours.Clear();
                firedTriggers.Clear();
            }
        }

        public int layerCount { get { return States().Select(s => s.layer + 1).Concat(layers.Keys.Select(k => k + 1)).DefaultIfEmpty(1).Max(); } }

        IEnumerable<RuntimeAnimatorController.State> States()
        {
            return controller == null || controller.states == null ? Enumerable.Empty<RuntimeAnimatorController.State>() : controller.states.Where(s => s != null);
        }

        public AnimatorControllerParameter[] parameters
        {
            get
            {
                // Only the name and type are copied, so the default values in the returned array
                // are always zero or false; Unity reports the defaults stored in the controller.
                return values.Values.Select(p => new AnimatorControllerParameter { name = p.name, type = p.type }).ToArray();
            }
        }

        AnimatorControllerParameter Param(string name, AnimatorControllerParameterType type)
        {
            AnimatorControllerParameter p;
            if (!values.TryGetValue(name, out p))
            {
                p = new AnimatorControllerParameter { name = name, type = type };
                values[name] = p;
            }
            return p;
        }

        AnimatorControllerParameter Find(string name)
        {
            AnimatorControllerParameter p;
            return values.TryGetValue(name, out p) ? p : null;
        }

        AnimatorControllerParameter Find(int hash) { return values.Values.FirstOrDefault(p => p.nameHash == hash); }

        /// <summary>
        /// Setting by name creates the parameter if it is missing, whereas Unity warns that a
        /// parameter not in the controller does not exist. The overloads taking a hash only reach
        /// parameters already created by name.
        /// </summary>
        public void SetFloat(string name, float value) { Param(name, AnimatorControllerParameterType.Float).defaultFloat = value; }
        public void SetFloat(int id, float value) { AnimatorControllerParameter p = Find(id); if (p != null) p.defaultFloat = value; }
        public float GetFloat(string name) { AnimatorControllerParameter p = Find(name); return p == null ? 0f : p.defaultFloat; }
        public float GetFloat(int id) { AnimatorControllerParameter p = Find(id); return p == null ? 0f : p.defaultFloat; }
        public void SetInteger(string name, int value) { Param(name, AnimatorControllerParameterType.Int).defaultInt = value; }
        public void SetInteger(int id, int value) { AnimatorControllerParameter p = Find(id); if (p != null) p.defaultInt = value; }
        public int GetInteger(string name) { AnimatorControllerParameter p = Find(name); return p == null ? 0 : p.defaultInt; }
        public int GetInteger(int id) { AnimatorControllerParameter p = Find(id); return p == null ? 0 : p.defaultInt; }
        public void SetBool(string name, bool value) { Param(name, AnimatorControllerParameterType.Bool).defaultBool = value; }
        public void SetBool(int id, bool value) { AnimatorControllerParameter p = Find(id); if (p != null) p.defaultBool = value; }
        public bool GetBool(string name) { AnimatorControllerParameter p = Find(name); return p != null && p.defaultBool; }
        public bool GetBool(int id) { AnimatorControllerParameter p = Find(id); return p != null && p.defaultBool; }

        public void SetTrigger(string name)
        {
            Param(name, AnimatorControllerParameterType.Trigger).defaultBool = true;
            if (!firedTriggers.Contains(name)) firedTriggers.Add(name);
        }
        public void SetTrigger(int id) { AnimatorControllerParameter p = Find(id); if (p != null) SetTrigger(p.name); }
        public void ResetTrigger(string name)
        {
            AnimatorControllerParameter p = Find(name);
            if (p != null) p.defaultBool = false;
            firedTriggers.Remove(name);
        }
        public void ResetTrigger(int id) { AnimatorControllerParameter p = Find(id); if (p != null) ResetTrigger(p.name); }

        Layer LayerAt(int index)
        {
            Layer l;
            if (!layers.TryGetValue(index, out l))
            {
                l = new Layer { weight = index == 0 ? 1f : 0f };
                RuntimeAnimatorController.State first = States().FirstOrDefault(s => s.layer == index);
                if (first != null) { l.state = first.name; l.hash = StringToHash(first.name); }
                layers[index] = l;
            }
            return l;
        }

        public float GetLayerWeight(int layerIndex) { return LayerAt(layerIndex).weight; }
        public void SetLayerWeight(int layerIndex, float weight) { LayerAt(layerIndex).weight = weight; }
        /// <summary>
        /// The names are made up from the index in this stub; Unity returns the layer names stored
        /// in the controller.
        /// </summary>
        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = LayerAt(layerIndex);
            RuntimeAnimatorController.State s = StateNamed(l.state, layerIndex);
            return new AnimatorStateInfo { stateName = l.state, layerName = GetLayerName(layerIndex), shortHash = l.hash, time = l.time, speed = speed,
                clipLength = s == null ? 0f : ClipLength(s), looping = s != null && s.loop };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            RuntimeAnimatorController.State s = StateNamed(LayerAt(layerIndex).state, layerIndex);
            AnimationClip clip = s == null ? null : controller.ClipOf(s);
            // The weight is always 1 here, since no blending between states takes place.
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = clip, weight = 1f } };
        }

        RuntimeAnimatorController.State StateNamed(string name, int layer)
        {
            return States().FirstOrDefault(s => s.name == name && (layer < 0 || s.layer == layer));
        }

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (States().Any())
            {
                RuntimeAnimatorController.State s = StateNamed(stateName, layer);
                if (s == null)
                {
                    Debug.LogWarning("Animator.GotoState: State could not be found");
                    return;
                }
                layer = s.layer;
            }
            GoTo(layer < 0 ? 0 : layer, stateName, StringToHash(stateName), normalizedTime);
        }

        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            if (stateNameHash == 0)
            {
                Layer l = LayerAt(layer < 0 ? 0 : layer);
                if (!float.IsNegativeInfinity(normalizedTime)) l.time = normalizedTime;
                return;
            }
            RuntimeAnimatorController.State s = States().FirstOrDefault(x => StringToHash(x.name) == stateNameHash && (layer < 0 || x.layer == layer));
            if (s != null) { GoTo(s.layer, s.name, stateNameHash, normalizedTime); return; }
            if (States().Any()) { Debug.LogWarning("Animator.GotoState: State could not be found"); return; }
            GoTo(layer < 0 ? 0 : layer, null, stateNameHash, normalizedTime);
        }

        /// <summary>
        /// Every CrossFade overload ignores transitionDuration and switches to the state at once
        /// through Play, whereas Unity blends from the current state over that duration.
        /// </summary>
        public void CrossFade(string stateName, float transitionDuration) { Play(stateName, -1, float.NegativeInfinity); }
        public void CrossFade(string stateName, float transitionDuration, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void CrossFade(string stateName, float transitionDuration, int layer, float normalizedTime) { Play(stateName, layer, normalizedTime); }
        public void CrossFade(int stateNameHash, float transitionDuration, int layer, float normalizedTime) { Play(stateNameHash, layer, normalizedTime); }

        void GoTo(int layerIndex, string stateName, int hash, float normalizedTime)
        {
            Layer l = LayerAt(layerIndex);
            Leave(layerIndex, l);
            l.state = stateName;
            l.hash = hash;
            l.time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
        }

        void Leave(int layerIndex, Layer l)
        {
            RuntimeAnimatorController.State old = l.entered;
            l.entered = null;
            if (old == null) return;
            foreach (StateMachineBehaviour b in BehavioursOf(old)) b.OnStateExit(this, GetCurrentAnimatorStateInfo(layerIndex), layerIndex);
        }

        StateMachineBehaviour[] BehavioursOf(RuntimeAnimatorController.State s)
        {
            StateMachineBehaviour[] list;
            if (behaviours.TryGetValue(s, out list)) return list;
            list = (s.behaviours ?? new string[0]).Select(n =>
            {
                Type t = Engine.FindType(n);
                if (t == null) Debug.LogWarning("Animator: no StateMachineBehaviour class " + n);
                return t == null ? null : (StateMachineBehaviour)ScriptableObject.CreateInstance(t);
            }).Where(b => b != null).ToArray();
            behaviours[s] = list;
            return list;
        }

        public void Update(float deltaTime)
        {
            if (!States().Any()) return;
            foreach (RuntimeAnimatorController.State s in States().Where(x => !string.IsNullOrEmpty(x.trigger) && firedTriggers.Contains(x.trigger)).ToList())
            {
                ResetTrigger(s.trigger);
                GoTo(s.layer, s.name, StringToHash(s.name), float.NegativeInfinity);
            }
            for (int i = 0; i < layerCount; i++) Step(i, deltaTime);
        }

        float ClipLength(RuntimeAnimatorController.State s)
        {
            AnimationClip clip = controller.ClipOf(s);
            return clip == null ? 0f : clip.length;
        }

        void Step(int layerIndex, float deltaTime)
        {
            Layer l = LayerAt(layerIndex);
            RuntimeAnimatorController.State s = StateNamed(l.state, layerIndex);
            if (s == null) return;
            AnimationClip clip = controller.ClipOf(s);
            float length = clip == null ? 0f : clip.length;
            // The clip's events due in this step: on entering, those at its start; then those passed.
            float from = l.time - 1e-4f;
            if (l.entered != s)
            {
                l.entered = s;
                foreach (StateMachineBehaviour b in BehavioursOf(s)) b.OnStateEnter(this, GetCurrentAnimatorStateInfo(layerIndex), layerIndex);
                if (l.entered != s) return;
            }
            else
            {
                from = l.time;
                if (length > 0f) l.time += deltaTime * speed / length;
            }
            if (clip != null) FireEvents(clip, length, from, l.time, s.loop);
            if (l.entered != s) return;
            foreach (StateMachineBehaviour b in BehavioursOf(s)) b.OnStateUpdate(this, GetCurrentAnimatorStateInfo(layerIndex), layerIndex);
            if (l.entered != s) return;
            float normalized = length > 0f ? l.time : Math.Max(1f, l.time);
            foreach (RuntimeAnimatorController.Transition t in s.transitions ?? new RuntimeAnimatorController.Transition[0])
            {
                if (t == null || (t.exitTime > 0f && (speed == 0f || normalized < t.exitTime)) || StateNamed(t.to, layerIndex) == null) continue;
                if (!(t.when ?? new string[0]).All(Holds)) continue;
                foreach (string c in t.when ?? new string[0])
                    if (firedTriggers.Contains(c.Trim())) ResetTrigger(c.Trim());
                GoTo(layerIndex, t.to, StringToHash(t.to), float.NegativeInfinity);
                return;
            }
            if (speed != 0f && normalized >= 1f && !string.IsNullOrEmpty(s.next) && StateNamed(s.next, layerIndex) != null)
                GoTo(layerIndex, s.next, StringToHash(s.next), float.NegativeInfinity);
        }

        /// <summary>A transition's condition: "p" (a bool or trigger set), "!p", or "p OP n" with OP one of &gt; &lt; == !=.</summary>
        bool Holds(string condition)
        {
            string[] parts = (condition ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 1) return parts[0].StartsWith("!") ? !GetBool(parts[0].Substring(1)) : GetBool(parts[0]);
            if (parts.Length != 3) return false;
            AnimatorControllerParameter p = Find(parts[0]);
            float value = p == null ? 0f : p.type == AnimatorControllerParameterType.Float ? p.defaultFloat : p.defaultInt;
            float n = float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture);
            switch (parts[1])
            {
                case ">": return value > n;
                case "<": return value < n;
                case "==": return value == n;
                case "!=": return value != n;
            }
            return false;
        }

        /// <summary>
        /// Sends the clip's events whose time lies after from and up to to (normalized times; each
        /// loop again for a looping clip; all at once for a clip of no length) to the scripts on this
        /// object, with the parameter their method takes.
        /// </summary>
        void FireEvents(AnimationClip clip, float length, float from, float to, bool loop)
        {
            var due = new List<AnimationEvent>();
            foreach (AnimationEvent e in clip.clipEvents.Where(x => x != null).OrderBy(x => x.time))
            {
                float at = length > 0f ? e.time / length : 0f;
                for (int cycle = Math.Max(0, (int)Math.Floor(from)); cycle <= (loop ? (int)Math.Floor(to) : 0); cycle++)
                    if (cycle + at > from && cycle + at <= to) due.Add(e);
            }
            foreach (AnimationEvent e in due)
            {
                if (destroyed || !enabled) return;
                bool any = false;
                foreach (MonoBehaviour receiver in gameObject.GetComponents<MonoBehaviour>())
                {
                    System.Reflection.MethodInfo m = Messages.Find(receiver.GetType(), e.functionName, 1);
                    if (m == null) continue;
                    any = true;
                    Type arg = m.GetParameters().Length == 1 ? m.GetParameters()[0].ParameterType : null;
                    Messages.Send(receiver, e.functionName, arg == null ? null : arg == typeof(AnimationEvent) ? e : arg == typeof(int) ? e.intParameter
                        : arg.IsEnum ? Enum.ToObject(arg, e.intParameter) : arg == typeof(float) ? e.floatParameter : arg == typeof(string) ? (object)e.stringParameter : e.objectReferenceParameter);
                }
                if (!any) Debug.LogError("AnimationEvent '" + e.functionName + "' on animation '" + clip.name + "' has no receiver! Are you missing a component?");
            }
        }

        static readonly uint[] crcTable = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? "")) crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)(crc ^ 0xFFFFFFFFu);
        }
    }
}
