// Stand-in for the SteamVR plug-in's SteamVR session object: no headset is present, so there is no instance and it is never active.
using Valve.VR;

public class SteamVR
{
    SteamVR()
    {
    }

    public static bool active
    {
        get { return instance != null; }
    }

    public static bool usingNativeSupport
    {
        get { return false; }
    }

    public static SteamVR instance
    {
        get { return null; }
    }

    public CVRSystem hmd { get; private set; }

    public EGraphicsAPIConvention graphicsAPI { get; private set; }
}
