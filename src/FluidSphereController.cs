/*
 * Fills a sphere from fluid particles that land in an impact zone. Matching fluid adds to a
 * running total that also scrubs an animation, and reaching the required amount completes the
 * part. Any other fluid fails the part at most once every timeBetweenFailEvents seconds, with only
 * particles and sound in between. On completion, any held container of the required type is
 * emptied and made inert, whether it is in the player's hands or an active Youseeks hand.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class FluidSphereController : EnginePartController
{
	[SerializeField]
	private ParticleImpactZone particleImpactZone;
	[SerializeField]
	private WorldItemData requiredFluidData;
	[SerializeField]
	private WorldItemData requiredFluidContainerData;
	[SerializeField]
	private float requiredFluidAmount = 1000f;
	[SerializeField]
	private UniqueObjectData youseeksDispenser;

	[Header("Animation Scrub")]
	[SerializeField]
	private Animator animator;
	[SerializeField]
	private AnimationClip scrubClip;

	[SerializeField]
	private ParticleSystem failParticles;
	[SerializeField]
	private float timeBetweenFailEvents = 5f;
	[SerializeField]
	private AudioSourceHelper failAudioSourceHelper;

	/// <summary>
	/// This running total is never reset. Once complete, later particles are ignored, because the
	/// handler checks IsComplete first.
	/// </summary>
	private float currentFluidCollectedAmount = 0f;
	private float funnelContainerVolume = 0f;
	private float additionalRemoveLiquid = 0f;

	private float lastFailEventTime;

	private Coroutine stopFailParticles;

	private void OnEnable()
	{
		particleImpactZone.OnSpecificParticleAppliedUpdate += SpecificParticleAppliedUpdate;
	}

	private void OnDisable()
	{
		particleImpactZone.OnSpecificParticleAppliedUpdate -= SpecificParticleAppliedUpdate;
	}

	private void Start()
	{
		// Sets the scrub clip to its first frame so the sphere looks empty before any fluid
		// arrives.
		animator.Play(scrubClip.name, -1, 0f);
	}

	private void SpecificParticleAppliedUpdate(ParticleImpactZone impactZone, WorldItemData fluidData, float amount, Vector3 location)
	{
		if (!IsComplete)
		{
			if (fluidData == requiredFluidData)
			{
				currentFluidCollectedAmount += amount;

				// The normalized time is the filled fraction: 250 out of 1000 gives 0.25. The call
				// that completes the part can pass a value above 1.
				animator.Play(scrubClip.name, -1, currentFluidCollectedAmount / requiredFluidAmount);

				if (currentFluidCollectedAmount >= requiredFluidAmount)
				{
					CompleteEnginePart();
				}
			}
			else
			{
				// With the default of 5 seconds and a fail at 10.0 s, wrong fluid at 12.0 s only
				// plays particles. Wrong fluid at 15.0 s raises another FAILED event.
				if (Time.time - lastFailEventTime >= timeBetweenFailEvents)
				{
					FailEnginePart();
				}
				else
				{
					PlayFailParticles();
				}
			}
		}
	}

	public override void FailEnginePart()
	{
		base.FailEnginePart();
		
		lastFailEventTime = Time.time;

		PlayFailParticles();
	}

	private void PlayFailParticles()
	{
		// Only one stop coroutine runs at a time. A new hit while effects are running restarts the
		// half-second countdown instead of replaying, so a steady stream of wrong fluid keeps the
		// particles and sound going.
		if (stopFailParticles == null)
		{
			stopFailParticles = StartCoroutine(StopFailParticles());

			failParticles.Play();

			failAudioSourceHelper.VolumeScale = 1f;
			failAudioSourceHelper.Play();
		}
		else
		{
			StopCoroutine(stopFailParticles);
			stopFailParticles = StartCoroutine(StopFailParticles());
		}
	}

	private System.Collections.IEnumerator StopFailParticles()
	{
		yield return new WaitForSeconds(0.5f);

		// Fades the volume from 1 to 0 over 0.3 s and stops the source at the end. The next start
		// sets VolumeScale back to 1.
		failAudioSourceHelper.ApplyVolumeCurve(AnimationCurve.Linear(0f, 1f, 1f, 0f), 0.3f);
		TimeManager.Invoke(failAudioSourceHelper.Stop, 0.3f);

		failParticles.Stop();
		// Clearing the handle lets the next wrong-fluid hit start the effects from the beginning.
		stopFailParticles = null;
	}

	public override void CompleteEnginePart()
	{
		base.CompleteEnginePart();

		//make anything in the player's hands or in the Youseeks hand into empty and inert
		MakeHeldExplosiveContainersInert();
	}

	private void MakeHeldExplosiveContainersInert()
	{
		var grabbableItemList = new System.Collections.Generic.List<GrabbableItem>();

		// These if(null) statements could probably be made significantly cleaner if our classes had better base classes, or had them deriving from one another.

		// Add the player's grabbing item(s).
		for (int i = 0; i < LanlaLinStorage.Instance.MasterHMDAndInputController.Hands.Count; ++i)
		{
			// An empty hand adds a null entry, which the null check below skips.
			grabbableItemList.Add(LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[i].InteractionHandController.CurrGrabbedItem);
		}

		// Add the Youseeks grabbing item(s), if they're around.
		if (UniqueObjectManager.Instance.UniqueObjects.ContainsKey(youseeksDispenser))
		{
			// Youseeks hands are checked only when the dispenser is registered and carries a
			// YouseeksBoxController.
			var youseeksController = UniqueObjectManager.Instance.UniqueObjects[youseeksDispenser].GetComponent<YouseeksBoxController>();
			if (youseeksController != null)
			{
				for (int i = 0; i < youseeksController.ActiveYouseeks.Count; ++i)
				{
					for (int j = 0; j < youseeksController.ActiveYouseeks[i].YouseeksHandControllers.Count; ++j)
					{
						grabbableItemList.Add(youseeksController.ActiveYouseeks[i].YouseeksHandControllers[j].GetComponent<InteractionHandController>().CurrGrabbedItem);
					}
				}
			}
		}

		// Iterate through our new list.
		for (int i = 0; i < grabbableItemList.Count; ++i)
		{
			var grabbableItem = grabbableItemList[i];
			// Only items whose data matches requiredFluidContainerData are changed. A matching
			// item without an ExplosiveFluidUpdater only logs a warning.
			if (grabbableItem != null && grabbableItem.InteractableItem.WorldItemData == requiredFluidContainerData)
			{
				var explosiveUpdater = grabbableItem.GetComponent<ExplosiveFluidUpdater>();
				if (explosiveUpdater != null)
				{
					explosiveUpdater.MakeEmptyAndInert();
				}
				else
				{
					Debug.LogWarning("The item " + grabbableItem.name + " does not have an ExplosiveFluidUpdater component on it. The item cannot be made empty and inert because of this.", grabbableItem);
				}
			}
		}
	}
}
