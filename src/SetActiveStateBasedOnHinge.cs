/*
 * Shows and hides two groups of objects according to which end of a GrabbableHinge is locked,
 * using the hinge's four lock events, which are subscribed only while this component is enabled.
 */
using UnityEngine;
using LanlaLin;

public class SetActiveStateBasedOnHinge : MonoBehaviour
{
	[SerializeField]
	private GrabbableHinge hinge;
	[SerializeField]
	private GameObject[] hideObjectsWhenUpperLocked;
	[SerializeField]
	private GameObject[] hideObjectsWhenLowerLocked;

	private void OnEnable()
	{
		hinge.OnLowerLocked += LowerLocked;
		hinge.OnLowerUnlocked += LowerUnlocked;
		hinge.OnUpperLocked += UpperLocked;
		hinge.OnUpperUnlocked += UpperUnlocked;
	}

	private void OnDisable()
	{
		hinge.OnLowerLocked -= LowerLocked;
		hinge.OnLowerUnlocked -= LowerUnlocked;
		hinge.OnUpperLocked -= UpperLocked;
		hinge.OnUpperUnlocked -= UpperUnlocked;
	}

	/// <summary>
	/// isInitial is not used, so an initial lock is handled the same as any other.
	/// </summary>
	private void LowerLocked(GrabbableHinge hinge, bool isInitial)
	{
		SetStateOfItems(LimitedIndirectGrabbableController.LockingPosition.Lower);
	}

	private void LowerUnlocked(GrabbableHinge hinge)
	{
		SetStateOfItems(LimitedIndirectGrabbableController.LockingPosition.None);
	}

	private void UpperLocked(GrabbableHinge hinge, bool isInitial)
	{
		SetStateOfItems(LimitedIndirectGrabbableController.LockingPosition.Upper);
	}

	private void UpperUnlocked(GrabbableHinge hinge)
	{
		SetStateOfItems(LimitedIndirectGrabbableController.LockingPosition.None);
	}

	/// <summary>
	/// Each group is hidden only for its own lock position. Lower hides the lower group and shows
	/// the upper one, Upper does the opposite, and None, sent by either unlock, shows both.
	/// </summary>
	private void SetStateOfItems(LimitedIndirectGrabbableController.LockingPosition currentLockPosition)
	{
		for (int i = 0; i < hideObjectsWhenLowerLocked.Length; i++)
		{
			hideObjectsWhenLowerLocked[i].SetActive(!(currentLockPosition == LimitedIndirectGrabbableController.LockingPosition.Lower));
		}

		for (int i = 0; i < hideObjectsWhenUpperLocked.Length; i++)
		{
			hideObjectsWhenUpperLocked[i].SetActive(!(currentLockPosition == LimitedIndirectGrabbableController.LockingPosition.Upper));
		}

	}
}
