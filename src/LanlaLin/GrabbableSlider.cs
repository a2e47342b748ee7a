/*
 * Moves the object along one axis of its parent's space by a raw offset from the local position it
 * had at Awake. Its travel runs from lowerPosition to upperPosition, which are handed to
 * LimitedIndirectGrabbableController as its limits. The hand's motion reaches it as deltas along
 * that axis. Lock and unlock changes come back through RaiseLocked and RaiseUnlocked, which pick
 * the event for the lower or upper end.
 */
using System;
using UnityEngine;

namespace LanlaLin
{
    // A drawer, lever, rip cord or buckle sliding along Axis of its parent's space.
    public class GrabbableSlider : LimitedIndirectGrabbableController
    {
        [SerializeField]
        private float lowerPosition = 0f;
        [SerializeField]
        private float upperPosition = 0.2f;

        private Vector3 restLocalPosition;
        private Vector3 lastHandPoint;

        public event Action<GrabbableSlider, bool> OnLowerLocked;
        public event Action<GrabbableSlider, bool> OnUpperLocked;
        public event Action<GrabbableSlider> OnLowerUnlocked;
        public event Action<GrabbableSlider> OnUpperUnlocked;

        protected override float LowerLimit { get { return lowerPosition; } }

        protected override float UpperLimit { get { return upperPosition; } }

        public void UnlockUpper()
        {
            UnlockUpper(false, false, false);
        }

        // releaseHand first takes the slider out of the hand holding it.
        public void UnlockUpper(bool suppressEvents, bool suppressSounds, bool releaseHand)
        {
            if (releaseHand && Grabbable.IsCurrInHand)
            {
                Grabbable.CurrInteractableHand.TryRelease(true, true);
            }
            // Only an upper lock is cleared; a slider locked at the lower end or not locked stays
            // as it is.
            if (LockedAt == LockingPosition.Upper)
            {
                ClearLock(suppressEvents, suppressSounds);
            }
        }

        protected override void Awake()
        {
            // Captured before base.Awake runs, so the authored pose is already in place as the
            // origin of every ApplyRaw offset.
            restLocalPosition = transform.localPosition;
            base.Awake();
        }

        protected override void ApplyRaw(float raw)
        {
            // The raw value is a distance along the axis from the rest pose: on the Y axis, raw
            // 0.15 puts the slider 0.15 above where it started.
            transform.localPosition = restLocalPosition + AxisVector * raw;
        }

        protected override void BeginHandTracking(Vector3 handPoint)
        {
            lastHandPoint = handPoint;
        }

        protected override float HandDelta(Vector3 handPoint)
        {
            // Only movement along the axis counts. On the X axis, a hand moving by (0.05, 0.02, 0)
            // gives a delta of 0.05. Storing the point makes each delta measure only the motion
            // since the previous call.
            float delta = Vector3.Dot(handPoint - lastHandPoint, AxisVector);
            lastHandPoint = handPoint;
            return delta;
        }

        protected override void RaiseLocked(LockingPosition end, bool isInitial)
        {
            // Any end other than Lower raises the upper events.
            Action<GrabbableSlider, bool> handler = end == LockingPosition.Lower ? OnLowerLocked : OnUpperLocked;
            if (handler != null)
            {
                handler(this, isInitial);
            }
        }

        protected override void RaiseUnlocked(LockingPosition end)
        {
            Action<GrabbableSlider> handler = end == LockingPosition.Lower ? OnLowerUnlocked : OnUpperUnlocked;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
