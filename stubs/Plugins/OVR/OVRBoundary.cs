// Stand-in for the Oculus SDK's OVRBoundary: with no headset no boundary is configured, so its dimensions are zero.
using UnityEngine;

public class OVRBoundary
{
    public enum BoundaryType
    {
        OuterBoundary = 0x1,
        PlayArea = 0x100
    }

    public Vector3 GetDimensions(BoundaryType boundaryType)
    {
        return Vector3.zero;
    }
}
