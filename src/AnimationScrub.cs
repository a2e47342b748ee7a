/*
 * Drives a legacy Animation clip from a slider: while the slider's grabbable is held, each grab
 * update maps the slider's normalized value to a time in the clip and samples that single frame.
 * The clip is never left playing, so the pose changes only when the slider moves.
 */
using UnityEngine;
using LanlaLin;

public class AnimationScrub : MonoBehaviour
{
    [SerializeField]
    Animation anim;
    [SerializeField]
    AnimationClip scrubClip;
    
    AnimationState state;
    
    [SerializeField]
    GrabbableSlider slider;

    void Start()
    {
        // The indexer gives no state when the clip isn't registered on the Animation component.
        // The grab handler retries the lookup, so a failed lookup here is not final.
        state = anim[scrubClip.name];
    }

    void OnEnable()
    {
        slider.Grabbable.OnGrabbedUpdate += Grabbable_OnGrabbedUpdate;
    }

    void OnDisable()
    {
        slider.Grabbable.OnGrabbedUpdate -= Grabbable_OnGrabbedUpdate;
    }

    void Grabbable_OnGrabbedUpdate(GrabbableItem obj)
    {
        if (slider.Grabbable.IsCurrInHand)
        {
            if(state == null)
            {
                state = anim[scrubClip.name];
            }

            if(state == null)
            {
                Debug.LogError("Plunger Animation Needs To Be Set To Legacy To Scrub Properly!");
                return;
            }

            state.enabled = true;
            state.weight = 1.0f;
            // For example, a value of 0.5 on a 2 s clip sets time to 1 s.
            state.time = (slider.NormalizedAxisValue * scrubClip.length);
            anim.Sample();
            // Sample applies the pose once. Disabling the state afterwards stops the clip from
            // advancing on its own between slider moves.
            state.enabled = false;
        }
    }
}
