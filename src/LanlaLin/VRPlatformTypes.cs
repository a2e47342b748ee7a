namespace LanlaLin
{
    // The VR runtime the game runs on; None when no runtime is loaded (play without a headset).
    public enum VRPlatformTypes
    {
        None,
        Oculus,
        SteamVR
    }
}
