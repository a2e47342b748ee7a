namespace LanlaLin.Teleportation
{
    // TeleportationController.OnWillTeleport and OnTeleport: the destination zone, then the zone
    // left (null for the first teleport).
    public delegate void TeleportEventHandler(TeleportZone to, TeleportZone from);
}
