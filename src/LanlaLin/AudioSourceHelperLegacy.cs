using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // The older helper interface used by the headphone, speaker and Song code, on top of AudioSourceHelper:
    // SetVolume sets the base volume and the fades drive the volume scale.
    public class AudioSourceHelperLegacy : AudioSourceHelper
    {
        private float defaultStartingVolume = -1f;

        // As the older helper had it, a paused source is not playing; UnPause resumes it.
        public new bool IsPlaying
        {
            get { return base.IsPlaying && !Paused; }
        }

        // The volume the source had before the first SetVolume.
        public float DefaultStartingVolume
        {
            get { return defaultStartingVolume < 0f ? Volume : defaultStartingVolume; }
        }

        public bool EnableSpatialization
        {
            set
            {
                UnityAudioSource.spatialize = value;
                UnityAudioSource.spatialBlend = value ? 1f : 0f;
            }
        }

        public void Pause()
        {
            Paused = true;
        }

        public void UnPause()
        {
            Paused = false;
        }

        public void SetClip(AudioClip clip)
        {
            Clip = clip;
        }

        public AudioClip GetClip()
        {
            return Clip;
        }

        public float GetTime()
        {
            return Time;
        }

        public void SetVolume(float volume)
        {
            if (defaultStartingVolume < 0f)
            {
                defaultStartingVolume = Volume;
            }
            Volume = volume;
        }

        // Raises the volume scale from 0 to 1 over the duration; the source must be playing.
        public void FadeIn(float duration)
        {
            ApplyVolumeCurve(CommonCurves.Ease, duration);
        }

        // Lowers the volume scale to 0 over the duration, then stops and restores the scale for the next play.
        public void FadeOut(float duration)
        {
            ApplyVolumeCurve(CommonCurves.InverseEase, duration);
            StartCoroutine(StopAfterFade(duration));
        }

        private System.Collections.IEnumerator StopAfterFade(float duration)
        {
            yield return new WaitForSeconds(duration);
            StopVolumeCurve();
            Stop();
            VolumeScale = 1f;
        }
    }
}
