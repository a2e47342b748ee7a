// Stand-in for GoKit's GoTween: after its delay, moves each configured property of its target from the value it has then to the end value, eased, over the duration.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTween : AbstractGoTween
{
    readonly GoTweenConfig config;
    readonly float duration;
    readonly float delay;
    List<Action<float>> appliers;
    float elapsed;

    internal GoTween(object target, float duration, GoTweenConfig config)
    {
        this.target = target;
        this.duration = duration;
        this.config = config;
        delay = config.delay;
    }

    internal object target { get; private set; }

    // Steps the tween by deltaTime; true once it has reached its end.
    internal bool Advance(float deltaTime)
    {
        elapsed += deltaTime;
        if (elapsed < delay)
        {
            return false;
        }
        if (appliers == null)
        {
            appliers = new List<Action<float>>();
            foreach (Func<object, Action<float>> property in config.properties)
            {
                appliers.Add(property(target));
            }
        }
        float progress = duration > 0f ? Mathf.Clamp01((elapsed - delay) / duration) : 1f;
        float eased = GoTweenUtils.Ease(config.easeType, progress);
        foreach (Action<float> apply in appliers)
        {
            apply(eased);
        }
        return progress >= 1f;
    }

    internal void Complete()
    {
        if (config.onCompleteHandler != null)
        {
            config.onCompleteHandler(this);
        }
    }
}
