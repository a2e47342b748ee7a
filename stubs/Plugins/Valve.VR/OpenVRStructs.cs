// Stand-in for OpenVR's plain data structs: controller state, matrices, overlay texture and bounds.
using System;

namespace Valve.VR
{
    public struct VRControllerAxis_t
    {
        public float x;
        public float y;
    }

    public struct VRControllerState_t
    {
        public uint unPacketNum;
        public ulong ulButtonPressed;
        public ulong ulButtonTouched;
        public VRControllerAxis_t rAxis0;
        public VRControllerAxis_t rAxis1;
        public VRControllerAxis_t rAxis2;
        public VRControllerAxis_t rAxis3;
        public VRControllerAxis_t rAxis4;
    }

    public struct HmdMatrix34_t
    {
        public float m0, m1, m2, m3;
        public float m4, m5, m6, m7;
        public float m8, m9, m10, m11;
    }

    public struct HmdMatrix44_t
    {
        public float m0, m1, m2, m3;
        public float m4, m5, m6, m7;
        public float m8, m9, m10, m11;
        public float m12, m13, m14, m15;
    }

    public struct Texture_t
    {
        public IntPtr handle;
        public EGraphicsAPIConvention eType;
        public EColorSpace eColorSpace;
    }

    public struct VRTextureBounds_t
    {
        public float uMin;
        public float vMin;
        public float uMax;
        public float vMax;
    }
}
