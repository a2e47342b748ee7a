// Stand-in for the engine's VRSettings: no headset is present, so VR is off and the eye textures have no size.
namespace UnityEngine.VR
{
    public static class VRSettings
    {
        public static bool enabled
        {
            get { return false; }
            set { }
        }

        public static string loadedDeviceName
        {
            get { return ""; }
        }

        public static int eyeTextureWidth
        {
            get { return 0; }
        }

        public static int eyeTextureHeight
        {
            get { return 0; }
        }
    }
}
