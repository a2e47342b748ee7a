using UnityEngine;
using UnityEngine.VR;
using Valve.VR;

namespace LanlaLin
{
    // Tells which VR runtime and headset the game runs on. Without a headset no runtime is loaded,
    // and both answers are None.
    public static class VRPlatform
    {
        public static VRPlatformTypes GetCurrVRPlatformType()
        {
            if (SteamVR.instance != null)
            {
                return VRPlatformTypes.SteamVR;
            }
            if (VRSettings.enabled && VRSettings.loadedDeviceName == "Oculus")
            {
                return VRPlatformTypes.Oculus;
            }
            return VRPlatformTypes.None;
        }

        // The Oculus runtime only drives a Rift. Under SteamVR the headset is taken as a
        // SteamVR-compatible one, since the runtime stand-in reports no model name to tell a Rift apart.
        public static VRPlatformHardwareType GetCurrVRPlatformHardwareType()
        {
            switch (GetCurrVRPlatformType())
            {
                case VRPlatformTypes.Oculus:
                    return VRPlatformHardwareType.OculusRift;
                case VRPlatformTypes.SteamVR:
                    return VRPlatformHardwareType.SteamVRCompatible;
            }
            return VRPlatformHardwareType.None;
        }

        // Room scale: the runtime reports a play area the player can walk in.
        public static bool IsRoomScale
        {
            get
            {
                VRPlatformTypes platform = GetCurrVRPlatformType();
                if (platform == VRPlatformTypes.SteamVR)
                {
                    float sizeX = 0f;
                    float sizeZ = 0f;
                    return OpenVR.Chaperone != null && OpenVR.Chaperone.GetPlayAreaSize(ref sizeX, ref sizeZ) && sizeX > 0f && sizeZ > 0f;
                }
                if (platform == VRPlatformTypes.Oculus)
                {
                    Vector3 size = OVRManager.boundary.GetDimensions(OVRBoundary.BoundaryType.PlayArea);
                    return size.x > 0f && size.z > 0f;
                }
                return false;
            }
        }
    }
}
