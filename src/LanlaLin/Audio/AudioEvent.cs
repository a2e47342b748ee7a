/*
 * Serializable data: an integer frame, an AudioClip, a FoleyPosition and an optional
 * AudioSourceHelper preset.
 */
using UnityEngine;


namespace LanlaLin.Audio
{
    [System.Serializable]
    public class AudioEvent
    {
        public int frameTrigger;

        public AudioClip audioClipEvent;

        public FoleyPosition positionTrigger;

        public AudioSourceHelper OptionalAudioPreset;
    }
}
