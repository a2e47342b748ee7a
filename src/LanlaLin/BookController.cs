/*
 * Enables the hinge collider only while the book itself is held, and reports an "ACTIVATED" world
 * event when the hinge activates. On release, if a hand still holds the hinge, that hand lets go
 * and calls TryGrab(null) while bonusInteractable is briefly enabled, and the hinge collider is
 * then turned back on. If nobody holds the hinge, it tweens back to 0 over 0.3 s.
 */
using UnityEngine;
using UnityEngine.Events;

namespace LanlaLin
{
	public class BookController : MonoBehaviour
	{
		[SerializeField] private WorldItem worldItem;
		[SerializeField] private PickupableItem pickupable;
		[SerializeField] private Collider mainGrabbableCollider;
		[SerializeField] private GrabbableHinge hinge;
		[SerializeField] private Collider hingeGrabbableCollider;
		[SerializeField] private Collider bonusInteractable;

		private void OnEnable()
		{
			pickupable.OnGrabbed += Grabbed;
			pickupable.OnReleasedWasNotSwappedBetweenHands += Released;
			hinge.OnHingeActivated += Activated;
		}

		private void OnDisable()
		{
			pickupable.OnGrabbed -= Grabbed;
			pickupable.OnReleasedWasNotSwappedBetweenHands -= Released;
			hinge.OnHingeActivated -= Activated;
		}

		private void Start()
		{
			// Both colliders start off. Grabbing the book is what first enables the hinge
			// collider.
			hingeGrabbableCollider.enabled = false;
			bonusInteractable.enabled = false;
		}

		private void Grabbed(GrabbableItem item)
		{
			hingeGrabbableCollider.enabled = true;
		}

		private void Released(GrabbableItem item)
		{
			hingeGrabbableCollider.enabled = false;

			if (hinge.Grabbable.IsCurrInHand)
            {
				var hand = hinge.Grabbable.CurrInteractableHand;
				hand.TryRelease(true, true);
				bonusInteractable.enabled = true;
				hand.TryGrab(null);
				bonusInteractable.enabled = false;
				hingeGrabbableCollider.enabled = true;
			}
			else
            {
				hinge.TweenToNormalizedAxisValue(0, 0.3f, 0f, GoEaseType.QuadInOut, false);
			}
		}

		private void Activated(GrabbableHinge hinge)
		{
			WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "ACTIVATED");
		}
	}
}
