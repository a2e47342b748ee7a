/*
 * Each time the particle system's count has risen in enough frames, plays a random spark clip
 * through AudioManager at this position after delayFromEmission.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class SparkSoundEmmitter : MonoBehaviour
{
    [SerializeField]
    private float delayFromEmission;

    [SerializeField]
    private AudioClip[] sparkClips;

    [SerializeField]
    private ParticleSystem sparkParticleSystem;

    private int currentParticleCount;
    [SerializeField] private float volumeOfSparks = 0.1f;
    [SerializeField] private int particlesPerSound = 3;

    int particleCounter;

    // Use this for initialization
    private void Start()
    {
        currentParticleCount = sparkParticleSystem.particleCount;
    }

    // Update is called once per frame
    private void Update()
    {
        if (currentParticleCount < sparkParticleSystem.particleCount)
        {

            // particleCounter counts frames with a rise, not particles: with particlesPerSound 3,
            // the third rise, the sixth and so on each schedule a sound.
            particleCounter++;

            if (particleCounter >= particlesPerSound)
            {
                TimeManager.Invoke(PlayDrippingSound, delayFromEmission);
                particleCounter = 0;
            }

            currentParticleCount = sparkParticleSystem.particleCount;
        }
        else if (currentParticleCount > sparkParticleSystem.particleCount)
        {
            currentParticleCount = sparkParticleSystem.particleCount;
        }
    }

    private void PlayDrippingSound()
    {
        AudioManager.Instance.Play(sparkClips[Random.Range(0, sparkClips.Length)], transform.position, volumeOfSparks, 1);
    }
}
