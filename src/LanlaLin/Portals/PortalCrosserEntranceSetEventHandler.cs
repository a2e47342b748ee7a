namespace LanlaLin.Portals
{
    // PortalCrosser.EntranceSet: the entrance the crosser is now at, or null when it left.
    public delegate void PortalCrosserEntranceSetEventHandler(PortalCrosser crosser, PortalEntranceController entrance);
}
