/*
 * Plays a random clip as a particle system emits, one sound for every particlesPerSound frames in
 * which the live particle count rose, each scheduled through TimeManager.Invoke after
 * delayFromEmission. Nothing happens until activateSoundEmitter is set, either by startOnAwake in
 * Start or by other code through the public field.
 */
using UnityEngine;
using LanlaLin.Audio;

namespace LanlaLin
{
    public class ParticleSoundEmmitter : MonoBehaviour {

        [SerializeField]
        private LanlaLin.Audio.AudioSourceHelper optionalAudioSource;
        [Space]
        [SerializeField]
        private AudioSourceHelper optionalPRESET;

        [SerializeField]
        int particlesPerSound = 1;
        [SerializeField]
        private AudioClip[] audioClips;
        [SerializeField]
        private ParticleSystem particleSystemEmmitter;
        [SerializeField]
        float delayFromEmission;
        [SerializeField]
        float volume = 1.0f;

        [SerializeField]
        bool startOnAwake = false;

        /// <summary>
        /// Particle count seen on the last checked frame; seeding it in Start keeps particles
        /// already alive then from counting as new.
        /// </summary>
        int currentParticleCount = 0;
        int particleCounter = 0;

        [HideInInspector]
        public bool activateSoundEmitter = false;

        // Use this for initialization
        void Start () 
        {
            currentParticleCount = particleSystemEmmitter.particleCount;

            if(startOnAwake == true)
                activateSoundEmitter = true;
        }
	
        // Update is called once per frame
        void Update () 
        {
            if (activateSoundEmitter == true)
            {
                if (currentParticleCount < particleSystemEmmitter.particleCount)
                {
                    // This counts frames in which the count grew, not particles added: five new
                    // particles in one frame add one. With particlesPerSound at 3, the third such
                    // frame schedules a sound and resets the counter.
                    particleCounter++;

                    if (particleCounter >= particlesPerSound)
                    {
                        TimeManager.Invoke(PlaySoundEmission, delayFromEmission);
                        particleCounter = 0;
                    }

                    currentParticleCount = particleSystemEmmitter.particleCount;
                }
                else if (currentParticleCount > particleSystemEmmitter.particleCount)
                {
                    // When particles die the count drops; resyncing without counting lets the next
                    // rise be measured from the lower value.
                    currentParticleCount = particleSystemEmmitter.particleCount;
                }
            }
        }

        private void PlaySoundEmission()
        {
            if (optionalAudioSource != null)
            {
                // Volume is applied as the source's VolumeScale on this route, but passed as a
                // call argument on both AudioManager routes.
                optionalAudioSource.VolumeScale = volume;

                optionalAudioSource.Play(audioClips[Random.Range(0, audioClips.Length)]);
            }
            else if (optionalPRESET != null)
            {
                AudioManager.Instance.Play(audioClips[Random.Range(0, audioClips.Length)],
                                                         optionalPRESET, transform.position, volume, 1.0f);
            }
            else
            {
                AudioManager.Instance.Play(audioClips[Random.Range(0, audioClips.Length)],
                                                       transform.position,
                                                       volume,
                                                       1.0f);
            }
        }
    }
}
