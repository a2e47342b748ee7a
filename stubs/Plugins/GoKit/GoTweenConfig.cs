// Stand-in for GoKit's GoTweenConfig: the properties a tween animates, with its ease, delay and completion handler.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class GoTweenConfig
{
    const BindingFlags MemberFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    // Each entry reads the start value from a target and gives the setter for an eased 0..1 progress.
    internal readonly List<Func<object, Action<float>>> properties = new List<Func<object, Action<float>>>();
    internal GoEaseType easeType = GoEaseType.Linear;
    internal float delay;
    internal Action<AbstractGoTween> onCompleteHandler;

    public GoTweenConfig position(Vector3 endValue, bool isRelative = false)
    {
        return Add(t => ((Transform)t).position, (t, v) => ((Transform)t).position = v, endValue, isRelative, (a, b) => a + b, Vector3.LerpUnclamped);
    }

    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
    {
        return Add(t => ((Transform)t).localPosition, (t, v) => ((Transform)t).localPosition = v, endValue, isRelative, (a, b) => a + b, Vector3.LerpUnclamped);
    }

    public GoTweenConfig localRotation(Quaternion endValue, bool isRelative = false)
    {
        return Add(t => ((Transform)t).localRotation, (t, v) => ((Transform)t).localRotation = v, endValue, isRelative, (a, b) => a * b, Quaternion.Slerp);
    }

    public GoTweenConfig scale(Vector3 endValue, bool isRelative = false)
    {
        return Add(t => ((Transform)t).localScale, (t, v) => ((Transform)t).localScale = v, endValue, isRelative, (a, b) => a + b, Vector3.LerpUnclamped);
    }

    // The target is a Material, or a Renderer (or its object) whose material is tweened.
    public GoTweenConfig materialColor(Color endValue, string colorName = "_Color", bool isRelative = false)
    {
        return Add(t => MaterialOf(t).GetColor(colorName), (t, v) => MaterialOf(t).SetColor(colorName, v), endValue, isRelative, (a, b) => a + b, LerpColor);
    }

    // Tweens a Color property or field of the target, found by name.
    public GoTweenConfig colorProp(string propertyName, Color endValue, bool isRelative = false)
    {
        return Add(t => (Color)GetMember(t, propertyName), (t, v) => SetMember(t, propertyName, v), endValue, isRelative, (a, b) => a + b, LerpColor);
    }

    // Tweens a float property or field of the target, found by name.
    public GoTweenConfig floatProp(string propertyName, float endValue, bool isRelative = false)
    {
        return Add(t => (float)GetMember(t, propertyName), (t, v) => SetMember(t, propertyName, v), endValue, isRelative, (a, b) => a + b, Mathf.LerpUnclamped);
    }

    public GoTweenConfig setEaseType(GoEaseType easeType)
    {
        this.easeType = easeType;
        return this;
    }

    public GoTweenConfig setDelay(float seconds)
    {
        delay = seconds;
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        onCompleteHandler = onComplete;
        return this;
    }

    // A relative end value is added to the start value.
    GoTweenConfig Add<T>(Func<object, T> get, Action<object, T> set, T endValue, bool isRelative, Func<T, T, T> add, Func<T, T, float, T> lerp)
    {
        properties.Add(target =>
        {
            T start = get(target);
            T end = isRelative ? add(start, endValue) : endValue;
            return eased => set(target, lerp(start, end, eased));
        });
        return this;
    }

    static Color LerpColor(Color a, Color b, float t)
    {
        return a + (b - a) * t;
    }

    static Material MaterialOf(object target)
    {
        Material material = target as Material;
        if (material != null)
        {
            return material;
        }
        Renderer renderer = target as Renderer;
        if (renderer == null)
        {
            GameObject go = target as GameObject;
            renderer = go != null ? go.GetComponent<Renderer>() : ((Component)target).GetComponent<Renderer>();
        }
        return renderer.material;
    }

    static object GetMember(object target, string name)
    {
        PropertyInfo property = target.GetType().GetProperty(name, MemberFlags);
        return property != null ? property.GetValue(target) : target.GetType().GetField(name, MemberFlags).GetValue(target);
    }

    static void SetMember(object target, string name, object value)
    {
        PropertyInfo property = target.GetType().GetProperty(name, MemberFlags);
        if (property != null)
        {
            property.SetValue(target, value);
        }
        else
        {
            target.GetType().GetField(name, MemberFlags).SetValue(target, value);
        }
    }
}
