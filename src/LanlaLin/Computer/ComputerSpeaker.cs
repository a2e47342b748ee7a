/*
 * Wraps the AudioSource required on the same object. Each Play sets clip, volume, pitch and loop
 * again and restarts playback, so a new clip cuts off the one playing.
 */
using UnityEngine;

namespace LanlaLin.Computer
{
    // The PC's speaker: plays one clip at a time on its AudioSource.
    [RequireComponent(typeof(AudioSource))]
    public class ComputerSpeaker : MonoBehaviour
    {
        /// <summary>
        /// Looked up with GetComponent on every access, not cached.
        /// </summary>
        private AudioSource Source { get { return GetComponent<AudioSource>(); } }

        public bool IsPlaying { get { return Source.isPlaying; } }

        public void Play(AudioClip clip)
        {
            // Plays the clip once, at full volume and normal pitch.
            Play(clip, 1f, 1f, false);
        }

        public void Play(AudioClip clip, float volume, float pitch, bool loop)
        {
            AudioSource source = Source;
            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            source.loop = loop;
            source.Play();
        }

        public void Stop()
        {
            Source.Stop();
        }
    }
}
