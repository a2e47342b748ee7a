/*
 * Phases of a portal entrance; Update turns timed Opening and Closing into Open or Closed.
 */
namespace LanlaLin.Portals
{
    public enum PortalEntranceState
    {
        Closed,
        Opening,
        Open,
        Closing
    }
}
