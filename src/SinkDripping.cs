/*
 * Plays a random drip sound shortly after new particles appear in the particle system on this
 * object. The sound goes through the optional audio source helper when one is set, or else through
 * AudioManager at this position.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class SinkDripping : MonoBehaviour
{
    [SerializeField]
    private AudioClip[] drippingClips;

    [SerializeField]
    private AudioSourceHelper optionalSource;

    private ParticleSystem drippingParticle;

    private int currentParticleCount;
    [SerializeField] private float volumeOfDrops = 0.1f;

    [SerializeField] private float delayFromEmission = 0.3f;

	// Use this for initialization
	void Start ()
    {
        drippingParticle = GetComponent<ParticleSystem>();
        currentParticleCount = drippingParticle.particleCount;

        // Trailer builds mute the drops by setting their volume to zero.
        if(TrailerManager.IsTrailerBuild)
        {
            volumeOfDrops = 0f;
        }

        if(optionalSource != null)
        {
            optionalSource.Volume = volumeOfDrops;
        }
	}
	
	// Update is called once per frame
	void Update ()
    {
        // A rise in particle count means new drops were emitted, and one sound is scheduled per
        // frame however many appeared, so 2 to 4 gives a single sound. A fall only resyncs the
        // count.
        if(currentParticleCount < drippingParticle.particleCount)
        {
            TimeManager.Invoke(PlayDrippingSound, delayFromEmission);
            currentParticleCount = drippingParticle.particleCount;
        }
        else if (currentParticleCount > drippingParticle.particleCount)
        {
            currentParticleCount = drippingParticle.particleCount;
        }
	}

    void PlayDrippingSound()
    {
        // Unity's overloaded comparison reports a destroyed object as null, which matters because
        // this runs later through TimeManager.
        if (gameObject != null)
        {
            if (optionalSource != null)
            {
                optionalSource.Clip = drippingClips[Random.Range(0, drippingClips.Length)];

                optionalSource.Play();
            }
            else
            {
                AudioManager.Instance.Play(drippingClips[Random.Range(0, drippingClips.Length)], transform.position, volumeOfDrops, 1);
            }
        }
    }
}
