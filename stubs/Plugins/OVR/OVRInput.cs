// Stand-in for the Oculus SDK's OVRInput: no headset is present, so nothing is tracked and vibration is dropped; the Touch
// controllers' buttons, touches, triggers and thumbstick are what a caller sets (SetButton, SetTouch, SetAxis), per controller.
using System.Collections.Generic;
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

    // One Touch controller as a caller has set it: the buttons and touches held (touches shifted past the buttons'
    // bits), the frames in which their presses and releases show, and the axes.
    class Pad
    {
        public readonly HashSet<long> held = new HashSet<long>();
        public readonly Dictionary<long, int> downFrame = new Dictionary<long, int>();
        public readonly Dictionary<long, int> upFrame = new Dictionary<long, int>();
        public readonly Dictionary<Axis1D, float> axes = new Dictionary<Axis1D, float>();
        public Vector2 thumbstick;
    }

    static readonly Dictionary<Controller, Pad> pads = new Dictionary<Controller, Pad> { { Controller.LTouch, new Pad() }, { Controller.RTouch, new Pad() } };

    // Presses or releases buttons of one controller; GetDown and GetUp answer true in the next frame that runs, as
    // Input.SetKey does for keys.
    public static void SetButton(Button buttons, Controller controller, bool pressed)
    {
        Set((long)buttons, pads[controller], pressed);
    }

    public static void SetTouch(Touch touches, Controller controller, bool touched)
    {
        Set((long)touches << 32, pads[controller], touched);
    }

    // How far a trigger of one controller is pulled, from 0 to 1.
    public static void SetAxis(Axis1D axis, Controller controller, float value)
    {
        pads[controller].axes[axis] = value;
    }

    public static void SetAxis(Axis2D axis, Controller controller, Vector2 value)
    {
        pads[controller].thumbstick = value;
    }

    static void Set(long mask, Pad pad, bool on)
    {
        foreach (long bit in Bits(mask))
        {
            if (on && pad.held.Add(bit))
            {
                pad.downFrame[bit] = Time.frameCount + 1;
            }
            else if (!on && pad.held.Remove(bit))
            {
                pad.upFrame[bit] = Time.frameCount + 1;
            }
        }
    }

    static IEnumerable<long> Bits(long mask)
    {
        for (int i = 0; i < 63; i++)
        {
            if ((mask & (1L << i)) != 0)
            {
                yield return 1L << i;
            }
        }
    }

    // The controllers a mask names; Active stands for both.
    static IEnumerable<Pad> Pads(Controller controllerMask)
    {
        foreach (KeyValuePair<Controller, Pad> pad in pads)
        {
            if (controllerMask == Controller.Active || (controllerMask & pad.Key) != 0)
            {
                yield return pad.Value;
            }
        }
    }

    // Whether any of the masked buttons or touches of the masked controllers is held (state 0), was pressed in this
    // frame (1) or was released in it (2).
    static bool Any(long mask, Controller controllerMask, int state)
    {
        foreach (Pad pad in Pads(controllerMask))
        {
            foreach (long bit in Bits(mask))
            {
                int frame;
                if (state == 0 ? pad.held.Contains(bit) : (state == 1 ? pad.downFrame : pad.upFrame).TryGetValue(bit, out frame) && frame == Time.frameCount)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public static bool Get(Button virtualMask, Controller controllerMask = Controller.Active)
    {
        return Any((long)virtualMask, controllerMask, 0);
    }

    public static bool GetDown(Button virtualMask, Controller controllerMask = Controller.Active)
    {
        return Any((long)virtualMask, controllerMask, 1);
    }

    public static bool GetUp(Button virtualMask, Controller controllerMask = Controller.Active)
    {
        return Any((long)virtualMask, controllerMask, 2);
    }

    public static bool Get(Touch virtualMask, Controller controllerMask = Controller.Active)
    {
        return Any((long)virtualMask << 32, controllerMask, 0);
    }

    public static bool GetDown(Touch virtualMask, Controller controllerMask = Controller.Active)
    {
        return Any((long)virtualMask << 32, controllerMask, 1);
    }

    public static bool GetUp(Touch virtualMask, Controller controllerMask = Controller.Active)
    {
        return Any((long)virtualMask << 32, controllerMask, 2);
    }

    // The furthest pull of the masked triggers on the masked controllers.
    public static float Get(Axis1D virtualMask, Controller controllerMask = Controller.Active)
    {
        float value = 0f;
        foreach (Pad pad in Pads(controllerMask))
        {
            foreach (KeyValuePair<Axis1D, float> axis in pad.axes)
            {
                if ((virtualMask & axis.Key) != 0)
                {
                    value = Mathf.Max(value, axis.Value);
                }
            }
        }
        return value;
    }

    public static Vector2 Get(Axis2D virtualMask, Controller controllerMask = Controller.Active)
    {
        foreach (Pad pad in Pads(controllerMask))
        {
            if ((virtualMask & Axis2D.PrimaryThumbstick) != 0 && pad.thumbstick != Vector2.zero)
            {
                return pad.thumbstick;
            }
        }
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
