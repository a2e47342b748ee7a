using System;
using System.Collections;
using UnityEngine;

namespace LanlaLin
{
    // Anything a hand can hold. The holding InteractionHandController and the item hand over as follows: the hand
    // updates its own state (CurrGrabbedItem) first, then calls Grab(hand) or Release(hand, ...) here; the item
    // records the hand and raises its events. Called by other code, Grab and Release go through the hand
    // (ReGrabGrabbable, ReleaseGrabbable), which calls back. While held, the item moves with the hand every
    // frame (or the IndirectGrabbableController on it turns the hand's motion into joint motion).
    [RequireComponent(typeof(InteractableItem))]
    public class GrabbableItem : MonoBehaviour
    {
        private InteractableItem interactableItem;
        private Rigidbody body;
        private IndirectGrabbableController indirectController;
        private bool wasKinematic;
        private int grabCount;
        private Vector3 holdPosition;
        private Quaternion holdRotation;

        public event Action<GrabbableItem> OnGrabbed;
        public event Action<GrabbableItem> OnReleased;
        public event Action<GrabbableItem> OnGrabbedUpdate;
        public event Action<GrabbableItem> OnReleasedWasNotSwappedBetweenHands;

        public bool IsCurrInHand { get; private set; }

        // Still set while OnReleased runs, so handlers can reach the hand that let go.
        public InteractionHandController CurrInteractableHand { get; private set; }

        public InteractableItem InteractableItem
        {
            get { return interactableItem != null ? interactableItem : (interactableItem = GetComponent<InteractableItem>()); }
        }

        public Rigidbody Rigidbody
        {
            get { return body != null ? body : (body = GetComponent<Rigidbody>()); }
        }

        // A disabled or inactive item can't be taken. Grabbing it with the hand that already holds it re-seats it
        // in the hand at its current pose (no events). Taken by another hand, it is a swap: OnReleased, then
        // OnGrabbed, and no OnReleasedWasNotSwappedBetweenHands.
        public virtual bool Grab(InteractionHandController hand)
        {
            if (hand == null || !isActiveAndEnabled)
            {
                return false;
            }
            if (hand.CurrGrabbedItem != this)
            {
                hand.ReGrabGrabbable(this);
                return IsCurrInHand && CurrInteractableHand == hand;
            }
            if (IsCurrInHand && CurrInteractableHand == hand)
            {
                Seat(hand);
                return true;
            }
            if (!CanGrab(hand))
            {
                return false;
            }
            if (IsCurrInHand)
            {
                LetGo(Vector3.zero, Vector3.zero, true, false);
            }

            indirectController = GetComponent<IndirectGrabbableController>();
            CurrInteractableHand = hand;
            IsCurrInHand = true;
            if (indirectController == null && Rigidbody != null)
            {
                wasKinematic = body.isKinematic;
                body.isKinematic = true;
            }
            Seat(hand);
            StartCoroutine(HoldAsync(hand, ++grabCount));

            if (OnGrabbed != null)
            {
                OnGrabbed(this);
            }
            return true;
        }

        // A release by a hand that doesn't hold the item is ignored. velocity and angularVelocity are the throw,
        // given to the body. A hand-to-hand pass (isSwappingHands) or a release the hand takes back in the same
        // frame (isTemporary) raises OnReleased but not OnReleasedWasNotSwappedBetweenHands.
        public void Release(InteractionHandController hand, Vector3 velocity, Vector3 angularVelocity, bool isSwappingHands, bool isTemporary)
        {
            if (hand == null || hand != CurrInteractableHand || !IsCurrInHand)
            {
                return;
            }
            if (hand.CurrGrabbedItem == this)
            {
                hand.ReleaseGrabbable(velocity, angularVelocity, isSwappingHands, isTemporary);
            }
            else
            {
                LetGo(velocity, angularVelocity, isSwappingHands, isTemporary);
            }
        }

        private void LetGo(Vector3 velocity, Vector3 angularVelocity, bool isSwappingHands, bool isTemporary)
        {
            InteractionHandController hand = CurrInteractableHand;
            IsCurrInHand = false;
            if (indirectController != null)
            {
                indirectController.HandReleased();
            }
            else if (Rigidbody != null)
            {
                ReleaseBody(velocity, angularVelocity);
            }

            if (OnReleased != null)
            {
                OnReleased(this);
            }
            // A handler may already have handed the item to another hand.
            if (ReferenceEquals(CurrInteractableHand, hand))
            {
                CurrInteractableHand = null;
                if (!isSwappingHands && !isTemporary && OnReleasedWasNotSwappedBetweenHands != null)
                {
                    OnReleasedWasNotSwappedBetweenHands(this);
                }
            }
        }

        protected virtual bool CanGrab(InteractionHandController hand)
        {
            return true;
        }

        // A tethered grabbable gets back the kinematic state it had before the grab.
        protected virtual void ReleaseBody(Vector3 velocity, Vector3 angularVelocity)
        {
            body.isKinematic = wasKinematic;
            if (!wasKinematic)
            {
                body.velocity = velocity;
                body.angularVelocity = angularVelocity;
            }
        }

        private void Seat(InteractionHandController hand)
        {
            if (indirectController != null)
            {
                indirectController.HandGrabbed(hand);
            }
            else
            {
                CaptureHold(hand);
            }
        }

        // The item's pose in the hand, kept while held.
        protected virtual void CaptureHold(InteractionHandController hand)
        {
            Quaternion inverse = Quaternion.Inverse(hand.transform.rotation);
            holdPosition = inverse * (transform.position - hand.transform.position);
            holdRotation = inverse * transform.rotation;
        }

        protected virtual void FollowHand(InteractionHandController hand)
        {
            transform.rotation = hand.transform.rotation * holdRotation;
            transform.position = hand.transform.position + hand.transform.rotation * holdPosition;
        }

        // Has the holding hand drop the item; if it doesn't, the item lets go of it.
        private void ReleaseFromHand()
        {
            InteractionHandController hand = CurrInteractableHand;
            if (hand != null)
            {
                hand.TryRelease(true, true);
            }
            if (IsCurrInHand && ReferenceEquals(CurrInteractableHand, hand))
            {
                LetGo(Vector3.zero, Vector3.zero, false, false);
            }
        }

        // A coroutine, so it keeps running when a handler disables the item while it is held.
        private IEnumerator HoldAsync(InteractionHandController hand, int grab)
        {
            while (true)
            {
                yield return null;
                if (!IsCurrInHand || grab != grabCount)
                {
                    yield break;
                }
                // A destroyed hand holds nothing.
                if (hand == null)
                {
                    LetGo(Vector3.zero, Vector3.zero, false, false);
                    yield break;
                }
                if (indirectController != null)
                {
                    indirectController.HandMoved(hand);
                }
                else
                {
                    FollowHand(hand);
                }
                if (OnGrabbedUpdate != null)
                {
                    OnGrabbedUpdate(this);
                }
            }
        }

        // Disabling only stops new grabs; an item that leaves the scene leaves the hand too.
        private void OnDisable()
        {
            if (IsCurrInHand && !gameObject.activeInHierarchy)
            {
                ReleaseFromHand();
            }
        }

        private void OnDestroy()
        {
            if (IsCurrInHand)
            {
                ReleaseFromHand();
            }
        }
    }
}
