/*
 * While the object is held, Update starts one sampling coroutine at a time. Each run reads the
 * holding hand's raw speed, the direction the object moved and its tilt from world up, then
 * compares them with the previous sample. A shake fires on a sudden rise in speed or a
 * near-reversal of direction once speed has reached the charge threshold. It can also fire, if
 * enabled, when the tilt first crosses a set angle. Each shake scales sound, haptics and a
 * particle burst by where the speed sits between the charge and clamp values. The grab and release
 * handlers set and clear the hand references that the coroutine reads.
 */
using LanlaLin.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    public class ShakingController : MonoBehaviour
    {
        public event Action OnShake;

        [SerializeField]
        private float minimumVelocityToCharge = 1.5f;
        [SerializeField]
        private float maxVelocityClamp = 5f;
        [SerializeField]
        private float refreshRate = 0.05f;
        /// <summary>
        /// Compared with the angle between the object's up axis and world up, from 0 to 180
        /// degrees. It fires only on the sample where that angle goes from below this value to at
        /// or above it.
        /// </summary>
        [SerializeField]
        [Range(0f, 180f)]
        [Tooltip("If the above box is checked, every time the player tips the object to or beyond this threshold, the shake actions will occur once. Tipping the object an amount less than this angle will reset the trigger.")]
        private float angleToTriggerTippedShake = 120f;

        [SerializeField]
        private GrabbableItem grabbableItem;

        [SerializeField]
        [Tooltip("Checking this box will make it so that the object will perform its shake actions when the player tips the object to the required angle, regardless of velocity.")]
        private bool triggerShakeWhenTippedToAngle;

        [SerializeField]
        private AudioClip[] shakeClips;
 

        [Header("Audio Settings")]
        [Space]
        [SerializeField]
        private float minVolume = 0.2f;

        [SerializeField]
        private float maxVolume = 0.6f;

        [SerializeField]
        private float minPitch = 0.8f;

        [SerializeField]
        private float maxPitch = 1.1f;
        [Header("Particles")]
        [SerializeField]
        [Space]
        private ParticleSystem particleSystem;
        [SerializeField]
        private int emitCountPerShake = 20;

        [Header("Haptics")]
        [SerializeField]
        [Space]
        private bool enableHaptics = false;

        [SerializeField]
        private float hapticsPulseRate = 300f;

        [SerializeField]
        private float hapticsLength = 0.3f;

        private bool isHeld;
        private Vector3 prevPos;
        /// <summary>
        /// Taken from the hand's raw velocity each sample, not derived from the object's own
        /// positions.
        /// </summary>
        private float velocity;
        /// <summary>
        /// Displacements between consecutive samples. Both use the same sign, so the angle between
        /// them still measures how sharply the motion turned.
        /// </summary>
        private Vector3 currentDistanceMade;
        private Vector3 lastDistanceMade;
        private bool isUpdatingVelocity;
        private bool isFirstTime = true;

        private HapticsController currentHapticsController;
        private HandController currentHandController;

        /// <summary>
        /// Set once speed reaches minimumVelocityToCharge and stays set, even if speed drops, until
        /// a shake fires and clears it.
        /// </summary>
        private bool shouldPlaySound = false;
        private float lastVelocity;
        private float lastAngle;

        /// <summary>
        /// Index of the last clip played. Because it starts at 0 and is incremented before use, the
        /// first shake plays clip 1 when there are at least two clips.
        /// </summary>
        private int shakeCounter = 0;

        private void OnEnable()
        {
            grabbableItem.OnGrabbed += Grabbed;
            grabbableItem.OnReleased += Released;
        }

        private void OnDisable()
        {
            grabbableItem.OnGrabbed -= Grabbed;
            grabbableItem.OnReleased -= Released;
        }

        private void Grabbed(GrabbableItem item)
        {
            isHeld = true;
            // The coroutine reads velocity through this reference, and it only runs while isHeld
            // is true.
            currentHandController = item.CurrInteractableHand.HandController;
            currentHapticsController = item.CurrInteractableHand.HandController.GetComponent<HapticsController>();
        }

        private void Released(GrabbableItem item)
        {
            isHeld = false;
            currentHapticsController = null;
            currentHandController = null;
        }

        private void Start()
        {
            prevPos = transform.position;
            // A zero vector, so the first comparison has no previous direction.
            lastDistanceMade = prevPos - prevPos;
            velocity = 0;
        }

        private void Update()
        {
            // The flag stays set until the coroutine's wait ends, which stops Update from starting
            // overlapping samples.
            if (isHeld && !isUpdatingVelocity)
                StartCoroutine(UpdateVelocity());
        }

        private IEnumerator UpdateVelocity()
        {
            isUpdatingVelocity = true;
            currentDistanceMade = prevPos - transform.position;
            // Vector3.Angle returns 0 to 180 degrees, so the test below for more than 130 catches
            // near-reversals.
            float directionChange = Vector3.Angle(currentDistanceMade, lastDistanceMade);
            float angleRotatedFromUp = Vector3.Angle(transform.up, Vector3.up);
            bool didVelocityChange = false;
            velocity = currentHandController.InteractionHandController.GetRawHandVelocity().magnitude;
            
            // The first sample only seeds the previous values, so no shake can be judged against a
            // blank baseline.
            if (isFirstTime)
            {
                lastVelocity = velocity;
                lastAngle = angleRotatedFromUp;
                prevPos = transform.position;
                lastDistanceMade = currentDistanceMade;
                isUpdatingVelocity = false;
                isFirstTime = false;
                yield break;
            }

            // For example, with a threshold of 1.5, going from 0.5 to 2.5 is a rise of 2.0, which
            // counts as a sudden change.
            if (velocity - lastVelocity > minimumVelocityToCharge)
                didVelocityChange = true;
            
            if (velocity >= minimumVelocityToCharge)
                shouldPlaySound = true;

            // && binds tighter than ||, so this reads as (sudden change or reversal, and charged)
            // or (tipping enabled and angle just crossed). The tipped path ignores the charge.
            if ((didVelocityChange || directionChange > 130) && shouldPlaySound ||
                triggerShakeWhenTippedToAngle && angleRotatedFromUp >= angleToTriggerTippedShake && lastAngle < angleToTriggerTippedShake)
            {
                // Mathf.Lerp clamps its t, so this clamps the ratio to 0–1. For example, with min
                // 1.5 and clamp 5, a speed of 3.25 gives 1.75/3.5 = 0.5, so volume is 0.4 and
                // pitch 0.95 with the default ranges. A tipped shake below min speed gives 0.
                float shakeMultiplier = Mathf.Lerp(0f, 1f, Mathf.Min(((velocity - minimumVelocityToCharge) / (maxVelocityClamp - minimumVelocityToCharge)), 1f));
                if (shakeClips.Length > 0)
                {
                    float shakeVolume = Mathf.Lerp(minVolume, maxVolume, shakeMultiplier);
                    float shakePitch = Mathf.Lerp(minPitch, maxPitch, shakeMultiplier);

                    // Clips play in a fixed rotating order, not at random.
                    int currentShake = NextShakeCount();
                    AudioManager.Instance.Play(shakeClips[currentShake], this.transform, shakeVolume, shakePitch);
                }
                if (enableHaptics == true)
                {
                    // The pulse rate scales with the multiplier, so a slow tipped shake gives a
                    // rate of 0.
                    currentHapticsController.BeginBasicHaptic(hapticsPulseRate * shakeMultiplier, hapticsLength);
                }
                if(particleSystem != null)
                {
                    particleSystem.Emit(emitCountPerShake);
                }
                // Clearing the charge means the next velocity-based shake needs speed to reach the
                // threshold again.
                shouldPlaySound = false;
            }

            lastVelocity = velocity;
            lastAngle = angleRotatedFromUp;
            prevPos = transform.position;
            lastDistanceMade = currentDistanceMade;
            // The next sample starts on the first Update after this wait, so samples are at least
            // refreshRate apart.
            yield return new WaitForSeconds(refreshRate);
            isUpdatingVelocity = false;
        }

        /// <summary>
        /// Wraps before returning. With 3 clips the sequence is 1, 2, 0, 1. With 1 clip it always
        /// returns 0.
        /// </summary>
        private int NextShakeCount()
        {
            shakeCounter++;
            if (shakeCounter >= shakeClips.Length)
            {
                shakeCounter = 0;
            }
            return shakeCounter;
        }
    }
}
