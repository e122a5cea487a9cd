// Stand-in for the Unity engine, written from this plug-in's calls.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine
{
    // Nothing is heard here: a source holds the settings made on it.
    public class AudioSource : Behaviour
    {
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
    }
}
