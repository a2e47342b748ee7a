namespace LanlaLin
{
    // The kind of headset worn; None when there is no headset.
    public enum VRPlatformHardwareType
    {
        None,
        OculusRift,
        SteamVRCompatible
    }
}
