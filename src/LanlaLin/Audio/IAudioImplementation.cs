using UnityEngine;

namespace LanlaLin.Audio
{
    // The audio backend behind an AudioSourceHelper; AudioManager creates one per helper through its loader.
    public interface IAudioImplementation
    {
        bool IsPlaying { get; }

        bool Paused { get; set; }

        AudioClip Clip { get; set; }

        float Volume { get; set; }

        float Pitch { get; set; }

        // The play position in the clip, in clip seconds.
        float Time { get; }

        // The play position in real seconds, that is with the pitch taken out.
        float RealTime { get; }

        AudioSource UnityAudioSource { get; }

        bool Enabled { set; }

        void AddToHost(GameObject host);

        void Play();

        void Play(AudioClip clip);

        void Stop();

        void ApplyPreset(AudioSourceHelper preset);
    }
}
