// Stand-in for Unity's UnityEngine.Audio mixer: keeps exposed parameter values and its groups ("Master"
// to start with); a group knows its mixer (a lone group gets one of its own). Nothing is mixed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        [NonSerialized] List<AudioMixerGroup> groups;

        internal List<AudioMixerGroup> Groups()
        {
            if (groups == null) groups = new List<AudioMixerGroup> { new AudioMixerGroup { name = "Master", mixer = this } };
            return groups;
        }

        public bool SetFloat(string name, float value)
        {
            // Any name is stored and true is returned, unlike Unity, where SetFloat gives false
            // for a parameter the mixer does not expose.
            values[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return values.TryGetValue(name, out value); }

        public bool ClearFloat(string name) { return values.Remove(name); }

        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return Groups().Where(g => Path(g).IndexOf(subPath ?? "", StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
        }

        static string Path(AudioMixerGroup g) { return g.name == "Master" ? "Master" : "Master/" + g.name; }
    }

    public class AudioMixerGroup : Object
    {
        [NonSerialized] internal AudioMixer mixer;

        public AudioMixer audioMixer
        {
            get
            {
                if (mixer == null)
                {
                    mixer = new AudioMixer { name = name };
                    if (name == "Master") mixer.Groups()[0] = this; else mixer.Groups().Add(this);
                }
                return mixer;
            }
        }
    }
}
