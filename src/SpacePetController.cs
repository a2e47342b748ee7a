/*
 * Drives a hovering pet creature through Unity physics. While it hovers, Update steers the root
 * Rigidbody every frame toward a hover point and a look point, using spring-like acceleration, a
 * bob, random drift and a speed cap; otherwise gravity (unless the environment is zero-G) and
 * inert drag take over. Other components call the public actions (hover, look, curl, pounce,
 * engage the sucker, eat, poop, sleep, die), and the pet reports back through events for food,
 * noticed items, damage, grabs, attachment, portals and environment changes. The pounce, eating
 * and sleep coroutine handles double as state flags, so each of those three actions can run only
 * once at a time. The pet registers with the nearest environment in Start and again after release,
 * detaching, portal crossing or going home, each time reparenting under that environment's
 * transient scene root.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Teleportation;

public class SpacePetController : MonoBehaviour
{
    /// <summary>
    /// Each of these events starts with an empty delegate, so raising it with no subscribers does
    /// nothing instead of throwing.
    /// </summary>
    public event Action OnRootGrabbed = delegate { };
    public event Action OnRootReleased = delegate { };
    public event Action<AttachablePoint> OnSuckerEngaged = delegate { };
    public event Action OnSuckerDisengaged = delegate { };
    public event Action<SpacePetStimulus> OnFoodAvailable = delegate { };
    public event Action<float> OnHurt = delegate { };
    public event Action<PickupableItem> OnItemNoticed = delegate { };
    
    /// <summary>
    /// These two use custom handler types and are null-checked before they are raised.
    /// </summary>
    public event SpacePetCrossedPortalEventHandler OnCrossedPortal = delegate { };
    public event SpacePetEnvironmentChangedEventHandler OnEnvironmentChanged = delegate { };
    
    /// <summary>
    /// Linear drag while not hovering; Awake and StopHovering apply it.
    /// </summary>
    [SerializeField]
    private float inertDrag = 0f;
    
    /// <summary>
    /// Pounce progress gained per second. At 3 a pounce lasts about a third of a second.
    /// </summary>
    [SerializeField]
    private float pounceSpeed = 3f;
    
    /// <summary>
    /// Scales the Arc curve offset that is added upward along the pounce path.
    /// </summary>
    [SerializeField]
    private float pounceArcHeight = 1f;
    
    [SerializeField]
    private float hoverDrag = 0.5f;
    
    [SerializeField]
    private float hoverAngularDrag = 1f;
    
    [SerializeField]
    private float inertAngularDrag = 0.1f;
    
    /// <summary>
    /// Range of seconds between new drift directions. Being drunk doubles it, so 0.25–0.75 becomes
    /// 0.5–1.5.
    /// </summary>
    [SerializeField]
    private float minHoverNoiseInterval = 0.25f;
    
    [SerializeField]
    private float maxHoverNoiseInterval = 0.75f;
    
    /// <summary>
    /// Strength of the random horizontal drift. PrepareToDie sets it to zero for the rest of the
    /// pet's life.
    /// </summary>
    [SerializeField]
    private float hoverNoiseScale = 1f;
    
    /// <summary>
    /// Turning acceleration toward the look point; it is halved while drunk.
    /// </summary>
    [SerializeField]
    private float lookAcceleration = 100f;
    
    [SerializeField]
    private PhysicMaterial hoverPhysMaterial = null;
    
    [SerializeField]
    private PhysicMaterial inertPhysMaterial = null;
    
    [SerializeField]
    private float minBlinkInterval = 0.5f;
    
    [SerializeField]
    private float maxBlinkInterval = 4f;
    
    /// <summary>
    /// Turning acceleration that pulls the pet's up vector toward the current up-axis override.
    /// </summary>
    [SerializeField]
    private float stayUprightAcceleration = 50f;
    
    /// <summary>
    /// Spring constant from hover offset to acceleration: a pet 0.5 units from its point gets 0.5 *
    /// 20 = 10 units/s², halved while drunk.
    /// </summary>
    [SerializeField]
    private float hoverAcceleration = 20f;
    
    /// <summary>
    /// Amplitude and frequency of the vertical bob read from the Wave curve in UpdateMovement.
    /// </summary>
    [SerializeField]
    private float hoverWaveAcceleration = 1f;
    
    [SerializeField]
    private float hoverWaveFrequency = 0.5f;
    
    [SerializeField]
    private float maxSpeed = 1f;
    
    /// <summary>
    /// Radius used to latch reachedHoverPoint. It is compared squared, and the squared value is
    /// multiplied by 10 when drunk, so 0.1 becomes about 0.316.
    /// </summary>
    [SerializeField]
    private float hoverPointReachDistance = 0.1f;
    
    /// <summary>
    /// Once the point has been reached, a push that moves the pet at least this far makes it adopt
    /// its new position as the hover point instead of returning.
    /// </summary>
    [SerializeField]
    private float hoverPointNudgeAdjustDistance = 0.4f;

    /// <summary>
    /// Seconds the eating animation takes; the item is fully shrunk after the first half.
    /// </summary>
    [SerializeField]
    private float eatingDuration = 1f;

    [SerializeField]
    private float poopDelay = 0.75f;

    /// <summary>
    /// Fluid types that raise blood alcohol by one per collected particle unit.
    /// </summary>
    [SerializeField]
    private List<WorldItemData> alcoholicDatas = new List<WorldItemData>();

    /// <summary>
    /// Blood alcohol both caps at this value and triggers drunkenness on reaching it. With the
    /// sober threshold of 50 and detox of 10 per second, a pet capped at 200 sobers up after about
    /// 15 s without drinking.
    /// </summary>
    [SerializeField]
    private float drunkAlcoholThreshold = 200f;

    [SerializeField]
    private float soberAlcoholThreshold = 50f;

    [SerializeField]
    private float detoxRate = 10f;
    
    [SerializeField]
    private UniqueObjectData pistolData = null;
    
    /// <summary>
    /// Dodge tuning: a beam counts as aimed at the pet only if it passes within the radial
    /// distance; the dodge waits until the beam is about the linear distance away, then steps aside
    /// by dodgeDistance.
    /// </summary>
    [SerializeField]
    private float minRadialDistanceToBeam = 0.3f;
    
    [SerializeField]
    private float minLinearDistanceToBeam = 1f;
    
    [SerializeField]
    private float dodgeDistance = 0.15f;
    
    /// <summary>
    /// Shake detection for held items: the watch stops once the item is this far from the attention
    /// zone. The move and rotate speeds are averaged over the sample window.
    /// </summary>
    [SerializeField]
    private float maxWaitForItemShakeDistance = 0.4f;
    
    [SerializeField]
    private float waitForItemShakeSampleWindow = 1f;
    
    [SerializeField]
    private float itemShakeMoveSpeedThreshold = 1f;
    
    [SerializeField]
    private float itemShakeRotateSpeedThreshold = 360f;
    
    /// <summary>
    /// Colliders that ConfigurePhysicality toggles and that get the hover or inert physic material.
    /// </summary>
    [SerializeField]
    private Collider[] physicalColliders = new Collider[0];

    [SerializeField]
    private ItemCollectionZone eatingZone;

    [SerializeField]
    private ParticleCollectionZone drinkingZone;

    [SerializeField]
    private HurtTarget hurtTarget;

    [SerializeField]
    private TriggerEvents attentionZone;

    [SerializeField]
    private BodyPartDetectionZone handTouchZone;

    [SerializeField]
    private ParticleSystem hoverPfx = null;

    [SerializeField]
    private ParticleSystem foodChunksPfx = null;

    [SerializeField]
    private ParticleSystem drunkPfx = null;

    [SerializeField]
    private Transform snotBubblePivot = null;

    [SerializeField]
    private GameObject poopPrefab = null;
    
    [SerializeField]
    private Rigidbody rootRigidbody = null;
    
    [SerializeField]
    private GrabbableItem rootGrabbable = null;
    
    [SerializeField]
    private AttachableItem rootAttachable = null;
    
    [SerializeField]
    private Animator animator = null;
    
    [SerializeField]
    private SpacePetVoiceController voice = null;
    
    [SerializeField]
    private SpacePetIntelligence intelligence = null;
    
    [SerializeField]
    private SpacePetGrabberController grabber = null;
    
    [SerializeField]
    private LanlaLin.Portals.PortalCrosser portalCrosser = null;
    
    [SerializeField]
    private GameObject dyingPrefab = null;
    
    /// <summary>
    /// Identifies the Transform that GoHome teleports to.
    /// </summary>
    [SerializeField]
    private UniqueObjectData homeTeleportPointData = null;
    
    /// <summary>
    /// Set only by RegisterSelfWithEnvironment. StopHovering reads it without a null check, so
    /// registration must come first.
    /// </summary>
    private SpacePetEnvironment environment = null;
    public SpacePetEnvironment Environment
    {
        get { return environment; }
    }
    
    private bool isHovering = false;
    public bool IsHovering
    {
        get { return isHovering; }
    }
    
    /// <summary>
    /// Baseline up axis; the per-frame override is reset to it after every hover update.
    /// </summary>
    private Vector3 upAxis = Vector3.up;
    
    private Vector3 upAxisOverride = Vector3.up;
    
    /// <summary>
    /// Speed cap for the next hover update only; UpdateMovement resets it to maxSpeed after reading
    /// it.
    /// </summary>
    private float maxSpeedOverride = 0f;
    
    private Vector3 hoverPoint = Vector3.zero;
    public Vector3 HoverPoint
    {
        get { return hoverPoint; }
    }
    
    private Vector3 lookPoint = Vector3.zero;
    public Vector3 LookPoint
    {
        get { return lookPoint; }
    }
    
    private Transform hoverTarget = null;
    public Transform HoverTarget
    {
        get { return hoverTarget; }
    }
    
    private Transform lookTarget = null;
    public Transform LookTarget
    {
        get { return lookTarget; }
    }

    /// <summary>
    /// The coroutine picks the target drift direction, and the current one slerps toward it each
    /// frame for smooth wandering.
    /// </summary>
    private Vector3 targetHoverNoiseDir = Vector3.zero;
    private Vector3 hoverNoiseDir = Vector3.zero;

    /// <summary>
    /// Reports zero while kinematic, for example during a pounce, since the Rigidbody velocity is
    /// not driving motion then.
    /// </summary>
    public Vector3 Velocity
    {
        get
        {
            if (rootRigidbody != null && !rootRigidbody.isKinematic)
            {
                return rootRigidbody.velocity;
            }
            else
            {
                return Vector3.zero;
            }
        }
    }
    
    public float MaxSpeed
    {
        get { return maxSpeed; }
    }
    
    /// <summary>
    /// Set by CheckForFood and cleared at the start of each scan; EatAsync consumes it.
    /// </summary>
    private SpacePetStimulus availableFoodItem = null;
    private Coroutine pounceCoroutine = null;
    private Coroutine eatingCoroutine = null;
    private Coroutine sleepCoroutine = null;
    
    /// <summary>
    /// Set through ConfigurePhysicality; when false, UpdateMovement never moves the hover point to
    /// where the pet was pushed.
    /// </summary>
    private bool canBeNudged = true;
    
    public bool IsDrunk
    {
        get { return isDrunk; }
    }
    
    public bool IsVulnerable
    {
        get { return isVulnerable; }
        set { isVulnerable = value; }
    }
    
    public bool IsGrabbed
    {
        get { return rootGrabbable.IsCurrInHand; }
    }
    
    public InteractionHandController CurrentGrabbingHand
    {
        get { return rootGrabbable.CurrInteractableHand; }
    }
    
    /// <summary>
    /// Sleeping is defined by the sleep coroutine handle being non-null.
    /// </summary>
    public bool IsSleeping
    {
        get { return (sleepCoroutine != null); }
    }
    
    public bool IsSuckerEngaged
    {
        get { return (rootAttachable.CurrentlyAttachedTo != null); }
    }
    
    public AttachablePoint CurrentSuckerTarget
    {
        get { return rootAttachable.CurrentlyAttachedTo; }
    }
    
    /// <summary>
    /// Eating is enabled by activating the zone's GameObject. Enabling also calls the zone's
    /// ResetState and its sync method; disabling only deactivates it.
    /// </summary>
    public bool CanEat
    {
        get { return eatingZone.gameObject.activeSelf; }
        set
        {
            eatingZone.gameObject.SetActive(value);
            if (value)
            {
                eatingZone.RigidbodyTriggerEvents.ResetState();
                eatingZone.HACK_SyncCollectionToRigidbodyEnterExitTrigger();
            }
        }
    }
    
    public bool CanDrink
    {
        get { return drinkingZone.gameObject.activeSelf; }
        set { drinkingZone.gameObject.SetActive(value); }
    }
    
    public bool IsEating
    {
        get { return (eatingCoroutine != null); }
    }
    
    private bool isCurled = false;
    
    private bool isConstipated = false;
    public bool IsConstipated
    {
        get { return isConstipated; }
        set { isConstipated = value; }
    }
    
    private bool isFull = false;
    public bool IsFull
    {
        get { return isFull; }
        set { isFull = value; }
    }
    
    public List<HandController> TouchingHands
    {
        get { return handTouchZone.DetectedHandControllers; }
    }
    
    private bool isVulnerable = false;
    
    private bool isDrunk = false;
    
    /// <summary>
    /// Stays between 0 and drunkAlcoholThreshold: drinking adds and clamps, and ProcessAlcohol
    /// subtracts and clamps at 0.
    /// </summary>
    private float bloodAlcoholLevel = 0f;
    
    /// <summary>
    /// Set by the drink handler, and cleared at the end of ProcessAlcohol after it has skipped
    /// detox for that pass.
    /// </summary>
    private bool consumedAlcoholThisFrame = false;
    
    public float HoverPointReachDistance
    {
        get { return hoverPointReachDistance; }
    }
    
    /// <summary>
    /// Latch that stays true until the hover point changes; it is not re-tested while true.
    /// </summary>
    private bool reachedHoverPoint = false;
    public bool ReachedHoverPoint
    {
        get { return reachedHoverPoint; }
    }
    
    /// <summary>
    /// Last hover point that UpdateMovement saw; a difference resets the reached latch.
    /// </summary>
    private Vector3 prevHoverPoint = Vector3.zero;
    public Vector3 PrevHoverPoint
    {
        get { return prevHoverPoint; }
    }
    
    /// <summary>
    /// Items that already have a shake watcher, so a second trigger entry does not start a
    /// duplicate.
    /// </summary>
    private List<PickupableItem> waitingForShakeItems = new List<PickupableItem>();

    public SpacePetIntelligence Intelligence
    {
        get { return intelligence; }
    }

    public SpacePetVoiceController Voice
    {
        get { return voice; }
    }

    public SpacePetGrabberController Grabber
    {
        get { return grabber; }
    }

    /// <summary>
    /// Animator parameter hashes, filled in Awake so per-frame calls avoid string lookups.
    /// </summary>
    private int blinkAnimTrigger = 0;
    private int curlAnimTrigger = 0;
    private int uncurlAnimTrigger = 0;
    private int sleepAnimTrigger = 0;
    private int wakeUpAnimTrigger = 0;
    private int drunkAnimParam = 0;
    private int drinkingAnimParam = 0;

    /// <summary>
    /// Starts with inert drag. Hover drag applies only once StartHovering runs.
    /// </summary>
    private void Awake()
    {
        rootRigidbody.drag = inertDrag;
        rootRigidbody.angularDrag = inertAngularDrag;
        
        blinkAnimTrigger = Animator.StringToHash("Blink");
        curlAnimTrigger = Animator.StringToHash("Curl");
        uncurlAnimTrigger = Animator.StringToHash("Uncurl");
        sleepAnimTrigger = Animator.StringToHash("Sleep");
        wakeUpAnimTrigger = Animator.StringToHash("WakeUp");
        drunkAnimParam = Animator.StringToHash("Drunk");
        drinkingAnimParam = Animator.StringToHash("Drinking");
    }

    /// <summary>
    /// The pistol is looked up only here, so its shots are dodged only if it exists when this
    /// component is enabled.
    /// </summary>
    private void OnEnable()
    {
        rootGrabbable.OnGrabbed += RootGrabbable_OnGrabbed;
        rootGrabbable.OnReleased += RootGrabbable_OnReleased;
        
        rootAttachable.OnAttach += Sucker_OnAttach;
        rootAttachable.OnDetach += Sucker_OnDetach;
        
        attentionZone.OnEnterTrigger += AttentionZone_OnEnterTrigger;
        
        hurtTarget.OnTargetHit += HurtTarget_OnTargetHit;
        
        drinkingZone.OnParticleQuantityUnitAdded += DrinkZone_OnParticleQuantityUnitAdded;
        
        portalCrosser.Crossed += PortalCrosser_Crossed;
        
        GlobalStorage.Instance.TeleportationController.OnWillTeleport += TeleportationController_OnWillTeleport;

        RicksLaserPistolController pistol = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<RicksLaserPistolController>(pistolData);
        if (pistol != null)
        {
            pistol.OnShoot += Pistol_OnShoot;
        }
    }

    /// <summary>
    /// Checks that the global managers still exist before unsubscribing, and does not use the
    /// creating accessors.
    /// </summary>
    private void OnDisable()
    {
        rootGrabbable.OnGrabbed -= RootGrabbable_OnGrabbed;
        rootGrabbable.OnReleased -= RootGrabbable_OnReleased;
        
        rootAttachable.OnAttach -= Sucker_OnAttach;
        rootAttachable.OnDetach -= Sucker_OnDetach;
        
        attentionZone.OnEnterTrigger -= AttentionZone_OnEnterTrigger;
        
        hurtTarget.OnTargetHit -= HurtTarget_OnTargetHit;
        
        drinkingZone.OnParticleQuantityUnitAdded -= DrinkZone_OnParticleQuantityUnitAdded;
        
        portalCrosser.Crossed -= PortalCrosser_Crossed;

        if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null)
        {
            GlobalStorage.no_instantiate_instance.TeleportationController.OnWillTeleport -= TeleportationController_OnWillTeleport;
        }

        if (UniqueObjectManager._instanceNoCreate != null)
        {
            RicksLaserPistolController pistol = UniqueObjectManager._instanceNoCreate.GetComponentByUniqueObjectData<RicksLaserPistolController>(pistolData);
            if (pistol != null)
            {
                pistol.OnShoot -= Pistol_OnShoot;
            }
        }
    }

    /// <summary>
    /// Registers first so that environment is non-null before anything can call StopHovering. The
    /// overrides are seeded before the coroutines start.
    /// </summary>
    private void Start()
    {
        RegisterSelfWithEnvironment();
        
        CanEat = false;
        CanDrink = false;
        
        maxSpeedOverride = maxSpeed;
        upAxisOverride = upAxis;
        
        StartCoroutine(HoverNoiseAsync());
        StartCoroutine(BlinkAsync());
        
        // event
        WorldEventsManager.Instance.EventOccurredSingleItem(rootGrabbable.InteractableItem.WorldItemData, "ACTIVATED");
    }

    /// <summary>
    /// Reports deactivation only if the events manager still exists, then unsubscribes from the
    /// environment's pings.
    /// </summary>
    private void OnDestroy()
    {
        //event
        if (WorldEventsManager._instanceNoCreate != null)
        {
            WorldEventsManager._instanceNoCreate.EventOccurredSingleItem(rootGrabbable.InteractableItem.WorldItemData, "DEACTIVATED");
        }
        
        UnregisterSelfWithEnvironment();
    }
    
    /// <summary>
    /// Captures the old environment, unsubscribes from it so pings are never subscribed twice, then
    /// joins the environment nearest the current position and reparents under its transient root.
    /// The change event gets the new and previous environments; the previous is null on first
    /// registration and may equal the new one.
    /// </summary>
    public void RegisterSelfWithEnvironment()
    {
        SpacePetEnvironment prevEnvironment = environment;
        
        UnregisterSelfWithEnvironment();
        environment = SpacePetManager.Instance.FindNearestEnvironment(transform.position);
        environment.RegisterPet(this);
        environment.OnStimulusPing += Environment_OnStimulusPing;
        transform.SetParent(environment.GetTransientSceneRoot());
        
        if (OnEnvironmentChanged != null)
        {
            OnEnvironmentChanged(this, environment, prevEnvironment);
        }
    }
    
    /// <summary>
    /// Safe to call repeatedly: it does nothing once environment is null.
    /// </summary>
    private void UnregisterSelfWithEnvironment()
    {
        if (environment != null)
        {
            environment.OnStimulusPing -= Environment_OnStimulusPing;
            environment.UnregisterPet(this);
            environment = null;
        }
    }
    
    /// <summary>
    /// Applies all three switches together; canBeNudged only takes effect in UpdateMovement's
    /// reached-point check.
    /// </summary>
    public void ConfigurePhysicality(bool canCollide, bool canBeGrabbed, bool canBeNudged)
    {
        for (int i = 0; i < physicalColliders.Length; ++i)
        {
            physicalColliders[i].enabled = canCollide;
        }
        rootGrabbable.enabled = canBeGrabbed;
        this.canBeNudged = canBeNudged;
    }
    
    /// <summary>
    /// Idle voice is Drunk or Normal depending on the current drunk flag.
    /// </summary>
    private void SetIdleVoiceState()
    {
        voice.ChangeVoiceState(isDrunk ? SpacePetVoiceState.Drunk : SpacePetVoiceState.Normal);
    }
    
    /// <summary>
    /// Does nothing if no hand holds the pet.
    /// </summary>
    public void ForceEscapeGrab()
    {
        if (rootGrabbable.IsCurrInHand)
        {
            rootGrabbable.CurrInteractableHand.TryRelease(true, true);
        }
    }
    
    /// <summary>
    /// isHovering is set first because LookInDirection returns early when the pet is not hovering.
    /// The initial look uses the flattened forward vector; if the pet faces straight up or down,
    /// that normalizes to zero and world forward is used instead.
    /// </summary>
    private void StartHovering()
    {
        isHovering = true;
        rootRigidbody.useGravity = false;
        rootRigidbody.drag = hoverDrag;
        rootRigidbody.angularDrag = hoverAngularDrag;
        hoverPfx.Play();
        for (int i = 0; i < physicalColliders.Length; ++i)
        {
            physicalColliders[i].sharedMaterial = hoverPhysMaterial;
        }
        
        Vector3 lookDir = transform.forward;
        lookDir.y = 0f;
        lookDir.Normalize();
        if (lookDir.sqrMagnitude == 0f)
        {
            lookDir = Vector3.forward;
        }
        LookInDirection(lookDir);
    }
    
    /// <summary>
    /// Only stores the Transform; UpdateMovement copies its position into hoverPoint every frame
    /// while it is non-null.
    /// </summary>
    public void HoverAtTarget(Transform hoverTarget)
    {
        this.hoverTarget = hoverTarget;
        rootRigidbody.useGravity = false;
        
        if (!isHovering)
        {
            StartHovering();
        }
    }
    
    /// <summary>
    /// Clears hoverTarget so that this fixed point is not overwritten by a tracked Transform on the
    /// next update.
    /// </summary>
    public void HoverAtPoint(Vector3 hoverPoint)
    {
        this.hoverPoint = hoverPoint;
        hoverTarget = null;
        rootRigidbody.useGravity = false;
        
        if (!isHovering)
        {
            StartHovering();
        }
    }
    
    public void HoverAtCurrentPosition()
    {
        HoverAtPoint(transform.position);
    }
    
    /// <summary>
    /// Drops anything held, shuts both mouth zones, stops hovering (restoring gravity unless
    /// zero-G) and detaches before playing the curl animation.
    /// </summary>
    public void Curl()
    {
        grabber.ReleaseTarget();
        CanEat = false;
        CanDrink = false;
        StopHovering();
        DisengageSucker();
        
        animator.SetTrigger(curlAnimTrigger);
        isCurled = true;
    }
    
    /// <summary>
    /// Ignored unless currently curled, so the uncurl trigger cannot fire without a prior curl.
    /// </summary>
    public void Uncurl()
    {
        if (!isCurled)
        {
            return;
        }
        
        animator.SetTrigger(uncurlAnimTrigger);
        isCurled = false;
    }
    
    /// <summary>
    /// Clears targets and restores the baseline speed and up-axis overrides, so the next hover
    /// starts from defaults.
    /// </summary>
    public void StopHovering()
    {
        if (isHovering)
        {
            isHovering = false;
            hoverTarget = null;
            lookTarget = null;
            maxSpeedOverride = maxSpeed;
            upAxisOverride = upAxis;
            rootRigidbody.useGravity = (!environment.IsZeroG);
            rootRigidbody.drag = inertDrag;
            rootRigidbody.angularDrag = inertAngularDrag;
            hoverPfx.Stop();
            for (int i = 0; i < physicalColliders.Length; ++i)
            {
                physicalColliders[i].sharedMaterial = inertPhysMaterial;
            }
        }
    }
    
    /// <summary>
    /// Look requests are dropped while not hovering; StopHovering clears lookTarget anyway.
    /// </summary>
    public void LookAtTarget(Transform lookTarget)
    {
        if (!isHovering)
        {
            return;
        }
        
        this.lookTarget = lookTarget;
    }
    
    public void LookAtPoint(Vector3 lookPoint)
    {
        if (!isHovering)
        {
            return;
        }
        
        this.lookPoint = lookPoint;
        lookTarget = null;
    }
    
    public void LookInDirection(Vector3 lookDir)
    {
        if (!isHovering)
        {
            return;
        }
        
        // Turns a direction into a point 100 units away. Only the normalized look vector is used,
        // so a distant point behaves like a fixed direction.
        lookPoint = transform.position + lookDir * 100f;
        lookTarget = null;
    }
    
    /// <summary>
    /// Unlike StartHovering there is no fallback here: facing straight up or down gives a zero
    /// direction, the look point becomes the pet's own position, and no turning torque results.
    /// </summary>
    public void LookAtHorizon()
    {
        Vector3 lookDir = transform.forward;
        lookDir.y = 0f;
        lookDir.Normalize();
        LookInDirection(lookDir);
    }
    
    /// <summary>
    /// This override and the speed override last for one hover update and must be reissued every
    /// frame to persist.
    /// </summary>
    public void OverrideUpAxis(Vector3 upAxisOverride)
    {
        this.upAxisOverride = upAxisOverride;
    }
    
    public void OverrideMaxSpeed(float maxSpeedOverride)
    {
        this.maxSpeedOverride = maxSpeedOverride;
    }
    
    /// <summary>
    /// Raises OnItemNoticed for any non-null item; the three callers are attention-zone entry, a
    /// detected shake and environment pings.
    /// </summary>
    public void NoticeItem(PickupableItem item)
    {
        if (item != null && OnItemNoticed != null)
        {
            OnItemNoticed(item);
        }
    }
    
    /// <summary>
    /// Runs for the pet's whole life, but picks a new flat random direction only while hovering.
    /// </summary>
    private IEnumerator HoverNoiseAsync()
    {
        while (true)
        {
            if (isHovering)
            {
                targetHoverNoiseDir = UnityEngine.Random.onUnitSphere;
                targetHoverNoiseDir.y = 0f;
                targetHoverNoiseDir.Normalize();
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(minHoverNoiseInterval, maxHoverNoiseInterval) * (isDrunk ? 2 : 1));
        }
    }
    
    /// <summary>
    /// Skips the blink trigger while sleeping or curled but keeps its timing loop.
    /// </summary>
    private IEnumerator BlinkAsync()
    {
        while (true)
        {
            if (sleepCoroutine == null && !isCurled)
            {
                animator.SetTrigger(blinkAnimTrigger);
            }
            yield return new WaitForSeconds(UnityEngine.Random.Range(minBlinkInterval, maxBlinkInterval));
        }
    }
    
    /// <summary>
    /// Movement runs first, then the food scan, then detox.
    /// </summary>
    private void Update()
    {
        UpdateMovement();
        CheckForFood();
        ProcessAlcohol();
    }

    /// <summary>
    /// Animator triggers stay set until a transition consumes them, so they are reset at the end of
    /// every frame to stop stale requests from firing later. The drinking flag is also cleared once
    /// the sucker is detached.
    /// </summary>
    private void LateUpdate()
    {
        animator.ResetTrigger(blinkAnimTrigger);
        animator.ResetTrigger(curlAnimTrigger);
        animator.ResetTrigger(uncurlAnimTrigger);
        animator.ResetTrigger(sleepAnimTrigger);
        animator.ResetTrigger(wakeUpAnimTrigger);

        if (!IsSuckerEngaged && animator.GetBool(drinkingAnimParam))
        {
            animator.SetBool(drinkingAnimParam, false);
        }
    }
    
    /// <summary>
    /// Skipped while eating or when the zone is empty. Only the first collected item that has a
    /// stimulus is judged: food qualifies if the pet is neither full nor constipated, medicine only
    /// if constipated, and otherwise the scan ends without checking later items. OnFoodAvailable
    /// fires on every frame that the item qualifies.
    /// </summary>
    private void CheckForFood()
    {
        if (eatingCoroutine != null || eatingZone.ItemsInCollection.Count == 0)
        {
            return;
        }
        
        availableFoodItem = null;
        for (int i = 0; i < eatingZone.ItemsInCollection.Count; ++i)
        {
            PickupableItem pickupable = eatingZone.ItemsInCollection[i];
            if (pickupable == null)
            {
                continue;
            }
            
            SpacePetStimulus stimulus = pickupable.GetComponent<SpacePetStimulus>();
            if (stimulus != null)
            {
                if (stimulus.PetAttitude == SpacePetAttitude.Eat && !isFull && !isConstipated || 
                    stimulus.PetAttitude == SpacePetAttitude.Medicate && isConstipated)
                {
                    availableFoodItem = stimulus;
                    OnFoodAvailable(stimulus);
                    break;
                }
                else
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Detox runs only on passes where no alcohol arrived. For example, at level 120 with rate 10
    /// and a 0.02 s frame the level drops to 119.8; drunkenness ends at or below the sober
    /// threshold.
    /// </summary>
    private void ProcessAlcohol()
    {
        if (bloodAlcoholLevel > 0f && !consumedAlcoholThisFrame)
        {
            bloodAlcoholLevel = Mathf.Max(0f, bloodAlcoholLevel - Time.deltaTime * detoxRate);
            if (isDrunk && bloodAlcoholLevel <= soberAlcoholThreshold)
            {
                SetDrunk(false);
            }
        }

        consumedAlcoholThisFrame = false;
    }

    /// <summary>
    /// The voice and the drunk particles switch only from the Normal state (or back from Drunk), so
    /// other voice states such as sleeping are left alone. The animator parameter is always
    /// updated.
    /// </summary>
    private void SetDrunk(bool isDrunk)
    {
        this.isDrunk = isDrunk;
        if (isDrunk)
        {
            if (voice.VoiceState == SpacePetVoiceState.Normal)
            {
                voice.ChangeVoiceState(SpacePetVoiceState.Drunk);
                drunkPfx.Play();
            }
            animator.SetFloat(drunkAnimParam, 1f);
        }
        else
        {
            if (!isDrunk && voice.VoiceState == SpacePetVoiceState.Drunk)
            {
                SetIdleVoiceState();
                drunkPfx.Stop();
            }
            animator.SetFloat(drunkAnimParam, 0f);
        }
    }

    /// <summary>
    /// Works only while hovering with a non-kinematic Rigidbody, so a pounce or the grounded state
    /// leaves physics alone. It adds accelerations for spring, bob, drift and uprighting and then
    /// writes velocity directly.
    /// </summary>
    private void UpdateMovement()
    {
        if (rootRigidbody != null && !rootRigidbody.isKinematic && isHovering)
        {
            if (hoverTarget != null)
            {
                hoverPoint = hoverTarget.position;
            }
            if (lookTarget != null)
            {
                lookPoint = lookTarget.position;
            }
            
            Vector3 hoverVector = hoverPoint - transform.position;
            Vector3 lookVector = lookPoint - transform.position;
            Vector3 finalVelocityDelta = Vector3.zero;
            Vector3 finalAngularVelocityDelta = Vector3.zero;

			// A new hover point from either source clears the reached latch so reaching is tested
			// again.
			if (hoverPoint != prevHoverPoint)
			{
				prevHoverPoint = hoverPoint;
				reachedHoverPoint = false;
			}

			// After arrival, a push of at least the nudge distance moves the hover point to the
			// current position, so the pet settles where it was pushed instead of springing back.
			if (reachedHoverPoint)
            {
				if (canBeNudged && hoverVector.sqrMagnitude >= hoverPointNudgeAdjustDistance * hoverPointNudgeAdjustDistance)
				{
					hoverPoint = transform.position;
				}
            }
			else
			{
				// The drunk factor multiplies the squared radius, which makes arrival easier to
				// register.
				reachedHoverPoint = (hoverVector.sqrMagnitude <= hoverPointReachDistance * hoverPointReachDistance * (isDrunk ? 10 : 1));
			}
            
            // Drunk pets use 2: spring and turning are halved, the speed cap is halved, and bob
            // and drift amplitudes double while the bob frequency halves.
            float speedScale = isDrunk ? 2 : 1;
            
            finalVelocityDelta += hoverVector * hoverAcceleration / speedScale;
            finalVelocityDelta += Vector3.up * CommonCurves.Wave.Evaluate(Time.time * hoverWaveFrequency / speedScale) * hoverWaveAcceleration * speedScale;
            
            // Drift is suppressed while asleep or while any hand is in the touch zone.
            if (sleepCoroutine == null && handTouchZone.DetectedHandControllers.Count == 0)
            {
                finalVelocityDelta += hoverNoiseDir * hoverNoiseScale * speedScale;
                hoverNoiseDir = Vector3.Slerp(hoverNoiseDir, targetHoverNoiseDir, Time.deltaTime * 1f);
            }
            
            // Adding the velocity tilts the desired up axis in the direction of travel, so a drunk
            // pet leans into its motion.
            if (isDrunk)
            {
                upAxisOverride += rootRigidbody.velocity * speedScale;
            }
            
            // The cross product of the current and desired axes gives a rotation axis whose length
            // grows with the sine of the angle between them, so the torque fades as the axes
            // align.
            finalAngularVelocityDelta += Vector3.Cross(transform.up, upAxisOverride) * stayUprightAcceleration / speedScale;
            finalAngularVelocityDelta += Vector3.Cross(transform.forward, lookVector.normalized) * lookAcceleration / speedScale;
            
            // The override is consumed here, so callers must reapply it each frame.
            upAxisOverride = upAxis;
            
            Vector3 finalVelocity = rootRigidbody.velocity + finalVelocityDelta * Time.deltaTime;
            Vector3 finalAngularVelocity = rootRigidbody.angularVelocity + finalAngularVelocityDelta * Time.deltaTime;
            
            // Example: maxSpeed 1 while drunk gives a cap of 0.5, and a velocity of (0.6, 0.8, 0)
            // with length 1 is rescaled to (0.3, 0.4, 0).
            float finalMaxSpeed = maxSpeedOverride / speedScale;
            maxSpeedOverride = maxSpeed;
            if (finalVelocity.sqrMagnitude > finalMaxSpeed * finalMaxSpeed)
            {
                finalVelocity = finalVelocity.normalized * finalMaxSpeed;
            }
            
            rootRigidbody.velocity = finalVelocity;
            rootRigidbody.angularVelocity = finalAngularVelocity;
        }
    }
    
    /// <summary>
    /// Returns null instead of starting a second pounce while one is running.
    /// </summary>
    public Coroutine Pounce(Transform target, bool guaranteeHit = false)
    {
        if (pounceCoroutine != null)
        {
            return null;
        }
        
        pounceCoroutine = StartCoroutine(PounceAsync(target, guaranteeHit));
        
        return pounceCoroutine;
    }
    
    /// <summary>
    /// Makes the body kinematic and moves the sucker's attach point, not the root, along an arcing
    /// lerp to the target. The body's offset from the sucker is recorded first and reapplied each
    /// frame. The target pose is sampled once unless guaranteeHit re-reads it every frame. At speed
    /// 3 and 60 fps, progress grows by 0.05 per frame, about 20 frames.
    /// </summary>
    private IEnumerator PounceAsync(Transform target, bool guaranteeHit)
    {
        rootRigidbody.isKinematic = true;
        transform.LookAt(target.transform);
        Transform sucker = rootAttachable.AttachLocation;
        Vector3 startSuckerPos = sucker.position;
        Quaternion startSuckerRot = sucker.rotation;
        Vector3 posFromSucker = sucker.InverseTransformPoint(transform.position);
        Quaternion rotFromSucker = Quaternion.Inverse(sucker.rotation) * transform.rotation;
        Vector3 targetSuckerPos = target.position;
        Quaternion targetSuckerRot = target.rotation;
        
        float progress = 0f;
        while (progress < 1f)
        {
            yield return null;
            progress += Time.deltaTime * pounceSpeed;
            
            if (guaranteeHit)
            {
                targetSuckerPos = target.position;
                targetSuckerRot = target.rotation;
            }
            
            // Position and rotation are first set to the sucker's pose. Translate in local space
            // and the rotation multiply then place the root at its recorded offset from that pose.
            transform.position = Vector3.Lerp(startSuckerPos, targetSuckerPos, progress) + Vector3.up * pounceArcHeight * CommonCurves.Arc.Evaluate(progress);
            transform.rotation = Quaternion.Slerp(startSuckerRot, targetSuckerRot, progress);
            transform.Translate(posFromSucker, Space.Self);
            transform.rotation *= rotFromSucker;
        }
        
        rootRigidbody.isKinematic = false;
        pounceCoroutine = null;
        yield break;
    }
    
    /// <summary>
    /// Clears any previous attachment and hover state first. The attachable is enabled because
    /// Sucker_OnDetach disables it after each detach.
    /// </summary>
    public void EngageSucker(AttachablePoint target)
    {
        DisengageSucker();
        StopHovering();
        rootAttachable.enabled = true;
        rootAttachable.AttachTo(target, -1, false, false);
        voice.PlayVoiceTrigger(SpacePetVoiceTrigger.SuckerEngaged);
        animator.SetBool(drinkingAnimParam, true);
    }
    
    /// <summary>
    /// Reparents under the teleport controller's current zone root after detaching, and does
    /// nothing if not attached.
    /// </summary>
    public void DisengageSucker()
    {
        if (rootAttachable.CurrentlyAttachedTo != null)
        {
            rootAttachable.Detach(false, false);
            transform.SetParent(GlobalStorage.Instance.TeleportationController.CurrentZone.GetTransientSceneRoot());
            voice.PlayVoiceTrigger(SpacePetVoiceTrigger.SuckerDisengaged);
            animator.SetBool(drinkingAnimParam, false);
        }
    }
    
    /// <summary>
    /// Returns null while an eating coroutine is already running.
    /// </summary>
    public Coroutine Eat()
    {
        if (eatingCoroutine != null)
        {
            return null;
        }
        
        eatingCoroutine = StartCoroutine(EatAsync());
        return eatingCoroutine;
    }
    
    /// <summary>
    /// Needs availableFoodItem from CheckForFood; without it the handle is cleared and nothing
    /// happens. The item is released, disabled, made kinematic and loses its colliders so it can no
    /// longer be grabbed or collected. It then shrinks and is pulled toward the zone origin by
    /// max(0, 1 - 2p), so at p = 0.25 it is at half scale and halfway in, and it vanishes at p =
    /// 0.5.
    /// </summary>
    private IEnumerator EatAsync()
    {
        if (availableFoodItem == null)
        {
            eatingCoroutine = null;
            yield break;
        }

        PickupableItem foodPickupable = availableFoodItem.GetComponent<PickupableItem>();
        bool isLaxative = availableFoodItem.PetAttitude == SpacePetAttitude.Medicate;

        foodChunksPfx.startColor = foodPickupable.InteractableItem.WorldItemData.OverallColor;
        foodChunksPfx.Play();

        if (foodPickupable.IsCurrInHand)
        {
            foodPickupable.CurrInteractableHand.TryRelease(false, true);
        }
        foodPickupable.enabled = false;
        Rigidbody itemRigidbody = foodPickupable.GetComponent<Rigidbody>();
        if (itemRigidbody != null)
        {
            itemRigidbody.isKinematic = true;
        }
        Collider[] itemColliders = foodPickupable.GetComponentsInChildren<Collider>();
        for (int i = 0; i < itemColliders.Length; ++i)
        {
            itemColliders[i].enabled = false;
        }
        
        Vector3 origItemScale = foodPickupable.transform.localScale;
        Vector3 origItemRelPos = eatingZone.transform.InverseTransformPoint(foodPickupable.transform.position);
        
        float progress = 0f;
        
        voice.PlayVoiceTrigger(SpacePetVoiceTrigger.Eat);
        animator.SetTrigger("Eat");
        
        while (progress < 1f)
        {
            yield return null;
            progress = Mathf.Min(1f, progress + Time.deltaTime / eatingDuration);
            
            foodPickupable.transform.localScale = origItemScale * Mathf.Max(0f, 1f - progress * 2);
            foodPickupable.transform.position = eatingZone.transform.TransformPoint(origItemRelPos * Mathf.Max(0f, 1f - progress * 2));
        }

        // Eating the medicine clears constipation.
        if (isLaxative)
        {
            isConstipated = false;
        }
        
        //event
        WorldEventsManager.Instance.EventOccurredItemAppliedToItem(foodPickupable.InteractableItem.WorldItemData, rootGrabbable.InteractableItem.WorldItemData, "FED_TO");
        WorldEventsManager.Instance.EventOccurredSingleItem(rootGrabbable.InteractableItem.WorldItemData, "ANY_ITEM_FED_TO");

        foodChunksPfx.Stop();
        Destroy(foodPickupable.gameObject);
        
        eatingCoroutine = null;
        yield break;
    }
    
    /// <summary>
    /// Not guarded, so overlapping calls each run their own sequence.
    /// </summary>
    public void Poop()
    {
        StartCoroutine(PoopAsync());
    }
    
    /// <summary>
    /// The strain plays either way, but after poopDelay a dropping is spawned at the eating zone,
    /// and fullness cleared, only if the pet is no longer constipated.
    /// </summary>
    private IEnumerator PoopAsync()
    {
        voice.PlayVoiceTrigger(SpacePetVoiceTrigger.Strain);
        animator.SetTrigger("Poop");
        
        yield return new WaitForSeconds(poopDelay);
        
        if (!isConstipated)
        {
            isFull = false;
            GameObject poop = Instantiate(poopPrefab) as GameObject;
            poop.transform.position = eatingZone.transform.position;
                
            voice.PlayVoiceTrigger(SpacePetVoiceTrigger.Poop);
        }
    }
    
    /// <summary>
    /// Returns null while already asleep, leaving the running sleep untouched.
    /// </summary>
    public Coroutine Sleep(float sleepDuration)
    {
        if (sleepCoroutine != null)
        {
            return null;
        }
        
        sleepCoroutine = StartCoroutine(SleepAsync(sleepDuration));
        return sleepCoroutine;
    }
    
    /// <summary>
    /// Closes both mouths and the attention zone. The snot bubble scale then oscillates between 0.5
    /// and 1 from the Wave01 curve at a quarter of real time. WakeUp stops this coroutine itself
    /// when the duration ends.
    /// </summary>
    private IEnumerator SleepAsync(float sleepDuration)
    {
        CanEat = false;
        CanDrink = false;
        attentionZone.gameObject.SetActive(false);
        
        snotBubblePivot.localScale = Vector3.zero;
        
        voice.ChangeVoiceState(SpacePetVoiceState.Sleeping);
        animator.SetTrigger(sleepAnimTrigger);
        
        float sleepTime = 0f;
        while (sleepTime < sleepDuration)
        {
            yield return null;
            snotBubblePivot.localScale = Vector3.one * Mathf.Lerp(0.5f, 1f, CommonCurves.Wave01.Evaluate(sleepTime * 0.25f));
            sleepTime += Time.deltaTime;
        }

        WakeUp();
    }
    
    /// <summary>
    /// Returns early when not asleep. Waking always re-enables eating, drinking and attention,
    /// whatever their state before sleep.
    /// </summary>
    public void WakeUp()
    {
        if (sleepCoroutine == null)
        {
            return;
        }
        
        StopCoroutine(sleepCoroutine);
        sleepCoroutine = null;
        
        CanEat = true;
        CanDrink = true;
        attentionZone.gameObject.SetActive(true);
        
        snotBubblePivot.localScale = Vector3.zero;
        
        SetIdleVoiceState();
        animator.SetTrigger(wakeUpAnimTrigger);
    }
    
    /// <summary>
    /// Detaches before moving so the sucker does not pull against the teleport, then re-registers
    /// with the environment nearest the new position.
    /// </summary>
    public void GoHome()
    {
        Transform teleportPoint = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<Transform>(homeTeleportPointData);
        DisengageSucker();
        transform.position = teleportPoint.position;
        transform.rotation = teleportPoint.rotation;
        RegisterSelfWithEnvironment();
    }
    
    /// <summary>
    /// The returned coroutine finishes half a second after the pet reaches the given point, so a
    /// caller can yield on it before Die.
    /// </summary>
    public Coroutine PrepareToDie(Vector3 hoverPoint, Vector3 lookPoint)
    {
        return StartCoroutine(PrepareToDieAsync(hoverPoint, lookPoint));
    }
    
    /// <summary>
    /// WakeUp runs before CanEat and CanDrink are set false, because waking turns them back on. The
    /// latch is cleared explicitly: if the point equals the previous hover point, UpdateMovement
    /// would not clear it, and the loop would end at once. Hover and look are reissued every frame
    /// until arrival.
    /// </summary>
    private IEnumerator PrepareToDieAsync(Vector3 hoverPoint, Vector3 lookPoint)
    {
        ForceEscapeGrab();
        intelligence.enabled = false;
        WakeUp();
        CanEat = false;
        CanDrink = false;
        SetDrunk(false);
        attentionZone.gameObject.SetActive(false);
        ConfigurePhysicality(false, false, true);
        IsVulnerable = false;
        hoverNoiseScale = 0f;
        reachedHoverPoint = false;
        
        do
        {
            HoverAtPoint(hoverPoint);
			LookAtPoint(lookPoint);
            yield return null;
        } while (!ReachedHoverPoint);
        yield return new WaitForSeconds(0.5f);
    }
    
    /// <summary>
    /// Spawns the dying prefab under the same parent and removes this pet after 15 frames instead
    /// of at once.
    /// </summary>
    public void Die(Vector3 deathPos, Quaternion deathRot)
    {
        WorldEventsManager.Instance.EventOccurredSingleItem(rootGrabbable.InteractableItem.WorldItemData, "DEACTIVATED");
        GameObject dyingPet = Instantiate(dyingPrefab, deathPos, deathRot, transform.parent) as GameObject;
        StartCoroutine(DestroyAfterAFewFrames(15));
    }
    
    /// <summary>
    /// Counts rendered frames with yield null, so the delay depends on frame rate, not time.
    /// </summary>
    private IEnumerator DestroyAfterAFewFrames(int framesToWait)
    {
        while (framesToWait > 0)
        {
            yield return null;
            --framesToWait;
        }
        Destroy(gameObject);
    }
    
    #region Events
    
    /// <summary>
    /// While attached, the Rigidbody reference is re-read from this GameObject before OnRootGrabbed
    /// is raised.
    /// </summary>
    private void RootGrabbable_OnGrabbed(GrabbableItem grabbable)
    {
        if (rootAttachable.CurrentlyAttachedTo != null)
        {
            rootRigidbody = GetComponent<Rigidbody>();
        }
        
        OnRootGrabbed();
    }
    
    /// <summary>
    /// The hand may have carried the pet elsewhere, so it rejoins the nearest environment before
    /// OnRootReleased is raised.
    /// </summary>
    private void RootGrabbable_OnReleased(GrabbableItem grabbable)
    {
        RegisterSelfWithEnvironment();
        OnRootReleased();
    }
    
    private void Sucker_OnAttach(AttachableItem item, AttachablePoint attachPoint)
    {
        OnSuckerEngaged(attachPoint);
    }
    
    /// <summary>
    /// Rejoins the nearest environment and turns the attachable off until the next EngageSucker. It
    /// then re-reads the Rigidbody and hands the same reference to the grabber.
    /// </summary>
    private void Sucker_OnDetach(AttachableItem item, AttachablePoint attachPoint)
    {
        RegisterSelfWithEnvironment();
        rootAttachable.enabled = false;
        rootRigidbody = GetComponent<Rigidbody>();
        grabber.rootRigidbody = rootRigidbody;

        OnSuckerDisengaged();
    }
    
    private void HurtTarget_OnTargetHit(float damage, Vector3 hitPoint, DamageInstigator instigator)
    {
        OnHurt(damage);
    }
    
    /// <summary>
    /// Shots are ignored unless the pet is hovering, uncurled and detached; DodgeBeamAsync checks
    /// this again after its wait.
    /// </summary>
    private void Pistol_OnShoot(RicksLaserPistolController pistol, LaserPistolBeamController beam)
    {
        if (!isHovering || isCurled || rootAttachable.CurrentlyAttachedTo != null)
        {
            return;
        }

        StartCoroutine(DodgeBeamAsync(beam));
    }
    
    /// <summary>
    /// Works in beam space, where z runs along the beam. It ignores beams already past (z &lt; 0)
    /// or passing farther than the radial limit, then waits until the beam is about
    /// minLinearDistanceToBeam away. For example, z = 5, limit 1 and speed 20 wait 0.2 s. It then
    /// steps sideways away from the beam axis; exactly on the axis the direction normalizes to zero
    /// and the pet does not move.
    /// </summary>
    private IEnumerator DodgeBeamAsync(LaserPistolBeamController beam)
    {
        Transform beamTransform = beam.transform;
        Vector3 posBeamSpace = beamTransform.InverseTransformPoint(transform.position);
        
        float linearDistToBeam = posBeamSpace.z;
        if (linearDistToBeam < 0f)
        {
            yield break;
        }
        
        Vector3 passingVector = posBeamSpace;
        passingVector.z = 0f;
        
        if (passingVector.sqrMagnitude > minRadialDistanceToBeam * minRadialDistanceToBeam)
        {
            yield break;
        }
        
        float timeUntilDodge = (linearDistToBeam - minLinearDistanceToBeam) / beam.Speed;
        if (timeUntilDodge > 0f)
        {
            yield return new WaitForSeconds(timeUntilDodge);
        }
        
        // The beam may have been destroyed or switched off during the wait.
        if (beam == null || !beam.State)
        {
            yield break;
        }
        
        if (!isHovering || isCurled || rootAttachable.CurrentlyAttachedTo != null)
        {
            yield break;
        }

        transform.position += beamTransform.TransformDirection(passingVector.normalized) * dodgeDistance;
        yield break;
    }
    
    /// <summary>
    /// Only bodies with a pickupable count. Stimulus items are noticed at once; other items are
    /// watched for shaking, but only while held.
    /// </summary>
    private void AttentionZone_OnEnterTrigger(Collider other)
    {
        Rigidbody attachedBody = other.attachedRigidbody;
        if (attachedBody != null)
        {
            PickupableItem pickupable = attachedBody.GetComponent<PickupableItem>();
            if (pickupable != null)
            {
                SpacePetStimulus stimulus = attachedBody.GetComponent<SpacePetStimulus>();
                if (stimulus != null)
                {
                    NoticeItem(pickupable);
                }
                else if (pickupable.IsCurrInHand)
                {
                    StartCoroutine(WaitForItemShakeAsync(pickupable));
                }
            }
        }
    }
    
    /// <summary>
    /// One 0.1 s step of a held item's movement and rotation in the shake window.
    /// </summary>
    private class ItemShakeSample
    {
        public float DeltaTime;
        public float DistanceMoved;
        public float AngleRotated;
    }
    
    /// <summary>
    /// Samples every 0.1 s until the item is gone, released or moved beyond the shake distance from
    /// the attention zone. Samples drop out of a sliding window of about
    /// waitForItemShakeSampleWindow, and the item is noticed once average movement or rotation
    /// speed meets a threshold. For example, 0.5 units moved over 0.5 s averages 1 unit/s.
    /// </summary>
    private IEnumerator WaitForItemShakeAsync(PickupableItem item)
    {
        if (waitingForShakeItems.Contains(item))
        {
            yield break;
        }
        
        waitingForShakeItems.Add(item);
        
        List<ItemShakeSample> shakeSamples = new List<ItemShakeSample>();
        float totalSampleTime = 0f;
        float totalDistanceMoved = 0f;
        float totalAngleRotated = 0f;
        
        Transform itemTransform = item.transform;
        Vector3 prevItemPos = itemTransform.position;
        Vector3 prevItemEulers = itemTransform.eulerAngles;
        Vector3 itemEulerDelta = Vector3.zero;
        
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            
            if (item == null)
            {
                break;
            }
            
            if (!item.IsCurrInHand)
            {
                break;
            }
            
            if ((itemTransform.position - attentionZone.transform.position).sqrMagnitude >= maxWaitForItemShakeDistance * maxWaitForItemShakeDistance)
            {
                break;
            }
            
            // Each Euler component of the change is wrapped into −180 to 180, so crossing 0/360
            // counts as a small turn; 350 to 10 gives 20, not −340.
            itemEulerDelta = itemTransform.eulerAngles - prevItemEulers;
            while (itemEulerDelta.x > 180f)
            {
                itemEulerDelta.x -= 360f;
            }
            while (itemEulerDelta.x < -180f)
            {
                itemEulerDelta.x += 360f;
            }
            while (itemEulerDelta.y > 180f)
            {
                itemEulerDelta.y -= 360f;
            }
            while (itemEulerDelta.y < -180f)
            {
                itemEulerDelta.y += 360f;
            }
            while (itemEulerDelta.z > 180f)
            {
                itemEulerDelta.z -= 360f;
            }
            while (itemEulerDelta.z < -180f)
            {
                itemEulerDelta.z += 360f;
            }
            
            // DeltaTime is the fixed step, not measured time. Rotation is summed as absolute Euler
            // changes per axis.
            ItemShakeSample sample = new ItemShakeSample() {
                DeltaTime = 0.1f,
                DistanceMoved = (itemTransform.position - prevItemPos).magnitude,
                AngleRotated = Mathf.Abs(itemEulerDelta.x) + Mathf.Abs(itemEulerDelta.y) + Mathf.Abs(itemEulerDelta.z)
            };
            totalSampleTime += sample.DeltaTime;
            totalDistanceMoved += sample.DistanceMoved;
            totalAngleRotated += sample.AngleRotated;
            shakeSamples.Add(sample);
            prevItemPos = itemTransform.position;
            prevItemEulers = itemTransform.eulerAngles;
            
            // Oldest samples are dropped until less than a window's worth of time remains.
            while (totalSampleTime >= waitForItemShakeSampleWindow && shakeSamples.Count > 0)
            {
                totalSampleTime -= shakeSamples[0].DeltaTime;
                totalDistanceMoved -= shakeSamples[0].DistanceMoved;
                totalAngleRotated -= shakeSamples[0].AngleRotated;
                shakeSamples.RemoveAt(0);
            }
            
            if (totalDistanceMoved / totalSampleTime >= itemShakeMoveSpeedThreshold || totalAngleRotated / totalSampleTime >= itemShakeRotateSpeedThreshold)
            {
                NoticeItem(item);
                break;
            }
        }
        
        // Reached on every exit path after registration, so the item can be watched again later.
        waitingForShakeItems.Remove(item);
    }
    
    /// <summary>
    /// While asleep, only loud pings are noticed.
    /// </summary>
    private void Environment_OnStimulusPing(SpacePetStimulus stimulus)
    {
        if (sleepCoroutine == null || stimulus.HasLoudPing)
        {
            NoticeItem(stimulus.Pickupable);
        }
    }
    
    /// <summary>
    /// Runs once per collected particle unit. Each alcoholic unit adds 1, capped at the drunk
    /// threshold, and marks this pass so ProcessAlcohol skips detox. The zone is emptied after
    /// every unit.
    /// </summary>
    private void DrinkZone_OnParticleQuantityUnitAdded(ParticleCollectionZone particleCollectionZone, WorldItemData fluidItemData)
    {
        if (!voice.IsPlayingTrigger)
        {
            voice.PlayVoiceTrigger(SpacePetVoiceTrigger.Drink);
        }
        
        if (!animator.GetBool(drinkingAnimParam))
        {
            animator.SetBool(drinkingAnimParam, true);
        }
        
        if (alcoholicDatas.Contains(fluidItemData))
        {
            bloodAlcoholLevel = Mathf.Min(drunkAlcoholThreshold, bloodAlcoholLevel + 1f);
            consumedAlcoholThisFrame = true;
            
            if (!isDrunk && bloodAlcoholLevel >= drunkAlcoholThreshold)
            {
                SetDrunk(true);
            }
        }
        
        drinkingZone.Clear();
    }
    
    /// <summary>
    /// Rejoins the environment nearest the exit before notifying listeners.
    /// </summary>
    private void PortalCrosser_Crossed(LanlaLin.Portals.PortalCrosser crosser, LanlaLin.Portals.PortalEntranceController inPortal, LanlaLin.Portals.PortalEntranceController outPortal)
    {
        RegisterSelfWithEnvironment();
        
        if (OnCrossedPortal != null)
        {
            OnCrossedPortal(this, inPortal, outPortal);
        }
    }
    
    /// <summary>
    /// Detaches before every teleport so the pet does not stay attached to a point left behind.
    /// </summary>
    private void TeleportationController_OnWillTeleport(TeleportZone to, TeleportZone from)
    {
        rootAttachable.Detach(false, false);
    }
    
    #endregion
}
