// Stand-in for OpenVR's IVRChaperone interface (CVRChaperone); the runtime never hands one out, so no play area is known.
namespace Valve.VR
{
    public class CVRChaperone
    {
        internal CVRChaperone()
        {
        }

        public bool GetPlayAreaSize(ref float pSizeX, ref float pSizeZ)
        {
            return false;
        }
    }
}
