/*
 * Wraps one SteamVR tracked controller for the game's input layer. BindToDevice attaches a
 * SteamVR_TrackedObject for pose and records the device index. Update then copies the current
 * state into previousState and polls a fresh one each frame, and the button queries compare these
 * two snapshots to report held, pressed-this-frame and released-this-frame, for both presses and
 * touches. Press queries first remap logical buttons per hardware and then turn them into 64-bit
 * masks, except the trigger, which is read from an analog axis against a threshold. Haptic
 * durations are rescaled on Oculus Rift hardware.
 */
using Valve.VR;
using UnityEngine;

namespace LanlaLin
{
    public class SteamVR_TrackedInputController : TrackedController
    {
        /// <summary>
        /// OpenVR's invalid index is the largest uint, so every real device index compares below
        /// it, and IsDeviceFound relies on that.
        /// </summary>
        public const uint UnboundDeviceIndex = OpenVR.k_unTrackedDeviceIndexInvalid;

        /// <summary>
        /// Bit 32 of the 64-bit button fields; ButtonMask returns it for the Joystick button.
        /// </summary>
        private const ulong JOYSTICK_BUTTON_MASK    = 1ul << 32;
        private const ulong FRONT_TRIGGER_MASK      = 1ul << 33;

        private const ulong THUMB_REST_TOUCH_MASK   = 1ul << 2;

        /// <summary>
        /// Trigger presses come from rAxis1.x rather than a button bit; 0.3 or more counts as held.
        /// </summary>
        private const float TRIGGER_ENGAGED_PERCENTAGE  = 0.3f; // percent the trigger must be depressed to reset the hasPressedTriggerOnce flag
        private const int TRIGGER_R_AXIS                = 1;

        //Steam VR controller state and objects
        private SteamVR_TrackedObject trackedObj;
        private VRControllerState_t currentState = new VRControllerState_t();
        /// <summary>
        /// Both states are filled in Update; previousState holds the poll from the frame before.
        /// </summary>
        private VRControllerState_t previousState = new VRControllerState_t();
        /// <summary>
        /// Starts unbound; BindToDevice sets it and UnbindFromDevice restores it.
        /// </summary>
        private uint deviceIndex = UnboundDeviceIndex;

        //-------------------------------------------------
        // Getters for the controller's state
        //-------------------------------------------------
        public VRControllerState_t CurrentState
        {
            get { return currentState; }
        }

        public VRControllerState_t PreviousState
        {
            get { return previousState; }
        }

        //-------------------------------------------------
        // The SteamVR device index
        //-------------------------------------------------
        public uint DeviceIndex
        {
            get { return deviceIndex; }
        }

        //-------------------------------------------------
        // Is the device found
        //-------------------------------------------------
        public bool IsDeviceFound
        {
            get { return deviceIndex < UnboundDeviceIndex; }
        }

        //-------------------------------------------------
        // Getter for the tracked object
        //-------------------------------------------------
        public SteamVR_TrackedObject TrackedObj
        {
            get { return trackedObj; }
        }

        //-------------------------------------------------
        public void BindToDevice(uint index)
        {
            // Rebinding to the index already held does nothing; any other index first drops the
            // old tracked object.
            if (deviceIndex != index)
            {
                UnbindFromDevice();

                // Create a tracked object to get pose updates for this controller
                trackedObj = gameObject.AddComponent<SteamVR_TrackedObject>();
                // The tracked object's index is cast straight from the device index, so it follows
                // that device's pose.
                trackedObj.index = (SteamVR_TrackedObject.EIndex)index;

                // set our tracked object components can keep enabled using an invisible parent
                trackedObj.enabled = this.enabled;

                deviceIndex = index;
                // isControllerReady gates Update, so setting it here starts the per-frame state
                // reads.
                isControllerReady = true;

                // fill current state
                SteamVR.instance.hmd.GetControllerState(index, ref currentState);
            }
        }

        //-------------------------------------------------
        public void UnbindFromDevice()
        {
            // Destroy our tracked object if we have already created one
            if (trackedObj != null)
            {
                // The index and ready flag are reset only when a tracked object existed, so
                // calling this while unbound changes nothing.
                GameObject.Destroy(trackedObj);
                trackedObj = null;

                deviceIndex = UnboundDeviceIndex;
                isControllerReady = false;
            }
        }

        //-------------------------------------------------
        // Called by master hmdInputController
        //-------------------------------------------------
        public override void EnableTracking()
        {
            // Before any binding there is no tracked object, and these calls are skipped.
            if (trackedObj != null)
                trackedObj.enabled = true;
        }

        //-------------------------------------------------
        // Called by master hmdInputController
        //-------------------------------------------------
        public override void DisableTracking()
        {
            if (trackedObj != null)
                trackedObj.enabled = false;
        }

        //-------------------------------------------------
        private void Update()
        {
            if (!isControllerReady)
            {
                return;
            }

            // This copy must come before the new poll: every edge check compares currentState with
            // previousState, and swapping the order would make the two equal.
            previousState = currentState;
            if (SteamVR.instance != null)
                SteamVR.instance.hmd.GetControllerState(deviceIndex, ref currentState);
        }

        //-------------------------------------------------
        public override void TriggerHapticPulse(float usDurationMicroSec)
        {
        	// On Rift hardware the requested duration is mapped linearly from 200..650 onto
        	// 650..2500: 200 gives 650, 650 gives 2500, and 425 gives 225 × 1850 / 450 + 650 =
        	// 1575. Inputs outside 200..650 extrapolate past those ends.
        	if (VRPlatform.GetCurrVRPlatformHardwareType () == VRPlatformHardwareType.OculusRift) {
        		float minValuePerPlatform = 650.0f;
				float maxValuePerPlatform = 2500.0f;
				float minTimeMicroSec = 200.0f;
				float maxTimeMicroSec = 650.0f;

				// use best guess at a normalized pulse duration for both platforms
				usDurationMicroSec = (usDurationMicroSec - minTimeMicroSec) * (maxValuePerPlatform - minValuePerPlatform) / (maxTimeMicroSec - minTimeMicroSec) + minValuePerPlatform;
        	}

            // The duration is narrowed to char, the type SteamVR's haptic call takes, and axis 0
            // is passed as the pulse axis.
            if (SteamVR.instance != null)
                SteamVR.instance.hmd.TriggerHapticPulse(deviceIndex, 0, (char)usDurationMicroSec);
        }

        //-------------------------------------------------
        public override Vector2 GetTrackPadPos()
        {
        	// Read from the state last polled in Update, not queried live.
        	Valve.VR.VRControllerAxis_t controllerAxis = currentState.rAxis0;

			return new Vector2(controllerAxis.x, controllerAxis.y);
        }

        protected override bool GetButtonDetailedControllerIsReady(ControllerButton controllerButton, ButtonStates state, bool isTouch)
        {
            //If we're not checking for a touch (meaning we're either checking for a button down, a button up, or a button held down)
            if (!isTouch)
            {
                // Current means held now, Down means pressed this frame, and Up means released
                // this frame, each judged by comparing the two polled states.
                if (state == ButtonStates.Current)
                    return GetButtonInternal(controllerButton);
                else if (state == ButtonStates.Up)
                    return GetButtonUpInternal(controllerButton);
                else if (state == ButtonStates.Down)
                    return GetButtonDownInternal(controllerButton);
                else
                    Debug.LogError("Unsupported button state:" + state);
            }
            else
            {
                if (state == ButtonStates.Current)
                    return GetButtonTouchInternal(controllerButton);
                else if (state == ButtonStates.Up)
                    return GetButtonTouchUpInternal(controllerButton);
                else if (state == ButtonStates.Down)
                    return GetButtonTouchDownInternal(controllerButton);
                else
                    Debug.LogError("Unsupported button state:" + state);
            }

            // Reached only after an unsupported state is logged, and it reports not pressed.
            return false;
        }

        //-------------------------------------------------
        // Remap `custom` buttons to specific button presses because
        // SteamVR doesn't support generic buttons directly.
        // Styled after the SteamVR_Controller's version of the same function.
        //-------------------------------------------------
        ControllerButton RemapCustomControllerButton(ControllerButton button)
        {
            // The Rift mapping is checked first and returns early, so the mapping below applies
            // only on other hardware; for example, GrabCustom is Grip on Rift but Trigger
            // elsewhere.
            if (VRPlatform.GetCurrVRPlatformHardwareType() == VRPlatformHardwareType.OculusRift)
            {
                if (button == ControllerButton.GrabCustom)
                {
                    return ControllerButton.Grip;
                }
                else if (button == ControllerButton.InteractCustom)
                {
                    return ControllerButton.Joystick; //note, this button is physically referred to as AButton in the overrides
                }
                else if (button == ControllerButton.Trackpad)
                {
                    return ControllerButton.AButton;
                }
            }

            if (button == ControllerButton.GrabCustom)
            {
                return ControllerButton.Trigger;
            }
            else if (button == ControllerButton.InteractCustom)
            {
                return ControllerButton.Grip;
            }

            // Any other button passes through unchanged. Touch queries never call this, so a
            // custom button there reaches ButtonMask as is and gets the logged warning and mask 0.
            return button;
        }

        //-------------------------------------------------
        bool GetButtonInternal(ControllerButton button)
        {
        	button = RemapCustomControllerButton (button);

        	if(button == ControllerButton.Trigger)
			{
				// Held means rAxis1.x is at least 0.3; for example, 0.29 is not held and 0.3 is.
				if(currentState.rAxis1.x >= TRIGGER_ENGAGED_PERCENTAGE)
					return true;
				else
					return false;
			}
			else
			{
				return GetButtonInternal(ButtonMask(button));
			}
        }

        //-------------------------------------------------
        bool GetButtonDownInternal(ControllerButton button)
        {
        	button = RemapCustomControllerButton (button);

        	if(button == ControllerButton.Trigger)
			{
				// Down only on the frame the axis crosses the threshold upward: previous 0.25 and
				// current 0.35 is true, while 0.35 on both frames is false.
				if(currentState.rAxis1.x >= TRIGGER_ENGAGED_PERCENTAGE && previousState.rAxis1.x < TRIGGER_ENGAGED_PERCENTAGE)
					return true;
				else
					return false;
			}
			else
			{
				return GetButtonDownInternal(ButtonMask(button));
			}
        }

        //-------------------------------------------------
        bool GetButtonUpInternal(ControllerButton button)
        {
        	button = RemapCustomControllerButton (button);

        	if(button == ControllerButton.Trigger)
			{
				// Up is the mirror crossing: previous 0.4 and current 0.2 is true.
				if(currentState.rAxis1.x < TRIGGER_ENGAGED_PERCENTAGE && previousState.rAxis1.x >= TRIGGER_ENGAGED_PERCENTAGE)
					return true;
				else
					return false;
			}
			else
			{
				return GetButtonUpInternal(ButtonMask(button));
			}
        }

        //-------------------------------------------------
        bool GetButtonDownInternal(ulong mask)
        {
            // A mask with several bits counts as pressed if any one of its bits is set.
            bool pressed = ((currentState.ulButtonPressed & mask) != 0);
            bool lastFrameNotPressed = ((previousState.ulButtonPressed & mask) == 0);

            return pressed && lastFrameNotPressed;
        }

        //-------------------------------------------------
        bool GetButtonInternal(ulong mask)
        {
            return (currentState.ulButtonPressed & mask) != 0;
        }

        //-------------------------------------------------
        bool GetButtonUpInternal(ulong mask)
        {
            bool lastFramePressed = ((previousState.ulButtonPressed & mask) != 0);
            bool notPressed = ((currentState.ulButtonPressed & mask) == 0);

            return lastFramePressed && notPressed;
        }

        //-------------------------------------------------
        bool GetButtonTouchInternal(ControllerButton button)
        {
            return GetButtonTouchInternal(ButtonMask(button));
        }

        //-------------------------------------------------
        bool GetButtonTouchDownInternal(ControllerButton button)
        {
            return GetButtonTouchDownInternal(ButtonMask(button));
        }

        //-------------------------------------------------
        bool GetButtonTouchUpInternal(ControllerButton button)
        {
            return GetButtonTouchUpInternal(ButtonMask(button));
        }


        //-------------------------------------------------
        bool GetButtonTouchDownInternal(ulong mask)
        {
            // Touch edges read ulButtonTouched instead of ulButtonPressed but follow the same
            // previous-versus-current rule.
            bool touched = ((currentState.ulButtonTouched & mask) != 0);
            bool lastFrameNotTouched = ((previousState.ulButtonTouched & mask) == 0);

            return touched && lastFrameNotTouched;
        }

        //-------------------------------------------------
        bool GetButtonTouchInternal(ulong mask)
        {
            return (currentState.ulButtonTouched & mask) != 0;
        }

        //-------------------------------------------------
        bool GetButtonTouchUpInternal(ulong mask)
        {
            bool lastFrameTouched = ((previousState.ulButtonTouched & mask) != 0);
            bool notTouched = ((currentState.ulButtonTouched & mask) == 0);

            return lastFrameTouched && notTouched;
        }

        // Map a ControllerButton to the mask of the corresponding SteamVR_Controller button
		//-------------------------------------------------
		ulong ButtonMask(ControllerButton button)
		{
            // Platform type is tested here, while remapping tests hardware type, so the two checks
            // are independent of each other.
            bool isOculus = (VRPlatform.GetCurrVRPlatformType() == VRPlatformTypes.Oculus);

            switch (button)
            {
                // On Oculus the mask for Trigger is the grip bit. Press queries never reach this
                // case because they read the trigger axis, but touch queries do.
                case ControllerButton.Trigger: return isOculus ? (ulong)SteamVR_Controller.ButtonMask.Grip : (ulong)SteamVR_Controller.ButtonMask.Trigger;
                case ControllerButton.Grip: return (ulong)SteamVR_Controller.ButtonMask.Grip;
                case ControllerButton.MouseClick: return (ulong)SteamVR_Controller.ButtonMask.Trigger;
                case ControllerButton.Trackpad: return isOculus ? (1ul << (int)EVRButtonId.k_EButton_A) : (ulong)SteamVR_Controller.ButtonMask.Touchpad;
                case ControllerButton.Menu: return (ulong)SteamVR_Controller.ButtonMask.ApplicationMenu;
                // X shares the A mask, and Y and B share the application-menu mask, so each pair
                // reports the same bit.
                case ControllerButton.AButton: return (1ul << (int)EVRButtonId.k_EButton_A);
                case ControllerButton.XButton: return (1ul << (int)EVRButtonId.k_EButton_A);
                case ControllerButton.YButton: return (ulong)SteamVR_Controller.ButtonMask.ApplicationMenu;
                case ControllerButton.BButton: return (ulong)SteamVR_Controller.ButtonMask.ApplicationMenu;
                case ControllerButton.Joystick: return JOYSTICK_BUTTON_MASK;
            }

			Debug.LogWarning("Unable to find button mask for:" + button);
			// Mask 0 makes every held, down, up and touch query false for that button.
			return 0;
		}

        //-------------------------------------------------
        public override void ClearHaptics()
        {
        }

        protected override float GetButtonDetailedRawControllerIsReady( ControllerButton controllerButton )
        {
            if (controllerButton == ControllerButton.Grip)
            {
                // Grip's raw value is analog axis 2's x; every other button logs and returns 0.
                return currentState.rAxis2.x;
            }

            Debug.Log("No raw value defined for " + controllerButton);
            return 0f;
        }

        public override bool IsControllerTracked()
        {
            if (deviceIndex != UnboundDeviceIndex)
            {
                // Only a bound controller can report untracked, through the device's outOfRange
                // flag; an unbound one reports tracked.
                SteamVR_Controller.Device device = SteamVR_Controller.Input((int)deviceIndex);

                if (device.outOfRange)
                    return false;

                return true;
            }

            return true;
        }
    }
}
