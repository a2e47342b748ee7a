using UnityEngine;

namespace LanlaLin.Teleportation
{
    // Put on a collider that the teleport seek ray can hit: maps the hit to the zone it points at,
    // or null. remainingSeekDistance is what is left of the seek range after the hit.
    public interface ITeleportZonePointer
    {
        TeleportZone GetTargetZone(Vector3 hitPoint, Vector3 seekDirection, float remainingSeekDistance);
    }
}
