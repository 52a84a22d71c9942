// Stand-in for UnityEngine's audio (not the real engine): AudioSource keeps its mixer group; AudioMixer holds named
// groups (the host builds one with its public constructor); no sound is made.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public partial class AudioSource : Behaviour
    {
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public partial class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; private set; }
        public string path { get; private set; }
        public AudioMixerGroup(AudioMixer mixer, string path)
        {
            audioMixer = mixer;
            this.path = path ?? "";
            name = this.path.Substring(this.path.LastIndexOf('/') + 1);
        }
    }

    public partial class AudioMixer : Object
    {
        private readonly List<AudioMixerGroup> m_groups = new List<AudioMixerGroup>();

        // Host call: a mixer with the named groups. A name may be a path ("Master/SFX"); the group's name is its last part.
        public AudioMixer(string name, params string[] groupNames)
        {
            this.name = name;
            foreach (var g in groupNames) m_groups.Add(new AudioMixerGroup(this, g));
        }
        // Groups whose path contains subPath (ignoring case); an empty subPath matches every group.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
            => m_groups.FindAll(g => string.IsNullOrEmpty(subPath) || g.path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
    }
}
