/*
 * Drives an egg holder from a globe that the player pulls. The distance the globe is pulled,
 * divided by the full pull distance, gives a scrub value. That value samples both the globe
 * animation and the egg release animation. When the scrub reaches 1, the egg becomes pickupable
 * and the hand is forced to let go. Releasing the globe snaps it back and eases the scrub to 0.
 * While the globe is held, a goo sound changes volume and pitch with the globe's speed. The held
 * egg and each refilled egg are tracked, and the first one attached to another point disables the
 * holder's point.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;


public class EggHolderController : MonoBehaviour
{
    [SerializeField, Header("Egg Pulltab/Globe")]
    private GrabbableItem globeGrabbable;
    /// <summary>
    /// Makes the goo clip start only once per grab; Item_OnReleased clears it.
    /// </summary>
    private bool isGrabbableGrabbed;

    private Vector3 globeGrabbableInitalPosition;

    [SerializeField]
    private Rigidbody globeGrabbableRigidbody;

    [SerializeField]
    private Transform globeRoot;
    private Quaternion globeRootInitalRotation;

    [SerializeField]
    private Animation globeAnimation;
    [SerializeField]
    private AnimationClip globeScrubClip;

    private AnimationState globeAnimState;

    [SerializeField]
    private Transform globeEndPosition;

    /// <summary>
    /// Pull fraction, where 0 is the rest pose and 1 is the full pull. Pulling farther than the end
    /// position gives values above 1.
    /// </summary>
    private float globeScrub;

    [SerializeField, Header("Egg Holder")]
    private Animation eggHolderAnimation;
    [SerializeField]
    private AnimationClip eggReleaseClip;

    private AnimationState eggHolderAnimState;

    [Header("Egg")]
    [SerializeField]
    private AttachablePoint eggAttachablePoint;
    private PickupableItem eggPickupable;
    private bool eggReleased;

    [Header("Audio")]
    [SerializeField]
    private AudioSourceHelper audioSourceHelper;
    [SerializeField]
    private AudioClip gooMovementClip;
    [SerializeField]
    private AnimationCurve audioManipulationCurve;
    [SerializeField]
    private float maxResponseVelocity = 3;

    /// <summary>
    /// Replaced in Start by the actual distance from the rest position to globeEndPosition.
    /// </summary>
    float maxDistance = 0.275f;
    /// <summary>
    /// The original egg and each refilled egg, so their attach events can be removed later.
    /// </summary>
    List<AttachableItem> eggs = new List<AttachableItem>();

    private void Start()
    {
        eggAttachablePoint.OnObjectWasRefilled += EggAttachablePoint_OnObjectWasRefilled;
        // Start requires an egg to already be attached to the holder's point. Its egg controller
        // and pickup are disabled until the scrub releases it.
        eggs.Add(eggAttachablePoint.AttachedItems[0]);
        eggAttachablePoint.AttachedItems[0].OnAttach += EggAttachableItem_OnAttach;
        eggPickupable = eggAttachablePoint.AttachedItems[0].GetComponent<PickupableItem>();
        eggPickupable.GetComponent<SpacePetEggController>().enabled = false;
        eggPickupable.enabled = false;

        globeGrabbable.OnReleasedWasNotSwappedBetweenHands += Item_OnReleasedWasNotSwappedBetweenHands;
        globeGrabbable.OnGrabbedUpdate += Item_OnGrabbedUpdate;
        globeGrabbable.OnReleased += Item_OnReleased;

        globeGrabbable.transform.position = globeRoot.position;
        globeRootInitalRotation = globeRoot.rotation;
        // The rest position is taken from the globe root after the grabbable is moved onto it, so
        // scrub starts at 0.
        globeGrabbableInitalPosition = globeRoot.position;

        // For example, an end position 0.3 units away makes a 0.15 unit pull give a scrub of 0.5.
        maxDistance = Vector3.Distance(globeGrabbableInitalPosition, globeEndPosition.position);

        // The animation states are looked up by clip name, so each clip must be present in its
        // Animation component.
        eggHolderAnimState = eggHolderAnimation[eggReleaseClip.name];
        globeAnimState = globeAnimation[globeScrubClip.name];

        UpdateAnimation();
    }

    private void OnDestroy()
    {
        globeGrabbable.OnReleasedWasNotSwappedBetweenHands -= Item_OnReleasedWasNotSwappedBetweenHands;
        globeGrabbable.OnGrabbedUpdate -= Item_OnGrabbedUpdate;
        eggAttachablePoint.OnObjectWasRefilled -= EggAttachablePoint_OnObjectWasRefilled;
    }

    private void EggAttachablePoint_OnObjectWasRefilled(AttachablePoint arg1, AttachableItem arg2)
    {
        eggs.Add(arg2);
        arg2.OnAttach += EggAttachableItem_OnAttach;
    }

    public void DestroyAllUnusedCreatedEggs()
    {
        for (int i = 0; i < eggs.Count; i++)
        {
            if (eggs[i] != null && eggs[i].CurrentlyAttachedTo != null)
            {
                Destroy(eggs[i].gameObject);
            }
        }
    }

    private void EggAttachableItem_OnAttach(AttachableItem arg1, AttachablePoint arg2)
    {
        // Attaching back to the holder's own point is ignored.
        if (arg2 == eggAttachablePoint)
        {
            return;
        }

        // The first egg attached to any other point removes the handler from every tracked egg. It
        // then hides the item still in the holder and stops and disables the holder's point.
        for (int i = 0; i < eggs.Count; i++)
        {
            if (eggs[i] != null)
            {
                eggs[i].OnAttach -= EggAttachableItem_OnAttach;
            }
        }

        if (eggAttachablePoint.AttachedItems.Count != 0)
        {
            eggAttachablePoint.AttachedItems[0].gameObject.SetActive(false);
        }

        eggAttachablePoint.StopAllCoroutines();
        eggAttachablePoint.enabled = false;
    }

    private void Item_OnGrabbedUpdate(GrabbableItem obj)
    {
        if (globeGrabbable.IsCurrInHand)
        {
            // The scrub is a straight-line distance, so a sideways pull counts the same as a pull
            // toward the end position.
            globeScrub = Vector3.Distance(globeGrabbableInitalPosition, globeGrabbable.transform.position) / maxDistance;
            globeRoot.LookAt(globeGrabbable.transform.position);

            UpdateAnimation();
            UpdateSound();

            // At full pull, the hand is made to release the globe, and that release triggers the
            // snap back.
            if (globeScrub >= 1)
            {
                globeGrabbable.CurrInteractableHand.TryRelease(true, true);
            }
        }
    }

    private void Item_OnReleasedWasNotSwappedBetweenHands(GrabbableItem obj)
    {
        globeGrabbable.transform.position = globeRoot.position;
        // The globe is snapped to the root and made kinematic so physics cannot carry it away
        // while the scrub resets.
        globeGrabbableRigidbody.isKinematic = true;

        StartCoroutine(ResetScrubPos());
    }

    private IEnumerator ResetScrubPos()
    {
        float startTime = Time.time;
        float duration = 0.45f;
        float lerp = 0;

        // The lerp factor grows from 0 to 1 over 0.45 seconds and is applied to the already-moved
        // values, so motion slows near the end. At the last step the factor is 1 or more, so the
        // scrub ends at 0 and the rotation at its initial value.
        while (lerp < 1)
        {
            lerp = (Time.time - startTime) / duration;

            globeScrub = Mathf.Lerp(globeScrub, 0, lerp);
            globeRoot.rotation = Quaternion.Lerp(globeRoot.rotation, globeRootInitalRotation, lerp);
            UpdateAnimation();

            yield return null;
        }
    }

    private void UpdateAnimation()
    {
        // The state is enabled only for Sample and then disabled, so the pose is set from the
        // scrub without the clip playing on.
        globeAnimState.enabled = true;
        globeAnimState.weight = 1;
        globeAnimState.time = globeScrub * globeScrubClip.length;
        globeAnimation.Sample();
        globeAnimState.enabled = false;

        // Happens once: the egg becomes pickupable and the holder jumps to the end of the release
        // clip, where it stays for later scrubs.
        if (globeScrub >= 1 && !eggReleased)
        {
            eggReleased = true;
            eggPickupable.enabled = true;

            eggHolderAnimState.enabled = true;
            eggHolderAnimState.weight = 1;
            eggHolderAnimState.time = eggReleaseClip.length;
            eggHolderAnimation.Sample();
            eggHolderAnimState.enabled = false;
        }

        // Before release, the holder follows the scrub. A scrub of 0.5 shows the middle of the
        // release clip.
        if (!eggReleased)
        {
            eggHolderAnimState.enabled = true;
            eggHolderAnimState.weight = 1;
            eggHolderAnimState.time = globeScrub * eggReleaseClip.length;
            eggHolderAnimation.Sample();
            eggHolderAnimState.enabled = false;
        }
    }

    private void UpdateSound()
    {
        if (!eggReleased)
        {

            var shaderRingVelocityMag = globeGrabbable.Rigidbody.velocity.magnitude;
            // Speed is turned into a 0 to 1 fraction and capped. With a maximum of 3, a speed of
            // 1.5 gives 0.5.
            var evaluationPercent = Mathf.Min(1, shaderRingVelocityMag / maxResponseVelocity);

            if (!isGrabbableGrabbed)
            {
                audioSourceHelper.Clip = gooMovementClip;
                audioSourceHelper.Play();

                isGrabbableGrabbed = true;
            }

            // The curve output sets volume between 0 and 1 and pitch between 0.7 and 1.5. A curve
            // value of 0.5 gives volume 0.5 and pitch 1.1.
            audioSourceHelper.VolumeScale = Mathf.Lerp(0, 1, audioManipulationCurve.Evaluate(evaluationPercent));
            audioSourceHelper.PitchScale = Mathf.Lerp(.7f, 1.5f, audioManipulationCurve.Evaluate(evaluationPercent));
        }
    }

    private void Item_OnReleased(GrabbableItem obj)
    {
        // Stops the sound and clears the flag so the next grab starts the clip again.
        audioSourceHelper.Stop();
        isGrabbableGrabbed = false;
    }
}
