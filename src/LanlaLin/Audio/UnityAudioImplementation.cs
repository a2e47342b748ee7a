/*
 * Puts a Unity AudioSource behind IAudioImplementation, passing clip, volume, pitch and time
 * straight through to it. AddToHost has to run first, because every other member reads the
 * audioSource field it sets. A separate paused flag sits beside the source so that a paused clip
 * still reports IsPlaying. Play and Stop clear that flag, and the Paused setter changes it only
 * together with a Pause or UnPause call.
 */
using UnityEngine;

namespace LanlaLin.Audio
{
    // The default backend: plays through a Unity AudioSource on the helper's object.
    public class UnityAudioImplementation : IAudioImplementation
    {
        private AudioSource audioSource;
        /// <summary>
        /// True only from pausing a playing source until the next UnPause, Play or Stop;
        /// AudioSource.isPlaying reads false while paused, so IsPlaying adds this flag.
        /// </summary>
        private bool paused;

        // A paused source still counts as playing, until it is stopped or ends after resuming.
        public bool IsPlaying
        {
            get { return paused || audioSource.isPlaying; }
        }

        public bool Paused
        {
            get
            {
                return paused;
            }
            set
            {
                // Only a playing source can be paused.
                if (value && audioSource.isPlaying)
                {
                    paused = true;
                    audioSource.Pause();
                }
                else if (!value && paused)
                {
                    paused = false;
                    audioSource.UnPause();
                }
            }
        }

        public AudioClip Clip
        {
            get { return audioSource.clip; }
            set { audioSource.clip = value; }
        }

        public float Volume
        {
            get { return audioSource.volume; }
            set { audioSource.volume = value; }
        }

        public float Pitch
        {
            get { return audioSource.pitch; }
            set { audioSource.pitch = value; }
        }

        public float Time
        {
            get { return audioSource.time; }
        }

        public float RealTime
        {
            // Clip time divided by the absolute pitch, e.g. 4 clip seconds at pitch 2 gives 2 real
            // seconds; Abs keeps the result positive for a negative pitch.
            get { return audioSource.time / Mathf.Abs(audioSource.pitch); }
        }

        public AudioSource UnityAudioSource
        {
            get { return audioSource; }
        }

        public bool Enabled
        {
            set { audioSource.enabled = value; }
        }

        // Uses the host's AudioSource; one that has to be added gets the default settings.
        public void AddToHost(GameObject host)
        {
            audioSource = host.GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = host.AddComponent<AudioSource>();
                AudioSourceHelper.ApplyDefaultSettings(audioSource);
            }
        }

        public void Play()
        {
            // Play restarts the clip, so a pending pause no longer applies; left set, IsPlaying
            // would stay true after the clip ended.
            paused = false;
            audioSource.Play();
        }

        public void Play(AudioClip clip)
        {
            // AudioSource.Play plays whatever clip is assigned at that moment, so the clip is set
            // first.
            audioSource.clip = clip;
            Play();
        }

        public void Stop()
        {
            // Cleared for the same reason as in Play, so a stopped source never reports playing.
            paused = false;
            audioSource.Stop();
        }

        // Takes the preset's routing and 3D settings. Clip and loop stay, as callers set them around the preset.
        public void ApplyPreset(AudioSourceHelper preset)
        {
            AudioSource presetSource = preset.GetComponent<AudioSource>();
            audioSource.outputAudioMixerGroup = presetSource.outputAudioMixerGroup;
            audioSource.spatialize = presetSource.spatialize;
            audioSource.spatialBlend = presetSource.spatialBlend;
            audioSource.spread = presetSource.spread;
            audioSource.dopplerLevel = presetSource.dopplerLevel;
            audioSource.priority = presetSource.priority;
            audioSource.rolloffMode = presetSource.rolloffMode;
            audioSource.minDistance = presetSource.minDistance;
            audioSource.maxDistance = presetSource.maxDistance;
            // Linear and logarithmic rolloff ignore the custom curve, so it is copied only in
            // Custom mode.
            if (presetSource.rolloffMode == AudioRolloffMode.Custom)
            {
                AudioSourceHelper.CopyCurve(presetSource, audioSource, AudioSourceCurveType.CustomRolloff);
            }
        }
    }
}
