/*
 * A data-only asset: Unity serializes each public field, and the inline values are defaults that
 * apply only until the asset is saved with other values. The Header and Space attributes only
 * group the fields in the Inspector; they change no behaviour. Nothing shown here reads these
 * values.
 */
using UnityEngine;

namespace LanlaLin
{
    /// <summary>
    /// Asset holding debug options and key bindings, created from the LanlaLin menu. Each asset can
    /// be edited in the Inspector.
    /// </summary>
    [CreateAssetMenu(menuName = "LanlaLin/DebugSettings")]
    public class DebugSettings : ScriptableObject
    {
        #region Unordered Settings
        /// <summary>
        /// Both flags default to false.
        /// </summary>
        public bool autoDisplayErrorsInVR;
        public bool autoSaveHeadAndHandsOnExit;
        #endregion

        #region Movement Settings
        /// <summary>
        /// Defaults for a new asset; values saved in an existing asset take precedence over these
        /// initializers.
        /// </summary>
        public float walkSpeed = 2f;
        public float runSpeed = 4f;
        public float handSpeed = 2f;
        #endregion

        #region Input
        [Header ("General Input")]
        public KeyCode toggleDebugModeKey = KeyCode.Tab;
        public KeyCode toggleConsoleKey = KeyCode.C;
        public KeyCode toggleProfilerKey = KeyCode.P;
        [Space]
        public KeyCode cameraModeKey = KeyCode.Alpha1;
        public KeyCode hand1ModeKey = KeyCode.Alpha2;
        public KeyCode hand2ModeKey = KeyCode.Alpha3;
        public KeyCode bothHandsModeKey = KeyCode.Alpha4;
        public KeyCode singleHandModeKey = KeyCode.Alpha5;

        [Space]
        public KeyCode resetHeadKey = KeyCode.Alpha7;
        public KeyCode saveHeadKey = KeyCode.Alpha8;
        public KeyCode resetHandsKey = KeyCode.Alpha9;
        public KeyCode saveHandsKey = KeyCode.Alpha0;

        [Space]
        public KeyCode moveLeftKey = KeyCode.A;
        public KeyCode moveRightKey = KeyCode.D;
        public KeyCode moveForwardKey = KeyCode.W;
        public KeyCode moveBackKey = KeyCode.S;
        public KeyCode moveUpKey = KeyCode.E;
        public KeyCode moveDownKey = KeyCode.Q;
        public KeyCode runModifierKey = KeyCode.LeftShift;
        public KeyCode grabKey = KeyCode.F;

        [Header ("Hand Modes Input")]
        public KeyCode handDepthModifierKey = KeyCode.Z;
        public KeyCode handRotationModifierKey = KeyCode.LeftControl;
        #endregion
    }
}
