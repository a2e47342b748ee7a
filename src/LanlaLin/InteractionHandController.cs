using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Grab, hold and release for one hand. The hand finds what it can grab through trigger overlaps
    // with colliders of grabbable items (or of InteractableColliderPointers naming one); a grab takes
    // the nearest, which an empty hand keeps selected (highlighted). The held item follows the hand
    // itself. On release the hand throws it with the hand's recent velocity. The hand takes items out
    // of the other hand, and keeps a held item from colliding with the other hand and what that hand
    // holds.
    //
    // The hand and the item hand over in this order: the hand first updates its own state, then
    // calls the item (item.Grab(this), item.Release(this, velocity, angularVelocity,
    // isSwappingToOtherHand, isTemporary)), then reports (OnGrabSuccess, OnReleasedGrabbable). An
    // item asked to Grab by code other than its hand (hand.CurrGrabbedItem is not the item) hands the
    // call to hand.ReGrabGrabbable(item); asked to Release while hand.CurrGrabbedItem still is the
    // item, it hands the call to hand.ReleaseGrabbable(...). The hand then calls the item back. An
    // item that lets go on its own (destroyed, deactivated) is dropped by the hand on its next Update.
    public class InteractionHandController : MonoBehaviour
    {
        private const int VelocitySampleCount = 5;

        private HandController handController;
        private InteractionHandController otherHand;
        private GrabbableItem currGrabbedItem;
        private GrabbableItem hoveredItem;

        private readonly List<Collider> collidersInRange = new List<Collider>();
        private bool isInRangeOfInteractable;

        // Collider pairs this hand told the physics to ignore: its held item against the other hand.
        private readonly List<KeyValuePair<Collider, Collider>> ignoredPairs = new List<KeyValuePair<Collider, Collider>>();

        private bool hasLastPose;
        private Vector3 lastLocalPosition;
        private Quaternion lastLocalRotation;
        private Vector3 rawVelocity;
        private readonly Vector3[] velocitySamples = new Vector3[VelocitySampleCount];
        private readonly Vector3[] angularVelocitySamples = new Vector3[VelocitySampleCount];
        private int sampleCount;

        public event Action<InteractionHandController, GrabbableItem> OnGrabSuccess;
        public event Action<InteractionHandController, GrabbableItem> OnReleasedGrabbable;
        public event Action<bool> OnHandInRangeOfInteractableChange;

        public HandController HandController
        {
            get
            {
                if (handController == null)
                {
                    handController = GetComponent<HandController>();
                }
                return handController;
            }
        }

        public HapticsController HapticsController
        {
            get { return GetComponent<HapticsController>(); }
        }

        // The rig's other hand; for hands outside a rig, the other hand under the same parent.
        public InteractionHandController OtherHandInteractionHandController
        {
            get
            {
                if (otherHand == null)
                {
                    MasterHMDAndInputController rig = GetComponentInParent<MasterHMDAndInputController>();
                    if (rig != null)
                    {
                        for (int i = 0; i < rig.Hands.Count && otherHand == null; i++)
                        {
                            if (rig.Hands[i] != null && rig.Hands[i].InteractionHandController != this)
                            {
                                otherHand = rig.Hands[i].InteractionHandController;
                            }
                        }
                    }
                    else if (transform.parent != null)
                    {
                        InteractionHandController[] siblings = transform.parent.GetComponentsInChildren<InteractionHandController>(true);
                        for (int i = 0; i < siblings.Length && otherHand == null; i++)
                        {
                            if (siblings[i] != this)
                            {
                                otherHand = siblings[i];
                            }
                        }
                    }
                }
                return otherHand;
            }
        }

        public GrabbableItem CurrGrabbedItem
        {
            get { return currGrabbedItem; }
        }

        public bool IsGrabbableCurrInHand
        {
            get { return currGrabbedItem != null; }
        }

        public bool IsGrabInputButton()
        {
            return GetButton(TrackedController.ControllerButton.GrabCustom, 0);
        }

        public bool IsGrabInputButtonDown()
        {
            return GetButton(TrackedController.ControllerButton.GrabCustom, 1);
        }

        public bool IsGrabInputButtonUp()
        {
            return GetButton(TrackedController.ControllerButton.GrabCustom, 2);
        }

        public bool IsTriggerInputButton()
        {
            return GetButton(TrackedController.ControllerButton.Trigger, 0);
        }

        public bool IsTriggerInputButtonDown()
        {
            return GetButton(TrackedController.ControllerButton.Trigger, 1);
        }

        public bool IsTriggerInputButtonUp()
        {
            return GetButton(TrackedController.ControllerButton.Trigger, 2);
        }

        public bool IsTrackPadButton()
        {
            return GetButton(TrackedController.ControllerButton.Trackpad, 0);
        }

        // The hand's velocity over the last frame, in world units; teleports and playspace moves of
        // the hand's origin do not count.
        public Vector3 GetRawHandVelocity()
        {
            return rawVelocity;
        }

        // Grabs the nearest enabled grabbable in range, unless the hand already holds one. Items
        // held by handToNotTakeFrom are left to it; items in any other hand are taken over.
        public void TryGrab(InteractionHandController handToNotTakeFrom)
        {
            if (currGrabbedItem != null)
            {
                return;
            }

            GrabbableItem nearest = Nearest(handToNotTakeFrom);
            if (nearest != null)
            {
                ReGrabGrabbable(nearest);
            }
        }

        // The nearest enabled grabbable in range, leaving out items held by handToNotTakeFrom.
        private GrabbableItem Nearest(InteractionHandController handToNotTakeFrom)
        {
            GrabbableItem nearest = null;
            float nearestDistance = float.MaxValue;
            for (int i = collidersInRange.Count - 1; i >= 0; i--)
            {
                Collider candidate = collidersInRange[i];
                GrabbableItem item = candidate != null ? GetGrabbable(candidate) : null;
                if (item == null || !candidate.enabled || !item.isActiveAndEnabled)
                {
                    continue;
                }
                if (handToNotTakeFrom != null && item.CurrInteractableHand == handToNotTakeFrom)
                {
                    continue;
                }
                float distance = SqrDistance(candidate.bounds, transform.position);
                if (distance < nearestDistance)
                {
                    nearest = item;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        // Grabs the given item whether in range or not: the hand lets go of what it holds, takes the
        // item out of another hand (a swap), then hands it the grab. A disabled item is not grabbed.
        public void ReGrabGrabbable(GrabbableItem item)
        {
            if (item == null || !item.isActiveAndEnabled || item == currGrabbedItem)
            {
                return;
            }

            if (currGrabbedItem != null)
            {
                ReleaseGrabbable(Vector3.zero, Vector3.zero, false, false);
            }
            InteractionHandController previousHand = item.CurrInteractableHand;
            if (previousHand != null && previousHand != this && previousHand.CurrGrabbedItem == item)
            {
                previousHand.ReleaseGrabbable(Vector3.zero, Vector3.zero, true, false);
            }

            // The item may refuse (e.g. attached to a point that keeps it), and a grab handler may
            // already have let go of it again.
            currGrabbedItem = item;
            if (!item.Grab(this))
            {
                if (currGrabbedItem == item)
                {
                    currGrabbedItem = null;
                }
                return;
            }
            if (currGrabbedItem != item)
            {
                return;
            }
            PhysicsIgnoreGrabbableInTheOtherHand();
            if (OnGrabSuccess != null)
            {
                OnGrabSuccess(this, item);
            }
        }

        // releaseIfZeroVelocity drops the item where it is instead of throwing it with the hand's
        // velocity. A release is refused while the hand's interactions are switched off (the hand
        // or its object disabled) unless forceRelease is set.
        public void TryRelease(bool releaseIfZeroVelocity = false, bool forceRelease = false)
        {
            if (ReferenceEquals(currGrabbedItem, null) || (!forceRelease && !isActiveAndEnabled))
            {
                return;
            }
            if (releaseIfZeroVelocity)
            {
                ReleaseGrabbable(Vector3.zero, Vector3.zero, false, false);
            }
            else
            {
                ReleaseGrabbable(AverageOf(velocitySamples), AverageOf(angularVelocitySamples), false, false);
            }
        }

        // Lets go without throwing, as the first half of moving the hand onto another grabbable
        // within the same frame; the item does not report it as a final release.
        public void ReleaseCurrGrabbableTempPrepareForReattachOnSameFrame()
        {
            ReleaseGrabbable(Vector3.zero, Vector3.zero, false, true);
        }

        // The hand's side of every release: the hand forgets the item first, then calls
        // item.Release(this, velocity, angularVelocity, isSwappingToOtherHand, isTemporary), then
        // reports the release. A swap or a temporary release is not a final release for the item.
        public void ReleaseGrabbable(Vector3 velocity, Vector3 angularVelocity, bool isSwappingToOtherHand, bool isTemporary)
        {
            GrabbableItem item = currGrabbedItem;
            if (ReferenceEquals(item, null))
            {
                return;
            }
            Forget();
            if (item != null)
            {
                item.Release(this, velocity, angularVelocity, isSwappingToOtherHand, isTemporary);
            }
            if (OnReleasedGrabbable != null)
            {
                OnReleasedGrabbable(this, item);
            }
        }

        // Lets go of the held item at once, without throwing it, e.g. before the item is destroyed.
        public void ManuallyReleaseJoint()
        {
            ReleaseGrabbable(Vector3.zero, Vector3.zero, false, false);
        }

        // Puts the held item at the given pose and has it kept there in the hand from now on.
        public void ReorientCurrItemInHand(Vector3 position, Quaternion rotation)
        {
            if (currGrabbedItem == null)
            {
                return;
            }
            currGrabbedItem.transform.position = position;
            currGrabbedItem.transform.rotation = rotation;
            currGrabbedItem.Grab(this);
        }

        // Keeps the held item from colliding with the other hand and with the item that hand holds.
        public void PhysicsIgnoreGrabbableInTheOtherHand()
        {
            InteractionHandController other = OtherHandInteractionHandController;
            if (currGrabbedItem == null || other == null)
            {
                return;
            }

            List<Collider> otherColliders = SolidColliders(other);
            if (other.currGrabbedItem != null)
            {
                otherColliders.AddRange(SolidColliders(other.currGrabbedItem));
            }
            List<Collider> heldColliders = SolidColliders(currGrabbedItem);
            for (int i = 0; i < heldColliders.Count; i++)
            {
                for (int j = 0; j < otherColliders.Count; j++)
                {
                    PhysicsSafe.IgnoreCollision(heldColliders[i], otherColliders[j], true);
                    ignoredPairs.Add(new KeyValuePair<Collider, Collider>(heldColliders[i], otherColliders[j]));
                }
            }
        }

        // Undoes the ignoring this hand set up, and the other hand's ignoring of the item this hand holds.
        public void UnIgnoreOtherHandGrabbleCollidersAndClearInOtherHand()
        {
            RestorePairs(ignoredPairs, null);
            InteractionHandController other = OtherHandInteractionHandController;
            if (other != null && currGrabbedItem != null)
            {
                RestorePairs(other.ignoredPairs, SolidColliders(currGrabbedItem));
            }
        }

        // Forgets everything in range, e.g. when the hand goes away.
        public void DeactivateHandInteractions()
        {
            collidersInRange.Clear();
            SetInRangeOfInteractable(false);
        }

        private void Update()
        {
            // An item that let go of this hand on its own (destroyed, deactivated, taken by code)
            // leaves the hand empty.
            GrabbableItem held = currGrabbedItem;
            if (!ReferenceEquals(held, null) && (held == null || !held.IsCurrInHand || held.CurrInteractableHand != this))
            {
                Forget();
                if (OnReleasedGrabbable != null)
                {
                    OnReleasedGrabbable(this, held);
                }
            }

            bool inRange = false;
            for (int i = collidersInRange.Count - 1; i >= 0; i--)
            {
                Collider candidate = collidersInRange[i];
                GrabbableItem item = candidate != null ? GetGrabbable(candidate) : null;
                if (item == null)
                {
                    collidersInRange.RemoveAt(i);
                }
                else if (candidate.enabled && item.isActiveAndEnabled && item != currGrabbedItem)
                {
                    inRange = true;
                }
            }
            SetInRangeOfInteractable(inRange);
            // An empty hand highlights the item it would grab.
            Hover(currGrabbedItem == null ? Nearest(null) : null);

            if (IsGrabInputButtonDown())
            {
                TryGrab(null);
            }
            else if (IsGrabInputButtonUp())
            {
                TryRelease();
            }
        }

        // Velocities are measured once the hand has been moved for the frame, in the space of the
        // hand's origin so that origin jumps are not taken for hand motion.
        private void LateUpdate()
        {
            Transform space = HandController != null ? HandController.Origin : null;
            Quaternion spaceRotation = space != null ? space.rotation : Quaternion.identity;
            Vector3 localPosition = space != null ? space.InverseTransformPoint(transform.position) : transform.position;
            Quaternion localRotation = Quaternion.Inverse(spaceRotation) * transform.rotation;

            if (hasLastPose && Time.deltaTime > 0f)
            {
                Vector3 delta = localPosition - lastLocalPosition;
                rawVelocity = (space != null ? space.TransformVector(delta) : delta) / Time.deltaTime;
                int index = sampleCount % VelocitySampleCount;
                velocitySamples[index] = rawVelocity;
                angularVelocitySamples[index] = spaceRotation * AngularVelocity(localRotation * Quaternion.Inverse(lastLocalRotation), Time.deltaTime);
                sampleCount++;
            }
            lastLocalPosition = localPosition;
            lastLocalRotation = localRotation;
            hasLastPose = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (GetGrabbable(other) != null && !collidersInRange.Contains(other))
            {
                collidersInRange.Add(other);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            collidersInRange.Remove(other);
        }

        private void OnDisable()
        {
            DeactivateHandInteractions();
            Hover(null);
        }

        private void Hover(GrabbableItem item)
        {
            if (hoveredItem == item)
            {
                return;
            }
            if (hoveredItem != null)
            {
                hoveredItem.InteractableItem.SetSelected(false);
            }
            hoveredItem = item;
            if (item != null)
            {
                item.InteractableItem.SetSelected(true);
            }
        }

        private void Forget()
        {
            UnIgnoreOtherHandGrabbleCollidersAndClearInOtherHand();
            currGrabbedItem = null;
        }

        private void SetInRangeOfInteractable(bool inRange)
        {
            if (isInRangeOfInteractable == inRange)
            {
                return;
            }
            isInRangeOfInteractable = inRange;
            if (OnHandInRangeOfInteractableChange != null)
            {
                OnHandInRangeOfInteractableChange(inRange);
            }
        }

        // state: 0 held, 1 pressed this frame, 2 released this frame.
        private bool GetButton(TrackedController.ControllerButton button, int state)
        {
            TrackedController controller = HandController != null ? HandController.TrackedController : null;
            if (controller == null)
            {
                return false;
            }
            if (state == 1)
            {
                return controller.GetButtonDown(button);
            }
            return state == 2 ? controller.GetButtonUp(button) : controller.GetButton(button);
        }

        // Restores the ignored pairs (only those touching one of the given colliders, when given) and forgets them.
        private static void RestorePairs(List<KeyValuePair<Collider, Collider>> pairs, List<Collider> touching)
        {
            for (int i = pairs.Count - 1; i >= 0; i--)
            {
                KeyValuePair<Collider, Collider> pair = pairs[i];
                if (touching == null || touching.Contains(pair.Key) || touching.Contains(pair.Value))
                {
                    PhysicsSafe.IgnoreCollision(pair.Key, pair.Value, false);
                    pairs.RemoveAt(i);
                }
            }
        }

        private static GrabbableItem GetGrabbable(Collider collider)
        {
            InteractableColliderPointer pointer = collider.GetComponent<InteractableColliderPointer>();
            if (pointer != null)
            {
                return pointer.GrabbableItem;
            }
            return collider.GetComponentInParent<GrabbableItem>();
        }

        private static List<Collider> SolidColliders(Component owner)
        {
            List<Collider> solid = new List<Collider>();
            Collider[] colliders = owner.GetComponentsInChildren<Collider>();
            for (int i = 0; i < colliders.Length; i++)
            {
                if (!colliders[i].isTrigger)
                {
                    solid.Add(colliders[i]);
                }
            }
            return solid;
        }

        private static float SqrDistance(Bounds bounds, Vector3 point)
        {
            Vector3 closest = Vector3.Max(bounds.min, Vector3.Min(bounds.max, point));
            return (closest - point).sqrMagnitude;
        }

        private Vector3 AverageOf(Vector3[] samples)
        {
            int count = Math.Min(sampleCount, VelocitySampleCount);
            Vector3 sum = Vector3.zero;
            for (int i = 0; i < count; i++)
            {
                sum += samples[i];
            }
            return count > 0 ? sum / count : Vector3.zero;
        }

        // The angular velocity (radians per second) that turns by the given rotation in the given time.
        private static Vector3 AngularVelocity(Quaternion turn, float deltaTime)
        {
            if (turn.w < 0f)
            {
                turn = new Quaternion(-turn.x, -turn.y, -turn.z, -turn.w);
            }
            Vector3 axis = new Vector3(turn.x, turn.y, turn.z);
            float sinHalfAngle = axis.magnitude;
            if (sinHalfAngle < 1e-6f)
            {
                return Vector3.zero;
            }
            float angle = 2f * Mathf.Atan2(sinHalfAngle, turn.w);
            return axis / sinHalfAngle * (angle / deltaTime);
        }
    }
}
