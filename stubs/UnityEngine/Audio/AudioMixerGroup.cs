// Stand-in for the engine's AudioMixerGroup: a named group of a mixer that sources output to.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer { get; internal set; }
    }
}
