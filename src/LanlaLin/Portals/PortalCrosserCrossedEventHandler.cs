namespace LanlaLin.Portals
{
    // PortalCrosser.Crossed: the entrance passed through and the one come out of.
    public delegate void PortalCrosserCrossedEventHandler(PortalCrosser crosser, PortalEntranceController inPortal, PortalEntranceController outPortal);
}
