// Stand-in for the game's AudioMan (not the real game): owns the game's master mixer, with the groups "SFX", "Music",
// "GUI" and "Ambient", which the game's sounds output to.
using UnityEngine;
using UnityEngine.Audio;

public partial class AudioMan : MonoBehaviour
{
    public static AudioMan instance;

    public AudioMixer m_masterMixer;

    public void Awake()
    {
        instance = this;
        if (m_masterMixer == null) m_masterMixer = new AudioMixer("Master", "Master", "Master/SFX", "Master/Music", "Master/GUI", "Master/Ambient");
    }

    public void OnDestroy() { if (instance == this) instance = null; }
}
