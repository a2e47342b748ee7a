/*
 * Drives one of a Youseeks character's hands as a mirror of a player's hand. Once
 * SetPlayerHandReference and SetMirrorTransform have been called, LateUpdate passes the player's
 * hand pose through MimicTransform each frame, and Update forwards the player's grab button into
 * TryGrab and TryRelease on this hand's own interaction controller. Handedness is taken from the
 * player's hand, swapped, and kept current through the OnHandednessChange event. SetHeadController
 * must run before the first Update or LateUpdate, because both read the head's pause flag without
 * a null check. The hand also gives high fives to empty hands that enter its zone, destroys itself
 * when any hurt target is hit, and can hold an attached hand object.
 */
using System;
using UnityEngine;
using LanlaLin;
using LanlaLin.Teleportation;
using System.Collections;
using System.Collections.Generic;

public class YouseeksHandController : MonoBehaviour
{
    [SerializeField]
    private HandController myHandController;
    [SerializeField]
    private InteractionHandController interactionHandController;
    [SerializeField]
    private HurtTarget[] hurtTargets;
    [SerializeField]
    private ParticleSystem explosionParticle;
    [SerializeField]
    private Animator handAnimator;
    [SerializeField]
    private AnimatedHandController animatedHandController;
    [SerializeField]
    private GameObject handMesh;
    [SerializeField]
    private Transform handObjectOrient;

    /// <summary>
    /// The player's hand being copied. It is null until SetPlayerHandReference runs, and while it
    /// is null OnEnable skips the handedness subscription.
    /// </summary>
    private HandController playerHandReference;
    private Transform mirrorTransform;
    /// <summary>
    /// Prevents SetHandedness from being subscribed twice, since both OnEnable and
    /// SetPlayerHandReference may subscribe; OnDisable unsubscribes only when this is set.
    /// </summary>
    private bool isListeningForHandednessEvents = false;
    [SerializeField]
    private GameObject handColliderGO;
    [SerializeField]
    private Collider grabSphere;
    [SerializeField]
    private Collider hmdGrabTrigger;

    /// <summary>
    /// Set by OnPlayerTeleported and cleared one frame later by WaitForTeleport. While it is set,
    /// LateUpdate skips copying the player's hand pose.
    /// </summary>
    private bool playerIsTeleporting = false;
    /// <summary>
    /// Holds the mirrored side, so it is the opposite of the player's hand; Unknown turns off grab
    /// forwarding in Update.
    /// </summary>
    private Handedness currHandedness = Handedness.Unknown;
    private YouseeksHeadController headController;

    [SerializeField]
    private BodyPartDetectionZone detectionZone;

    // High fives!
    [SerializeField]
    private LanlaLin.Audio.AudioSourceHelper highFiveLorvevelAudioSource;

    [SerializeField]
    private HandPassingController handPassingController;

    /// <summary>
    /// Tracks whether the player's grab button is held, refreshed on each unpaused Update while
    /// handedness is known.
    /// </summary>
    private bool isClenched = false;

    /// <summary>
    /// Clip pools for HighFive, chosen by hand speed from high to low. Each pool must hold at least
    /// one clip, because picking a random index from an empty list throws.
    /// </summary>
    [SerializeField]
    private List<AudioClip> highFiveClipsHigh;
    [SerializeField]
    private List<AudioClip> highFiveClipsMedHigh;
    [SerializeField]
    private List<AudioClip> highFiveClipsMedLow;
    [SerializeField]
    private List<AudioClip> highFiveClipsLow;
    public YouseeksHeadController HeadController
    {
        get
        {
            return headController;
        }
    }

    public GameObject HandColliderGO
    {
        get
        {
            return handColliderGO;
        }
    }

    public bool IsClenched
    {
        get
        {
            return isClenched;
        }
    }

    /// <summary>
    /// Returns null instead of throwing when either the hand controller or its interaction
    /// controller is missing.
    /// </summary>
    public InteractionHandController myInteractionController
    {
        get
        {
            if (myHandController != null && myHandController.InteractionHandController != null)
            {
                return myHandController.InteractionHandController;
            }
            return null;
        }
    }

    public HandController MyHandController
    {
        get
        {
            return myHandController;
        }
    }

    /// <summary>
    /// The handedness subscription happens here only if a player hand is already assigned, which
    /// covers re-enabling. If the reference is still null, SetPlayerHandReference subscribes later.
    /// </summary>
    void OnEnable()
    {
        if (playerHandReference != null && (isListeningForHandednessEvents == false))
        {
            playerHandReference.OnHandednessChange += SetHandedness;
            isListeningForHandednessEvents = true;
        }
        for (int i = 0; i < hurtTargets.Length; i++)
        {
            hurtTargets[i].OnTargetHit += OnHurtTargetHit;
        }
        myHandController.InteractionHandController.OnHandInRangeOfInteractableChange += HandInRangeOfInteractableChange;

        GlobalStorage.Instance.TeleportationController.OnTeleport += OnPlayerTeleported;

        detectionZone.OnHandEntered += OnHandEntered;

        detectionZone.OnHandExited += OnHandExited;
        myHandController.InteractionHandController.OnGrabSuccess += InteractionHandController_OnGrabSuccess;
        myHandController.InteractionHandController.OnReleasedGrabbable += InteractionHandController_OnReleasedGrabbable;
        
    }
    /// <summary>
    /// Both grabbing and releasing make the head controller recompute its collider size; on release
    /// this waits half a second first.
    /// </summary>
    private void InteractionHandController_OnReleasedGrabbable( InteractionHandController arg1, GrabbableItem arg2 )
    {
        StartCoroutine(DelayedUpdateHandColliderSize());

        
    }
    private IEnumerator DelayedUpdateHandColliderSize()
    {
        yield return new WaitForSeconds(0.5f);
        // Skips the update if no head controller has been set by the time the delay ends.
        if ( headController )
        {
            headController.YouseeksController.UpdateHeadColliderSize();
        }
    }
    private void InteractionHandController_OnGrabSuccess(InteractionHandController arg1, GrabbableItem arg2)
    {
        if ( headController)
        {
            headController.YouseeksController.UpdateHeadColliderSize();
        }
    }

    /// <summary>
    /// A held item is force-released and hand interactions are shut off before the last
    /// unsubscription.
    /// </summary>
    void OnDisable()
    {
        if (playerHandReference != null && isListeningForHandednessEvents)
        {
            playerHandReference.OnHandednessChange -= SetHandedness;
            isListeningForHandednessEvents = false;
        }

        detectionZone.OnHandEntered -= OnHandEntered;

        detectionZone.OnHandExited -= OnHandExited;
        myHandController.InteractionHandController.OnGrabSuccess -= InteractionHandController_OnGrabSuccess;
        myHandController.InteractionHandController.OnReleasedGrabbable -= InteractionHandController_OnReleasedGrabbable;

        for (int i = 0; i < hurtTargets.Length; i++)
        {
            hurtTargets[i].OnTargetHit -= OnHurtTargetHit;
        }
        if (myHandController.InteractionHandController.IsGrabbableCurrInHand)
        {
            myHandController.InteractionHandController.TryRelease(true, true);
        }
        myHandController.InteractionHandController.DeactivateHandInteractions();
        myHandController.InteractionHandController.OnHandInRangeOfInteractableChange -= HandInRangeOfInteractableChange;

        // Both the storage and its teleport controller are null-checked, so unsubscribing is
        // skipped when either is gone.
        if ( GlobalStorage.no_instantiate_instance != null 
            && GlobalStorage.no_instantiate_instance.TeleportationController != null)
        {
            GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= OnPlayerTeleported;
        }
    }

    void Update()
    {
        if (headController.YouseeksController.Paused)
        {
            return;
        }
        // Forwarding runs only once a handedness is known. The player's controller supplies the
        // button state and is passed into TryGrab, while the grab itself happens on this hand's
        // controller. The animator is set directly to match.
        if (currHandedness != Handedness.Unknown)
        {
            if (playerHandReference.InteractionHandController.IsGrabInputButtonDown())
            {
                myHandController.InteractionHandController.TryGrab(playerHandReference.InteractionHandController);

                handAnimator.Play("HandClose");
            }
            if (playerHandReference.InteractionHandController.IsGrabInputButtonUp())
            {
                myHandController.InteractionHandController.TryRelease(true, true);

                handAnimator.Play("HandOpen");
            }

            isClenched = playerHandReference.InteractionHandController.IsGrabInputButton();
        }
    }

    void LateUpdate()
    {
        if (headController.YouseeksController.Paused)
        {
            return;
        }
        // Copying the pose needs both the player's hand and the mirror, and it pauses for the one
        // teleport frame flagged by OnPlayerTeleported.
        if (playerHandReference != null && mirrorTransform != null && playerIsTeleporting == false)
        {
            MimicTransform.Mimic(playerHandReference.transform, mirrorTransform, transform, mirrorTransform, true);
        }
    }


    /// <summary>
    /// Left becomes Right, any other known value becomes Left, and Unknown stays Unknown. The
    /// result is always passed on to myHandController, including Unknown.
    /// </summary>
    private void SetHandedness(Handedness newHand)
    {
        currHandedness = newHand;
        if (currHandedness != Handedness.Unknown)
        {
            if (currHandedness == Handedness.Left)
            {
                currHandedness = Handedness.Right;
            }
            else
            {
                currHandedness = Handedness.Left;
            }
        }

        myHandController.SetHandedness(currHandedness);
    }

    /// <summary>
    /// Calls SetHandedness immediately so the mirrored side is correct before any change event
    /// arrives, then subscribes for later changes unless already subscribed. If
    /// handPassingController is present, it is pointed at the same player hand.
    /// </summary>
    public void SetPlayerHandReference(HandController hand)
    {
        playerHandReference = hand;
        if (handPassingController != null)
        {
            handPassingController.referenceHandController = playerHandReference;
        }
        SetHandedness(playerHandReference.Handedness);
        if (isListeningForHandednessEvents == false)
        {
            playerHandReference.OnHandednessChange += SetHandedness;
            isListeningForHandednessEvents = true;
        }
    }

    public void SetMirrorTransform(Transform mirror)
    {
        mirrorTransform = mirror;
    }

    /// <summary>
    /// Hitting any hurt target destroys this hand. The explosion is moved under the scene root
    /// before Destroy so it is not removed along with this object's hierarchy, and any held item is
    /// released first.
    /// </summary>
    void OnHurtTargetHit(float damage, Vector3 hitPoint, DamageInstigator instigator)
    {
        explosionParticle.transform.parent = this.GetSceneRoot();
        explosionParticle.Play();
        if (myHandController.InteractionHandController.IsGrabbableCurrInHand)
        {
            myHandController.InteractionHandController.TryRelease(true, true);
        }

        Destroy(this.gameObject);
    }

    /// <summary>
    /// Also tells physics to ignore contacts between the head's HMD grab trigger and this hand's
    /// grab sphere.
    /// </summary>
    public void SetHeadController(YouseeksHeadController headController)
    {
        this.headController = headController;
        PhysicsSafe.IgnoreCollision(headController.HmdGrabTrigger, grabSphere);
    }

    /// <summary>
    /// Closes the hand while an interactable is in range and opens it otherwise; Update plays the
    /// same two states on grab input.
    /// </summary>
    void HandInRangeOfInteractableChange(bool isInRange)
    {
        if(isInRange)
        {
            handAnimator.Play("HandClose");
        }
        else
        {
            handAnimator.Play("HandOpen");
        }
    }

    private void OnPlayerTeleported(TeleportZone zone1, TeleportZone zone2)
    {
        playerIsTeleporting = true;
        StartCoroutine(WaitForTeleport());
    }

    /// <summary>
    /// Yielding null waits exactly one frame before mirroring resumes.
    /// </summary>
    private IEnumerator WaitForTeleport()
    {
        yield return null;

        playerIsTeleporting = false;
    }

    /// <summary>
    /// Only a hand that holds nothing counts as a high five.
    /// </summary>
    private void OnHandEntered(BodyPartDetectionZone zone, HandController handController)
    {
        if(handController.InteractionHandController.CurrGrabbedItem == null)
        {
            HighFive(handController);
        }
    }

    private void OnHandExited(BodyPartDetectionZone zone, HandController handController)
    {

    }

    /// <summary>
    /// Sends a haptic pulse to the entering hand if it has a HapticsController, then picks a clip
    /// by that hand's raw speed: above 2.2 high, above 1.3 medium-high, above 0.4 medium-low, and
    /// low otherwise. For example, a speed of 1.5 picks from the medium-high pool. The integer
    /// Random.Range excludes its upper bound, so every index in the list can be chosen. A world
    /// event is raised afterwards.
    /// </summary>
    private void HighFive(HandController handController)
    {
        HapticsController hapticsController = handController.GetComponent<HapticsController>();
        if(hapticsController != null)
        {

            hapticsController.AddNewHaptic(new HapticInfoObject(1000, .125f));
        }

        float handVelocity = handController.InteractionHandController.GetRawHandVelocity().magnitude;
        if(handVelocity > 2.2f)
        {
            highFiveLorvevelAudioSource.Play(highFiveClipsHigh[UnityEngine.Random.Range(0, highFiveClipsHigh.Count)]);
        }
        else if (handVelocity > 1.3f)
        {
            highFiveLorvevelAudioSource.Play(highFiveClipsMedHigh[UnityEngine.Random.Range(0, highFiveClipsMedHigh.Count)]);
        }
        else if (handVelocity > .4f)
        {
            highFiveLorvevelAudioSource.Play(highFiveClipsMedLow[UnityEngine.Random.Range(0, highFiveClipsMedLow.Count)]);
        }
        else
        {
            highFiveLorvevelAudioSource.Play(highFiveClipsLow[UnityEngine.Random.Range(0, highFiveClipsLow.Count)]);
        }
        WorldEventsManager.Instance.EventOccurredNoItem("YOUSEEKS_HIGH_FIVED");
    }

    /// <summary>
    /// Snaps the object to handObjectOrient's pose, parents it there and hides the hand mesh. Only
    /// renderers enabled at this moment are registered with the animated hand controller to be
    /// hidden, so renderers that are already disabled stay out of that set.
    /// </summary>
    public void SetHandObject(GameObject handObject)
    {
        handObject.transform.position = handObjectOrient.position;
        handObject.transform.rotation = handObjectOrient.rotation;
        handObject.transform.parent = handObjectOrient;
        handMesh.SetActive(false);
        Renderer[] releventRenderers = handObject.GetComponentsInChildren<Renderer>();

        List<Renderer> additionalRenderersToHide = new List<Renderer>();
        for (int i = 0; i < releventRenderers.Length; i++)
        {
            if(releventRenderers[i].enabled == true)
            {
                additionalRenderersToHide.Add(releventRenderers[i]);
            }
        }

        animatedHandController.RegisterAdditionalRenderersToHide(additionalRenderersToHide.ToArray());
    }
}
