// Stand-in for OpenVR's IVRCompositor interface (CVRCompositor); the runtime never hands one out, and there is no grid to fade.
namespace Valve.VR
{
    public class CVRCompositor
    {
        internal CVRCompositor()
        {
        }

        public void FadeGrid(float fSeconds, bool bFadeIn)
        {
        }
    }
}
