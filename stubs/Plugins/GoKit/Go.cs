// Stand-in for GoKit's Go: starts and kills tweens, and as a component on a hidden object advances them every frame.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Go : MonoBehaviour
{
    static Go instance;

    readonly List<GoTween> tweens = new List<GoTween>();

    // Made again when missing, e.g. after every object was destroyed.
    static Go Runner
    {
        get
        {
            if (instance == null)
            {
                GameObject runnerObject = new GameObject("GoKit");
                runnerObject.hideFlags = HideFlags.HideAndDontSave;
                DontDestroyOnLoad(runnerObject);
                instance = runnerObject.AddComponent<Go>();
            }
            return instance;
        }
    }

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        GoTween tween = new GoTween(target, duration, config);
        Runner.tweens.Add(tween);
        return tween;
    }

    // Stops them where they are, without their completion handlers.
    public static void killAllTweensWithTarget(object target)
    {
        if (instance != null)
        {
            instance.tweens.RemoveAll(tween => tween.target == target);
        }
    }

    void Update()
    {
        foreach (GoTween tween in tweens.ToArray())
        {
            if (!tweens.Contains(tween))
            {
                continue;
            }
            // As in the plug-in, a tween whose target object was destroyed is dropped.
            UnityEngine.Object targetObject = tween.target as UnityEngine.Object;
            if ((object)targetObject != null && targetObject == null)
            {
                tweens.Remove(tween);
                continue;
            }
            try
            {
                if (tween.Advance(Time.deltaTime))
                {
                    tweens.Remove(tween);
                    tween.Complete();
                }
            }
            catch (Exception e)
            {
                tweens.Remove(tween);
                Debug.LogException(e);
            }
        }
    }
}
