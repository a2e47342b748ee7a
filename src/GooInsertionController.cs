/*
 * Gives each hand its own looping audio source and haptic while the hand is in the detection zone.
 * On entry, the source is parented to the hand, a haptic starts at pulse rate 0, and the loop
 * plays. While inside, hand speed scales volume, pitch and haptic pulse rate each frame. On exit,
 * audio stops, the source goes back under originalParent, the haptic is removed and the exit time
 * is recorded. Left and right state live in separate fields, and shared helpers take them by ref.
 */
using LanlaLin.Audio;
using LanlaLin;
using UnityEngine;

public class GooInsertionController : MonoBehaviour
{
	[SerializeField] 
	private GameObject originalParent;
	
	[SerializeField] 
	private BodyPartDetectionZone bodyPartDetectionZone;

	[Header("Audio Settings")]
	[SerializeField]
	private AudioSourceHelper leftHandLorvevelAudioSource;
	[SerializeField]
	private AudioSourceHelper rightHandLorvevelAudioSource;
	[SerializeField]
	private AudioClip gooEntranceClip;
	
	private bool isLeftHandInside;
	private bool isRightHandInside;
	
	private HandController leftHandController;
	private HandController rightHandController;
	
	private Rigidbody leftHandRigidBody;
	private Rigidbody rightHandRigidBody;

	private Vector3 leftVelocity;
	private Vector3 rightVelocity;

	private HapticInfoObject leftHandHapticInfoObject;
	private HapticInfoObject rightHandHapticInfoObject;

	/// <summary>
	/// Zero until the hand first exits, so the very first entry makes no entrance sound.
	/// </summary>
	private float leftLastTime;
	private float rightLastTime;
	
	[Tooltip("The velocity Magnitude in which the Vol,Pitch, and Haptics will reach maximum setting")]
	[SerializeField]
	[Header("Physics Settings")]
	private float maxResponseVelocity = 3f;

	[SerializeField]
	private float minPitchShift = 0.7f;

	[SerializeField]
	private float maxPitchShift = 1.5f;

	[SerializeField]
	private float maxHapticRateMicorSec = 650f;


	private void OnEnable()
	{
		bodyPartDetectionZone.OnHandEntered += OnHandEntered;
		bodyPartDetectionZone.OnHandExited += OnHandExited;
	}

	private void OnDisable()
	{
		bodyPartDetectionZone.OnHandEntered -= OnHandEntered;
		bodyPartDetectionZone.OnHandExited -= OnHandExited;
	}

	/// <summary>
	/// Only hands flagged inside are updated. A hand that is neither Left nor Right is never
	/// flagged, so it is ignored.
	/// </summary>
	private void Update()
	{
		if (isLeftHandInside)
		{
			SoundAndHapticControllerPerHand(ref leftHandController, ref leftHandLorvevelAudioSource, ref leftHandHapticInfoObject);
		}

		if (isRightHandInside)
		{
			SoundAndHapticControllerPerHand(ref rightHandController, ref rightHandLorvevelAudioSource, ref rightHandHapticInfoObject);
		}
	}

	private void OnHandEntered(BodyPartDetectionZone bodyPartDetectionZone, HandController handController)
	{
		if (handController.Handedness == Handedness.Left)
		{
			InitializeHandInGoo(ref isLeftHandInside,
				handController,
				ref leftHandController,
				ref leftHandLorvevelAudioSource, 
				ref leftHandHapticInfoObject,
				ref leftLastTime);
		}

		if (handController.Handedness == Handedness.Right)
		{
			InitializeHandInGoo(ref isRightHandInside,
				handController,
				ref rightHandController,
				ref rightHandLorvevelAudioSource,
				ref rightHandHapticInfoObject,
				ref rightLastTime);
		}
	}

	private void OnHandExited(BodyPartDetectionZone bodyPartDetectionZone, HandController handController)
	{
		if (handController.Handedness == Handedness.Left)
		{
			DisableHandInGoo(ref isLeftHandInside, 
				ref leftHandLorvevelAudioSource, 
				ref leftHandController, 
				ref leftHandHapticInfoObject,
				ref leftLastTime);
		}

		if (handController.Handedness == Handedness.Right)
		{
			DisableHandInGoo(ref isRightHandInside, 
				ref rightHandLorvevelAudioSource, 
				ref rightHandController, 
				ref rightHandHapticInfoObject,
				ref rightLastTime);
		}
	}

	private void InitializeHandInGoo(ref bool isXHandInside,
		HandController currHandController,
		ref HandController xHandController,
		ref AudioSourceHelper xHandLorvevelAudioSource,
		ref HapticInfoObject xHandHapticInfoObject,
		ref float xLastTime)
	{

		// Plays the entrance clip only if this hand has exited before and at least 0.1 s have
		// passed since then. A quick in-and-out stays silent.
		if (xLastTime != 0 && Time.time - xLastTime >= 0.1f)
		{
			AudioManager.Instance.Play(gooEntranceClip, currHandController.transform.position, 1f, 1f);
		}
		
		isXHandInside = true; 

		xHandController = currHandController; 

		// Passing false keeps the source's local transform values, so it sits at the same local
		// offset under the hand.
		xHandLorvevelAudioSource.transform.SetParent(xHandController.transform, false);

		xHandHapticInfoObject = currHandController.GetComponent<HapticsController>().BeginBasicHapticNoLength(0f);

		xHandLorvevelAudioSource.Play();
	}

	/// <summary>
	/// The hand's raw speed is divided by maxResponseVelocity and capped at 1. With the defaults, a
	/// speed of 1.5 gives 0.5, which sets volume 0.5, pitch 1.1 and pulse rate 325. Any speed of 3
	/// or more gives the maximums.
	/// </summary>
	private void SoundAndHapticControllerPerHand(ref HandController xHandController, ref AudioSourceHelper handLorvevelAudioSource, ref HapticInfoObject xHandHapticInfoObject)
	{         
		float velocity = xHandController.InteractionHandController.GetRawHandVelocity().magnitude;
	    
		float clampVelocity = Mathf.Min(1f, velocity / maxResponseVelocity);
		handLorvevelAudioSource.Volume = Mathf.Lerp(0 , 1f, clampVelocity);
		handLorvevelAudioSource.Pitch = Mathf.Lerp(minPitchShift, maxPitchShift, clampVelocity);
		xHandHapticInfoObject.PulseRateMicroSec = Mathf.Lerp(0, maxHapticRateMicorSec, clampVelocity);
	}

	private void DisableHandInGoo (ref bool isXHandInside, 
		ref AudioSourceHelper xHandLorvevelAudioSource, 
		ref HandController xHandController,
		ref HapticInfoObject xHandHapticInfoObject,
		ref float xLastTime)
	{
		// Recorded so the next entry can check the 0.1 s gap.
		xLastTime = Time.time;
		isXHandInside = false;
		
		xHandLorvevelAudioSource.Stop();

		xHandLorvevelAudioSource.transform.SetParent(originalParent.transform, false);

		// Removes the haptic that InitializeHandInGoo stored for this hand, through the hand's
		// HapticsController.
		xHandController.GetComponent<HapticsController>().RemoveHaptic(xHandHapticInfoObject);
	}
}
