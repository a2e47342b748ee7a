using UnityEngine;

namespace LanlaLin.Audio
{
    // Creates the audio backend for every AudioSourceHelper; AudioManager uses it for each new source.
    [CreateAssetMenu(menuName = "Tools/LorvevelAudioImplementationLoader")]
    public class LorvevelAudioImplementationLoader : ScriptableObject
    {
        public IAudioImplementation CreateAudioImplementation()
        {
            return new UnityAudioImplementation();
        }
    }
}
