/*
 * Signature for handlers that receive only the PortalCrosser that was released.
 */
namespace LanlaLin.Portals
{
    public delegate void PortalCrosserReleasedEventHandler(PortalCrosser crosser);
}
