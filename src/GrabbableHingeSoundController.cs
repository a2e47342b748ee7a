/*
 * Turns the lock and unlock events of a set of door hinges into sound. A hinge moving off the lock
 * it started on counts as a door opening, and returning to that lock counts as it closing. A count
 * of open doors, shared by all hinges, switches the looping ambience between an open clip and a
 * closed clip. One-shot clips mark opening, closing, and a hinge hitting or leaving its far end.
 * Subscriptions are added in OnEnable and removed in OnDisable, so the handlers run only while the
 * component is enabled.
 */
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;

public class GrabbableHingeSoundController : MonoBehaviour
{
    [SerializeField]
    private GrabbableHinge[] doorHinges;
    [SerializeField]
    private AudioClip doorClosedAmbience;
    [SerializeField]
    private AudioClip doorOpenAmbience;

    [SerializeField]
    private AudioClip hingeEndHitClip;
    [SerializeField]
    private AudioClip hingeEndMoveawayClip;
    [SerializeField]
    private AudioClip hingeCloseClip;
    [SerializeField]
    private AudioClip hingeOpenClip;

    [SerializeField]
    private AudioSourceHelper ambientLorvevelAudioSource;
    [SerializeField]
    private AudioSourceHelper doorLorvevelAudioSource;

    /// <summary>
    /// Number of hinges now away from their initial lock. It rises when a hinge unlocks from that
    /// lock and falls when the hinge returns to it, except on an initial lock. Example: two doors
    /// open gives 2; one shuts gives 1 and the open loop keeps playing; the second shuts gives 0.
    /// </summary>
    int doorCount;

    void OnEnable()
    {
        // Each handler serves every hinge and reads the hinge passed in to decide what fired, so
        // each added handler needs its matching removal in OnDisable.
        for (int i = 0; i < doorHinges.Length; i++)
        {
            doorHinges[i].OnLowerUnlocked += LowerUnlock;
            doorHinges[i].OnLowerLocked += LowerLock;
            doorHinges[i].OnUpperLocked += UpperLock;
            doorHinges[i].OnUpperUnlocked += UpperUnlock;
        }
    }

    void OnDisable()
    {
        for (int i = 0; i < doorHinges.Length; i++)
        {
            doorHinges[i].OnLowerUnlocked -= LowerUnlock;
            doorHinges[i].OnLowerLocked -= LowerLock;
            doorHinges[i].OnUpperLocked -= UpperLock;
            doorHinges[i].OnUpperUnlocked -= UpperUnlock;
        }
    }

    void LowerUnlock(GrabbableHinge hinge)
    {
        // For a hinge that rests on its lower lock, leaving that lock means the door has opened.
        if (hinge.InitialLock == LimitedIndirectGrabbableController.LockingPosition.Lower)
        {
            doorCount++;
            // The clip comparison stops the open loop from restarting when a second door opens
            // while another is already open.
            if (doorOpenAmbience != null && ambientLorvevelAudioSource.Clip != doorOpenAmbience)
            {
                ambientLorvevelAudioSource.Clip = doorOpenAmbience;
                ambientLorvevelAudioSource.Play();
            }
            if (hingeOpenClip != null)
            {
                // One-shot clips play at this controller's position, not at the moving hinge.
                AudioManager.Instance.Play(hingeOpenClip, transform.position);
            }
        }
        else if (hinge.InitialLock == LimitedIndirectGrabbableController.LockingPosition.Upper)
        {
            if (hingeEndMoveawayClip != null)
            {
                AudioManager.Instance.Play(hingeEndMoveawayClip, transform.position);
            }
        }
    }

    void LowerLock(GrabbableHinge hinge, bool isInitial)
    {
        if (hinge.InitialLock == LimitedIndirectGrabbableController.LockingPosition.Lower)
        {
            // A lock reported as initial has no unlock before it, so decrementing on it would push
            // the count below zero.
            if (!isInitial)
            {
                doorCount--;
            }
            // The closed ambience plays once no hinge is counted open.
            if (doorClosedAmbience != null && doorCount <= 0)
            {
                // Unlike the open ambience, this has no clip check, so the closed loop restarts on
                // every qualifying lock, including initial ones.
                ambientLorvevelAudioSource.Clip = doorClosedAmbience;
                ambientLorvevelAudioSource.Play();
            }
            if (hingeCloseClip != null)
            {
                AudioManager.Instance.Play(hingeCloseClip, transform.position);
            }
        }
        else if (hinge.InitialLock == LimitedIndirectGrabbableController.LockingPosition.Upper)
        {
            if (hingeEndHitClip != null)
            {
                AudioManager.Instance.Play(hingeEndHitClip, transform.position);
            }
        }
    }

    void UpperUnlock(GrabbableHinge hinge)
    {
        // Mirror of LowerUnlock with the two locks swapped: an upper-resting hinge leaving its
        // upper lock is a door opening.
        if (hinge.InitialLock == LimitedIndirectGrabbableController.LockingPosition.Upper)
        {
            doorCount++;
            if (doorOpenAmbience != null && ambientLorvevelAudioSource.Clip != doorOpenAmbience)
            {
                ambientLorvevelAudioSource.Clip = doorOpenAmbience;
                ambientLorvevelAudioSource.Play();
            }
            if (hingeOpenClip != null)
            {
                AudioManager.Instance.Play(hingeOpenClip, transform.position);
            }
        }
        else if (hinge.InitialLock == LimitedIndirectGrabbableController.LockingPosition.Lower)
        {
            if (hingeEndMoveawayClip != null)
            {
                AudioManager.Instance.Play(hingeEndMoveawayClip, transform.position);
            }
        }
    }
    void UpperLock(GrabbableHinge hinge, bool isInitial)
    {
        // Mirror of LowerLock with the two locks swapped: an upper-resting hinge returning to its
        // upper lock is a door closing, and an initial lock leaves the count alone.
        if (hinge.InitialLock == LimitedIndirectGrabbableController.LockingPosition.Upper)
        {
            if (!isInitial)
            {
                doorCount--;
            }
            if (doorClosedAmbience != null && doorCount <= 0)
            {
                ambientLorvevelAudioSource.Clip = doorClosedAmbience;
                ambientLorvevelAudioSource.Play();
            }
            if (hingeCloseClip != null)
            {
                AudioManager.Instance.Play(hingeCloseClip, transform.position);
            }
        }
        else if (hinge.InitialLock == LimitedIndirectGrabbableController.LockingPosition.Lower)
        {
            if (hingeEndHitClip != null)
            {
                AudioManager.Instance.Play(hingeEndHitClip, transform.position);
            }
        }
    }
}
