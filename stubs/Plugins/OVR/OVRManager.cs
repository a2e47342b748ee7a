// Stand-in for the Oculus SDK's OVRManager: only its boundary, which with no headset has no play area.
using UnityEngine;

public class OVRManager : MonoBehaviour
{
    public static OVRBoundary boundary { get; private set; } = new OVRBoundary();
}
