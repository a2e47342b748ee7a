/*
 * Drives a hand model's animator and finger colliders from controller finger sensing, but only
 * when the hardware is an Oculus Rift. Each frame, Update reads thumb touch, index-trigger touch
 * and analog grip from either the Oculus or the SteamVR tracked controller, depending on the
 * active platform type. ApplyGestures then writes these to animator parameters and switches the
 * pointing and all-fingers collider objects on or off. OnEnable and OnDisable set the weight of
 * the Oculus3FingerDown animator layer, so that layer is weighted only while the component is
 * enabled on Rift hardware.
 */
using UnityEngine;
using LanlaLin;

namespace LanlaLin
{
    public class OculusHandGesturer : MonoBehaviour
    {
        /// <summary>
        /// Grip values above this count as gripping, and values at or below it count as an open
        /// hand; for example, 0.005 is open and 0.02 is gripping.
        /// </summary>
        private const float OCULUS_GRIP_TRIGGER_FUDGE_FACTOR = 0.01f;

        [SerializeField]
        private Oculus_TrackedInputController oculusTrackedInputController;

        [SerializeField]
        private SteamVR_TrackedInputController steamTrackedInputController;

        [SerializeField]
        private Animator handAnimator;

        [SerializeField]
        private Collider pointingCollider;

        [SerializeField]
        private Collider allFingersCollider;



        /// <summary>
        /// Animator parameter hashes are filled in Awake, so the per-frame SetBool and SetFloat
        /// calls avoid string lookups.
        /// </summary>
        private int thumbHash;
        private int indexHash;
        private int threeFingerHash;
        private int gripHash;

        /// <summary>
        /// Holds the layer index returned by GetLayerIndex, not a string hash, and is looked up
        /// again on each OnEnable.
        /// </summary>
        private int gripLayerHash;
        /// <summary>
        /// Starts at zero, so on hardware other than Oculus Rift OnEnable applies a weight of 0,
        /// and OnDisable always resets it to 0.
        /// </summary>
        private float gripLayerWeight;

        private void Awake()
        {
            thumbHash = Animator.StringToHash("thumbDown");
            indexHash = Animator.StringToHash("indexDown");
            threeFingerHash = Animator.StringToHash("threeFingersDown");
            gripHash = Animator.StringToHash("grip");

        }

        private void OnEnable()
        {
            gripLayerHash = handAnimator.GetLayerIndex("Oculus3FingerDown");
            if (VRPlatform.GetCurrVRPlatformHardwareType() == VRPlatformHardwareType.OculusRift)
            {
                gripLayerWeight = 1f;
            }
            handAnimator.SetLayerWeight(gripLayerHash, gripLayerWeight);
        }

        private void OnDisable()
        {
            gripLayerWeight = 0f;
            handAnimator.SetLayerWeight(gripLayerHash, gripLayerWeight);
        }

        private void Update()
        {
            //assume always hold down thumb or something
            if (VRPlatform.GetCurrVRPlatformHardwareType() == VRPlatformHardwareType.OculusRift)
            {
                // These defaults are used when the platform type is neither Oculus nor SteamVR:
                // thumb and index down with zero grip.
                bool isThumbDown = true;
                bool isIndexDown = true;

                float gripAmount = 0f;

                if (VRPlatform.GetCurrVRPlatformType() == VRPlatformTypes.Oculus)
                {
                    isThumbDown = IsThumbDownOVR();
                    isIndexDown = IsIndexDownOVR();
                    gripAmount = GetGripAmountOVR();
                }
                else if (VRPlatform.GetCurrVRPlatformType() == VRPlatformTypes.SteamVR)
                {
                    isThumbDown = IsThumbDownSteamVR();
                    isIndexDown = IsIndexDownSteamVR();
                    gripAmount = GetGripAmountSteamVR();
                }
                else
                {
                    Debug.Log("Unsupported platform type!");
                }

                ApplyGestures(isThumbDown, isIndexDown, gripAmount);
            }
        }

        private void ApplyGestures(bool isThumbDown, bool isIndexDown, float gripAmount)
        {
            //apply thumb
            if (isThumbDown)
            {
                handAnimator.SetBool(thumbHash, true);
            }
            else
            {
                handAnimator.SetBool(thumbHash, false);
            }

            // Becomes true only in the open-hand branch below, so the all-fingers collider is
            // active only while grip is at or below the threshold.
            bool ableToGrip = false;
            //apply index (pointing collider)
            if (isIndexDown)
            {
                // While the trigger is touched the pointing collider is hidden; the indexDown
                // animator flag is decided later by the grip test.
                pointingCollider.gameObject.SetActive(false);
            }
            else
            {
                handAnimator.SetBool(indexHash, false);
                pointingCollider.gameObject.SetActive(true);
            }

            //apply grip (full hand)
            handAnimator.SetFloat(gripHash, gripAmount);

            // Example: grip 0.5 with the trigger touched sets indexDown true and disables the
            // all-fingers collider, while grip 0 sets indexDown false whatever the trigger state
            // and enables that collider. With grip above the threshold and the trigger untouched,
            // indexDown was already cleared above.
            if (gripAmount > OCULUS_GRIP_TRIGGER_FUDGE_FACTOR)
            {
                if (isIndexDown)
                {
                    handAnimator.SetBool(indexHash, true);
                }
            }
            else
            {
                handAnimator.SetBool(indexHash, false);
                ableToGrip = true;
            }

            //turn on/off all fingers collider
            allFingersCollider.gameObject.SetActive(ableToGrip);
        }

        /// <summary>
        /// Returns the analog grip value from the SteamVR controller, which ApplyGestures compares
        /// against the fudge factor.
        /// </summary>
        private float GetGripAmountSteamVR()
        {
            return steamTrackedInputController.GetButtonRaw(TrackedController.ControllerButton.Grip);
        }

        private bool IsIndexDownSteamVR()
        {
            return steamTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.Trigger);
        }

        private bool IsThumbDownSteamVR()
        {
            // A touch on the stick or on any face button counts as the thumb being down; the
            // checks stop at the first touched one.
            return steamTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.Joystick)
                || steamTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.AButton)
                || steamTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.BButton)
                || steamTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.XButton)
                || steamTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.YButton);
        }

        private float GetGripAmountOVR()
        {
            return oculusTrackedInputController.GetButtonRaw(TrackedController.ControllerButton.Grip);
        }

        private bool IsIndexDownOVR()
        {
            return oculusTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.Trigger);
        }

        private bool IsThumbDownOVR()
        {
            return oculusTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.Joystick)
                || oculusTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.AButton)
                || oculusTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.BButton)
                || oculusTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.XButton)
                || oculusTrackedInputController.GetButtonTouch(TrackedController.ControllerButton.YButton);
        }
    }
}
