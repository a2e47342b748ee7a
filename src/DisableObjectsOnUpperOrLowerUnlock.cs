/*
 * Freezes a set of interactables while a slider or hinge sits at a chosen locked end, and frees
 * them when it unlocks; lockPickupable chooses the upper or lower end. Start can find the hinge
 * through UniqueObjectManager, subscribes to the lock and unlock events of whichever of the slider
 * and hinge is set, and applies the current state at once; OnDestroy removes the same handlers.
 * Locking disables the grabbable items, disables the pickup of the first item on each occupied
 * attach point, and makes button rigidbodies kinematic. Unlocking reverses all three.
 */
using UnityEngine;
using LanlaLin;

public class DisableObjectsOnUpperOrLowerUnlock : MonoBehaviour
{

	[SerializeField]
	private AttachablePoint[] attachablePoints;
	[SerializeField]
	private GrabbableItem[] grabbableItems;
    [SerializeField]
    private PushableButton[] buttons;
	[SerializeField]
	private GrabbableHinge grabbableHinge;
	[SerializeField]
	private GrabbableSlider grabbableSlider;

	[SerializeField]
	private bool useUniqueObjectToGetHinge;
	[SerializeField]
	private UniqueObjectData grabbableHingeUniqueObjectData;

	[SerializeField]
	private LockPickupable lockPickupable;

	enum LockPickupable
	{
		OnLowerLocked,
		OnUpperLocked
	};

	// Use this for initialization
	void Start()
	{
		// The lookup replaces any hinge set in the inspector. Subscribing comes after it, so the
		// handlers attach to the hinge that was found.
		if (useUniqueObjectToGetHinge && grabbableHingeUniqueObjectData)
		{
			UniqueObject uniqueObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(grabbableHingeUniqueObjectData);
			grabbableHinge = uniqueObject.GetComponent<GrabbableHinge>();
		}
		if (grabbableSlider)
		{
			grabbableSlider.OnLowerLocked += GrabbableSlider_OnLowerLocked;
			grabbableSlider.OnLowerUnlocked += GrabbableSlider_OnLowerUnlocked;
			grabbableSlider.OnUpperLocked += GrabbableSlider_OnUpperLocked;
			grabbableSlider.OnUpperUnlocked += GrabbableSlider_OnUpperUnlocked;
		}

		if (grabbableHinge)
		{
			grabbableHinge.OnLowerLocked += GrabbleHinge_OnLowerLocked;
			grabbableHinge.OnLowerUnlocked += GrabbleHinge_OnLowerUnlocked;
			grabbableHinge.OnUpperLocked += GrabbleHinge_OnUpperLocked;
			grabbableHinge.OnUpperUnlocked += GrabbleHinge_OnUpperUnlocked;
		}

		// Checks the present state, so the objects start frozen if the chosen end is already
		// locked.
		TryToLock();

	}

	void TryToLock()
	{
		if (lockPickupable == LockPickupable.OnUpperLocked)
		{
            // Either device at the chosen end is enough to lock. TryToLock never unlocks, so the
            // items stay frozen until an unlock event arrives.
            if ((grabbableSlider && grabbableSlider.IsUpperLocked) || (grabbableHinge && grabbableHinge.IsUpperLocked))
			{
                LockItems(true);
			}
		}
		else
		{
			if ((grabbableSlider && grabbableSlider.IsLowerLocked) || (grabbableHinge && grabbableHinge.IsLowerLocked))
			{
                LockItems(true);
			}
		}
	}

	/// <summary>
	/// Passing true freezes and false frees. For example, true sets enabled to false on each
	/// grabbable and isKinematic to true on each button rigidbody.
	/// </summary>
	void LockItems(bool _lock)
	{
		for (int i = 0; i < grabbableItems.Length; i++)
		{
			grabbableItems[i].enabled = !_lock;
		}
		for (int i = 0; i < attachablePoints.Length; i++)
		{
			// Only the first attached item on each point is changed. An item attached after
			// locking keeps its pickup enabled until the next lock.
			if (attachablePoints[i].IsOccupied && attachablePoints[i].AttachedItems[0] != null)
			{
				attachablePoints[i].AttachedItems[0].PickupableItem.enabled = !_lock;
			}
		}
        for (int i = 0; i < buttons.Length; i++)
        {
            // Buttons without a Rigidbody are skipped.
            if(buttons[i].GetComponent<Rigidbody>())
            {
                buttons[i].GetComponent<Rigidbody>().isKinematic = _lock;
            }
        }
	}

	void OnDestroy()
	{
		// Unsubscribes from the same slider and hinge fields as Start, including a hinge found
		// through the unique-object lookup.
		if (grabbableSlider)
		{
			grabbableSlider.OnLowerLocked -= GrabbableSlider_OnLowerLocked;
			grabbableSlider.OnLowerUnlocked -= GrabbableSlider_OnLowerUnlocked;
			grabbableSlider.OnUpperLocked -= GrabbableSlider_OnUpperLocked;
			grabbableSlider.OnUpperUnlocked -= GrabbableSlider_OnUpperUnlocked;
		}

		if (grabbableHinge)
		{
			grabbableHinge.OnLowerLocked -= GrabbleHinge_OnLowerLocked;
			grabbableHinge.OnLowerUnlocked -= GrabbleHinge_OnLowerUnlocked;
			grabbableHinge.OnUpperLocked -= GrabbleHinge_OnUpperLocked;
			grabbableHinge.OnUpperUnlocked -= GrabbleHinge_OnUpperUnlocked;
		}
	}

	/// <summary>
	/// A lock event at either end rechecks through TryToLock, which acts only on the end chosen by
	/// lockPickupable; the bool argument is ignored.
	/// </summary>
	private void GrabbleHinge_OnUpperLocked(GrabbableHinge arg1, bool arg2)
	{
		TryToLock();
	}

	private void GrabbleHinge_OnLowerLocked(GrabbableHinge arg1, bool arg2)
	{
		TryToLock();
	}

	private void GrabbableSlider_OnUpperLocked(GrabbableSlider arg1, bool arg2)
	{
		TryToLock();
	}

	private void GrabbableSlider_OnLowerLocked(GrabbableSlider arg1, bool arg2)
	{
		TryToLock();
	}

	/// <summary>
	/// An unlock event at either end frees the items, even an unlock of the end that was not
	/// chosen.
	/// </summary>
	private void GrabbleHinge_OnUpperUnlocked(GrabbableHinge obj)
	{
		LockItems(false);
	}

	private void GrabbleHinge_OnLowerUnlocked(GrabbableHinge obj)
	{
		LockItems(false);
	}

	private void GrabbableSlider_OnUpperUnlocked(GrabbableSlider obj)
	{
		LockItems(false);
	}

	private void GrabbableSlider_OnLowerUnlocked(GrabbableSlider obj)
	{
		LockItems(false);
	}
}
