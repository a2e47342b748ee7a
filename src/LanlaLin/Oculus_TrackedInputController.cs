/*
 * Adapts the Oculus Touch controllers, through OVRInput, to the TrackedController interface. The
 * controller it queries is chosen from the paired HandController's handedness events, which set
 * controllerType for press, touch, haptic, thumbstick and tracking queries. Button queries are
 * split by state (Current, Down, Up) and by press versus capacitive touch, and each one translates
 * a ControllerButton into an OVRInput button or touch mask; analog queries map to one-dimensional
 * axes. Haptic requests are converted from a microsecond duration into a vibration amplitude.
 */
using UnityEngine;

namespace LanlaLin
{
    public class Oculus_TrackedInputController : TrackedController
    {
        /// <summary>
        /// For the Current state, the index trigger counts as pressed once its axis reaches 0.3, so
        /// 0.29 is released and 0.3 is pressed; Down and Up go through the button mask instead of
        /// this threshold.
        /// </summary>
        private const float TRIGGER_ENGAGED_PERCENTAGE = 0.3f;

        private const int TRIGGER_R_AXIS = 1;

        private const ulong A_OR_X_BUTTON_MASK = 1UL << 7;

        [SerializeField] private HandController handController;

        /// <summary>
        /// Set only by OnHandControllerHandednessChange, so it keeps its default until the first
        /// handedness event arrives.
        /// </summary>
        private OVRInput.Controller controllerType;

        private void Start()
        {
            // Readiness is set at Start without waiting on any device check.
            isControllerReady = true;
        }

        private void OnEnable()
        {
            // Paired with the unsubscribe in OnDisable, so a disabled controller stops reacting to
            // handedness changes.
            handController.OnHandednessChange += OnHandControllerHandednessChange;
        }

        private void OnDisable()
        {
            handController.OnHandednessChange -= OnHandControllerHandednessChange;
        }

        private void OnHandControllerHandednessChange(Handedness obj)
        {
            // The new controller is taken from the event argument, but the whole update is skipped
            // while the HandController itself still reports Unknown; a value other than Left or
            // Right logs an error and selects None.
            if (handController.Handedness != Handedness.Unknown)
            {
                if (obj == Handedness.Left)
                {
                    controllerType = OVRInput.Controller.LTouch;
                }
                else if (obj == Handedness.Right)
                {
                    controllerType = OVRInput.Controller.RTouch;
                }
                else
                {
                    Debug.LogError("This shouldn't happen! Handedness was set to None");
                    controllerType = OVRInput.Controller.None;
                }

            }
        }

        // Pass in duration in microseconds, should be >0 if you want to vibrate.
        public override void TriggerHapticPulse(float usDurationMicroSec)
        {
            if (usDurationMicroSec > 0.0f)
            {
                // The duration in microseconds is scaled by a magic number
                // and then clamped to the allowable range.
                float magicDurationScalar = 5.0f;
                // Example: 400 microseconds gives 400/4000*5 = 0.5 amplitude, while 1000 gives
                // 1.25, which is clamped to 1. The frequency stays fixed at 0.48.
                float oculusPulseAmount = Mathf.Min((usDurationMicroSec/4000.0f)*magicDurationScalar, 1.0f);
                OVRInput.SetControllerVibration(0.48f, oculusPulseAmount, controllerType);
            }
        }

        /// <summary>
        /// Returns the primary thumbstick position of controllerType as the trackpad position.
        /// </summary>
        public override Vector2 GetTrackPadPos()
        {
            return OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick, controllerType);
        }

        /// <summary>
        /// Touch states read the capacitive sensors and the other states read presses. Any state
        /// other than Current, Up or Down logs an error and returns false.
        /// </summary>
        protected override bool GetButtonDetailedControllerIsReady(ControllerButton controllerButton, ButtonStates state, bool isTouch)
        {
            if (!isTouch)
            {
                if (state == ButtonStates.Current)
                {
                    return GetButtonInternal(controllerButton);
                }
                else if (state == ButtonStates.Up)
                {
                    return GetButtonUpInternal(controllerButton);
                }
                else if (state == ButtonStates.Down)
                {
                    return GetButtonDownInternal(controllerButton);
                }
                else
                {
                    Debug.LogError("Unsupported button state:" + state);
                    return false;
                }
            }
            else
            {
                if (state == ButtonStates.Current)
                {
                    return GetButtonTouchInternal(controllerButton);
                }
                else if (state == ButtonStates.Up)
                {
                    return GetButtonTouchUpInternal(controllerButton);
                }
                else if (state == ButtonStates.Down)
                {
                    return GetButtonTouchDownInternal(controllerButton);
                }
                else
                {
                    Debug.LogError("Unsupported button state:" + state);
                    return false;
                }
            }
        }

        /// <summary>
        /// Maps the custom grab and interact buttons onto Grip and Trigger. Only press queries call
        /// this; touch queries pass the button straight to ButtonMaskTouch.
        /// </summary>
        private ControllerButton RemapCustomControllerButton(ControllerButton button)
        {
            if (button == ControllerButton.GrabCustom)
            {
                return ControllerButton.Grip;
            }
            else if (button == ControllerButton.InteractCustom)
            {
                return ControllerButton.Trigger;
            }
            else
            {
                return button;
            }
        }

        private bool GetButtonInternal(ControllerButton button)
        {
            button = RemapCustomControllerButton(button);
            // The trigger is read from its analog axis against the engaged threshold rather than
            // through the button mask; other buttons are read as digital presses.
            if (button == ControllerButton.Trigger)
            {
                if (OVRInput.Get(OVRInput.Axis1D.PrimaryIndexTrigger, controllerType) >= TRIGGER_ENGAGED_PERCENTAGE)
                {
                    return true;
                }
                return false;
            }
            return OVRInput.Get(ButtonMask(button), controllerType);
        }

        private bool GetButtonDownInternal(ControllerButton button)
        {
            button = RemapCustomControllerButton(button);
            return OVRInput.GetDown(ButtonMask(button), controllerType);
        }

        private bool GetButtonUpInternal(ControllerButton button)
        {
            button = RemapCustomControllerButton(button);
            return OVRInput.GetUp(ButtonMask(button), controllerType);
        }

        private bool GetButtonTouchInternal(ControllerButton button)
        {
            return OVRInput.Get(ButtonMaskTouch(button), controllerType);
        }

        private bool GetButtonTouchDownInternal(ControllerButton button)
        {
            return OVRInput.GetDown(ButtonMaskTouch(button), controllerType);
        }

        private bool GetButtonTouchUpInternal(ControllerButton button)
        {
            return OVRInput.GetUp(ButtonMaskTouch(button), controllerType);
        }

        /// <summary>
        /// GrabCustom and InteractCustom also map directly here, so the result is the same with or
        /// without remapping. Trackpad and AButton share Button.One. Unlisted buttons log a warning
        /// and return Button.None.
        /// </summary>
        private OVRInput.Button ButtonMask(ControllerButton button)
        {
            switch (button)
            {
                case (ControllerButton.Trigger):
                    return OVRInput.Button.PrimaryIndexTrigger;
                case (ControllerButton.InteractCustom):
                    return OVRInput.Button.PrimaryIndexTrigger;
                case (ControllerButton.GrabCustom):
                    return OVRInput.Button.PrimaryHandTrigger;
                case (ControllerButton.Grip):
                    return OVRInput.Button.PrimaryHandTrigger;
                case (ControllerButton.MouseClick):
                    return OVRInput.Button.PrimaryIndexTrigger;
                case (ControllerButton.Trackpad):
                    return OVRInput.Button.One;
                case (ControllerButton.Menu):
                    return OVRInput.Button.Start;
                case (ControllerButton.AButton):
                    return OVRInput.Button.One;
                case (ControllerButton.BButton):
                    return OVRInput.Button.Two;
                case (ControllerButton.XButton):
                    return OVRInput.Button.Three;
                case (ControllerButton.YButton):
                    return OVRInput.Button.Four;
                case (ControllerButton.Joystick):
                    return OVRInput.Button.PrimaryThumbstick;
            }

            Debug.LogWarning("Unable to find button mask for:" + button);
            return OVRInput.Button.None;
        }

        /// <summary>
        /// Has no entries for Grip, Menu, GrabCustom or InteractCustom, so touch queries for them
        /// log a warning and use Touch.None.
        /// </summary>
        private OVRInput.Touch ButtonMaskTouch(ControllerButton button)
        {
            switch (button)
            {
                case (ControllerButton.Trigger):
                    return OVRInput.Touch.PrimaryIndexTrigger;
                case (ControllerButton.MouseClick):
                    return OVRInput.Touch.PrimaryIndexTrigger;
                case (ControllerButton.Trackpad):
                    return OVRInput.Touch.One;
                // Oculus buttons are A and B / X and Y
                case (ControllerButton.AButton):
                    return OVRInput.Touch.One;
                case (ControllerButton.BButton):
                    return OVRInput.Touch.Two;
                case (ControllerButton.XButton):
                    return OVRInput.Touch.Three;
                case (ControllerButton.YButton):
                    return OVRInput.Touch.Four;
                case (ControllerButton.Joystick):
                    return OVRInput.Touch.PrimaryThumbstick;
            }

            Debug.LogWarning("Unable to find button mask for:" + button);
            return OVRInput.Touch.None;
        }

        public override void ClearHaptics()
        {
            // Zero frequency and amplitude stop any vibration started by TriggerHapticPulse on the
            // current controller.
            OVRInput.SetControllerVibration(0.0f, 0.0f, controllerType);
        }

        /// <summary>
        /// Picks the controller from HandController.Handedness directly rather than from
        /// controllerType; Unknown handedness returns 0 without querying OVRInput.
        /// </summary>
        protected override float GetButtonDetailedRawControllerIsReady(ControllerButton controllerButton)
        {
            if (handController.Handedness == Handedness.Left)
            {
                return OVRInput.Get(ButtonToAxis1D(controllerButton), OVRInput.Controller.LTouch);
            }
            else if (handController.Handedness == Handedness.Right)
            {
                return OVRInput.Get(ButtonToAxis1D(controllerButton), OVRInput.Controller.RTouch);
            }
            return 0;
        }

        /// <summary>
        /// Only Trigger and Grip have axes, and custom buttons are not remapped here, so GrabCustom
        /// or InteractCustom log a warning and read Axis1D.None.
        /// </summary>
        private OVRInput.Axis1D ButtonToAxis1D(ControllerButton controllerButton)
        {
            switch (controllerButton)
            {
                case (ControllerButton.Trigger):
                    return OVRInput.Axis1D.PrimaryIndexTrigger;
                case (ControllerButton.Grip):
                    return OVRInput.Axis1D.PrimaryHandTrigger;
            }

            Debug.LogWarning("Unable to find Axis1D mask for:" + controllerButton);
            return OVRInput.Axis1D.None;
        }

        public override bool IsControllerTracked()
        {
            // Reports tracked only when both orientation and position are tracked; losing either
            // one returns false.
            if (OVRInput.GetControllerOrientationTracked(controllerType)
                && OVRInput.GetControllerPositionTracked(controllerType))        
            {
                return true;
            }
            return false;
        }
    }
}
