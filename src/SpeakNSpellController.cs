/*
 * Turns a lever pull into a random spin of a dial. The hinge event releases the lever and tweens
 * it back to zero; if no spin is running, SpinRoutine picks a new position and plays that
 * position's clip. When the device is disabled, the empty-round clip plays instead. The routine
 * then rotates the spinner for a computed time and snaps it to the chosen angle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class SpeakNSpellController : MonoBehaviour
{
	[SerializeField]
	private GrabbableHinge lever;
	[SerializeField]
	private int numberOfSpins = 4;
	[SerializeField]
	private int numberOfPositions = 6;
	[SerializeField]
	private float spinDuration = 2.0f;
	[SerializeField]
	private float leverSnapBackDuration = 0.2f;
	[SerializeField]
	private Transform spinner;
	[SerializeField]
	private AudioSourceHelper audioHelper;
	[SerializeField]
	private AudioClip[] clips;
	[Space]
	[SerializeField]
	private AudioClip emptyRoundClip;

	private bool isSpinning = false;
	private float currentSpeed = 0.0f;
	private int currentIndex = 0;
	[SerializeField]
	private float baseSpinSpeed = 5;

	[System.NonSerialized]
	public bool isDeviceDisabled;

	void OnEnable () 
	{
		lever.OnHingeActivated += OnHingeActivated;
	}

	void OnDisable()
	{
		lever.OnHingeActivated -= OnHingeActivated;
	}
	
	void OnHingeActivated (GrabbableHinge obj) 
	{
		// Reset The Lever
		lever.Grabbable.CurrInteractableHand.TryRelease(true, true);
		lever.TweenToNormalizedAxisValue(0.0f, leverSnapBackDuration, 0.0f, GoEaseType.QuadInOut);

        // Start Spinning
        if (isSpinning == false)
        {
			if(isDeviceDisabled)
			{
				audioHelper.Clip = emptyRoundClip;
				audioHelper.Play();
			}

            StartCoroutine(SpinRoutine());
            isSpinning = true;
			currentSpeed = baseSpinSpeed;
        }
	}
	
	IEnumerator SpinRoutine()
	{
		bool playPositionClip = !isDeviceDisabled;
		int previousIndex = currentIndex;
		// Re-rolls once per frame until a different position comes up, so consecutive spins never
		// land on the same position.
		while(currentIndex == previousIndex)
		{
			currentIndex = Random.Range(0, numberOfPositions);
			yield return null;
		}
		if(playPositionClip)
		{
			// Uses the newly picked position. Clips needs at least numberOfPositions entries.
			audioHelper.Clip = clips[currentIndex];
			audioHelper.Play();
		}
		// Overwrites the serialized spinDuration. With 4 spins and 6 positions, moving from 1 to 4
		// gives 4.5 seconds, and moving from 4 to 1 gives 3.5.
		spinDuration = numberOfSpins + ((float)(currentIndex - previousIndex) / numberOfPositions);

		float currentTime = 0.0f;
		while(currentTime <= spinDuration)
		{
			spinner.Rotate(Vector3.forward * currentSpeed * Time.deltaTime);

			// Update Time
			currentTime += Time.deltaTime;
			yield return null;
		}

		// With 6 positions each step is 60 degrees, so index 4 snaps to 240.
		spinner.localEulerAngles = new Vector3(0, 0, Mathf.Floor(currentIndex * (360.0f/numberOfPositions)));
		currentSpeed = 0.0f;
		isSpinning = false;
	}
}
