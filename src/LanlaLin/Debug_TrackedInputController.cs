using UnityEngine;

namespace LanlaLin
{
    /// <summary>
    /// Tracked controller driven by the isGrabbing flag instead of hardware. Only GrabCustom ever
    /// reports a pressed state.
    /// </summary>
    public class Debug_TrackedInputController : TrackedController
    {
		#region Variables
        /// <summary>
        /// Not serialized, so it starts false and is never saved with the scene.
        /// </summary>
        [System.NonSerialized]
        public bool isGrabbing;
        private bool currentIsGrabbing = false;
        private bool previousIsGrabbing = false;


        #endregion


        #region Setup

        private void Start()
        {
            //This controller is always ready.
            isControllerReady = true;
        }

        private void Update()
        {
            //Cycle grab states before setting the isGrabbing var.
            previousIsGrabbing = currentIsGrabbing;
            // The flag is sampled once per frame, so Down and Up each hold for exactly one frame
            // after a flip, however often they are queried.
            currentIsGrabbing = isGrabbing;
        }

        #endregion


        #region Public

        /// <summary>
        /// Haptics do nothing and the trackpad always reads as centered.
        /// </summary>
        public override void TriggerHapticPulse(float usDurationMicroSec) {}
        public override Vector2 GetTrackPadPos()
        {
            return Vector2.zero;
        }

        /// <summary>
        /// Matches the debug settings input flags to the TrackedController button state API.
        /// </summary>
        protected override bool GetButtonDetailedControllerIsReady(ControllerButton controllerButton, ButtonStates state, bool isTouch)
        {
            bool res = false;


            if (controllerButton == ControllerButton.GrabCustom)
            {

                if (state == ButtonStates.Current)
                {
                    res = currentIsGrabbing;
                }

                if (state == ButtonStates.Down)
                {
                    // For example, toggled on before frame N: Down is true only in frame N, while
                    // Current stays true.
                    res = currentIsGrabbing && !previousIsGrabbing;
                }

                if (state == ButtonStates.Up)
                {
                    res = !currentIsGrabbing && previousIsGrabbing;
                }
            }
            
            return res;
        }

		public override void ClearHaptics() {}
		#endregion
    }
}
