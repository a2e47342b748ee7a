namespace LanlaLin
{
    // The side a hand is on; Unknown until the runtime (or the rig in debug mode) says which.
    public enum Handedness
    {
        Left,
        Right,
        Unknown
    }
}
