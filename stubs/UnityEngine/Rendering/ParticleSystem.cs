// Stand-in for Unity's ParticleSystem: keeps its start colour (also through the main module) and its
// play state (a system that does not loop stops after its duration); it emits nothing.
using System;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor
            {
                get { return new MinMaxGradient(system.startColor); }
                set { system.startColor = value.color; }
            }
            public bool loop { get { return system.loop; } set { system.loop = value; } }
            public float duration { get { return system.duration; } }
        }

        public Color startColor = Color.white;
        public bool loop = true;
        public float duration = 5f;
        public bool playOnAwake = true;
        [NonSerialized] bool playing;
        [NonSerialized] bool paused;
        [NonSerialized] bool started;
        [NonSerialized] float startTime;
        [NonSerialized] float pausedAt;

        public MainModule main { get { return new MainModule(this); } }

        bool Playing
        {
            get
            {
                // With playOnAwake, play starts the first time the state is read, so the duration
                // runs from that read. Unity starts the system when it wakes.
                if (!started && playOnAwake && gameObject != null && gameObject.activeInHierarchy) Begin();
                // A non-looping system stops exactly at its duration here. In Unity, isPlaying
                // stays true until the last emitted particle has died.
                if (playing && !loop && !paused && Time.time - startTime >= duration) playing = false;
                return playing;
            }
        }

        public bool isPlaying { get { return Playing && !paused; } }
        public bool isPaused { get { return Playing && paused; } }

        public void Play() { Play(true); }
        public void Play(bool withChildren) { if (paused && Playing) startTime += Time.time - pausedAt; else Begin(); paused = false; ForChildren(withChildren, p => p.Play(false)); }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { started = true; playing = false; paused = false; ForChildren(withChildren, p => p.Stop(false)); }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { if (Playing && !paused) { paused = true; pausedAt = Time.time; } ForChildren(withChildren, p => p.Pause(false)); }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { ForChildren(withChildren, p => p.Clear(false)); }

        void Begin()
        {
            started = true;
            playing = true;
            startTime = Time.time;
        }

        void ForChildren(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren) return;
            foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true))
                if (p != this) action(p);
        }
    }
}
