using UnityEngine;

namespace LanlaLin
{
    // A pickup held by position only: it keeps its offset from the hand but not the hand's turning.
    public class PositionalGrabbableController : PickupableItem
    {
        private Vector3 holdOffset;

        protected override void CaptureHold(InteractionHandController hand)
        {
            holdOffset = transform.position - hand.transform.position;
        }

        protected override void FollowHand(InteractionHandController hand)
        {
            transform.position = hand.transform.position + holdOffset;
        }
    }
}
