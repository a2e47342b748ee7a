/*
 * Handler for the event raised when the player exits a teleport zone.
 */
namespace LanlaLin.Teleportation
{
    public delegate void PlayerExitedTeleportZoneEventHandler(TeleportZone zone);
}
