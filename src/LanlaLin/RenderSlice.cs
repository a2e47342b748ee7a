namespace LanlaLin
{
    // The layered camera slices of RenderSliceManager, in drawing order: a slice camera's depth is
    // its value.
    public enum RenderSlice
    {
        RemoteBackground = 0,
        RemoteEye = 1,
        PortalClear = 2,
        Background = 3
    }
}
