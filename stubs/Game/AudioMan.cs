// Stand-in for the game's own classes, written from this plug-in's calls.
using UnityEngine;
using UnityEngine.Audio;

public class AudioMan : MonoBehaviour
{
    public static AudioMan instance;

    public AudioMixerGroup m_ambientMixer;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }
}
