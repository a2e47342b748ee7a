// Stand-in for OpenVR's enums, with the plug-in's values for the members the game uses.
namespace Valve.VR
{
    public enum ETrackedDeviceClass
    {
        Invalid = 0,
        Controller = 2
    }

    public enum ETrackedControllerRole
    {
        Invalid = 0,
        LeftHand = 1,
        RightHand = 2
    }

    public enum EVRButtonId
    {
        k_EButton_A = 7
    }

    /// <summary>
    /// Only four of OpenVR's overlay error codes are defined here.
    /// </summary>
    public enum EVROverlayError
    {
        None = 0,
        UnknownOverlay = 10,
        InvalidHandle = 11,
        RequestFailed = 23
    }

    public enum EVRInitError
    {
        None = 0,
        Init_InstallationNotFound = 100
    }

    public enum EVRApplicationType
    {
        VRApplication_Scene = 1
    }

    public enum EColorSpace
    {
        Auto = 0
    }

    public enum EGraphicsAPIConvention
    {
        API_DirectX = 0,
        API_OpenGL = 1
    }

    public enum ETrackingUniverseOrigin
    {
        TrackingUniverseStanding = 1
    }
}
