// Stand-in for the engine's AnimationClip: keeps its curves, whose last key gives its length; nothing is animated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AnimationClip : Object
    {
        List<AnimationCurve> curves = new List<AnimationCurve>();

        public float length
        {
            get
            {
                float end = 0f;
                foreach (AnimationCurve curve in curves)
                {
                    end = curve.length > 0 ? Mathf.Max(end, curve[curve.length - 1].time) : end;
                }
                return end;
            }
        }

        public WrapMode wrapMode { get; set; }

        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
        {
            curves.Add(curve);
        }
    }
}
