using System;
using UnityEngine;
using UnityEngine.Events;

namespace LanlaLin
{
    /// <summary>
    /// Base for a tracked hand controller. Subclasses must override GetTrackPadPos,
    /// TriggerHapticPulse, ClearHaptics and the two *ControllerIsReady methods, because the base
    /// versions throw.
    /// </summary>
    public class TrackedController : MonoBehaviour
    {
        public enum ControllerButton
        {
            None,
            Trigger,
            Grip,
            Trackpad,
            Joystick,
            AButton,
            BButton,
            XButton,
            YButton,
            GrabCustom,
            InteractCustom,
            Menu,
            MouseClick,
        }

        protected enum ButtonStates
        {
            Current,
            Up,
            Down
        }

        [SerializeField] private HapticsController hapticsController = null;

        /// <summary>
        /// Stays false unless a subclass sets it. While false, every button query returns false or
        /// 0 and never reaches the throwing base methods.
        /// </summary>
        protected bool isControllerReady = false;

        private void Awake()
        {
            // A HapticsController must be assigned or sit on the same GameObject; otherwise the
            // Init call below throws.
            if (hapticsController == null)
            {
                hapticsController = GetComponent<HapticsController>();
            }
            hapticsController.Init(this);
        }

        private void OnEnable()
        {
            // Awake runs before the first OnEnable, so Init runs twice on the first enable and
            // once more on every later re-enable.
            hapticsController.Init(this);
            // EnableTracking and DisableTracking are empty hooks for subclasses, tied to the
            // component's enable state.
            EnableTracking();
        }

        private void OnDisable()
        {
            DisableTracking();
        }

        public virtual bool IsControllerReady()
        {
            return isControllerReady;
        }

        public virtual void EnableTracking()
        {

        }

        public virtual void DisableTracking()
        {

        }

        public virtual Vector2 GetTrackPadPos()
        {
            throw new NotImplementedException();
        }

        public Vector2 GetTrackPadPosPercentage()
        {
            var pos = GetTrackPadPos();
            // Divides by 32767. A raw 16384 gives about 0.5 and a raw 32767 gives 1, so the
            // override must return values in short range.
            pos.x = pos.x / short.MaxValue; // XInput max range is based on short datatypes
            pos.y = pos.y / short.MaxValue; // XInput max range is based on short datatypes
            return pos;
        }

        /// <summary>
        /// Returns rotation in degrees from 0 to 359.99. You can then convert this back to radians with Mathf.Deg2Rad.
        /// </summary>
        public float GetTrackPadAngleFromCenter()
        {
            Vector2 vec = GetTrackPadPos();
            // Atan2 yields -180..180 degrees; adding 360 and taking the remainder maps this to
            // 0..360. Example: (0, -1) gives -90 + 360 = 270. (0, 0) gives 0.
            float angle = (Mathf.Rad2Deg * Mathf.Atan2(vec.y, vec.x) + 360f) % 360;
            return angle;
        }

        public virtual void TriggerHapticPulse(float usDurationMicroSec)
        {
            throw new NotImplementedException();
        }

        public virtual void ClearHaptics()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A raw float value of the -1 to 1 readings from the HMD.
        /// </summary>
        public float GetButtonRaw(ControllerButton handControllerButton)
        {
            return GetButtonDetailedRaw(handControllerButton);
        }

        /// <summary>
        /// Up means the button was just released. During the same frame it was released, it will "return" true.
        /// </summary>
        public bool GetButtonUp(ControllerButton handControllerButton)
        {
            return GetButtonDetailed(handControllerButton, ButtonStates.Up, false);
        }

        /// <summary>
        /// This is only really used on the master controller, since it will 
        /// technically always "ready" even if the hand isn't tracking.
        /// </summary>
        public virtual bool IsControllerTracked()
        {
            // Subclasses that can lose hand tracking override this; the default always reports
            // tracked.
            return true;
        }

        /// <summary>
        /// Down means the button was just pressed. During the same frame it was pressed, it will "return" true.
        /// </summary>
        public bool GetButtonDown(ControllerButton handControllerButton)
        {
            return GetButtonDetailed(handControllerButton, ButtonStates.Down, false);
        }

        /// <summary>
        /// During the frame after this is pressed, it will "return" true. It will continue returning true
        /// until GetButtonUp is called.
        /// </summary>
        public bool GetButton(ControllerButton handControllerButton)
        {
            return GetButtonDetailed(handControllerButton, ButtonStates.Current, false);
        }

        /// <summary>
        /// This is usually used on touch-sensitive buttons, like the trackpad. It will return true on the frame
        /// the trackpad is *no longer* being touched.
        /// </summary>
        public bool GetButtonTouchUp(ControllerButton handControllerButton)
        {
            return GetButtonDetailed(handControllerButton, ButtonStates.Up, true);
        }

        /// <summary>
        /// This is usually used on touch-sensitive buttons, like the trackpad. It will return true on the frame
        /// the trackpad is put into a touch-sensitive state (i.e. someone puts their finger on). SEE: GetButtonDown.
        /// </summary>
        public bool GetButtonTouchDown(ControllerButton handControllerButton)
        {
            return GetButtonDetailed(handControllerButton, ButtonStates.Down, true);
        }

        /// <summary>
        /// Specifically for touch stuffs. SEE: GetButton;
        /// </summary>
        public bool GetButtonTouch(ControllerButton handControllerButton)
        {
            return GetButtonDetailed(handControllerButton, ButtonStates.Current, true);
        }

        private bool GetButtonDetailed(ControllerButton controllerButton, ButtonStates state, bool isTouch)
        {
            if (IsControllerReady())
            {
                return GetButtonDetailedControllerIsReady(controllerButton, state, isTouch);
            }

            return false;
        }

        protected virtual bool GetButtonDetailedControllerIsReady(ControllerButton controllerButton, ButtonStates state, bool isTouch)
        {
            throw new NotImplementedException();
        }

        private float GetButtonDetailedRaw(ControllerButton controllerButton)
        {
            if (IsControllerReady())
            {
                return GetButtonDetailedRawControllerIsReady(controllerButton);
            }

            return 0;
        }

        protected virtual float GetButtonDetailedRawControllerIsReady(ControllerButton controllerButton)
        {
            throw new NotImplementedException();
        }
    }
}
