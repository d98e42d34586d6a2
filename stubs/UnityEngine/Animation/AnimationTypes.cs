// Stand-in for Unity's animation assets: controllers (see Animator), override controllers swapping
// clips, clips (of the length and with the events their controller's state lists; blank art is of no
// length), animation events, state machine behaviours.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Motion : Object { }

    public class AnimationClip : Motion
    {
        internal float seconds;
        internal AnimationEvent[] clipEvents = new AnimationEvent[0];
        public float length { get { return seconds; } }
        public float frameRate = 30f;
        public bool legacy;
        public WrapMode wrapMode;
    }

    public class RuntimeAnimatorController : Object
    {
        // The views table may list a controller asset's states: name, layer, clip (else the state's name),
        // StateMachineBehaviour class names, a trigger entering it from any state, the state following it
        // once it ends, its clip's length in seconds (0 ends at once), whether it loops, the clip's events
        // and its transitions.
        [Serializable]
        public class State
        {
            public string name = "";
            public int layer;
            public string clip = "";
            public string[] behaviours = new string[0];
            public string trigger = "";
            public string next = "";
            public float length;
            public bool loop;
            public AnimationEvent[] events = new AnimationEvent[0];
            public Transition[] transitions = new Transition[0];
        }

        // A transition to another state of the layer once all its conditions hold ("p" a bool or trigger
        // set, "!p" not set, "p > n", "p < n", "p == n", "p != n" on a number) and, with an exit time,
        // the state's normalized time has reached it.
        [Serializable]
        public class Transition
        {
            public string to = "";
            public string[] when = new string[0];
            public float exitTime;
        }

        public State[] states = new State[0];
        [NonSerialized] Dictionary<string, AnimationClip> clips;

        internal virtual AnimationClip OriginalClip(State s)
        {
            if (clips == null) clips = new Dictionary<string, AnimationClip>();
            string name = string.IsNullOrEmpty(s.clip) ? s.name : s.clip;
            AnimationClip c;
            if (!clips.TryGetValue(name, out c)) clips[name] = c = new AnimationClip { name = name, seconds = s.length, clipEvents = s.events ?? new AnimationEvent[0] };
            return c;
        }

        internal virtual AnimationClip ClipOf(State s) { return OriginalClip(s); }

        public AnimationClip[] animationClips
        {
            get { return (states ?? new State[0]).Where(s => s != null).Select(ClipOf).Where(c => c != null).Distinct().ToArray(); }
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        List<string> overridden = new List<string>();
        List<AnimationClip> replacements = new List<AnimationClip>();
        RuntimeAnimatorController baseController;

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return baseController; }
            set
            {
                baseController = value;
                states = value == null ? new State[0] : value.states;
            }
        }

        internal override AnimationClip OriginalClip(State s) { return baseController != null ? baseController.OriginalClip(s) : base.OriginalClip(s); }

        AnimationClip[] Originals() { return (states ?? new State[0]).Where(s => s != null).Select(OriginalClip).Distinct().ToArray(); }

        internal override AnimationClip ClipOf(State s)
        {
            AnimationClip original = OriginalClip(s);
            return this[original] ?? original;
        }

        public int overridesCount { get { return Originals().Length; } }

        public AnimationClip this[AnimationClip original]
        {
            // Overrides are matched by the original clip's name, so distinct clips sharing a name
            // share one override; Unity matches the clip object itself.
            get { int i = original == null ? -1 : overridden.IndexOf(original.name); return i >= 0 ? replacements[i] : null; }
            set
            {
                if (original == null || !Originals().Any(c => c.name == original.name)) return;
                int i = overridden.IndexOf(original.name);
                if (i >= 0) replacements[i] = value;
                else { overridden.Add(original.name); replacements.Add(value); }
            }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (AnimationClip o in Originals()) overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(o, this[o]));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (KeyValuePair<AnimationClip, AnimationClip> pair in overrides) this[pair.Key] = pair.Value;
        }
    }

    public sealed class AnimationEvent
    {
        public string functionName = "";
        public float time;
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animation : Behaviour, System.Collections.IEnumerable
    {
        List<AnimationClip> clips = new List<AnimationClip>();
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        [NonSerialized] AnimationClip playing;

        public void AddClip(AnimationClip c, string newName)
        {
            RemoveClip(newName);
            var named = c == null ? null : Instantiate(c);
            if (named == null) return;
            named.name = newName;
            clips.Add(named);
        }

        public void RemoveClip(string clipName) { clips.RemoveAll(c => c == null || c.name == clipName); }
        public AnimationClip GetClip(string name) { return clips.FirstOrDefault(c => c != null && c.name == name) ?? (clip != null && clip.name == name ? clip : null); }
        public int GetClipCount() { return clips.Count; }
        /// <summary>
        /// Enumeration yields the added AnimationClips, not the AnimationState objects that Unity's
        /// Animation enumerates.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator() { return clips.ToList().GetEnumerator(); }

        bool Loops(AnimationClip c) { return (c.wrapMode == WrapMode.Default ? wrapMode : c.wrapMode) == WrapMode.Loop || (c.wrapMode == WrapMode.Default ? wrapMode : c.wrapMode) == WrapMode.PingPong; }

        /// <summary>
        /// Only a looping or ping-pong clip counts as playing, so a clip that plays once reads as
        /// finished as soon as Play returns; in Unity isPlaying stays true until such a clip ends.
        /// </summary>
        public bool isPlaying { get { return playing != null && Loops(playing); } }
        public bool IsPlaying(string name) { return isPlaying && playing.name == name; }

        public bool Play() { return Play(clip); }
        public bool Play(string animation) { return Play(GetClip(animation)); }
        bool Play(AnimationClip c)
        {
            if (c == null) return false;
            playing = c;
            return true;
        }

        public void Stop() { playing = null; }
        public void Stop(string name) { if (playing != null && playing.name == name) playing = null; }
    }
}
