/*
 * On Start, hands the assigned implementation loader to AudioManager first, then plays the clip at
 * this transform with both scale arguments set to 1.0.
 */
using UnityEngine;

namespace LanlaLin.Audio
{
    public class AudioImplementationLoaderExample : MonoBehaviour
    {
        public LorvevelAudioImplementationLoader implementationLoader;
        public AudioClip clip;

        void Start()
        {
            AudioManager.SetAudioImplementationLoader(implementationLoader);
            AudioManager.Instance.Play(clip, transform, 1.0f, 1.0f);
        }
    }
}
