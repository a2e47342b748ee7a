namespace LanlaLin.Audio
{
    // The points on a character that foley sounds are emitted from.
    public enum FoleyPosition
    {
        Head,
        Body,
        LeftHand,
        RightHand,
        LeftFoot,
        RightFoot
    }
}
