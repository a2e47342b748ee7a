// Stand-in for OpenVR's C# binding entry (OpenVR): no runtime is installed, so Init fails and every interface is null.
namespace Valve.VR
{
    public class OpenVR
    {
        public const uint k_unTrackedDeviceIndexInvalid = 0xFFFFFFFF;

        public static CVRSystem System
        {
            get { return null; }
        }

        public static CVRChaperone Chaperone
        {
            get { return null; }
        }

        public static CVRCompositor Compositor
        {
            get { return null; }
        }

        public static CVROverlay Overlay
        {
            get { return null; }
        }

        public static CVRSystem Init(ref EVRInitError peError, EVRApplicationType eApplicationType = EVRApplicationType.VRApplication_Scene)
        {
            peError = EVRInitError.Init_InstallationNotFound;
            return null;
        }

        public static void Shutdown()
        {
        }
    }
}
