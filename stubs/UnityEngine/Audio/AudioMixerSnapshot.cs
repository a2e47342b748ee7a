// Stand-in for the engine's AudioMixerSnapshot: a named mixer state; TransitionTo makes it the mixer's current one.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
        public AudioMixer audioMixer { get; internal set; }

        public void TransitionTo(float timeToReach)
        {
            audioMixer.CurrentSnapshot = this;
        }
    }
}
