// Stand-in for the Oculus SDK's OVRInput: no headset or Touch controller is present, so nothing is pressed or tracked and vibration is dropped.
using UnityEngine;

public static class OVRInput
{
    [System.Flags]
    public enum Button
    {
        None = 0,
        One = 0x1,
        Two = 0x2,
        Three = 0x4,
        Four = 0x8,
        Start = 0x100,
        PrimaryIndexTrigger = 0x2000,
        PrimaryHandTrigger = 0x4000,
        PrimaryThumbstick = 0x8000,
        SecondaryThumbstick = 0x800000
    }

    [System.Flags]
    public enum Touch
    {
        None = 0,
        One = 0x1,
        Two = 0x2,
        Three = 0x4,
        Four = 0x8,
        PrimaryIndexTrigger = 0x2000,
        PrimaryThumbstick = 0x8000
    }

    [System.Flags]
    public enum Axis1D
    {
        None = 0,
        PrimaryIndexTrigger = 0x1,
        PrimaryHandTrigger = 0x4
    }

    [System.Flags]
    public enum Axis2D
    {
        None = 0,
        PrimaryThumbstick = 0x1
    }

    [System.Flags]
    public enum Controller
    {
        None = 0,
        LTouch = 0x1,
        RTouch = 0x2,
        Active = unchecked((int)0x80000000)
    }

    public static bool Get(Button virtualMask, Controller controllerMask = Controller.Active)
    {
        return false;
    }

    public static bool GetDown(Button virtualMask, Controller controllerMask = Controller.Active)
    {
        return false;
    }

    public static bool GetUp(Button virtualMask, Controller controllerMask = Controller.Active)
    {
        return false;
    }

    public static bool Get(Touch virtualMask, Controller controllerMask = Controller.Active)
    {
        return false;
    }

    public static bool GetDown(Touch virtualMask, Controller controllerMask = Controller.Active)
    {
        return false;
    }

    public static bool GetUp(Touch virtualMask, Controller controllerMask = Controller.Active)
    {
        return false;
    }

    public static float Get(Axis1D virtualMask, Controller controllerMask = Controller.Active)
    {
        return 0f;
    }

    public static Vector2 Get(Axis2D virtualMask, Controller controllerMask = Controller.Active)
    {
        return Vector2.zero;
    }

    public static void SetControllerVibration(float frequency, float amplitude, Controller controllerMask = Controller.Active)
    {
    }

    public static bool GetControllerPositionTracked(Controller controllerType)
    {
        return false;
    }

    public static bool GetControllerOrientationTracked(Controller controllerType)
    {
        return false;
    }
}
