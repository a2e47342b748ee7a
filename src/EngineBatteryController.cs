using UnityEngine;
using LanlaLin;

/// <summary>
/// Completes when a fully charged battery is attached. An undercharged battery reports failure
/// instead.
/// </summary>
public class EngineBatteryController : EnginePartController
{
	[SerializeField]
	private AttachablePoint batteryAttachPoint;
	[SerializeField]
	private WorldItemData batteryWorldItemData;
	[SerializeField]
	private GrabbableSlider slider;
	[SerializeField]
	private Collider sliderInteractableCollider;
	[SerializeField]
	private ConfigurableJoint joint;


	private void OnEnable()
	{
		batteryAttachPoint.OnObjectWasAttached += ObjectWasAttached;
		batteryAttachPoint.OnObjectWasDetached += ObjectWasDetached;
	}

	private void OnDisable()
	{
		batteryAttachPoint.OnObjectWasAttached -= ObjectWasAttached;
		batteryAttachPoint.OnObjectWasDetached -= ObjectWasDetached;
	}

	private void ObjectWasAttached(AttachablePoint point, AttachableItem item)
	{
		// Only the microverse battery controller triggers the success call.
		MicroverseBatteryController controller = item.gameObject.GetComponent<MicroverseBatteryController>();

		// Change battery state in WorldEventsManager if battery is charged or not
		if (controller != null)
		{
			// Charge is a fraction, so only 1 or more counts as full and 0.99 fails.
			if (controller.CurrentChargePercentage >= 1f)
			{
				// Stops a second charged battery from sending another ACTIVATED event and closing
				// the drawer again. CompleteEnginePart sends the one ACTIVATED event.
				if (!IsComplete)
				{
					CompleteEnginePart();
					// CloseDrawer reads AttachedItems[0], so it must run while the battery is
					// still attached.
					CloseDrawer();
				}
			}
			else
			{
				FailEnginePart();
			}
		}
	}

	private void ObjectWasDetached(AttachablePoint arg1, AttachableItem arg2)
	{
		// Sent on every detach, including batteries that never completed the part.
		WorldEventsManager.Instance.EventOccurredSingleItem(PartWorldItem.Data, "DEACTIVATED");
	}

	/// <summary>
	/// Locks the solution in. The slider can no longer be grabbed, the attached battery can no
	/// longer be picked up, and the slider is tweened to normalized value 1.
	/// </summary>
	private void CloseDrawer()
	{
		// Disable the slider's ability to be grabbed; helps get rid of race condition with solution being overwritten
		sliderInteractableCollider.enabled = false;
		//disable the battery from being grabbed again
		batteryAttachPoint.AttachedItems[0].PickupableItem.enabled = false;

		// Tween the slider dashboard out
		slider.TweenToNormalizedAxisValue(1.0f, 1.0f, 0.0f, GoEaseType.QuadInOut, false);

		// Disable the slider's ability to be grabbed; helps get rid of race condition with solution being overwritten
		sliderInteractableCollider.enabled = false;
		//disable the battery from being grabbed again
		batteryAttachPoint.AttachedItems[0].PickupableItem.enabled = false;
		//dont allow the battery to be in removable collison.
		joint.enableCollision = false;
	}
}
