/*
 * Makes a pickupable object "possessed". When a hand without a YouseeksHandController grabs it,
 * soundLocation moves to the scene root and random demon clips loop from points around the head.
 * Release, or a grab by a YouseeksHandController hand, passes StopPossession to TimeManager.Invoke
 * with 0.2f. StopPossession checks the hand again when it runs and stops only if the item is out
 * of hand or held by such a hand. If it stops, it ends the loop, re-parents the sound and plays
 * endingClip.
 */
using System;
using System.Collections;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;

public class DemonPossessedObject : MonoBehaviour
{
    [SerializeField]
    private AudioSourceHelper lorvevelAudioSource;
    public AudioSourceHelper AudioSourceHelper
    {
        get { return lorvevelAudioSource; }
        set { lorvevelAudioSource = value; }
    }

    [SerializeField]
    private Transform soundLocation;
    public Transform SoundLocation
    {
        get { return soundLocation; }
        set { soundLocation = value; }
    }

    [SerializeField]
    private AudioClip[] demonClips;
    public AudioClip[] DemonClips
    {
        get { return demonClips; }
        set { demonClips = value; }
    }

    [SerializeField]
    private AudioClip endingClip;
    public AudioClip EndingClip
    {
        get { return endingClip; }
        set { endingClip = value; }
    }

    /// <summary>
    /// Set by the loop coroutine and cleared by StopPossession. It keeps a regrab from starting a
    /// second loop.
    /// </summary>
    private bool isDemonPlaying;

    [SerializeField]
    private PickupableItem pickupable;
    public PickupableItem Pickupable
    {
        get { return pickupable; }
        set { pickupable = value; }
    }

    [SerializeField]
    private ElementSequence<AudioClip> demonRandomizer;

    public void OnEnable()
    {
        if(demonClips != null)
        {
            // Rebuilt on every enable when clips are assigned. With no clips the randomizer is
            // left unset.
            demonRandomizer = new ElementSequence<AudioClip>(demonClips);
        }

        // A null pickupable means no grab events are wired, so possession never starts.
        if(pickupable != null)
        {
            pickupable.OnGrabbed += OnGrabbed;
            pickupable.OnReleased += OnReleased;
        }
    }

    private void OnDisable()
    {
        if (pickupable != null)
        {
            pickupable.OnReleased -= OnReleased;
            pickupable.OnGrabbed -= OnGrabbed;
        }
    }

    private void OnGrabbed(GrabbableItem obj)
    {
		Debug.Log (pickupable.CurrInteractableHand);
		if(pickupable.CurrInteractableHand.GetComponent<YouseeksHandController>() == null){
			if (!isDemonPlaying)
			{
				soundLocation.transform.parent = transform.root.transform;
				StartCoroutine(PlayDemonSounds());
			}
		}else{

			TimeManager.Invoke (StopPossession, 0.2f);

		}

    }

    private void OnReleased(GrabbableItem obj)
    {
        TimeManager.Invoke(StopPossession, 0.2f);
    }

    private void StopPossession()
    {
		// Because of this re-check, a release followed by a regrab from an ordinary hand before
		// the call runs keeps the possession going.
		if ( !pickupable.IsCurrInHand || pickupable.CurrInteractableHand.GetComponent<YouseeksHandController>() != null ){
			StopAllCoroutines();
			isDemonPlaying = false;
			lorvevelAudioSource.Stop();
			soundLocation.transform.parent = transform;
			lorvevelAudioSource.Play(endingClip);
		}
    }

    private IEnumerator PlayDemonSounds()
    {
        isDemonPlaying = true;

        while (isDemonPlaying)
        {
            SetAudioSourceToRandomPosition();
            lorvevelAudioSource.Play(demonRandomizer.GetNext());
            // Waits for the length of the clip just started, so clips play back to back.
            yield return new WaitForSeconds(demonRandomizer.Current().length);
        }
    }

    private void SetAudioSourceToRandomPosition()
    {
        Vector3 offset = new Vector3(UnityEngine.Random.Range(-2.01f, 2.01f), UnityEngine.Random.Range(-2.01f, 2.01f), UnityEngine.Random.Range(-2.01f, 2.01f));
        soundLocation.position = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform.position + offset;
    }
}
