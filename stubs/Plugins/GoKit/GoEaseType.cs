// Stand-in for GoKit's GoEaseType: the ease curves the game picks.
public enum GoEaseType
{
    Linear,
    QuadInOut,
    CubicIn,
    CubicOut,
    QuartIn,
    CircIn,
    BackOut,
    BackEaseOut
}
