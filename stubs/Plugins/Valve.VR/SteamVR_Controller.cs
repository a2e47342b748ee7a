// Stand-in for the SteamVR plug-in's SteamVR_Controller: per-index devices that, with no runtime, report nothing pressed and no pose.
using Valve.VR;

public class SteamVR_Controller
{
    public class ButtonMask
    {
        public const ulong ApplicationMenu = 1ul << 1;
        public const ulong Grip = 1ul << 2;
        public const ulong Touchpad = 1ul << 32;
        public const ulong Trigger = 1ul << 33;
    }

    public class Device
    {
        public Device(uint i)
        {
            index = i;
        }

        public uint index { get; private set; }

        // Out of range is a tracking result the runtime reports; without one there is none.
        public bool outOfRange
        {
            get { return false; }
        }
    }

    static readonly Device[] devices = new Device[16];

    public static Device Input(int deviceIndex)
    {
        if (devices[deviceIndex] == null)
        {
            devices[deviceIndex] = new Device((uint)deviceIndex);
        }
        return devices[deviceIndex];
    }
}
