// Stand-in for Unity's audio: a source keeps its clip, volume, mixer group and play state (clips have
// no length, so only a looping source keeps playing); the listener keeps volume and pause. Silent.
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get { return 0f; } }
    }

    public class AudioBehaviour : Behaviour { }

    public class AudioSource : AudioBehaviour
    {
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool mute;
        public bool playOnAwake = true;
        [System.NonSerialized] bool playing;
        [System.NonSerialized] bool paused;
        [System.NonSerialized] float startTime;

        public bool isPlaying
        {
            get
            {
                if (playing && !loop && (clip == null || Time.unscaledTime - startTime >= clip.length)) playing = false;
                return playing && !paused;
            }
        }

        public void Play()
        {
            playing = clip != null;
            paused = false;
            startTime = Time.unscaledTime;
        }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { paused = true; }
        public void PlayOneShot(AudioClip oneShot) { }
        public void PlayOneShot(AudioClip oneShot, float volumeScale) { }
    }

    public class AudioListener : AudioBehaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
