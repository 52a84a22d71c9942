// Stand-in for UnityEngine's audio (not the real engine): AudioSource keeps its clip, routing and play state on the
// frame clock; AudioMixer holds named groups (the host builds one with its public constructor); no sound is made.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public partial class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public partial class AudioSource : Behaviour
    {
        private bool m_playing;
        private float m_startTime;
        public AudioClip clip { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int PlayCount { get; private set; }
        // Playing from Play() until Stop(), or until the clip's length has passed on the frame clock.
        public bool isPlaying => m_playing && clip != null && (loop || Time.time - m_startTime < clip.length / Math.Max(0.01f, Math.Abs(pitch)));
        public void Play() { m_playing = true; m_startTime = Time.time; PlayCount++; }
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) => PlayCount++;
        public void Stop() => m_playing = false;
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
        private readonly Dictionary<string, float> m_params = new Dictionary<string, float>();
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        // Host call: a mixer with the named groups. A name may be a path ("Master/SFX"); the group's name is its last part.
        public AudioMixer(string name, params string[] groupNames)
        {
            this.name = name;
            foreach (var g in groupNames) m_groups.Add(new AudioMixerGroup(this, g));
        }
        // Groups whose path contains subPath (ignoring case); an empty subPath matches every group.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
            => m_groups.FindAll(g => string.IsNullOrEmpty(subPath) || g.path.IndexOf(subPath, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
        public bool SetFloat(string name, float value) { m_params[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_params.TryGetValue(name, out value);
    }
}
