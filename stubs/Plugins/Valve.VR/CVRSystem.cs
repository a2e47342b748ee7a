// Stand-in for OpenVR's IVRSystem interface (CVRSystem); the runtime never hands one out, so its calls report no device.
namespace Valve.VR
{
    public class CVRSystem
    {
        internal CVRSystem()
        {
        }

        public bool GetControllerState(uint unControllerDeviceIndex, ref VRControllerState_t pControllerState)
        {
            pControllerState = new VRControllerState_t();
            return false;
        }

        public void TriggerHapticPulse(uint unControllerDeviceIndex, uint unAxisId, char usDurationMicroSec)
        {
        }

        public ETrackedDeviceClass GetTrackedDeviceClass(uint unDeviceIndex)
        {
            return ETrackedDeviceClass.Invalid;
        }

        public ETrackedControllerRole GetControllerRoleForTrackedDeviceIndex(uint unDeviceIndex)
        {
            return ETrackedControllerRole.Invalid;
        }
    }
}
