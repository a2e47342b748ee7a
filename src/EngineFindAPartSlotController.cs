/*
 * Judges a puzzle where parts are placed into several attach points. Each attachment re-checks all
 * the slots. Success needs every slot filled, both solution items present and no other identified
 * item. On success the placed parts are locked in place, the glow material is swapped and the part
 * is completed. If every slot is filled without meeting that rule, fail effects play and the part
 * is failed.
 */
using System.Collections;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;

public class EngineFindAPartSlotController : EnginePartController
{
	[SerializeField]
	[Header("FindAPart Specific Settings")]
	private AttachablePoint[] findAPartAttachPoints;

	[SerializeField]
	private WorldItemData solution1WID;
	[SerializeField]
	private WorldItemData solution2WID;

	[SerializeField]
	private MeshRenderer glowMesh;
	[SerializeField]
	private Material completeMaterial;

	[Header("Fail Effects")]
	[SerializeField]
	private AudioClip failSound;
	[SerializeField]
	private ParticleSystem[] failPFX;
	[SerializeField]
	private EmissivePulseController errorPulseController;
	[SerializeField]
	private float errorPulseDuration = 1f;

	private void OnEnable()
	{
		for (int i = 0; i < findAPartAttachPoints.Length; i++)
		{
			findAPartAttachPoints[i].OnObjectWasAttached += ItemAttached;
		}
	}

	private void OnDisable()
	{
		for (int i = 0; i < findAPartAttachPoints.Length; i++)
		{
			findAPartAttachPoints[i].OnObjectWasAttached -= ItemAttached;
		}
	}

	/// <summary>
	/// This runs on every attachment to any slot, so the outcome is decided when the last empty
	/// slot is filled.
	/// </summary>
	private void ItemAttached(AttachablePoint point, AttachableItem item)
	{
		if (CheckComplete())
		{
			for (int i = 0, n = findAPartAttachPoints.Length; i < n; i++)
			{
				AttachableItem findAPartItem = findAPartAttachPoints[i].GetAttachedObject(0);
				if (findAPartItem != null)
				{
					findAPartItem.PickupableItem.enabled = false;
				}
			}

			glowMesh.material = completeMaterial;
			CompleteEnginePart();
		}
		else
		{
			bool gameOver = true;

			for (int i = 0; i < findAPartAttachPoints.Length; i++)
			{
				if (!findAPartAttachPoints[i].IsOccupied)
				{
					gameOver = false;
				}
			}

			if (gameOver)
			{
				PlayFailEffects();
				FailEnginePart();
			}
		}
	}

	private bool CheckComplete()
	{
		bool solution1Found = false;
		bool solution2Found = false;

		for (int i = 0; i < findAPartAttachPoints.Length; i++)
		{
			if (!findAPartAttachPoints[i].IsOccupied)
			{
				return false;
			}
			// An item without a WorldItem is neither counted nor rejected.
			WorldItem worldItem = findAPartAttachPoints[i].GetAttachedObject(0).GetComponent<WorldItem>();

			if (worldItem != null)
			{
				if (worldItem.Data == solution1WID)
				{
					solution1Found = true;
				}
				else if (worldItem.Data == solution2WID)
				{
					solution2Found = true;
				}
				else
				{
					return false;
				}
			}
		}
		// Example with three slots: solution1, solution2 and an item without a WorldItem passes.
		// Two slots holding solution1 and solution1 fail, because solution2Found stays false.
		return solution1Found && solution2Found;
	}

	private void PlayFailEffects()
	{
		if (failSound != null)
		{
			AudioManager.Instance.Play(failSound, transform.position, 1f, 1f);
		}
		for (int i = 0; i < failPFX.Length; i++)
		{
			failPFX[i].Play();
		}
		StartCoroutine(ErrorPulse());
	}

	private IEnumerator ErrorPulse()
	{
		// The pulse stays on for errorPulseDuration seconds and is then turned off.
		errorPulseController.enabled = true;

		yield return new WaitForSeconds(errorPulseDuration);

		errorPulseController.enabled = false;
	}
}
