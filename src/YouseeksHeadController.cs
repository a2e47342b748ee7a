/*
 * Runs the head of a Youseeks character. It plays mouth animations for drinking, biting and
 * vomiting, speaks lines on item hand-offs, and manages a grabbable headset that can be pulled off
 * the face. Grabbing the headset swaps the static head for the mask-pull rig. Update then tracks
 * the headset and scales screams and mouth movement by how far it is pulled. On release the
 * headset snaps back; if the pull reaches the maximum distance, the explosion plays and Death is
 * forwarded to YouseeksController. A player's head entering the head zone also calls Death.
 */
using System;
using UnityEngine;
using LanlaLin;
using System.Collections;
using LanlaLin.Audio;

public class YouseeksHeadController : MonoBehaviour
{
    private const string drinkOpenAnimationState = "DrinkOpen";
    private const string drinkCloseAnimationState = "DrinkClose";
    private const string eatAnimationState = "Bite";

    [SerializeField]
    private MouthController mouthController;
    [SerializeField]
    private ParticleCollectionZone drinkingParticleCollectionZone;
    [SerializeField]
    private Animator headAnimator;
    [SerializeField]
    private Animator maskPullAnimator;
    [SerializeField]
    private Animator explodeAnimator;
    [SerializeField]
    private WorldItem worldItem;

    /// <summary>
    /// Makes Ignite one-shot, so the delayed scream is scheduled only the first time.
    /// </summary>
    private bool isIgnited = false;
    private bool isDrinking = false;
    /// <summary>
    /// Each fluid unit moves this to now plus quitDrinkingDelay, and Update closes the mouth once
    /// that time passes. With units arriving at 5.00 s and 5.05 s, the mouth closes on the first
    /// Update at or after 5.15 s.
    /// </summary>
    private float timeToQuitDrinking = 0f;
    private float quitDrinkingDelay = .1f;

    [SerializeField]
    private YouseeksController youseeksController;
    [SerializeField]
    private Collider[] headColliders;

    [SerializeField]
    private BodyPartDetectionZone youseeksHeadPlayerHeadDetectionZone;

    [SerializeField]
    private Collider hmdGrabTrigger;

    [SerializeField]
    private PickupableItem grabbableHeadset;

    [SerializeField]
    private Rigidbody grabbableHeadsetRigidbody;

    [SerializeField]
    private Transform headsetOrigin;

    [SerializeField]
    private Transform maxDistanceTransform;

    /// <summary>
    /// Distance from headsetOrigin to maxDistanceTransform, computed in OnEnable. Pulling this far
    /// or further starts the death sequence.
    /// </summary>
    private float maxHeadsetPullDistance;

    [SerializeField]
    private Transform headsetMesh;

    private bool deathStarted = false;

    /// <summary>
    /// Kept between frames, so the death check in PullHeadset reads the last tracked distance even
    /// while tracking is off.
    /// </summary>
    private float currentHeadsetPullDistance;
    private float normalizedHeadsetPullDistance;

    [SerializeField]
    private GameObject headBase;
    [SerializeField]
    private GameObject headsetBase;

    [SerializeField]
    private HighlightableMeshController headsetMeshHighlight;

    /// <summary>
    /// Stays set for the whole snap-back routine, including its one-second cooldown, so PullHeadset
    /// keeps tracking after the headset leaves the hand.
    /// </summary>
    private bool isSnappingBack = false;

    [SerializeField]
    private ItemConsumptionEffect barfingController;

    [SerializeField]
    private GameObject hairTuft;

    [Header("Audio")]
    [SerializeField]
    private AudioSourceHelper voiceAudioSourceHelper;
    [SerializeField]
    private AudioClip screamingClip;
    [SerializeField]
    private AudioClip[] screamLowClips;
    [SerializeField]
    private AudioClip[] screamMedClips;
    [SerializeField]
    private AudioClip[] screamHiClips;
    [SerializeField]
    private AnimationCurve screamCurve;
    [SerializeField]
    private AudioClip[] deathClip;
    [SerializeField]
    private AudioClip snapSFXClip;
    [SerializeField]
    private AudioClip[] snapHurtClip;
    [SerializeField]
    private AudioSourceHelper snapSFXPreset;
    [SerializeField]
    private VolumeAnalyzer volumeAnalyzer;
    [SerializeField]
    private AudioClip[] gotItClips;
    [Range( 0, 1 )]
    [SerializeField]
    private float gotItPlaybackChance;

    /// <summary>
    /// Built in OnEnable from the clip arrays; GetNext supplies the next scream for each loudness
    /// tier.
    /// </summary>
    private ElementSequence<AudioClip> screamLowSeq;
    private ElementSequence<AudioClip> screamMedSeq;
    private ElementSequence<AudioClip> screamHiSeq;
    /// <summary>
    /// True while UpdateFaceScream runs. ScreamingAudio starts a new clip only when this is false,
    /// so screams never overlap.
    /// </summary>
    private bool screamCurrentlyPlaying;
    private Coroutine updateFaceScream;
    /// <summary>
    /// The first auto-grab always plays a line; later ones depend on gotItPlaybackChance.
    /// </summary>
    private bool isFirstPassalong = true;

    public bool IsSpawning { get; set; }

    public YouseeksController YouseeksController
    {
        get
        {
            return youseeksController;
        }
    }

    public Collider[] HeadColliders
    {
        get
        {
            return headColliders;
        }
    }

    public Collider HmdGrabTrigger
    {
        get
        {
            return hmdGrabTrigger;
        }
    }

    private void OnEnable()
    {
        drinkingParticleCollectionZone.OnParticleQuantityUnitAdded += FluidAdded;
        mouthController.OnBiteTaken += BiteTaken;

        youseeksHeadPlayerHeadDetectionZone.OnHeadEntered += PlayerHeadEntered;

        grabbableHeadset.OnReleasedWasNotSwappedBetweenHands += OnReleasedWasNotSwappedBetweenHands;
        grabbableHeadset.OnGrabbed += OnHeadsetGrabbed;

        maxHeadsetPullDistance = Vector3.Distance(headsetOrigin.position, maxDistanceTransform.position);

        screamLowSeq = new ElementSequence<AudioClip>(screamLowClips);
        screamMedSeq = new ElementSequence<AudioClip>(screamMedClips);
        screamHiSeq = new ElementSequence<AudioClip>(screamHiClips);

        barfingController.OnEffectActivated += BarfingController_OnEffectActivated;

        // Every hand needs a HandPassingController, because the result of GetComponent is used
        // without a null check.
        for (int i = 0; i < youseeksController.YouseeksHandControllers.Count; i++)
        {
            youseeksController.YouseeksHandControllers[i].GetComponent<HandPassingController>().ItemAutograbbed += ItemAutoGrabbed;
        }
    }
    private void OnDisable()
    {
        drinkingParticleCollectionZone.OnParticleQuantityUnitAdded -= FluidAdded;
        mouthController.OnBiteTaken -= BiteTaken;

        youseeksHeadPlayerHeadDetectionZone.OnHeadEntered -= PlayerHeadEntered;

        grabbableHeadset.OnReleasedWasNotSwappedBetweenHands -= OnReleasedWasNotSwappedBetweenHands;

        barfingController.OnEffectActivated -= BarfingController_OnEffectActivated;

        // Hands are null-checked here because a hand destroys itself when one of its hurt targets
        // is hit.
        for (int i = 0; i < youseeksController.YouseeksHandControllers.Count; i++)
        {
            if(youseeksController.YouseeksHandControllers[i] != null)
            {
                youseeksController.YouseeksHandControllers[i].GetComponent<HandPassingController>().ItemAutograbbed -= ItemAutoGrabbed;
            }
        }
    }

    /// <summary>
    /// Leaving the mouth closing to Update means a steady stream of fluid units keeps the mouth
    /// open without replaying DrinkOpen.
    /// </summary>
    private void Update()
    {
        if (isDrinking && Time.time >= timeToQuitDrinking)
        {
            headAnimator.Play(drinkCloseAnimationState);
            isDrinking = false;
        }
        PullHeadset();
    }

    public void Ignite()
    {
        if (isIgnited == false)
        {
            Debug.Log(gameObject.name + " Has Been Ignited!");
            // Invoke looks the method up by name, so renaming PlayScream silently stops the
            // delayed scream.
            Invoke("PlayScream", 4f);
            isIgnited = true;
        }
    }

    /// <summary>
    /// The scream loops until StopAudio turns looping off again.
    /// </summary>
    private void PlayScream()
    {

        voiceAudioSourceHelper.Loop = true;
        voiceAudioSourceHelper.Play(screamingClip);
    }

    /// <summary>
    /// While tracking, the headset mesh copies the grabbable headset's pose, and the pull distance
    /// is divided by the maximum. For example, with a maximum of 0.5, a headset 0.3 from the origin
    /// gives 0.6, which is a medium scream.
    /// </summary>
    private void PullHeadset()
    {
        // Tracking runs only while the mask-pull rig is active and the headset is held or
        // returning. Otherwise any pull scream stops.
        if (maskPullAnimator.gameObject.activeSelf && (grabbableHeadset.IsCurrInHand || isSnappingBack))
        {
            if (headsetMesh.position != grabbableHeadset.transform.position)
            {
                headsetMesh.position = grabbableHeadset.transform.position;
            }

            headsetMesh.rotation = grabbableHeadset.transform.rotation;

            currentHeadsetPullDistance = Vector3.Distance(grabbableHeadset.transform.position, headsetOrigin.position);

            normalizedHeadsetPullDistance = currentHeadsetPullDistance / maxHeadsetPullDistance;

            ScreamingAudio();
        }
        else
        {
            if (screamCurrentlyPlaying)
            {
                StopAudio();
            }
        }

        // The death branch runs only once, guarded by deathStarted. It plays the explosion and a
        // death line, releases the headset from any hand holding it, and then deactivates the
        // headset.
        if (currentHeadsetPullDistance >= maxHeadsetPullDistance && deathStarted == false)
        {
            deathStarted = true;
            PlayDeathAnimation();

            StopAudio();

            voiceAudioSourceHelper.Play(deathClip[UnityEngine.Random.Range(0, deathClip.Length)]);

            if (grabbableHeadset.IsCurrInHand)
            {
                grabbableHeadset.CurrInteractableHand.TryRelease(true, true);
            }
            grabbableHeadset.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Also resets the volume, pitch and loop settings, for example the looping left on by the
    /// ignition scream.
    /// </summary>
    private void StopAudio()
    {
        screamCurrentlyPlaying = false;
        if (updateFaceScream != null)
        {
            StopCoroutine(updateFaceScream);
        }


        voiceAudioSourceHelper.Stop();
        voiceAudioSourceHelper.VolumeScale = 1;
        voiceAudioSourceHelper.PitchScale = 1;
        voiceAudioSourceHelper.Loop = false;
    }

    /// <summary>
    /// A tier is chosen only when no scream is playing: above 0.7 high, above 0.4 medium, and low
    /// otherwise. A distance of zero or less means the headset is back at the origin, and the audio
    /// stops.
    /// </summary>
    private void ScreamingAudio()
    {
        if (normalizedHeadsetPullDistance <= 0f)
        {
            StopAudio();
            return;
        }

        if (screamCurrentlyPlaying == false)
        {
            if (normalizedHeadsetPullDistance > .7f)
            {
                voiceAudioSourceHelper.Play(screamHiSeq.GetNext());
                updateFaceScream = StartCoroutine(UpdateFaceScream());
            }
            else if (normalizedHeadsetPullDistance > .4f)
            {
                voiceAudioSourceHelper.Play(screamMedSeq.GetNext());
                updateFaceScream = StartCoroutine(UpdateFaceScream());
            }
            else
            {
                voiceAudioSourceHelper.Play(screamLowSeq.GetNext());
                updateFaceScream = StartCoroutine(UpdateFaceScream());
            }
        }
    }

    /// <summary>
    /// Drives the mask's mouth from the voice loudness while the clip plays. RMS volume is mapped
    /// from 0–0.04 onto 0–1, and the opening moves 0.03 toward that target each frame. An RMS of
    /// 0.02 gives a target of 0.5, which a closed mouth reaches in about 17 frames. When the clip
    /// ends, the flag and handle are cleared so the next scream can start.
    /// </summary>
    private IEnumerator UpdateFaceScream()
    {
        screamCurrentlyPlaying = true;
        var mouthOpening = 0f;
        while (voiceAudioSourceHelper.IsPlaying)
        {
            var targetMouthOpening = Mathf.InverseLerp(0f, 0.04f, volumeAnalyzer.GetRMSVolume());
            if (targetMouthOpening > mouthOpening)
            {
                mouthOpening += 0.03f;
            }
            if (targetMouthOpening < mouthOpening)
            {
                mouthOpening -= 0.03f;
            }
            maskPullAnimator.SetFloat("normalizedDistance", mouthOpening);
            yield return new WaitForEndOfFrame();
        }
        screamCurrentlyPlaying = false;
        updateFaceScream = null;
    }

    private void FluidAdded(ParticleCollectionZone zone, WorldItemData fluidData)
    {
        if (isDrinking == false)
        {
            isDrinking = true;
            headAnimator.Play(drinkOpenAnimationState);
        }
        timeToQuitDrinking = Time.time + quitDrinkingDelay;
    }

    private void BiteTaken(EdibleItem item)
    {
        headAnimator.Play(eatAnimationState);
    }

    private void PlayerHeadEntered(BodyPartDetectionZone zone, HeadController playerHeadController)
    {
        LanlaLin.WorldEventsManager.Instance.EventOccurredNoItem("YOUSEEKS_ENTERED_PLAYER_HEAD");
        Death();
    }

    public void Death()
    {
        youseeksController.Death();
    }

    /// <summary>
    /// Turning on the mask-pull rig is what allows PullHeadset to start tracking.
    /// </summary>
    private void OnHeadsetGrabbed( GrabbableItem obj )
    {
        headBase.SetActive(false);
        headsetBase.SetActive(false);

        maskPullAnimator.gameObject.SetActive(true);
        
    }

    /// <summary>
    /// Once death has begun, the headset is not snapped back.
    /// </summary>
    private void OnReleasedWasNotSwappedBetweenHands(GrabbableItem obj)
    {
        if (deathStarted == false)
        {
            StartCoroutine(HeadsetSnapBackRoutine(.05f));
        }
        else
        {
            Debug.Log("don't snap back");
        }
    }

    /// <summary>
    /// Grabbing is disabled for the whole routine. The lerp stops short of 1, so the origin pose is
    /// set explicitly afterwards. Then the hurt sounds play, the rigidbody becomes kinematic, the
    /// static head returns and the animator gets SnapBack. Grabbing is re-enabled only after one
    /// more second.
    /// </summary>
    private IEnumerator HeadsetSnapBackRoutine( float duration )
    {
        isSnappingBack = true;
        float currentTime = 0f;
        Vector3 headsetStartPos = grabbableHeadset.transform.position;
        Quaternion headsetStartRot = grabbableHeadset.transform.rotation;

        ToggleHeadsetGrabable(false);

        while ( currentTime < duration)
        {

            grabbableHeadset.transform.position = Vector3.Lerp(headsetStartPos, headsetOrigin.position, currentTime / duration);
            grabbableHeadset.transform.rotation = Quaternion.Lerp(headsetStartRot, headsetOrigin.rotation, currentTime / duration);
            currentTime += Time.deltaTime;
            yield return null;
        }
        grabbableHeadset.transform.position = headsetOrigin.position;
        grabbableHeadset.transform.rotation = headsetOrigin.rotation;

        //play spring sound
        Debug.Log("returned to original position");
        StopAudio();

        voiceAudioSourceHelper.Play(snapHurtClip[UnityEngine.Random.Range(0, snapHurtClip.Length)]);
        AudioManager.Instance.Play(snapSFXClip, snapSFXPreset, voiceAudioSourceHelper.transform, 1, 1);
        grabbableHeadsetRigidbody.isKinematic = true;
        maskPullAnimator.gameObject.SetActive(false);
        headBase.SetActive(true);
        headsetBase.SetActive(true);
        headAnimator.SetTrigger( "SnapBack" );

        yield return new WaitForSeconds(1f);
        ToggleHeadsetGrabable( true );

        isSnappingBack = false;
    }

    /// <summary>
    /// Hides every head variant, including the hair tuft, and plays Explode; Death follows after
    /// 1.15 seconds.
    /// </summary>
    private void PlayDeathAnimation()
    {
        Debug.Log("play death animation");
        maskPullAnimator.gameObject.SetActive(false);
        headBase.SetActive(false);
        headsetBase.SetActive(false);
        hairTuft.SetActive(false);

        explodeAnimator.gameObject.SetActive(true);
        explodeAnimator.Play("Explode");

        StartCoroutine(WaitForDeathAnimation(1.15f));
    }

    private IEnumerator WaitForDeathAnimation(float deathAnimationClipLength)
    {
        yield return new WaitForSeconds(deathAnimationClipLength);

        Death();
    }

    public void ToggleHeadsetGrabable(bool state = true)
    {
        grabbableHeadset.enabled = state;
        headsetMeshHighlight.enabled = state;
    }

    /// <summary>
    /// After the first hand-off, a line plays when a random value from 0 to 1 is at or below
    /// gotItPlaybackChance. With a chance of 0.25, about one hand-off in four gets a line.
    /// </summary>
    private void ItemAutoGrabbed(HandPassingController obj)
    {
        if (isFirstPassalong == true)
        {
            isFirstPassalong = false;
            voiceAudioSourceHelper.Play(gotItClips[UnityEngine.Random.Range(0, gotItClips.Length)]);
        }
        else
        {
            float randomValue = UnityEngine.Random.Range(0f, 1f);
            if (gotItPlaybackChance >= randomValue)
            {
                voiceAudioSourceHelper.Play(gotItClips[UnityEngine.Random.Range(0, gotItClips.Length)]);
            }
        }
    }

    /// <summary>
    /// Plays the Vomit state by its hash whenever the consumption effect activates.
    /// </summary>
    private void BarfingController_OnEffectActivated( ItemConsumptionEffect obj )
    {
        Debug.Log("trigger barf anim");
        headAnimator.Play(Animator.StringToHash("Vomit"));
    }
}
