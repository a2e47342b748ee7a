/*
 * Lets the head and hands be posed by code for debugging. The head pose is kept in world space,
 * and each hand's pose is kept relative to the HMD camera of LanlaLinStorage.Instance's input
 * controller. The move and rotate methods change these stored values, and ApplyAll or
 * ApplyHandsLocalOrientations copies them back onto the transforms. The hand arrays are sized and
 * filled by RefreshLocalOrientations and indexed by the controller's hand index, so hand indices
 * must stay within the count taken at the last refresh. PerformOnHands runs a callback on one hand
 * or on all of them.
 */
using UnityEngine;

namespace LanlaLin
{
    public class DebugHeadAndHands
    {
        #region Prefs Keys
        private const string CameraPositionXPrefsKey = "LanlaLin.Debug.CameraPositionX";
        private const string CameraPositionYPrefsKey = "LanlaLin.Debug.CameraPositionY";
        private const string CameraPositionZPrefsKey = "LanlaLin.Debug.CameraPositionZ";
        private const string CameraRotationXPrefsKey = "LanlaLin.Debug.CameraRotationX";
        private const string CameraRotationYPrefsKey = "LanlaLin.Debug.CameraRotationY";
        private const string CameraRotationZPrefsKey = "LanlaLin.Debug.CameraRotationZ";
        private const string HandPositionXPrefsKey = "LanlaLin.Debug.HandPositionX";
        private const string HandPositionYPrefsKey = "LanlaLin.Debug.HandPositionY";
        private const string HandPositionZPrefsKey = "LanlaLin.Debug.HandPositionZ";
        private const string HandRotationXPrefsKey = "LanlaLin.Debug.HandRotationX";
        private const string HandRotationYPrefsKey = "LanlaLin.Debug.HandRotationY";
        private const string HandRotationZPrefsKey = "LanlaLin.Debug.HandRotationZ";
        #endregion

        #region Constants
        /// <summary>
        /// PerformOnHands treats AllHands (-1) as "every hand"; FirstHand and SecondHand are direct
        /// indices into Hands.
        /// </summary>
        public const int AllHands = -1;
        public const int FirstHand = 0;
        public const int SecondHand = 1;
        #endregion

        #region Public Variables
        /// <summary>
        /// World-space head pose, read by ApplyAll; RotateCamera and MoveCameraLocally write it
        /// back from the camera transform.
        /// </summary>
        public Vector3 HeadPosition;
        public Quaternion HeadRotation;
        /// <summary>
        /// One entry per hand: the position is in the camera's local space (the camera's scale
        /// included), and the rotation is relative to the camera's rotation.
        /// </summary>
        public Vector3[] LocalHandPositions;
        public Quaternion[] LocalHandRotations;
        #endregion

        #region Class Setup
        /// <summary>
        /// Reads LanlaLinStorage.Instance at once, so the input controller and its hands must
        /// already exist.
        /// </summary>
        public DebugHeadAndHands ()
        {
            // Fills the hand arrays from the current pose, which is why the storage and its hands
            // must exist before construction.
            RefreshLocalOrientations ();
        }
        #endregion

        //--------------------------------------------------------------------
        // Public methods
        //--------------------------------------------------------------------

        #region Refresh and Apply
        public void RefreshLocalOrientations ()
        {
            var inputController = LanlaLinStorage.Instance.MasterHMDAndInputController;
            var hmdTransform = inputController.HMDCamera.transform;

            // Both arrays are reallocated on each call, so any earlier edits to local hand poses
            // are replaced by the live transforms.
            var count = inputController.Hands.Count;
            LocalHandPositions = new Vector3 [count];
            LocalHandRotations = new Quaternion [count];

            for (var i = 0; i < count; i++)
            {
                var hand = inputController.Hands [i];
                var handTransform = hand.transform;

                // Example: with an unscaled, unrotated camera at (0,1.5,0) and a hand at
                // (0.2,1.3,0.5), the stored local position is (0.2,-0.2,0.5).
                LocalHandPositions [i] = hmdTransform.worldToLocalMatrix.MultiplyPoint (handTransform.position);
                // Inverse(camera) * hand gives the hand rotation in the camera frame;
                // ApplyHandsLocalOrientations undoes it with camera * local.
                LocalHandRotations [i] = Quaternion.Inverse (hmdTransform.rotation) * handTransform.rotation;
            }
        }

        public void ApplyAll ()
        {
            var hmdTransform = LanlaLinStorage.Instance.MasterHMDAndInputController.HMDCamera.transform;
            // Assigns the world pose directly, overriding whatever the camera's parent would give.
            hmdTransform.position = HeadPosition;
            hmdTransform.rotation = HeadRotation;
            ApplyHandsLocalOrientations ();
        }

        public void ApplyHandsLocalOrientations ()
        {
            var hmdTransform = LanlaLinStorage.Instance.MasterHMDAndInputController.HMDCamera.transform;
            // HeadOrigin is used below as the reference frame that each hand's own Origin is
            // matched against.
            var hmdOrigin = LanlaLinStorage.Instance.MasterHMDAndInputController.HeadOrigin;

            PerformOnHands (AllHands, (int index, HandController hand) =>
            {
                var handTransform = hand.transform;

                // Takes the stored local point to world space through the camera, then expresses
                // it in HeadOrigin's space, then maps it out through the hand's Origin, so the
                // hand sits relative to its Origin as the point sits relative to HeadOrigin.
                var localHandPosition = hmdTransform.TransformPoint (LocalHandPositions [index]);
                var localHandOrigin = hmdOrigin.worldToLocalMatrix.MultiplyPoint (localHandPosition);
                handTransform.position = hand.Origin.TransformPoint (localHandOrigin);
                handTransform.rotation = hmdTransform.rotation * LocalHandRotations [index];

                // Translate uses the hand's own axes by default: a left hand moves 0.03 along its
                // -x and a right hand along its +x, with both also moving 0.03 along y and z. The
                // position is rebuilt from stored values first, so repeated calls do not add up.
                var direction = hand.Handedness == LanlaLin.Handedness.Left ? -1f : 1f;
                handTransform.Translate (direction * 0.03f, 0.03f, 0.03f);
            });
        }

        /// <summary>
        /// Only flips the debug controller's flag; that controller reports the grab Down or Up
        /// state after its next Update.
        /// </summary>
        public void ToggleGrab (int handIndex)
        {
            PerformOnHands (handIndex, (int index, HandController hand) =>
            {
                var trackedController = hand.GetDebugTrackedController ();
                trackedController.isGrabbing = !trackedController.isGrabbing;
            });
        }
        #endregion

        #region Transform Manipulation
        public void RotateCamera (Vector3 euler)
        {
            var hmdTransform = LanlaLinStorage.Instance.MasterHMDAndInputController.HMDCamera.transform;
            // Adds in Euler space, then reads the resulting quaternion back so that ApplyAll
            // restores this rotation.
            hmdTransform.eulerAngles += euler;
            HeadRotation = hmdTransform.rotation;
        }

        public void MoveCameraLocally (Vector3 delta)
        {
            var hmdTransform = LanlaLinStorage.Instance.MasterHMDAndInputController.HMDCamera.transform;
            // X and z follow the camera's right and forward vectors (so a pitched camera moves
            // forward and down on z), while y always follows world up.
            var velocity = delta.x * hmdTransform.right + delta.y * Vector3.up + delta.z * hmdTransform.forward;
            hmdTransform.position += velocity;
            // Keeps the stored head position in step so that a later ApplyAll does not undo the
            // move.
            HeadPosition = hmdTransform.position;
        }

        public void MoveHandsRelativeToCamera (Vector3 delta, int handIndex)
        {
            var hmdTransform = LanlaLinStorage.Instance.MasterHMDAndInputController.HMDCamera.transform;
            // These are the camera's own axes in its local space; with unit scale they are exactly
            // (0,0,1), (1,0,0) and (0,1,0), so localDelta equals delta.
            var forward = hmdTransform.worldToLocalMatrix.MultiplyVector (hmdTransform.forward);
            var right = hmdTransform.worldToLocalMatrix.MultiplyVector (hmdTransform.right);
            var up = hmdTransform.worldToLocalMatrix.MultiplyVector (hmdTransform.up);

            PerformOnHands (handIndex, (int index, HandController hand) =>
            {
                var localDelta = delta.x * right + delta.y * up + delta.z * forward;
                // Only the stored offsets change; the hands move when ApplyHandsLocalOrientations
                // runs.
                LocalHandPositions [index] += localDelta;
            });
        }

        public void RotateHandsRelativeToCamera (Vector3 euler, int handIndex)
        {
            PerformOnHands (handIndex, (int index, HandController hand) =>
            {
                // Pre-multiplying applies the turn around the camera-frame axes rather than the
                // hand's own axes.
                LocalHandRotations [index] = Quaternion.Euler (euler) * LocalHandRotations [index];
            });
        }

        /// <summary>
        /// The arrays are indexed directly, so AllHands (-1) or an index at or beyond the hand
        /// count throws IndexOutOfRangeException here.
        /// </summary>
        public void SetHandLocalOrientation (Vector3 position, Vector3 euler, int handIndex)
        {
            LocalHandPositions [handIndex] = position;
            LocalHandRotations [handIndex] = Quaternion.Euler (euler);
        }
        #endregion

        #region Reset Helpers
        public void SaveCurrentCameraOrientation ()
        {
        }

        public void ResetCameraOrientation ()
        {
            // The camera is reset to 1.5 units above its parent with no rotation. HeadPosition and
            // HeadRotation are left as they were, so a later ApplyAll restores the previous stored
            // pose.
            var position = new Vector3 (0f, 1.5f, 0f);
            var euler = Vector3.zero;

            var transform = LanlaLinStorage.Instance.MasterHMDAndInputController.HMDCamera.transform;
            transform.localPosition = position;
            transform.localRotation = Quaternion.Euler (euler);
        }

        public void SaveCurrentHandsOrientation ()
        {
        }

        public void ResetHandsOrientation ()
        {
            PerformOnHands (AllHands, (int index, HandController hand) =>
            {
                // Left hands go 0.17 to the camera's left and all others 0.17 to its right; every
                // hand is placed 0.13 below and 0.47 ahead, in camera-local units.
                var xOffset = hand.Handedness == Handedness.Left ? -0.17f : 0.17f;
                var position = new Vector3 (xOffset, -0.13f, 0.47f);
                var euler = Vector3.zero;

                LocalHandPositions [index] = position;
                LocalHandRotations [index] = Quaternion.Euler (euler);
            });

            // Unlike the move and rotate methods, the reset takes effect at once.
            ApplyHandsLocalOrientations();
        }
        #endregion

        //--------------------------------------------------------------------
        // Private methods
        //--------------------------------------------------------------------

        #region Utilities
        void PerformOnHands (int handIndex, System.Action <int, HandController> action)
        {
            // When LanlaLinStorage.no_instantiate_instance is null, the method returns without
            // calling the action or reading Instance.
            if (LanlaLinStorage.no_instantiate_instance == null) return;

            var inputController = LanlaLinStorage.Instance.MasterHMDAndInputController;

            // Example: AllHands with two hands runs indices 0 and 1; handIndex 1 runs only index
            // 1. An index at or beyond Hands.Count throws when the list is indexed.
            var start = handIndex == AllHands ? FirstHand : handIndex;
            var end = handIndex == AllHands ? inputController.Hands.Count : start + 1;

            for (var i = start; i < end; i++)
            {
                action.Invoke (i, inputController.Hands [i]);
            }
        }

        public static void ClearSavedHeadAndHands ()
        {
        }
        #endregion

    }
}
