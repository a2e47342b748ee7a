// Stand-in for GoKit's ease functions: maps a tween's 0..1 progress through its ease curve.
using System;

static class GoTweenUtils
{
    const float BackOvershoot = 1.70158f;

    internal static float Ease(GoEaseType easeType, float t)
    {
        switch (easeType)
        {
            case GoEaseType.QuadInOut:
                return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case GoEaseType.CubicIn:
                return t * t * t;
            case GoEaseType.CubicOut:
                t -= 1f;
                return t * t * t + 1f;
            case GoEaseType.QuartIn:
                return t * t * t * t;
            case GoEaseType.CircIn:
                return 1f - (float)Math.Sqrt(1f - t * t);
            case GoEaseType.BackOut:
            case GoEaseType.BackEaseOut:
                t -= 1f;
                return t * t * ((BackOvershoot + 1f) * t + BackOvershoot) + 1f;
            // Other eases run linear here, unlike GoKit.
            default:
                return t;
        }
    }
}
