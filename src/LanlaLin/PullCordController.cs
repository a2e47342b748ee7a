/*
 * Drives a grabbable pull cord: while held, pulling the handle activationPullThreshold away from
 * the base forces the hand to let go and raises OnPullCordPulled, and once free and back near the
 * base the cord is eased into lockedPositionTransform. Update caches handleDistance first, which
 * the activation check and the LockPullCord coroutine both read, then redraws the line, toggles
 * colliders and scales haptics. isLocked is cleared on grab and set as soon as relocking starts.
 */
using UnityEngine;
using System.Collections;

namespace LanlaLin
{
    /// <summary>
    /// Controls the behavior of a cord such as a blind pull-cord, light cord, etc. 
    /// It interacts with the spring joint component on the cord grabbable. 
    /// When the pull cord meets the "activationPullThreshold" distance, the pull cord's 
    /// OnPullCordPulled event is invoked. That event can be wired up to certain methods like changing 
    /// light states or opening a window. When the pull cord is released, it will return to the same position 
    /// it was originally in. 
    /// </summary>
    public class PullCordController : MonoBehaviour
    {
        [SerializeField]
        Collider[]              pullCordColliders       = null;
        [SerializeField]
        GrabbableItem           pullCordGrabbable       = null;
        [SerializeField]
        LineRenderer            stringRenderer          = null;
        [SerializeField]
        Transform               stringBaseTransform     = null;
        [SerializeField]
        Transform               stringHandleTransform   = null;
        [SerializeField]
        Transform               lockedPositionTransform = null;
        [SerializeField]
        SpringJoint             springJoing             = null;
        /// <summary>
        /// Compared with the world-space distance between the handle and base transforms, so it is
        /// in world units.
        /// </summary>
        [SerializeField]
        float                   activationPullThreshold = 1.0f;

        /// <summary>
        /// Last collider state applied by UpdateColliders, so colliders are only touched when the
        /// wanted state changes.
        /// </summary>
        bool                    isTangible              = false;
        /// <summary>
        /// Looping haptic added to the holding hand on grab, removed on release, with its pulse
        /// rate rewritten each frame while held.
        /// </summary>
        HapticInfoObject        pullLoopingHaptics      = null;

        bool                    isLocked                = false;

        /// <summary>
        /// The distance betwee the string handle point and the base point.
        /// </summary>
        public float handleDistance;
        /// <summary>
        /// The prefab/scene start space point.
        /// </summary>
        Vector3 initalLocalOffset;

        public event System.Action<PullCordController> OnPullCordPulled;

        void OnEnable()
        {
            pullCordGrabbable.OnGrabbed  += PullCordGrabbed;
            pullCordGrabbable.OnReleased += PullCordReleased;

            // Snaps the cord to the locked pose whenever the component is enabled, so it does not
            // resume from a mid-pull position.
            InstantLockPullCord();
        }
        void OnDisable()
        {
            pullCordGrabbable.OnGrabbed  -= PullCordGrabbed;
            pullCordGrabbable.OnReleased -= PullCordReleased;
        }

		void Start () 
        {
            stringRenderer.SetPosition(0, stringBaseTransform.position);

            pullLoopingHaptics = new HapticInfoObject(0.0f);
        }
		
		void Update () 
        {
            // Distance is refreshed first because UpdateActivation and the LockPullCord loop read
            // handleDistance.
            UpdateDistance();
            UpdateActivation();
            UpdateStringRenderer();
            UpdateColliders();
            UpdateHaptics();
        }

        void UpdateDistance()
        {
            handleDistance = Vector3.Distance(stringHandleTransform.position, stringBaseTransform.position);
        }

        void UpdateActivation()
        {
            if (pullCordGrabbable.IsCurrInHand && Vector3.Distance(stringHandleTransform.position, stringBaseTransform.position) >= activationPullThreshold)
            {
                // The check needs the cord in hand, so once this release takes effect, later
                // frames past the threshold no longer raise the event.
                pullCordGrabbable.CurrInteractableHand.TryRelease(true, true);

                if (OnPullCordPulled != null)
                {
                    OnPullCordPulled(this);
                }
            }

            // Lock back to start position so its ready to for another pull
            if(!isLocked && !pullCordGrabbable.IsCurrInHand && handleDistance <= 0.1f)
            {
                // isLocked becomes true right away, which stops later frames from starting a
                // second coroutine while the cord is still moving back.
                SetPullCordLocked(true);
            }
        }
        void UpdateStringRenderer()
        {
            stringRenderer.SetPosition(0, stringBaseTransform.position);
            stringRenderer.SetPosition(1, stringHandleTransform.position);
        }
        void UpdateColliders()
        {
            // Colliders are on only while the cord is not held and the handle lies on the positive
            // z side of the base's local space; a handle at local z -0.1 keeps them off.
            bool shouldBeTangible = (pullCordGrabbable.IsCurrInHand == false && stringBaseTransform.InverseTransformPoint(stringHandleTransform.position).z > 0.0f);

            if(shouldBeTangible != isTangible)
            {
                for(int i = 0; i < pullCordColliders.Length; ++i)
                {
                    pullCordColliders[i].enabled = shouldBeTangible;
                }

                isTangible = shouldBeTangible;
            }
        }

        void UpdateHaptics()
        {
            if (pullCordGrabbable.IsCurrInHand == true)
            {
                // Distance is clamped to 0..1 and scaled to 0..600: a pull of 0.2 gives 120, below
                // 150, so it becomes 0; 0.5 gives 300; 1.0 or more gives 600.
                float pulseRate = Mathf.Clamp(Vector3.Distance(stringHandleTransform.position, stringBaseTransform.position)/1.0f, 0f, 1f) * 600.0f;
                
                if(pulseRate < 150.0f)
                {
                    pulseRate = 0.0f;
                }

                pullLoopingHaptics.PulseRateMicroSec = pulseRate;
            }
        }

        void PullCordGrabbed(GrabbableItem item)
        {
            item.CurrInteractableHand.HapticsController.AddNewHaptic(pullLoopingHaptics);

            // Only clears isLocked; unlocking starts no coroutine.
            SetPullCordLocked(false);
        }

        void PullCordReleased(GrabbableItem item)
        {
            item.CurrInteractableHand.HapticsController.RemoveHaptic(pullLoopingHaptics);
        }

        void SetPullCordLocked(bool locked)
        {
            if(locked == isLocked)
            {
                return;
            }

            if (locked)
            {
                StartCoroutine(LockPullCord());
            }

            isLocked = locked;
        }

        IEnumerator LockPullCord()
        {
            SetCollidersEnabled(false);

            // Making the body kinematic and disabling the grabbable keeps physics and hands out of
            // the scripted move; this method does not clear isKinematic afterwards.
            pullCordGrabbable.Rigidbody.isKinematic = true;
            pullCordGrabbable.enabled = false;

            // handleDistance is refreshed by Update, not in this loop. Each frame the cord moves
            // up to 0.05 units and turns up to 5 degrees, so a 0.5 unit gap takes about ten
            // frames.
            while(handleDistance > 0.01f)
            {
                pullCordGrabbable.transform.position = Vector3.MoveTowards(pullCordGrabbable.transform.position, lockedPositionTransform.position, 0.05f);
                pullCordGrabbable.transform.rotation = Quaternion.RotateTowards(pullCordGrabbable.transform.rotation, lockedPositionTransform.rotation, 5.0f);
                yield return null;
            }

            // Sets the exact pose, covering the last sub-0.01 gap and any rotation still left.
            pullCordGrabbable.transform.position = lockedPositionTransform.position;
            pullCordGrabbable.transform.rotation = lockedPositionTransform.rotation;

            pullCordGrabbable.enabled = true;
            SetCollidersEnabled(true);

            isLocked = true;

            yield return null;
        }

        void InstantLockPullCord()
        {
            // Unlike LockPullCord, this checks that a Rigidbody exists before making it kinematic
            // and never disables the grabbable.
            Rigidbody body = pullCordGrabbable.GetComponent<Rigidbody>();
            if(body)
            {
                body.isKinematic = true;
            }

            pullCordGrabbable.transform.position = lockedPositionTransform.position;
            pullCordGrabbable.transform.rotation = lockedPositionTransform.rotation;

            pullCordGrabbable.enabled = true;
            SetCollidersEnabled(true);

            isLocked = true;
        }

        void SetCollidersEnabled(bool enabled)
        {
            for (int i = 0; i < pullCordColliders.Length; ++i)
            {
                pullCordColliders[i].enabled = enabled;
            }
        }
    }
}
