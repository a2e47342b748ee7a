using UnityEngine;

namespace LanlaLin
{
    // Shared easing curves over 0..1. Wave and Wave01 have a period of 1 and repeat forever.
    public static class CommonCurves
    {
        // 0 to 1, slow at both ends.
        public static AnimationCurve Ease { get; } = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        // 1 to 0, slow at both ends.
        public static AnimationCurve InverseEase { get; } = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);

        // 0 to 1 as t cubed: flat start, steep end.
        public static AnimationCurve SteepAcceleration { get; } = new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(1f, 1f, 3f, 0f));

        // 0 to 1 as 1 - (1 - t) cubed: steep start, flat end.
        public static AnimationCurve SteepDeceleration { get; } = new AnimationCurve(new Keyframe(0f, 0f, 0f, 3f), new Keyframe(1f, 1f, 0f, 0f));

        // 0 to 1 as 1 - (1 - t) squared.
        public static AnimationCurve Deceleration { get; } = new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(1f, 1f, 0f, 0f));

        // 0 to 1, passing 1.1 at 0.7 and settling back to 1.
        public static AnimationCurve Overshoot { get; } = new AnimationCurve(new Keyframe(0f, 0f, 0f, 3f), new Keyframe(0.7f, 1.1f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f));

        // 0 up to 1 at the middle and back to 0, the parabola 4t(1 - t).
        public static AnimationCurve Arc { get; } = new AnimationCurve(new Keyframe(0f, 0f, 0f, 4f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0f, -4f, 0f));

        // A sine from 0 between 1 and -1.
        public static AnimationCurve Wave { get; } = Looped(new AnimationCurve(
            new Keyframe(0f, 0f, 2f * Mathf.PI, 2f * Mathf.PI), new Keyframe(0.25f, 1f, 0f, 0f), new Keyframe(0.5f, 0f, -2f * Mathf.PI, -2f * Mathf.PI),
            new Keyframe(0.75f, -1f, 0f, 0f), new Keyframe(1f, 0f, 2f * Mathf.PI, 2f * Mathf.PI)));

        // From 0 up to 1 at the middle and back, smoothly.
        public static AnimationCurve Wave01 { get; } = Looped(new AnimationCurve(new Keyframe(0f, 0f, 0f, 0f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0f, 0f, 0f)));

        private static AnimationCurve Looped(AnimationCurve curve)
        {
            curve.preWrapMode = WrapMode.Loop;
            curve.postWrapMode = WrapMode.Loop;
            return curve;
        }
    }
}
