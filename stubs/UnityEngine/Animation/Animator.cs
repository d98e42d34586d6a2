// Stand-in for Unity's Animator: keeps parameters by name, layer weights and states; a state is finished
// at once (no clip has length). A controller's listed states run their behaviours each frame.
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

        public int shortNameHash { get { return shortHash; } }
        public int fullPathHash { get { return stateName == null ? shortHash : Animator.StringToHash(layerName + "." + stateName); } }
        public int nameHash { get { return fullPathHash; } }
        public float normalizedTime { get { return Math.Max(1f, time); } }
        public float length { get { return 0f; } }
        public float speed { get; internal set; }
        public float speedMultiplier { get { return 1f; } }
        public int tagHash { get { return 0; } }
        public bool loop { get { return false; } }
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
        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Layer l = LayerAt(layerIndex);
            return new AnimatorStateInfo { stateName = l.state, layerName = GetLayerName(layerIndex), shortHash = l.hash, time = l.time, speed = speed };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            RuntimeAnimatorController.State s = StateNamed(LayerAt(layerIndex).state, layerIndex);
            AnimationClip clip = s == null ? null : controller.ClipOf(s);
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
            for (int i = 0; i < layerCount; i++) Step(i);
        }

        void Step(int layerIndex)
        {
            Layer l = LayerAt(layerIndex);
            RuntimeAnimatorController.State s = StateNamed(l.state, layerIndex);
            if (s == null) return;
            if (l.entered != s)
            {
                l.entered = s;
                foreach (StateMachineBehaviour b in BehavioursOf(s)) b.OnStateEnter(this, GetCurrentAnimatorStateInfo(layerIndex), layerIndex);
                if (l.entered != s) return;
            }
            foreach (StateMachineBehaviour b in BehavioursOf(s)) b.OnStateUpdate(this, GetCurrentAnimatorStateInfo(layerIndex), layerIndex);
            if (l.entered == s && speed != 0f && !string.IsNullOrEmpty(s.next) && StateNamed(s.next, layerIndex) != null)
                GoTo(layerIndex, s.next, StringToHash(s.next), float.NegativeInfinity);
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
