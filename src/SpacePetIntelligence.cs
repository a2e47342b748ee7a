/*
 * Runs the space pet's behaviour as a state machine whose states are coroutines, registered in
 * Awake and entered through ChangeState. Events from the SpacePetController (grab, release,
 * sucker, hurt, food, item noticed, portal crossing), collisions and trigger hits switch states
 * from outside. Most states call GoldilocksHover once per frame; it keeps the pet inside a
 * distance band around a target, steers it through a portal when the target lies in another
 * environment, and detours to a redirector point when the pet gets stuck. The item states share
 * targetItem and targetStimulus, which Pet_OnItemNoticed sets before entering WaitingForItem. A
 * separate coroutine started in Start sends the pet home when it stays away from the player too
 * long.
 */
using System.Collections;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Portals;
using UnityEngine;

public class SpacePetIntelligence : SimpleStateMachine<SpacePetState>
{
    /// <summary>
    /// Distance band used by GoldilocksHover: the hover point is pushed out to MinDistance or
    /// pulled in to MaxDistance from the target. MatchHeight keeps the pet's own height and then
    /// nudges it toward the target's height plus HeightOffset.
    /// </summary>
    [System.Serializable]
    class GoldilocksHoverParameters
    {
        [SerializeField]
        public float MinDistance;
        [SerializeField]
        public float MaxDistance;
        [SerializeField]
        public bool MatchHeight;
        [SerializeField]
        public float HeightOffset;
    }

    /// <summary>
    /// Set by UpdateHoverStage from where the hover target lies relative to the pet's environment,
    /// and advanced by GoldilocksHover from PreCross to Crossing.
    /// </summary>
    enum HoverStage
    {
        NoPortalNeeded,
        NoPortalAvailable,
        PreCross,
        Crossing
    }
    /// <summary>
    /// Largest change in y, in units, that one GoldilocksHover call applies to the hover point.
    /// CheckPetting also uses this value as its cut-off for leftover motion.
    /// </summary>
    private const float MAX_HOVER_HEIGHT_CORRECTION_RATE = 0.1f;

    [Space]
    [SerializeField]
    private float throwSpeedThreshold = 3.0f;
    [SerializeField]
    private float throwRecoveryTimeThreshold = 5.0f;
    [SerializeField]
    private float throwRecoverySpeedThreshold = 0.5f;
    [SerializeField]
    private float throwRecoveryDelay = 1.0f;
    /// <summary>
    /// Damage from Pet_OnHurt at or above this value switches to Thrown.
    /// </summary>
    [SerializeField]
    private float throwDamageThreshold = 1.0f;

    [Space]
    [SerializeField]
    private float minBoredTimeThreshold = 10.0f;
    [SerializeField]
    private float maxBoredTimeThreshold = 30.0f;

    [Space]
    [SerializeField]
    private GoldilocksHoverParameters playerHoverParams;

    [Space]
    [SerializeField]
    private int minPointsToInspect = 2;
    [SerializeField]
    private int maxPointsToInspect = 5;
    [SerializeField]
    private float minInspectDuration = 1.0f;
    [SerializeField]
    private float maxInspectDuration = 5.0f;
    [SerializeField]
    private float nextPointOfInterestLookDuration = 1.0f;
    /// <summary>
    /// Chance, from 0 to 1, that a glanced-at point of interest is actually visited rather than
    /// replaced by another random pick.
    /// </summary>
    [SerializeField]
    private float roamingDecisiveness = 0.5f;
    [SerializeField]
    private GoldilocksHoverParameters itemInspectHoverParams;

    [Space]
    [SerializeField]
    private float minSleepDuration = 8.0f;
    [SerializeField]
    private float maxSleepDuration = 15.0f;

    [Space]
    [SerializeField]
    private float maxChaseTime = 15.0f;
    [SerializeField]
    private float itemThrowSpeedThreshold = 2.0f;
    [SerializeField]
    private float itemChaseSpeedThreshold = 0.5f;
    [SerializeField]
    private float itemChaseTimeThreshold = 1.0f;
    [SerializeField]
    private float itemReachDistance = 0.5f;
    [SerializeField]
    private GoldilocksHoverParameters itemChaseHoverParams;

    [Space]
    [SerializeField]
    private GoldilocksHoverParameters itemReturnHoverParams;

    [Space]
    [SerializeField]
    private float pettingSpeedThreshold = 0.5f;
    /// <summary>
    /// Time constant in seconds for the exponential decay of sampled hand motion in CheckPetting,
    /// and the divisor that turns the sample into a speed.
    /// </summary>
    [SerializeField]
    private float pettingSpeedSampleWindow = 0.5f;

    [Space]
    [SerializeField]
    private float stuckTimeThreshold = 2.0f;

    [Space]
    [SerializeField]
    private float cheerDuration = 1.5f;
    /// <summary>
    /// Number of full sine cycles of vertical bouncing within cheerDuration.
    /// </summary>
    [SerializeField]
    private int numCheerBounces = 3;
    [SerializeField]
    private float cheerBounceHeight = 1.0f;

    [Space]
    [SerializeField]
    private float portalPreCrossDistance = 1.0f;

    [Space]
    [SerializeField]
    private float separationAnxietyThreshold = 5.0f;

    [Space]
    [SerializeField]
    private SpacePetController pet;
    [SerializeField]
    private WorldItem worldItem;
    [SerializeField]
    private Animator animator;

    private MasterHMDAndInputController hmdInputController;
    private Transform playerHead;

    /// <summary>
    /// Kept free of duplicates by AddRedirector; only the first entry is consulted when the pet
    /// gets stuck, and crossing a portal empties the list.
    /// </summary>
    private List<SpacePetRedirector> redirectors = new List<SpacePetRedirector>();

    private PickupableItem targetItem;
    private SpacePetStimulus targetStimulus;
    /// <summary>
    /// Hand offset from the pet on the previous sample; Vector3.zero means there is no previous
    /// sample yet.
    /// </summary>
    private Vector3 prevRelHandPos;
    private float sampledPettingMotion;
    private bool wasBeingPetted;

    /// <summary>
    /// Current GoldilocksHover target and the stage data derived from it; a change of target forces
    /// UpdateHoverStage to run at once, otherwise it runs once per second.
    /// </summary>
    private Transform currGoldilocksHoverTarget;
    private SpacePetEnvironment currHoverTargetEnv;
    private SwirlyPortalEntranceController portalToCross;
    private HoverStage hoverStage;
    private float lastHoverStageUpdateTime;

    /// <summary>
    /// Stuck-detection state: targetOnStuck remembers which target caused the detour, so that
    /// switching targets ends it.
    /// </summary>
    private float stuckTime;
    private Transform targetOnStuck;
    private bool isRedirecting;
    private Vector3 redirectedHoverPoint;

    /// <summary>
    /// Path set by FollowPath. pathNodeIndex is the next node to reach, and it survives
    /// interruptions so State_FollowingPath resumes where it left off.
    /// </summary>
    private List<SpacePetHoverNode> hoverPath;
    private bool stayAtEndOfPath;
    private int pathNodeIndex;
    private float sleepDuration;

    public bool HasPathToFollow
    {
        get
        {
            return hoverPath != null;
        }
    }

    public bool ReachedEndOfPath
    {
        get
        {
            // True once every node has been reached, for example pathNodeIndex 3 on a 3-node path.
            return hoverPath != null && (pathNodeIndex == hoverPath.Count);
        }
    }

    private void Awake()
    {
        // Binds each state id to the coroutine that runs while that state is active.
        RegisterState(SpacePetState.PouncingAtPlayer, State_PouncingAtPlayer);
        RegisterState(SpacePetState.Imprinting, State_Imprinting);
        RegisterState(SpacePetState.Grabbed, State_Grabbed);
        RegisterState(SpacePetState.Thrown, State_Thrown);
        RegisterState(SpacePetState.Idling, State_Idling);

        RegisterState(SpacePetState.FollowingPath, State_FollowingPath);

        RegisterState(SpacePetState.Roaming, State_Roaming);
        RegisterState(SpacePetState.Sleeping, State_Sleeping);
        RegisterState(SpacePetState.BeingPetted, State_BeingPetted);

        RegisterState(SpacePetState.WaitingForItem, State_WaitingForItem);
        RegisterState(SpacePetState.ChasingItem, State_ChasingItem);
        RegisterState(SpacePetState.ReturningItem, State_ReturningItem);

        RegisterState(SpacePetState.Cheering, State_Cheering);
    }

    void OnDestroy()
    {
    }

    void OnEnable()
    {
        // These subscriptions are mirrored one for one in OnDisable.
        pet.OnSuckerDisengaged += Pet_OnSuckerDisengaged;
        pet.OnRootGrabbed += Pet_OnRootGrabbed;
        pet.OnRootReleased += Pet_OnRootReleased;
        pet.OnFoodAvailable += Pet_OnFoodAvailable;
        pet.OnHurt += Pet_OnHurt;
        pet.OnItemNoticed += Pet_OnItemNoticed;
        pet.OnCrossedPortal += Pet_OnCrossedPortal;

        // DeathController.Instance may be absent, so the death subscription is optional.
        if (DeathController.Instance != null)
        {
            DeathController.Instance.OnDeath += DeathController_OnPlayerDeath;
        }
    }

    void OnDisable()
    {
        // Stops the active state coroutine and the separation-anxiety loop along with it.
        StopAllCoroutines();

        pet.OnSuckerDisengaged -= Pet_OnSuckerDisengaged;
        pet.OnRootGrabbed -= Pet_OnRootGrabbed;
        pet.OnRootReleased -= Pet_OnRootReleased;
        pet.OnFoodAvailable -= Pet_OnFoodAvailable;
        pet.OnHurt -= Pet_OnHurt;
        pet.OnItemNoticed -= Pet_OnItemNoticed;
        pet.OnCrossedPortal -= Pet_OnCrossedPortal;

        if (DeathController.Instance != null)
        {
            DeathController.Instance.OnDeath -= DeathController_OnPlayerDeath;
        }
    }

    void Start()
    {
        hmdInputController = LanlaLinStorage.Instance.MasterHMDAndInputController;
        playerHead = hmdInputController.Head.transform;

        // Every pet starts by flying to the player's head and latching on.
        ChangeState(SpacePetState.PouncingAtPlayer);

        StartCoroutine(UpdateSeparationAnxietyAsync());
    }

    /// <summary>
    /// Counts whole seconds in which the pet's environment lacks the player and no path is set; at
    /// separationAnxietyThreshold it sends the pet home and idles it.
    /// </summary>
    private IEnumerator UpdateSeparationAnxietyAsync()
    {
        float separationAnxiety = 0.0f;

        while (true)
        {
            yield return new WaitForSeconds(1.0f);

            // Being near the player or following a path clears the counter, so only an unbroken
            // stretch away triggers the return.
            if (pet.Environment.ContainsPlayer || HasPathToFollow)
            {
                separationAnxiety = 0.0f;
                continue;
            }

            separationAnxiety++;
            if (separationAnxiety < separationAnxietyThreshold)
            {
                continue;
            }

            SpacePetState currStateId = currentStateId;

            // Grabbed, Cheering, Thrown and Sleeping are never interrupted; the counter stays at
            // or above the threshold, so the check repeats every second until the pet leaves those
            // states.
            if (currStateId != SpacePetState.Grabbed && currStateId != SpacePetState.Cheering &&
                currStateId != SpacePetState.Thrown && currStateId != SpacePetState.Sleeping)
            {
                pet.GoHome();
                ChangeState(SpacePetState.Idling);
                separationAnxiety = 0.0f;
            }
        }
    }

    /// <summary>
    /// Duplicate additions are ignored, so a single RemoveRedirector call is enough to remove a
    /// redirector.
    /// </summary>
    public void AddRedirector(SpacePetRedirector redirector)
    {
        if (!redirectors.Contains(redirector))
        {
            redirectors.Add(redirector);
        }
    }

    public void RemoveRedirector(SpacePetRedirector redirector)
    {
        redirectors.Remove(redirector);
    }

    public void FollowPath(List<SpacePetHoverNode> hoverPath, bool stayAtEnd)
    {
        // Empty paths are rejected, so State_FollowingPath can rely on at least one node when it
        // holds the last node.
        if (hoverPath.Count == 0)
        {
            Debug.LogError("SpacePet cannot follow a path with no nodes!");
            return;
        }

        this.hoverPath = hoverPath;
        this.stayAtEndOfPath = stayAtEnd;
        this.pathNodeIndex = 0;

        // Clears any detour left over from the previous target so the path starts fresh.
        isRedirecting = false;
        stuckTime = 0.0f;

        ChangeState(SpacePetState.FollowingPath);
    }

    public void StopFollowingPath()
    {
        // Clearing hoverPath keeps State_Idling from re-entering FollowingPath.
        hoverPath = null;
        stayAtEndOfPath = false;
        pathNodeIndex = 0;
        isRedirecting = false;
        stuckTime = 0.0f;

        ChangeState(SpacePetState.Idling);
    }

    public void Cheer()
    {
        ChangeState(SpacePetState.Cheering);
        // The animation trigger is set after the state switch and runs alongside the bouncing in
        // State_Cheering.
        animator.SetTrigger("Happy");
    }

    public void GoToSleep(float duration)
    {
        // A duration of zero or less makes State_Sleeping pick a random length instead.
        sleepDuration = duration;
        ChangeState(SpacePetState.Sleeping);
    }

    #region Helper Functions
    /// <summary>
    /// Finds the environment nearest the hover target. If it differs from the pet's own, the stage
    /// becomes PreCross or Crossing when a portal links the two, and NoPortalAvailable when none
    /// does. Crossing is chosen when the pet is already inside a cylinder in front of the portal:
    /// local z above 0 and at most portalPreCrossDistance + HoverPointReachDistance, and lateral
    /// distance within HoverPointReachDistance. With 1.0 and 0.5, a pet at local (0.3, 0.2, 1.2)
    /// qualifies because 0.09 + 0.04 ≤ 0.25.
    /// </summary>
    private void UpdateHoverStage()
    {
        lastHoverStageUpdateTime = Time.time;
        currHoverTargetEnv = SpacePetManager.Instance.FindNearestEnvironment(currGoldilocksHoverTarget.position);
        
        if (currHoverTargetEnv == pet.Environment)
        {
            hoverStage = HoverStage.NoPortalNeeded;
            return;
        }

        portalToCross = pet.Environment.GetPortalTo(currHoverTargetEnv);
        if (portalToCross != null)
        {
            Vector3 prePortalPoint = portalToCross.transform.InverseTransformPoint(transform.position);
            if (prePortalPoint.z > 0.0f && prePortalPoint.z <= portalPreCrossDistance + pet.HoverPointReachDistance &&
                (prePortalPoint.x * prePortalPoint.x) + (prePortalPoint.y * prePortalPoint.y) <= pet.HoverPointReachDistance * pet.HoverPointReachDistance)
            {
                hoverStage = HoverStage.Crossing;
            }
            else
            {
                hoverStage = HoverStage.PreCross;
            }
        }
        else
        {
            hoverStage = HoverStage.NoPortalAvailable;
        }
    }

    /// <summary>
    /// Picks this frame's hover and look points and passes them to the pet. Order matters: the
    /// stage is refreshed first, then stuck detection may start a detour, and a detour takes
    /// priority over every hover stage. Only NoPortalNeeded applies hoverParams; the portal stages
    /// aim at points in front of or behind the portal.
    /// </summary>
    private void GoldilocksHover(Transform hoverTarget, Transform lookTarget, GoldilocksHoverParameters hoverParams)
    {
        if (hoverTarget != currGoldilocksHoverTarget)
        {
            currGoldilocksHoverTarget = hoverTarget;
            UpdateHoverStage();
        }
        else if (Time.time - lastHoverStageUpdateTime >= 1.0f)
        {
            UpdateHoverStage();
        }

        Vector3 hoverPoint = Vector3.zero;
        Vector3 lookPoint = Vector3.zero;
        bool doLooking = true;

        if (!isRedirecting)
        {
            // Time counts as stuck only while redirectors exist and the hover point is still
            // unreached; any other frame resets the count.
            if (redirectors.Count > 0 && !pet.ReachedHoverPoint)
            {
                stuckTime += Time.deltaTime;
                if (stuckTime >= stuckTimeThreshold)
                {
                    isRedirecting = true;
                    // The detour point is fixed when the pet gets stuck and is not recomputed
                    // while the detour lasts.
                    redirectedHoverPoint = redirectors[0].GetRedirectedPoint(transform.position);
                    targetOnStuck = hoverTarget;
                    stuckTime = 0.0f;
                }
            }
            else
            {
                stuckTime = 0.0f;
            }
        }

        if (isRedirecting)
        {
            hoverPoint = redirectedHoverPoint;
            lookPoint = redirectedHoverPoint;

            // The detour ends on reaching the detour point or when the caller switches to a
            // different hover target.
            if (pet.ReachedHoverPoint || hoverTarget != targetOnStuck)
            {
                isRedirecting = false;
                stuckTime = 0.0f;
            }
        }
        else if (hoverStage == HoverStage.NoPortalNeeded)
        {
            if (hoverParams != null)
            {
                // Keeps the pet's current direction from the target and only fixes the distance.
                // With MinDistance 1, MaxDistance 3 and the pet's hover point 5 units away, the
                // new point lies 3 units from the target on the same line; at 2 units the point
                // stays where it is.
                Vector3 toHover = pet.HoverPoint - hoverTarget.position;
                float toHoverSqrMag = toHover.sqrMagnitude;
                if (toHoverSqrMag < hoverParams.MinDistance * hoverParams.MinDistance)
                {
                    hoverPoint = hoverTarget.position + toHover.normalized * hoverParams.MinDistance;

                    if (hoverParams.MatchHeight)
                    {
                        // Restores the pet's current height after the radial clamp so that only
                        // the capped correction below changes y.
                        hoverPoint.y = pet.HoverPoint.y;
                    }
                }
                else if (toHoverSqrMag > hoverParams.MaxDistance * hoverParams.MaxDistance)
                {
                    hoverPoint = hoverTarget.position + toHover.normalized * hoverParams.MaxDistance;

                    if (hoverParams.MatchHeight)
                    {
                        hoverPoint.y = pet.HoverPoint.y;
                    }
                }
                else
                {
                    hoverPoint = pet.HoverPoint;
                }

                if (hoverParams.MatchHeight)
                {
                    // Example: target y 1.5, HeightOffset 0.2, hover y 1.0 gives a wanted step of
                    // 0.7, clamped to +0.1, so y becomes 1.1 this call.
                    float heightCorrectionRate = Mathf.Clamp(hoverTarget.position.y + hoverParams.HeightOffset - hoverPoint.y,
                                                             -MAX_HOVER_HEIGHT_CORRECTION_RATE, MAX_HOVER_HEIGHT_CORRECTION_RATE);

                    hoverPoint.y += heightCorrectionRate;
                }
            }
            else
            {
                // With no parameters, as when following a path, the pet aims at the target's exact
                // position.
                hoverPoint = hoverTarget.position;
            }

            if (lookTarget != null)
            {
                lookPoint = lookTarget.position;
            }
            else
            {
                lookPoint = hoverTarget.position;
            }

            // Once the pet has arrived and has no explicit look target, it stops turning toward
            // the hover target.
            if (pet.ReachedHoverPoint && lookTarget == null)
            {
                doLooking = false;
            }
        }
        else if (hoverStage == HoverStage.NoPortalAvailable)
        {
            // With no portal to the target's environment, the pet holds its current hover point
            // and stops turning.
            hoverPoint = pet.HoverPoint;
            doLooking = false;
        }
        else if (hoverStage == HoverStage.PreCross)
        {
            // The pre-cross point is portalPreCrossDistance in front of the portal along its local
            // +z.
            hoverPoint = portalToCross.transform.TransformPoint(new Vector3(0.0f, 0.0f, portalPreCrossDistance));
            lookPoint = hoverPoint;

            if (portalToCross.State == PortalEntranceState.Open)
            {
                // Moves on to Crossing only when the pet reports reaching its hover point and its
                // previous hover point is this same pre-cross point.
                if (pet.ReachedHoverPoint && pet.PrevHoverPoint == hoverPoint)
                {
                    hoverStage = HoverStage.Crossing;
                    lastHoverStageUpdateTime = Time.time;
                }
            }
            else
            {
                // If the portal is not open, the stage is re-evaluated at once instead of waiting
                // for the one-second refresh.
                UpdateHoverStage();
            }
        }
        else if (hoverStage == HoverStage.Crossing)
        {
            // Aims through the portal to the mirrored point on local -z; Pet_OnCrossedPortal then
            // refreshes the stage on arrival.
            hoverPoint = portalToCross.transform.TransformPoint(new Vector3(0.0f, 0.0f, -portalPreCrossDistance));
            lookPoint = hoverPoint;

            if (portalToCross.State != PortalEntranceState.Open)
            {
                UpdateHoverStage();
            }
        }

        pet.HoverAtPoint(hoverPoint);

        if (doLooking)
        {
            pet.LookAtPoint(lookPoint);
        }
    }

    /// <summary>
    /// Tracks how much the first touching hand moves relative to the pet, with exponential decay.
    /// Each call scales the sample by 1 - deltaTime/window and adds the hand's movement since the
    /// last call, and the pet counts as petted while sample/window exceeds pettingSpeedThreshold.
    /// With window 0.5 and threshold 0.5, that means more than 0.25 units of recent movement.
    /// </summary>
    private bool CheckPetting()
    {
        // With no hands touching and the sample below 0.1, the method returns without decaying or
        // updating, so the leftover sample stays frozen.
        if (sampledPettingMotion < MAX_HOVER_HEIGHT_CORRECTION_RATE && pet.TouchingHands.Count == 0)
        {
            return false;
        }

        sampledPettingMotion *= 1.0f - Time.deltaTime / pettingSpeedSampleWindow;

        if (pet.TouchingHands.Count > 0)
        {
            Vector3 relHandPos = pet.TouchingHands[0].transform.position - transform.position;

            // The first frame of a touch only records the position, so jumping from no hand to a
            // hand adds no motion.
            if (prevRelHandPos != Vector3.zero)
            {
                sampledPettingMotion += (relHandPos - prevRelHandPos).magnitude;
            }
           
            prevRelHandPos = relHandPos;
        }
        else
        {
            // Resetting to zero makes the next touch start a new sample and makes
            // State_BeingPetted see no lateral offset.
            prevRelHandPos = Vector3.zero;
        }

        bool isBeingPetted = sampledPettingMotion / pettingSpeedSampleWindow > pettingSpeedThreshold;
        // The PETTED world event fires only on the frame petting starts, not on every petted
        // frame.
        if (!wasBeingPetted && isBeingPetted)
        {
            WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "PETTED");
        }
        wasBeingPetted = isBeingPetted;

        return isBeingPetted;
    }
    #endregion

    #region Space Pet States
    /// <summary>
    /// Hovers in the player band around the head until the hover point is reached with no detour
    /// active, then pounces onto the head's attach point and latches on. The Imprinting state takes
    /// over from there.
    /// </summary>
    private IEnumerator State_PouncingAtPlayer()
    {
        pet.ConfigurePhysicality(true, false, true);

        pet.CanEat = false;
        pet.CanDrink = false;

        pet.LookAtTarget(playerHead);

        do
        {
            yield return null;
            GoldilocksHover(playerHead, null, playerHoverParams);
        } while (!pet.ReachedHoverPoint || isRedirecting);
        do
        {
            yield return null;
            GoldilocksHover(playerHead, null, playerHoverParams);
        } while (!pet.ReachedHoverPoint || isRedirecting);

        pet.ConfigurePhysicality(false, false, true);

        // Requires an AttachPointAccessor on the head object.
        AttachablePoint headAttachPoint = playerHead.GetComponent<AttachPointAccessor>().Point;
        // The state waits until the pounce coroutine finishes before engaging the sucker.
        yield return pet.Pounce(headAttachPoint.transform, true);

        pet.EngageSucker(headAttachPoint);

        ChangeState(SpacePetState.Imprinting);
    }

    /// <summary>
    /// Waits, polling each frame, until the sucker lets go; Pet_OnRootGrabbed does nothing in this
    /// state, so grabbing is handled here by checking IsGrabbed afterwards.
    /// </summary>
    private IEnumerator State_Imprinting()
    {
        pet.ConfigurePhysicality(false, true, true);

        pet.CanEat = false;
        pet.CanDrink = false;

        while (true)
        {
            yield return null;
			
            if (!pet.IsSuckerEngaged)
            {
                break;
            }
        }

        if (pet.IsGrabbed)
        {
            ChangeState(SpacePetState.Grabbed);
        }
        else
        {
            ChangeState(SpacePetState.Idling);
        }
    }

    /// <summary>
    /// Stops hovering, lets go of anything held, and then only waits; leaving this state is up to
    /// Pet_OnRootReleased and the other handlers.
    /// </summary>
    private IEnumerator State_Grabbed()
    {
        pet.ConfigurePhysicality(true, true, true);

        pet.WakeUp();
        pet.Grabber.ReleaseTarget();

        pet.CanEat = true;
        pet.CanDrink = true;

        pet.StopHovering();
        pet.DisengageSucker();
        pet.Uncurl();

        while (true)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Curls up while tumbling, waits until speed falls under throwRecoverySpeedThreshold or
    /// throwRecoveryTimeThreshold seconds pass, then waits throwRecoveryDelay more. With the
    /// defaults, recovery takes at most about 6 seconds.
    /// </summary>
    private IEnumerator State_Thrown()
    {
        pet.ForceEscapeGrab();
        pet.ConfigurePhysicality(true, true, true);

        pet.WakeUp();
        pet.Curl();

        yield return null;

        float thrownTime = 0.0f;
        // Speeds are compared squared, which avoids a square root each frame.
        float sqrThrowRecoverySpeedThreshold = throwRecoverySpeedThreshold * throwRecoverySpeedThreshold;
        while (pet.Velocity.sqrMagnitude >= sqrThrowRecoverySpeedThreshold && thrownTime < throwRecoveryTimeThreshold)
        {
            yield return null;
            thrownTime += Time.deltaTime;
        }

        yield return new WaitForSeconds(throwRecoveryDelay);

        ChangeState(SpacePetState.Idling);
    }

    /// <summary>
    /// Hovers near the player when the player shares its environment, and otherwise holds position.
    /// The checks run in priority order: an unfinished path first, then petting, then boredom,
    /// which starts Roaming after a random 10 to 30 seconds with the defaults.
    /// </summary>
    private IEnumerator State_Idling()
    {
        pet.ConfigurePhysicality(true, true, true);

        pet.DisengageSucker();
        pet.Grabber.ReleaseTarget();

        pet.WakeUp();
        pet.Uncurl();

        pet.CanEat = true;
        pet.CanDrink = true;

        yield return null;
        
        float timeUntilBored = Random.Range(minBoredTimeThreshold, maxBoredTimeThreshold);
        pet.HoverAtCurrentPosition();

        while (true)
        {
            // hoverPath is only non-null here when a path was interrupted, for example by a grab;
            // pathNodeIndex is kept, so the path resumes from the same node.
            if (hoverPath != null)
            {
                ChangeState(SpacePetState.FollowingPath);
                yield break;
            }

            if (CheckPetting())
            {
                ChangeState(SpacePetState.BeingPetted);
                yield break;
            }

            if (pet.Environment.ContainsPlayer)
            {
                GoldilocksHover(playerHead, null, playerHoverParams);
            }

            yield return null;

            // The countdown runs after the yield, so at least one frame of idling happens before
            // Roaming can start.
            timeUntilBored -= Time.deltaTime;
            if (timeUntilBored <= 0.0f)
            {
                ChangeState(SpacePetState.Roaming);
                yield break;
            }
        }
    }

    /// <summary>
    /// Visits each node in turn, aiming at its exact position, and advances once the pet reports
    /// reaching it. Eating and drinking stay disabled until the last node is reached.
    /// </summary>
    private IEnumerator State_FollowingPath()
    {
        pet.ForceEscapeGrab();
        
        pet.ConfigurePhysicality(true, true, false);

        pet.WakeUp();
        pet.DisengageSucker();
        pet.Uncurl();

        pet.CanEat = false;
        pet.CanDrink = false;

        yield return null;

        SpacePetHoverNode hoverNode = null;
        // Starts from the saved pathNodeIndex rather than 0 so that a resumed path skips nodes
        // already reached.
        while (pathNodeIndex < hoverPath.Count)
        {
            hoverNode = hoverPath[pathNodeIndex];
            while (true)
            {
                GoldilocksHover(hoverNode.HoverTarget, hoverNode.LookTarget, null);
                yield return null;

                if (pet.ReachedHoverPoint)
                {
                    break;
                }
            }

            pathNodeIndex++;
        }

        pet.CanEat = true;
        pet.CanDrink = true;
        
        // When stayAtEnd is set, this loop never ends on its own; hoverPath stays set, which also
        // keeps the separation-anxiety counter at zero until another state takes over.
        if (stayAtEndOfPath && hoverPath.Count > 0)
        {
            hoverNode = hoverPath[hoverPath.Count - 1];
            while (true)
            {
                GoldilocksHover(hoverNode.HoverTarget, hoverNode.LookTarget, null);
                yield return null;
            }
        }

        // Clearing the path before idling stops State_Idling from starting it again.
        hoverPath = null;
        stayAtEndOfPath = false;
        pathNodeIndex = 0;

        ChangeState(SpacePetState.Idling);
    }

    /// <summary>
    /// Repeats a glance-then-decide cycle over random points of interest until numPointsToInspect
    /// of them have been visited, then idles. Petting interrupts the cycle at any step.
    /// </summary>
    private IEnumerator State_Roaming()
    {
        pet.ConfigurePhysicality(true, true, true);

        pet.WakeUp();

        pet.CanEat = true;
        pet.CanDrink = true;

        yield return null;

        // An environment with no points of interest sends the pet straight back to Idling after
        // one more frame.
        if (pet.Environment.PointsOfInterest.Count == 0)
        {
            yield return null;
            ChangeState(SpacePetState.Idling);
            yield break;
        }

        int numPointsToInspect = Random.Range(minPointsToInspect, maxPointsToInspect);

        SpacePetPointOfInterest pointOfInterest = null;
        SpacePetPointOfInterest nextPointOfInterest = null;
        float timeLeftLookingAtNextPoint = 0.0f;
        float inspectionTimeLeft = 0.0f;
        while (true)
        {
            // A candidate is looked at for nextPointOfInterestLookDuration seconds. Then, with
            // probability roamingDecisiveness, it becomes the point to visit; otherwise it is
            // dropped and a new candidate is drawn next frame. With 0.5, about half of all glances
            // lead to a visit.
            if (nextPointOfInterest == null)
            {
                nextPointOfInterest = pet.Environment.SelectRandomPointOfInterest();
                timeLeftLookingAtNextPoint = nextPointOfInterestLookDuration;
            }

            if (timeLeftLookingAtNextPoint > 0.0f)
            {
                // Looks at a spot one unit in front of the point along its forward axis.
                pet.LookAtPoint(nextPointOfInterest.transform.position + nextPointOfInterest.transform.forward);

                timeLeftLookingAtNextPoint -= Time.deltaTime;
                if (timeLeftLookingAtNextPoint <= 0.0f)
                {
                    if (Random.value < roamingDecisiveness)
                    {
                        pointOfInterest = nextPointOfInterest;
                        inspectionTimeLeft = Random.Range(minInspectDuration, maxInspectDuration);
                    }
                    else
                    {
                        nextPointOfInterest = null;
                    }
                }
            }
            else
            {
                // This branch only runs after a commit, because a rejected candidate is replaced
                // and its look timer reset on the next frame.
                GoldilocksHover(pointOfInterest.transform, null, itemInspectHoverParams);
                if (pet.ReachedHoverPoint)
                {
                    // Inspection time only counts down once the pet has arrived at the point.
                    inspectionTimeLeft -= Time.deltaTime;
                    if (inspectionTimeLeft <= 0.0f)
                    {
                        nextPointOfInterest = null;

                        numPointsToInspect--;
                        if (numPointsToInspect <= 0)
                        {
                            ChangeState(SpacePetState.Idling);
                            yield break;
                        }
                    }
                }
            }

            if (CheckPetting())
            {
                ChangeState(SpacePetState.BeingPetted);
                yield break;
            }

            yield return null;
        }
    }

    private IEnumerator State_Sleeping()
    {
        pet.ConfigurePhysicality(true, true, true);

        pet.Grabber.ReleaseTarget();

        pet.HoverAtTarget(transform);
        pet.LookInDirection(Vector3.down);

        // Waits for the pet's own sleep coroutine; a gentle collision in OnCollisionEnter can
        // still switch to Idling early.
        yield return pet.Sleep(sleepDuration > 0.0f ? sleepDuration : Random.Range(minSleepDuration, maxSleepDuration));

        ChangeState(SpacePetState.Idling);
    }

    /// <summary>
    /// Stays while CheckPetting holds and tilts the pet's up axis toward the petting hand. With the
    /// hand's last offset at (0.2, 0.5, 0), the height is dropped and the axis becomes (0.7, -1,
    /// 0).
    /// </summary>
    private IEnumerator State_BeingPetted()
    {
        pet.CanEat = true;
        pet.CanDrink = true;

        yield return null;

        while (true)
        {
            if (!CheckPetting())
            {
                ChangeState(SpacePetState.Idling);
                yield break;
            }

            Vector3 relHandPosLateral = prevRelHandPos;
            relHandPosLateral.y = 0.0f;

            pet.OverrideUpAxis(Vector3.down + 3.5f * relHandPosLateral);
            pet.LookInDirection(transform.forward);

            yield return null;
        }
    }

    /// <summary>
    /// Hovers near the item while the player holds it. Once the item is released, a throw below
    /// itemThrowSpeedThreshold ends in Idling. A faster throw is tracked in flight until it slows,
    /// lands kinematic or itemChaseTimeThreshold seconds pass, and then the pet chases it.
    /// </summary>
    private IEnumerator State_WaitingForItem()
    {
        pet.Grabber.ReleaseTarget();

        pet.CanEat = true;
        pet.CanDrink = true;

        pet.LookAtTarget(targetItem.transform);

        yield return null;

        while (true)
        {
            if (targetItem == null || !targetItem.gameObject.activeSelf)
            {
                ChangeState(SpacePetState.Idling);
                yield break;
            }

            if (!targetItem.IsCurrInHand)
            {
                break;
            }

            GoldilocksHover(targetItem.transform, null, itemInspectHoverParams);

            Vector3 toTarget = targetItem.transform.position - transform.position;
            if (toTarget.sqrMagnitude < itemReachDistance * itemReachDistance)
            {
                // For an item it wants to eat (Eat while not full, Medicate while constipated),
                // the pet looks along the part of world up that is perpendicular to toTarget and
                // sets its up axis to point away from the item, so its own downward side faces the
                // item.
                if (targetStimulus != null &&
                    (targetStimulus.PetAttitude == SpacePetAttitude.Eat && !pet.IsFull ||
                     targetStimulus.PetAttitude == SpacePetAttitude.Medicate && pet.IsConstipated))
                {
                    pet.LookInDirection(Vector3.Cross(Vector3.Cross(toTarget, Vector3.up), toTarget).normalized);
                    pet.OverrideUpAxis(-toTarget);
                }
                else
                {
                    pet.LookAtTarget(targetItem.transform);
                }
            }
            else
            {
                pet.LookAtTarget(targetItem.transform);
            }

            yield return null;
        }

        // The item is expected to carry a Rigidbody; its velocity decides whether the release was
        // a throw.
        Rigidbody targetItemRb = targetItem.GetComponent<Rigidbody>();
        if (targetItemRb.isKinematic || targetItemRb.velocity.sqrMagnitude < itemThrowSpeedThreshold * itemThrowSpeedThreshold)
        {
            ChangeState(SpacePetState.Idling);
            yield break;
        }

        float airTime = 0.0f;
        while (true)
        {
            // Gives up if another pet has grabbed the thrown item.
            if (targetItem == null || (targetStimulus != null && targetStimulus.GrabbingPet != null && targetStimulus.GrabbingPet != pet))
            {
                ChangeState(SpacePetState.Idling);
                yield break;
            }

            if (airTime >= itemChaseTimeThreshold || targetItemRb.isKinematic || targetItemRb.velocity.sqrMagnitude < itemChaseSpeedThreshold * itemChaseSpeedThreshold)
            {
                ChangeState(SpacePetState.ChasingItem);
                yield break;
            }

            yield return null;

            airTime += Time.deltaTime;
        }
    }

    /// <summary>
    /// Flies at the item in the chase band, with its down side facing the item. Edible items are
    /// eaten only within reach; other items are grabbed. Ends by returning the item once the
    /// grabber holds it, or by idling after maxChaseTime seconds or when the item disappears.
    /// </summary>
    private IEnumerator State_ChasingItem()
    {
        pet.Grabber.ReleaseTarget();

        pet.CanEat = false;
        pet.CanDrink = false;

        pet.LookAtTarget(targetItem.transform);

        yield return null;

        float chaseTime = 0.0f;

        // Whether the item counts as food is fixed when the chase starts; fullness changes during
        // the chase are not rechecked.
        bool targetIsFood = false;
        if (targetStimulus != null)
        {
            if (targetStimulus.PetAttitude == SpacePetAttitude.Eat && !pet.IsFull ||
                targetStimulus.PetAttitude == SpacePetAttitude.Medicate && pet.IsConstipated)
            {
                targetIsFood = true;
            }
        }

        while (true)
        {
            if (targetItem == null || !targetItem.gameObject.activeSelf)
            {
                ChangeState(SpacePetState.Idling);
                yield break;
            }

            if (targetItem.IsCurrInHand)
            {
                ChangeState(SpacePetState.WaitingForItem);
                yield break;
            }

            // Reports the fetch as a world event using the grabbed item's data before switching to
            // ReturningItem.
            if (pet.Grabber.IsAttachedToTarget)
            {
                WorldEventsManager.Instance.EventOccurredItemAppliedToItem(pet.Grabber.TargetItem.InteractableItem.WorldItemData, worldItem.Data, "FETCHED_BY");
                ChangeState(SpacePetState.ReturningItem);
                yield break;
            }

            GoldilocksHover(targetItem.transform, null, itemChaseHoverParams);

            Vector3 toTarget = targetItem.transform.position - transform.position;
            pet.LookInDirection(Vector3.Cross(Vector3.Cross(toTarget, Vector3.up), toTarget).normalized);
            pet.OverrideUpAxis(-toTarget);

            if (toTarget.sqrMagnitude < itemReachDistance * itemReachDistance)
            {
                if (targetIsFood)
                {
                    // Enabling eating lets Pet_OnFoodAvailable fire, and it eats because the food
                    // is the current targetStimulus.
                    pet.CanEat = true;
                }
                else if (pet.Grabber.Target == null)
                {
                    pet.Grabber.GrabTarget(targetItem.transform);
                }
            }
            else if (targetIsFood)
            {
                // Moving out of reach turns eating back off so that food is only eaten up close.
                pet.CanEat = false;
            }

            yield return null;

            chaseTime += Time.deltaTime;
            if (chaseTime >= maxChaseTime)
            {
                ChangeState(SpacePetState.Idling);
                yield break;
            }
        }
    }

    /// <summary>
    /// Carries the grabbed item back toward the player at 70% of MaxSpeed. It ends when the player
    /// takes the item, which raises FETCHED_ANY_ITEM; when the player leaves its environment; or
    /// when the grab is lost, which restarts the chase.
    /// </summary>
    private IEnumerator State_ReturningItem()
    {
        pet.ConfigurePhysicality(true, true, true);

        pet.WakeUp();

        pet.CanEat = false;
        pet.CanDrink = false;

        pet.LookAtTarget(playerHead);

        yield return null;

        while (true)
        {
            if (!pet.Environment.ContainsPlayer)
            {
                ChangeState(SpacePetState.Idling);
                yield break;
            }

            if (targetItem == null || !targetItem.gameObject.activeSelf)
            {
                ChangeState(SpacePetState.Idling);
                yield break;
            }

            if (targetItem.IsCurrInHand)
            {
                ChangeState(SpacePetState.Idling);
                WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "FETCHED_ANY_ITEM");
                yield break;
            }

            if (!pet.Grabber.IsAttachedToTarget)
            {
                ChangeState(SpacePetState.ChasingItem);
                yield break;
            }

            pet.OverrideMaxSpeed(pet.MaxSpeed * 0.7f);
            GoldilocksHover(playerHead, null, itemReturnHoverParams);

            yield return null;
        }
    }

    /// <summary>
    /// Bounces up and down around the hover point held at entry, for cheerDuration seconds, then
    /// idles. With 3 bounces over 1.5 s and height 1, each half-second cycle rises up to 1 unit
    /// above and dips 1 unit below that point.
    /// </summary>
    private IEnumerator State_Cheering()
    {
        pet.ConfigurePhysicality(true, false, true);

        pet.WakeUp();
        pet.Uncurl();

        pet.Grabber.ReleaseTarget();

        pet.CanEat = false;
        pet.CanDrink = false;

        pet.LookAtTarget(playerHead);
        if (!pet.IsDrunk)
        {
            pet.Voice.PlayVoiceTrigger(SpacePetVoiceTrigger.Cheer);
        }
        else
        {
            pet.Voice.PlayVoiceTrigger(SpacePetVoiceTrigger.DrunkCheer);
        }

        Vector3 baseHoverPoint = pet.HoverPoint;
        float cheerProgress = 0.0f;
        while (cheerProgress < 1.0f)
        {
            // cheerProgress runs from 0 to 1, so the sine completes numCheerBounces full cycles.
            pet.HoverAtPoint(baseHoverPoint + Vector3.up * Mathf.Sin(cheerProgress * Mathf.PI * 2.0f * numCheerBounces) * cheerBounceHeight);
            yield return null;

            cheerProgress += Time.deltaTime / cheerDuration;
        }

        ChangeState(SpacePetState.Idling);
    }
    #endregion

    #region Event Handlers
    /// <summary>
    /// Imprinting ignores this event and handles grabbing itself once the sucker disengages.
    /// </summary>
    private void Pet_OnRootGrabbed()
    {
        if (currentStateId == SpacePetState.Imprinting)
        {
            return;
        }

        ChangeState(SpacePetState.Grabbed);
    }

    /// <summary>
    /// Only a release from Grabbed counts; at or above throwSpeedThreshold the release is treated
    /// as a throw.
    /// </summary>
    private void Pet_OnRootReleased()
    {
        if (currentStateId == SpacePetState.Grabbed)
        {
            if (pet.Velocity.sqrMagnitude >= throwSpeedThreshold * throwSpeedThreshold)
            {
                ChangeState(SpacePetState.Thrown);
            }
            else
            {
                ChangeState(SpacePetState.Idling);
            }
        }
    }

    private void Pet_OnSuckerDisengaged()
    {
        if (pet.IsGrabbed)
        {
            ChangeState(SpacePetState.Grabbed);
        }
        else
        {
            ChangeState(SpacePetState.Idling);
        }
    }

    /// <summary>
    /// Food is eaten only when the player holds it or when it is the item the pet is chasing or
    /// waiting for, and not while the pet is already eating.
    /// </summary>
    private void Pet_OnFoodAvailable(SpacePetStimulus foodItem)
    {
        if (pet.IsEating)
        {
            return;
        }

        if (foodItem.IsGrabbedByPlayer || foodItem == targetStimulus)
        {
            pet.LookAtHorizon();
            pet.Eat();
        }
    }

    private void Pet_OnHurt(float damage)
    {
        // Damage is ignored while the pet is pouncing at the player.
        if (currentStateId == SpacePetState.PouncingAtPlayer)
        {
            return;
        }

        if (damage >= throwDamageThreshold)
        {
            ChangeState(SpacePetState.Thrown);
        }
    }

    private void Pet_OnItemNoticed(PickupableItem item)
    {
        // Only idle or roaming pets react, and only to items the player is holding; this is the
        // one place targetItem and targetStimulus are set.
        if (currentStateId == SpacePetState.Idling || currentStateId == SpacePetState.Roaming)
        {
            if (item.IsCurrInHand)
            {
                targetItem = item;
                targetStimulus = item.GetComponent<SpacePetStimulus>();

                ChangeState(SpacePetState.WaitingForItem);
            }
        }
    }

    /// <summary>
    /// Hard impacts (relative speed above throwSpeedThreshold) count as being thrown, and soft ones
    /// wake a sleeping pet. Collisions during the pounce and imprint are ignored, as are those with
    /// the item the pet holds or targets.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (currentStateId == SpacePetState.PouncingAtPlayer ||
            currentStateId == SpacePetState.Imprinting)
        {
            return;
        }

        if (pet.Grabber.TargetRigidbody != null && collision.rigidbody == pet.Grabber.TargetRigidbody)
        {
            return;
        }

        if (targetItem != null && targetItem.Rigidbody == collision.rigidbody)
        {
            return;
        }

        if (collision.relativeVelocity.sqrMagnitude > throwSpeedThreshold * throwSpeedThreshold)
        {
            ChangeState(SpacePetState.Thrown);
        }
        else if (currentStateId == SpacePetState.Sleeping)
        {
            ChangeState(SpacePetState.Idling);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        Rigidbody rb = other.attachedRigidbody;
        if (rb != null)
        {
            SpacePetPoopController petPoop = rb.GetComponent<SpacePetPoopController>();
            // Touching an exploded poop knocks the pet into the Thrown state.
            if (petPoop != null && petPoop.IsExploded)
            {
                ChangeState(SpacePetState.Thrown);
            }
        }
    }

    /// <summary>
    /// Drops any detour and every redirector registered so far, holds position if the pet is
    /// hovering, and recomputes the hover stage for the new environment. The pet parameter hides
    /// the field of the same name.
    /// </summary>
    private void Pet_OnCrossedPortal(SpacePetController pet, PortalEntranceController inPortal, PortalEntranceController outPortal)
    {
        isRedirecting = false;
        stuckTime = 0.0f;
        redirectors.Clear();

        if (pet.IsHovering)
        {
            pet.HoverAtCurrentPosition();
        }

        UpdateHoverStage();
    }

    private void DeathController_OnPlayerDeath()
    {
        // The pet is sent home and put back into Idling when the player dies.
        pet.GoHome();
        ChangeState(SpacePetState.Idling);
    }
    #endregion
}
