/*
 * Plays a hurt sound through the mouth controller when a collision is fast enough. The impact
 * speed picks a minor or a major clip set, and a separate pair of sets is used while the
 * LivingRoom scene is loaded.
 */
using LanlaLin;
using UnityEngine;

//play a mouth sound when hit by something and if it goes above a determined force
public class HurtSoundOnHit : MonoBehaviour
{
    [SerializeField]
    private MouthController mouthController;

    [SerializeField]
    [Header("Morty Hits")]
    private AudioClip[] minorHitClips;
    [SerializeField]
    private AudioClip[] majorHitClips;

    [SerializeField]
    [Header("Jerry Hits")]
    private AudioClip[] minorJerryHitClips;
    [SerializeField]
    private AudioClip[] majorJerryHitClips;

    [SerializeField]
    private float minHitRequiredForce = 1.5f;

    [SerializeField]
    private float majorHitRequiredForce = 3;

    private void OnCollisionEnter(Collision collision)
    {
        // The measure is the relative speed of the two bodies, not a true force. With the defaults
        // 1.5 and 3, a speed of 2 picks a minor clip, 3 or more picks a major one, and below 1.5
        // nothing plays.
        var force = collision.relativeVelocity.magnitude;

        // The scene name must match exactly, case included; any other scene uses the first pair of
        // clip sets.
        if (GlobalStorage.Instance.CurrentLoadSceneName == "LivingRoom")
        {
            if (force >= minHitRequiredForce)
            {
                if (force < majorHitRequiredForce && minorJerryHitClips != null)
                {
                    PlayMouthHit(minorJerryHitClips);
                }
                else if (force >= majorHitRequiredForce && majorJerryHitClips != null)
                {
                    PlayMouthHit(majorJerryHitClips);
                }
            }
        }
        else
        {
            if (force >= minHitRequiredForce)
            {
                if (force < majorHitRequiredForce && minorHitClips != null)
                {
                    PlayMouthHit(minorHitClips);
                }
                else if (force >= majorHitRequiredForce && majorHitClips != null)
                {
                    PlayMouthHit(majorHitClips);
                }
            }
        }
    }

    private void PlayMouthHit(AudioClip[] hitClipArray)
    {
        // Integer Random.Range never returns its maximum, so the index stays inside the array.
        int clipIndex = Random.Range(0, hitClipArray.Length);
        AudioClip clipToPlay = hitClipArray[clipIndex];
        mouthController.PlayOtherMouthSounds(clipToPlay);
    }
}
