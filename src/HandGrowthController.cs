/*
 * Scales the hand uniformly along a curve over a set duration, sampling the curve at the elapsed
 * seconds each frame. It then removes this component and leaves the last sampled scale in place.
 */
using System.Collections;
using UnityEngine;

public class HandGrowthController : MonoBehaviour
{
    public void GrowHand(AnimationCurve growthCurve, float duration)
    {
        StartCoroutine(GrowHandInternal(growthCurve, duration));
    }

    private IEnumerator GrowHandInternal(AnimationCurve growthCurve, float duration)
    {
        float currentTime = 0f;

        while (currentTime < duration)
        {
            float scale = growthCurve.Evaluate(currentTime);
            currentTime += Time.deltaTime;
            yield return null;
            transform.localScale = Vector3.one * scale;
        }

        // Destroys only this component, not the hand object.
        Destroy(this);
    }
}
