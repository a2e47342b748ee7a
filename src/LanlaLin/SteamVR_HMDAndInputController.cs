using UnityEngine;
using Valve.VR;

namespace LanlaLin
{
    /// <summary>
    /// Binds HandControllers to SteamVR device indices as controllers connect and disconnect. It
    /// sets left or right from the controller role that the runtime reports.
    /// </summary>
    public class SteamVR_HMDAndInputController : MasterHMDAndInputController
    {
        [SerializeField]
        protected GameObject controllerPrefabOld; // for previous SteamVR controllers

        /// <summary>
        /// Update keeps retrying until every bound hand has a valid pose and a role. The flag is
        /// cleared again when input focus returns.
        /// </summary>
        bool isHandednessCheckComplete = false;

        // -------------------------------------------
        // Awake
        // -------------------------------------------
        public override void Awake()
        {
            base.Awake();
        }

        // -------------------------------------------
        // Update
        // -------------------------------------------
        public override void Update()
        {
            base.Update();

            // update the hands handedness until we know it for sure
            if (!isHandednessCheckComplete)
                UpdateHandednessOfBoundHands();
        }


        void OnEnable()
        {
            SteamVR_Utils.Event.Listen("device_connected", OnDeviceConnectionChanged);
            SteamVR_Utils.Event.Listen("input_focus", OnInputFocusChange);
        }

        void OnDisable()
        {
            SteamVR_Utils.Event.Remove("device_connected", OnDeviceConnectionChanged);
            SteamVR_Utils.Event.Remove("input_focus", OnInputFocusChange);
        }

        void OnInputFocusChange(params object[] args)
        {
            // args[0] is the focus flag. Losing focus pauses the game at end of frame. Regaining
            // it makes handedness be worked out again.
            var hasFocus = (bool)args[0];

            if (hasFocus)
            {
                isHandednessCheckComplete = false;
            }

            PauseGameAtEndOfFrame(!hasFocus);
        }

        void OnDeviceConnectionChanged(params object[] args)
        {
            var index = (int)args[0];
            var connected = (bool)args[1];
            var system = SteamVR.instance;

            // Only controllers are bound. Every other device class is ignored for both connect and
            // disconnect.
            if (system.hmd.GetTrackedDeviceClass((uint)index) != ETrackedDeviceClass.Controller)
            {
                // device is not a controller
                return;
            }

            if (connected)
            {
                // check for existing bound hand
                var hand = GetFirstUnboundHandForDeviceIndex(index);
                if (hand != null)
                {
                    BindHandToDeviceIndex(hand, index);
                }
            }
            else
            {
                // controller disconnected, check if we have it bound to a hand
                var hand = GetHandBoundToDeviceIndex(index);
                if (hand != null)
                {
                    UnbindHandFromDeviceIndex(hand, index);
                }
            }
        }

        HandController GetHandBoundToDeviceIndex(int index)
        {
            for (int i = 0, n = Hands.Count; i < n; i++)
            {
                // Every hand must hold a SteamVR_TrackedInputController, or this cast throws.
                SteamVR_TrackedInputController controller = (SteamVR_TrackedInputController)Hands[i].GetHardwareTrackedController();
                if (controller.DeviceIndex == index)
                    return Hands[i];
            }

            return null;
        }

        HandController GetFirstUnboundHandForDeviceIndex(int index)
        {
            // check if index is already bound
            if (GetHandBoundToDeviceIndex(index) != null)
                return null;

            // return first unbound hand
            for (int i = 0, n = Hands.Count; i < n; i++)
            {
                SteamVR_TrackedInputController controller = (SteamVR_TrackedInputController)Hands[i].GetHardwareTrackedController();
                if (controller.DeviceIndex == SteamVR_TrackedInputController.UnboundDeviceIndex)
                    return Hands[i];
            }

            return null;
        }

        void BindHandToDeviceIndex(HandController hand, int index)
        {
            // enable until we know whether the hand is left or right
            if (!DebugModeEnabled)
                hand.gameObject.SetActive(true);

            // set to zero out values until the controller connects
            hand.transform.localPosition = Vector3.zero;
            hand.transform.localRotation = Quaternion.identity;

            SteamVR_TrackedInputController controller = (SteamVR_TrackedInputController)hand.GetHardwareTrackedController();
            controller.BindToDevice((uint)index);

            // update the handedness now that we have a new bound hand which might 
            // be in a different position than previous frame
            UpdateHandednessOfBoundHands();
        }

        void UnbindHandFromDeviceIndex(HandController hand, int index)
        {
            SteamVR_TrackedInputController controller = (SteamVR_TrackedInputController)hand.GetHardwareTrackedController();
            controller.UnbindFromDevice();

            // update the handedness when we unbind a hand
            UpdateHandednessOfBoundHands();

			if (!DebugModeEnabled)
                hand.gameObject.SetActive(false);
        }

        void UpdateHandednessOfBoundHands()
        {
            for (int i = 0, n = Hands.Count; i < n; i++)
            {
                var hand = Hands[i];

                SteamVR_TrackedInputController controller = (SteamVR_TrackedInputController)hand.GetHardwareTrackedController();
                if (controller.IsDeviceFound)
                {
                    // Stop with the flag false so Update tries again next frame. Hands earlier in
                    // the list keep the handedness set in this pass.
                    if (!controller.TrackedObj.isValid)
                    {
                        // don't assume hand handedness until we have a valid tracked object
                        isHandednessCheckComplete = false;
                        return;
                    }

                    var currDeviceRole = OpenVR.System.GetControllerRoleForTrackedDeviceIndex(controller.DeviceIndex);
                    bool currDeviceIsRight = false;
                    // Any role other than Invalid or LeftHand is treated as right.
                    if (currDeviceRole == ETrackedControllerRole.Invalid)
                    {
                        // device role not assigned yet, so we can't set the handedness
                        isHandednessCheckComplete = false;
                        return;
                    }
                    else if (currDeviceRole == ETrackedControllerRole.LeftHand)
                    {
                        currDeviceIsRight = false;
                    }
                    else
                    {
                        currDeviceIsRight = true;
                    }

                    hand.SetHandedness(currDeviceIsRight ? Handedness.Right : Handedness.Left);
                }
            }

            // This is reached only when every found device had a valid pose and an assigned role.
            isHandednessCheckComplete = true;
        }

        // -------------------------------------------
        // EnableTracking
        // -------------------------------------------
        protected override void EnableTracking()
        {
            base.EnableTracking();

            // grab all of the Tracked Objects because deactivating and activating the 
            // masterHMDInputController will stop the ircdevice updates.
            SteamVR_TrackedObject[] trackedObjChildren = GetComponentsInChildren<SteamVR_TrackedObject>();
            for (int i = 0, n = trackedObjChildren.Length; i < n; i++)
            {
                trackedObjChildren[i].enabled = true;
            }
        }

        // -------------------------------------------
        // DisableTracking
        // -------------------------------------------
        protected override void DisableTracking()
        {
            base.DisableTracking();

            // grab all of the Tracked Objects because deactivating and activating the 
            // masterHMDInputController will stop the ircdevice updates.
            SteamVR_TrackedObject[] trackedObjChildren = GetComponentsInChildren<SteamVR_TrackedObject>();
            for (int i = 0, n = trackedObjChildren.Length; i < n; i++)
            {
                trackedObjChildren[i].enabled = false;
            }
        }
    }
}
