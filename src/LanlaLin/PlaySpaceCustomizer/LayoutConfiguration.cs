using UnityEngine;

namespace LanlaLin.PlaySpaceCustomizer
{
    // One room-size layout (an asset named e.g. "SteamVR_2.5Meter"): the play area's width (x) and depth (y) in meters.
    public class LayoutConfiguration : ScriptableObject
    {
        public Vector2 sizeInMeters;
    }
}
