/*
 * Turns the object about AxisVector taken from its rest rotation, reading raw values as degrees
 * between lowerAngle and upperAngle, and turns hand motion into the signed angle the hand sweeps
 * around the axis through the rest position. The overrides give the limits, apply a raw angle and
 * report hand deltas. ValueChanged sets isActivated once the turn away from the rest end reaches
 * activationThreshold, and only a lock back at that end clears it and raises OnHingeReset.
 */
using System;
using UnityEngine;

namespace LanlaLin
{
    // A door, lever, valve or dial turning about its own Axis. It is activated when turned activationThreshold
    // of the way from its rest end (the end of InitialLock, else the lower one) and reset when locked back there.
    public class GrabbableHinge : LimitedIndirectGrabbableController
    {
        [SerializeField]
        private float lowerAngle = 0f;
        [SerializeField]
        private float upperAngle = 90f;
        [SerializeField]
        private float activationThreshold = 0.5f;

        /// <summary>
        /// ApplyRaw always rotates from this stored pose, so repeated turns don't build up error.
        /// </summary>
        private Quaternion restLocalRotation;
        private Vector3 pivot;
        /// <summary>
        /// The hand's offset from pivot, flattened onto the turning plane and kept between
        /// HandDelta calls.
        /// </summary>
        private Vector3 lastHandDirection;
        /// <summary>
        /// Stays true from activation until a lock at RestEnd, so OnHingeActivated fires once per
        /// swing.
        /// </summary>
        private bool isActivated;

        public event Action<GrabbableHinge> OnHingeActivated;
        public event Action<GrabbableHinge> OnHingeReset;
        public event Action<GrabbableHinge, bool> OnLowerLocked;
        public event Action<GrabbableHinge, bool> OnUpperLocked;
        public event Action<GrabbableHinge> OnLowerUnlocked;
        public event Action<GrabbableHinge> OnUpperUnlocked;

        protected override float LowerLimit { get { return lowerAngle; } }

        protected override float UpperLimit { get { return upperAngle; } }

        /// <summary>
        /// Any InitialLock other than Upper counts as the lower end.
        /// </summary>
        private LockingPosition RestEnd { get { return InitialLock == LockingPosition.Upper ? LockingPosition.Upper : LockingPosition.Lower; } }

        // The axis in the parent's space.
        private Vector3 TurnAxis { get { return restLocalRotation * AxisVector; } }

        public void Unlock(bool suppressEvents, bool suppressSounds)
        {
            ClearLock(suppressEvents, suppressSounds);
        }

        protected override void Awake()
        {
            // Taken before base.Awake so the rest pose and pivot are already set for anything that
            // runs from there.
            restLocalRotation = transform.localRotation;
            pivot = transform.localPosition;
            base.Awake();
        }

        protected override void ApplyRaw(float raw)
        {
            transform.localRotation = restLocalRotation * Quaternion.AngleAxis(raw, AxisVector);
        }

        protected override void BeginHandTracking(Vector3 handPoint)
        {
            lastHandDirection = Vector3.ProjectOnPlane(handPoint - pivot, TurnAxis);
        }

        protected override float HandDelta(Vector3 handPoint)
        {
            Vector3 direction = Vector3.ProjectOnPlane(handPoint - pivot, TurnAxis);
            // A hand on the axis has no direction, so the delta is 0 and tracking restarts from
            // the new point.
            if (direction.sqrMagnitude < 1e-8f || lastHandDirection.sqrMagnitude < 1e-8f)
            {
                lastHandDirection = direction;
                return 0f;
            }
            // Signed about TurnAxis: a quarter turn of the hand gives 90 degrees, with the sign
            // following the direction.
            float delta = Vector3.SignedAngle(lastHandDirection, direction, TurnAxis);
            lastHandDirection = direction;
            return delta;
        }

        protected override void ValueChanged()
        {
            // Measured from the rest end: with the rest end Upper, a normalized value of 0.3 is
            // 0.7 from rest and passes the default threshold of 0.5.
            float fromRest = RestEnd == LockingPosition.Upper ? 1f - NormalizedAxisValue : NormalizedAxisValue;
            if (!isActivated && fromRest >= activationThreshold)
            {
                isActivated = true;
                if (OnHingeActivated != null)
                {
                    OnHingeActivated(this);
                }
            }
        }

        protected override void RaiseLocked(LockingPosition end, bool isInitial)
        {
            // The lock event for that end fires on every lock, before any reset.
            Action<GrabbableHinge, bool> handler = end == LockingPosition.Lower ? OnLowerLocked : OnUpperLocked;
            if (handler != null)
            {
                handler(this, isInitial);
            }
            if (isActivated && end == RestEnd)
            {
                isActivated = false;
                if (OnHingeReset != null)
                {
                    OnHingeReset(this);
                }
            }
        }

        protected override void RaiseUnlocked(LockingPosition end)
        {
            Action<GrabbableHinge> handler = end == LockingPosition.Lower ? OnLowerUnlocked : OnUpperUnlocked;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
