using UnityEngine;

namespace LanlaLin
{
    // A free physics item: held kinematically in the hand, thrown as a dynamic body when let go. When it is
    // attached to an AttachablePoint, grabbing it takes it off the point, if the point allows that.
    public class PickupableItem : GrabbableItem
    {
        protected override bool CanGrab(InteractionHandController hand)
        {
            AttachableItem attachable = GetComponent<AttachableItem>();
            if (attachable == null || attachable.CurrentlyAttachedTo == null)
            {
                return true;
            }
            if (!attachable.CurrentlyAttachedTo.AllowsDetachByHand(attachable))
            {
                return false;
            }
            attachable.Detach(true, false);
            return true;
        }

        protected override void ReleaseBody(Vector3 velocity, Vector3 angularVelocity)
        {
            Rigidbody.isKinematic = false;
            Rigidbody.velocity = velocity;
            Rigidbody.angularVelocity = angularVelocity;
        }
    }
}
