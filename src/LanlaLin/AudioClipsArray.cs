using System;
using UnityEngine;

namespace LanlaLin
{
    // A serialized list of clips to pick one from at random.
    [Serializable]
    public class AudioClipsArray
    {
        [SerializeField]
        private AudioClip[] audioClips;

        public AudioClip GetRandomAudioClip()
        {
            return audioClips[UnityEngine.Random.Range(0, audioClips.Length)];
        }
    }
}
