namespace LanlaLin
{
    // The player avatar's face shapes, in the order HeadAnimationController sets their blend shapes.
    public enum PlayerFacialExpression
    {
        OO,
        OH,
        AH,
        Soft,
        OwO
    }
}
