// Stand-in for the game's AudioMan (not the real game): owns the game's master mixer, with the groups "SFX", "Music",
// "GUI" and "Ambient", which the game's sounds output to.
using UnityEngine;
using UnityEngine.Audio;

public partial class AudioMan : MonoBehaviour
{
    public static AudioMan instance;

    public AudioMixer m_masterMixer;
    public AudioMixerGroup m_ambientMixer;
    public AudioMixerGroup m_sfxMixer;

    public void Awake()
    {
        instance = this;
        if (m_masterMixer == null) m_masterMixer = new AudioMixer("Master", "Master", "Master/SFX", "Master/Music", "Master/GUI", "Master/Ambient");
        m_sfxMixer = GetGroup("SFX");
        m_ambientMixer = GetGroup("Ambient");
    }

    public void OnDestroy() { if (instance == this) instance = null; }

    public AudioMixerGroup GetGroup(string name)
    {
        foreach (AudioMixerGroup group in m_masterMixer.FindMatchingGroups(name))
            if (group.name == name) return group;
        return null;
    }

    public AudioMixerGroup GetSFXMixerGroup() => m_sfxMixer;
}
