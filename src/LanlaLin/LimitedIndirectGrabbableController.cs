using System;
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // A joint between two limits, its position given as NormalizedAxisValue (0 at the lower limit, 1 at the
    // upper). Brought to a limit it locks there: a soft lock holds until the hand pulls it more than
    // unlockDistance away, a hard lock (LockLower/LockUpper(true, ...)) until it is unlocked or tweened.
    // Released with snap points set, it snaps to the nearest and reports its index. The joint body is driven
    // kinematically.
    public abstract class LimitedIndirectGrabbableController : IndirectGrabbableController
    {
        public enum LockingPosition
        {
            None,
            Lower,
            Upper
        }

        [SerializeField]
        private LockingPosition initialLock;
        [SerializeField]
        private float unlockDistance = 0.05f;
        // Evenly spread from 0 to 1; none below 2.
        [SerializeField]
        private int numSnapPoints;
        [SerializeField]
        private AudioClip lockSound;
        [SerializeField]
        private AudioClip unlockSound;

        private GrabbableItem grabbable;
        private float normalizedValue;
        private LockingPosition lockedAt;
        private bool isHardLocked;
        private bool isTweening;
        private bool tweenSuppressesSounds;
        private float handRaw;

        public event Action<LimitedIndirectGrabbableController, int> OnReleasedAtSnapIndex;

        public GrabbableItem Grabbable
        {
            get { return grabbable != null ? grabbable : (grabbable = GetComponent<GrabbableItem>()); }
        }

        public LockingPosition InitialLock { get { return initialLock; } }

        public float NormalizedAxisValue { get { return normalizedValue; } }

        // Locked at that end, softly or hard, e.g. a door that starts shut (its initial lock).
        public bool IsLowerLocked { get { return lockedAt == LockingPosition.Lower; } }

        public bool IsUpperLocked { get { return lockedAt == LockingPosition.Upper; } }

        public bool IsLowerSoftLocked { get { return lockedAt == LockingPosition.Lower && !isHardLocked; } }

        protected LockingPosition LockedAt { get { return lockedAt; } }

        // The limits, in degrees for a hinge or the parent's units for a slider, from the pose the joint starts in.
        protected abstract float LowerLimit { get; }

        protected abstract float UpperLimit { get; }

        private float Raw { get { return Mathf.Lerp(LowerLimit, UpperLimit, normalizedValue); } }

        // Set by the GoKit tween, which finds it by name.
        protected float TweenValue
        {
            get { return normalizedValue; }
            set { MoveTo(Mathf.Clamp01(value), tweenSuppressesSounds); }
        }

        public void TweenToNormalizedAxisValue(float target, float duration, float delay)
        {
            TweenToNormalizedAxisValue(target, duration, delay, GoEaseType.Linear, false);
        }

        public void TweenToNormalizedAxisValue(float target, float duration, float delay, GoEaseType easeType)
        {
            TweenToNormalizedAxisValue(target, duration, delay, easeType, false);
        }

        // Moves the joint over duration seconds after delay, whatever holds it; ends exactly on target, locked
        // there (softly) if that is a limit. The hand can't move it meanwhile.
        public void TweenToNormalizedAxisValue(float target, float duration, float delay, GoEaseType easeType, bool suppressSounds)
        {
            StopTween();
            target = Mathf.Clamp01(target);
            tweenSuppressesSounds = suppressSounds;
            if (duration <= 0f && delay <= 0f)
            {
                MoveTo(target, suppressSounds);
                FinishTween(target);
                return;
            }
            isTweening = true;
            GoTweenConfig config = new GoTweenConfig().floatProp("TweenValue", target).setEaseType(easeType).setDelay(delay);
            Go.to(this, duration, config.onComplete(tween => FinishTween(target)));
        }

        public void LockLower()
        {
            LockLower(false, false);
        }

        public void LockUpper()
        {
            LockUpper(false, false);
        }

        // Puts the joint at its lower limit and locks it there; isInitial marks a lock that only sets up the
        // joint (no sound).
        public void LockLower(bool hard, bool isInitial)
        {
            Lock(LockingPosition.Lower, hard, isInitial, isInitial);
        }

        public void LockUpper(bool hard, bool isInitial)
        {
            Lock(LockingPosition.Upper, hard, isInitial, isInitial);
        }

        // Puts the joint back in the pose its value gives, e.g. after its object was rescaled.
        public void ResetJoint()
        {
            StopTween();
            ApplyRaw(Raw);
        }

        protected abstract void ApplyRaw(float raw);

        // Starts following the hand from the given point (in the parent's space).
        protected abstract void BeginHandTracking(Vector3 handPoint);

        // How far the hand at this point moved the joint since the last call, in degrees or units.
        protected abstract float HandDelta(Vector3 handPoint);

        protected abstract void RaiseLocked(LockingPosition end, bool isInitial);

        protected abstract void RaiseUnlocked(LockingPosition end);

        protected virtual void ValueChanged()
        {
        }

        // Subclasses record the joint's start pose before this runs.
        protected virtual void Awake()
        {
            if (Grabbable.Rigidbody != null)
            {
                Grabbable.Rigidbody.isKinematic = true;
            }
            if (initialLock == LockingPosition.Lower)
            {
                normalizedValue = 0f;
            }
            else if (initialLock == LockingPosition.Upper)
            {
                normalizedValue = 1f;
            }
            else
            {
                normalizedValue = UpperLimit != LowerLimit ? Mathf.Clamp01(-LowerLimit / (UpperLimit - LowerLimit)) : 0f;
            }
            ApplyRaw(Raw);
            // Locked from the start, so others' Start can read it; the initial lock is reported at Start.
            lockedAt = initialLock;
        }

        protected virtual void Start()
        {
            if (initialLock != LockingPosition.None && lockedAt == initialLock)
            {
                RaiseLocked(initialLock, true);
            }
        }

        // Clears a lock at either end, as when the hand pulls the joint off it.
        protected void ClearLock(bool suppressEvents, bool suppressSounds)
        {
            if (lockedAt == LockingPosition.None)
            {
                return;
            }
            LockingPosition end = lockedAt;
            lockedAt = LockingPosition.None;
            isHardLocked = false;
            PlaySound(unlockSound, suppressSounds);
            if (!suppressEvents)
            {
                RaiseUnlocked(end);
            }
        }

        private void Lock(LockingPosition end, bool hard, bool isInitial, bool suppressSounds)
        {
            StopTween();
            if (lockedAt == end)
            {
                isHardLocked = hard;
                return;
            }
            ClearLock(false, suppressSounds);
            SetValue(end == LockingPosition.Lower ? 0f : 1f);
            lockedAt = end;
            isHardLocked = hard;
            PlaySound(lockSound, suppressSounds);
            RaiseLocked(end, isInitial);
        }

        // Moves to a value, leaving a lock it moves off and locking softly at a limit it arrives at.
        private void MoveTo(float value, bool suppressSounds)
        {
            if (lockedAt != LockingPosition.None && value != (lockedAt == LockingPosition.Lower ? 0f : 1f))
            {
                ClearLock(false, suppressSounds);
            }
            bool arrivesLower = value <= 0f && normalizedValue > 0f;
            bool arrivesUpper = value >= 1f && normalizedValue < 1f;
            SetValue(value);
            if (!isTweening && (arrivesLower || arrivesUpper))
            {
                Lock(arrivesLower ? LockingPosition.Lower : LockingPosition.Upper, false, false, suppressSounds);
            }
        }

        private void SetValue(float value)
        {
            normalizedValue = value;
            ApplyRaw(Raw);
            ValueChanged();
        }

        private void FinishTween(float target)
        {
            isTweening = false;
            MoveTo(target, tweenSuppressesSounds);
            if ((target == 0f || target == 1f) && lockedAt == LockingPosition.None)
            {
                Lock(target == 0f ? LockingPosition.Lower : LockingPosition.Upper, false, false, tweenSuppressesSounds);
            }
        }

        private void StopTween()
        {
            if (isTweening)
            {
                Go.killAllTweensWithTarget(this);
                isTweening = false;
            }
        }

        private void PlaySound(AudioClip clip, bool suppressed)
        {
            if (!suppressed && clip != null)
            {
                AudioManager.Instance.Play(clip, transform);
            }
        }

        internal override void HandGrabbed(InteractionHandController hand)
        {
            handRaw = Raw;
            BeginHandTracking(HandPoint(hand));
        }

        internal override void HandMoved(InteractionHandController hand)
        {
            float delta = HandDelta(HandPoint(hand));
            if (isTweening || isHardLocked || UpperLimit == LowerLimit)
            {
                handRaw = Raw;
                return;
            }
            handRaw += delta;
            float target = Mathf.Clamp01((handRaw - LowerLimit) / (UpperLimit - LowerLimit));
            // A soft lock holds until the hand is far enough off it.
            if ((lockedAt == LockingPosition.Lower && target < unlockDistance) || (lockedAt == LockingPosition.Upper && target > 1f - unlockDistance))
            {
                return;
            }
            if (target != normalizedValue)
            {
                MoveTo(target, false);
            }
        }

        // Let go near a limit, the joint settles into it; with snap points it goes to the nearest one.
        internal override void HandReleased()
        {
            if (isTweening || isHardLocked)
            {
                return;
            }
            if (numSnapPoints > 1)
            {
                int index = Mathf.RoundToInt(normalizedValue * (numSnapPoints - 1));
                MoveTo(index / (float)(numSnapPoints - 1), false);
                if (OnReleasedAtSnapIndex != null)
                {
                    OnReleasedAtSnapIndex(this, index);
                }
            }
            else if (normalizedValue <= unlockDistance)
            {
                MoveTo(0f, false);
            }
            else if (normalizedValue >= 1f - unlockDistance)
            {
                MoveTo(1f, false);
            }
        }
    }
}
