/*
 * Handler for the event raised when the player enters a teleport zone.
 */
namespace LanlaLin.Teleportation
{
    public delegate void PlayerEnteredTeleportZoneEventHandler(TeleportZone zone);
}
