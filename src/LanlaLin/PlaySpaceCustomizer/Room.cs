namespace LanlaLin.PlaySpaceCustomizer
{
    // The room layout the player chose for the play area. There is always an active room; it has a
    // configuration only once a layout was chosen.
    public class Room
    {
        public class Layout
        {
            public LayoutConfiguration config;
        }

        public static Room activeRoom = new Room();

        public Layout activeLayout = new Layout();

        public static bool hasActiveConfiguration
        {
            get { return activeRoom != null && activeRoom.configuration != null; }
        }

        public LayoutConfiguration configuration
        {
            get { return activeLayout.config; }
        }
    }
}
