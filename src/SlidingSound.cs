/*
 * Plays a slider clip while an item is held, scales its volume and pitch with the item's speed,
 * and stops it on release.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class SlidingSound : MonoBehaviour
{
    [SerializeField]
    private GrabbableItem grabbableItem;

    [SerializeField]
    private AudioSourceHelper audioSourceHelper;

    [SerializeField]
    private AudioClip sliderClip;

    [Header("Manipulation Parameters")]
    [SerializeField]
    private float maxResponseVelocity;

    [SerializeField]
    private AnimationCurve audioManipulationCurve;


    [SerializeField] private float minPitch = 0.7f;
    [SerializeField] private float maxPitch = 1.5f;

    private bool isGrabbableGrabbed;

    private void OnEnable()
    {
        grabbableItem.OnGrabbedUpdate += onGrabbedUpdate;
        grabbableItem.OnReleased += onReleased;
    }

    private void OnDisable()
    {
        grabbableItem.OnGrabbedUpdate -= onGrabbedUpdate;
        grabbableItem.OnReleased -= onReleased;
    }

    private void onGrabbedUpdate(GrabbableItem obj)
    {
        var velocity = grabbableItem.Rigidbody.velocity.magnitude;

        // Speed is normalised to the range 0 to 1 and capped: with maxResponseVelocity 2, a speed
        // of 1 gives 0.5, and anything above 2 gives 1.
        var velocityCurveValue = Mathf.Min(1.0f, velocity / maxResponseVelocity);

        // The clip starts only on the first grabbed update, and release resets the flag so the
        // next grab starts it again.
        if (isGrabbableGrabbed == false)
        {
            audioSourceHelper.Clip = sliderClip;
            audioSourceHelper.Play();
            
            isGrabbableGrabbed = true;
        }

        // One curve shapes both volume and pitch: with a linear curve and 0.5 in, volume is 0.5
        // and pitch is 1.1, between the defaults of 0.7 and 1.5.
        audioSourceHelper.VolumeScale = Mathf.Lerp(0.0f, 1.0f, audioManipulationCurve.Evaluate(velocityCurveValue));

        audioSourceHelper.PitchScale = Mathf.Lerp(minPitch, maxPitch, audioManipulationCurve.Evaluate(velocityCurveValue));
    }

    private void onReleased(GrabbableItem obj)
    {
        audioSourceHelper.Stop();
        isGrabbableGrabbed = false;
    }
}
