using UnityEngine;

namespace LanlaLin
{
    // Marks the smart watch's stand: a watch attached to a point under it counts as on the stand.
    public class SmartWatchStandController : MonoBehaviour
    {
    }
}
