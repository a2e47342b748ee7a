using System;
using UnityEngine;

namespace LanlaLin
{
    // An item that snaps into AttachablePoints: while attached it is kinematic and parented to the point, with
    // its AttachLocation on the point; detached, it goes back to its old parent as a free body.
    [RequireComponent(typeof(PickupableItem))]
    public class AttachableItem : MonoBehaviour
    {
        // The spot of the item that sits on the point; the item's own origin when unset.
        [SerializeField]
        private Transform attachLocation;

        private PickupableItem pickupableItem;
        private Transform parentBeforeAttach;

        public event Action<AttachableItem, AttachablePoint> OnAttach;
        public event Action<AttachableItem, AttachablePoint> OnDetach;

        public AttachablePoint CurrentlyAttachedTo { get; private set; }

        public PickupableItem PickupableItem
        {
            get { return pickupableItem != null ? pickupableItem : (pickupableItem = GetComponent<PickupableItem>()); }
        }

        public Transform AttachLocation { get { return attachLocation != null ? attachLocation : transform; } }

        public void AttachTo(AttachablePoint point)
        {
            AttachTo(point, -1, false, false);
        }

        // index is the slot in the point's list (-1: the next one). Nothing happens when this item is disabled
        // or the point is full; a held item is taken out of the hand first. suppressEvents attaches silently.
        public void AttachTo(AttachablePoint point, int index, bool playSound, bool suppressEvents)
        {
            if (point == null || point == CurrentlyAttachedTo || !enabled || point.IsOccupied)
            {
                return;
            }
            if (CurrentlyAttachedTo != null)
            {
                Detach(false, suppressEvents);
            }
            if (PickupableItem.IsCurrInHand)
            {
                PickupableItem.CurrInteractableHand.TryRelease(true, true);
            }

            Rigidbody body = PickupableItem.Rigidbody;
            if (body != null)
            {
                body.isKinematic = true;
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
            // Place the item so that AttachLocation lies on the point.
            Quaternion inverse = Quaternion.Inverse(transform.rotation);
            Quaternion locationRotation = inverse * AttachLocation.rotation;
            Vector3 locationOffset = inverse * (AttachLocation.position - transform.position);
            transform.rotation = point.transform.rotation * Quaternion.Inverse(locationRotation);
            transform.position = point.transform.position - transform.rotation * locationOffset;
            parentBeforeAttach = transform.parent;
            transform.SetParent(point.transform, true);

            CurrentlyAttachedTo = point;
            point.AddItem(this, index, playSound, suppressEvents);
            if (!suppressEvents && OnAttach != null)
            {
                OnAttach(this, point);
            }
        }

        public void Detach()
        {
            Detach(false, false);
        }

        public void Detach(bool playSound, bool suppressEvents)
        {
            AttachablePoint point = CurrentlyAttachedTo;
            if (point == null)
            {
                return;
            }
            CurrentlyAttachedTo = null;
            if (transform.parent == point.transform)
            {
                transform.SetParent(parentBeforeAttach, true);
            }
            Rigidbody body = PickupableItem.Rigidbody;
            if (body != null && !PickupableItem.IsCurrInHand)
            {
                body.isKinematic = false;
            }

            point.RemoveItem(this, playSound, suppressEvents);
            if (!suppressEvents && OnDetach != null)
            {
                OnDetach(this, point);
            }
        }

        // Leaves the point's list when the item goes away while attached.
        private void OnDestroy()
        {
            if (CurrentlyAttachedTo != null)
            {
                CurrentlyAttachedTo.RemoveItem(this, false, true);
            }
        }
    }
}
