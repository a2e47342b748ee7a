/*
 * Keeps two spawned blast shields (back and front) and a portal entrance in step with a requested
 * layout, then reopens the portal on the raised shield when the layout calls for it. Awake spawns
 * both shields and indexes the target profiles. OnEnable finds the lever, portal and automatic
 * portal gun and subscribes to portal-crossing and teleport events. Reconfigure records the wanted
 * layout and restarts a single coroutine that closes the portal, moves each shield and waits for
 * both to settle. Crossing events choose a layout from the target's panel behaviour, teleports
 * move the lever, and Update lowers both shields when the player passes the back side.
 */
using System.Collections;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Portals;
using LanlaLin.Teleportation;
using UnityEngine;

public class BlastShieldSystemController : MonoBehaviour
{
    /// <summary>
    /// What a full portal crossing does to the shields. ToggleOnCross raises the front shield on
    /// outgoing crossings and the back shield on incoming ones. LowerOnCross lowers both shields,
    /// and None changes nothing.
    /// </summary>
    public enum TargetPanelBehaviour
    {
        None,
        ToggleOnCross,
        LowerOnCross
    }

    /// <summary>
    /// Pairs a portal target with its panel behaviour. The dictionary holds these same instances,
    /// so SetTargetPanelBehaviour edits the object that the crossing handlers read.
    /// </summary>
    [System.Serializable]
    class TargetProfile
    {
        [SerializeField]
        public UniqueObjectData TargetPortalData;
        [SerializeField]
        public TargetPanelBehaviour PanelBehaviour;
    }

    [SerializeField]
    private UniqueObjectData portalData;
    [SerializeField]
    private UniqueObjectData teleportZoneData;
    [SerializeField]
    private UniqueObjectData automaticPortalGunData;
    [SerializeField]
    private UniqueObjectData leverData;
    [SerializeField]
    private WorldItem worldItem;
    [SerializeField]
    private GameObjectPrefabSpawner backBlastShieldSpawner;
    [SerializeField]
    private GameObjectPrefabSpawner frontBlastShieldSpawner;
    /// <summary>
    /// Only matters for RaisedBack. RaisedFront always tries to reopen the portal once the shields
    /// settle, and Lowered never does.
    /// </summary>
    [SerializeField]
    private bool autoOpenPortal = true;
    [SerializeField]
    private TargetProfile[] targetProfiles;
    /// <summary>
    /// Teleport destinations where the lever is locked at its lower end instead of being tweened
    /// up.
    /// </summary>
    [SerializeField]
    private UniqueObjectData[] ignoreDestinations;
    /// <summary>
    /// Reference plane for the Update check: a camera position on the forward side of this
    /// transform triggers lowering.
    /// </summary>
    [SerializeField]
    private Transform backSide;
 
    private GrabbableSlider slider;

    private BlastShieldController backBlastShield, frontBlastShield;
    private SwirlyPortalEntranceController portal;
    /// <summary>
    /// Starts at the enum's default value, so a first Reconfigure call asking for that value is
    /// treated as a repeat and ignored.
    /// </summary>
    private BlastShieldSystemConfiguration desiredConfig;
    /// <summary>
    /// Handle of the running ReconfigureAsync, kept so a new request can stop it. It is set back to
    /// null when the loop exits normally.
    /// </summary>
    private Coroutine reconfigureCoroutine;
    private PortalGunController automaticPortalGunController;
    private TeleportationController teleportationController;

    /// <summary>
    /// Filled in Awake and keyed by target portal data. If two profiles share a key, the later one
    /// wins.
    /// </summary>
    private Dictionary<UniqueObjectData, TargetProfile> targetProfilesByTarget = new Dictionary<UniqueObjectData, TargetProfile>();

    public BlastShieldController FrontBlastShield { get { return frontBlastShield; } }
    public BlastShieldController BackBlastShield { get { return backBlastShield; } }
    public WorldItem BlastShieldWorldItem { get { return worldItem; } }
    public GrabbableSlider BlastShieldLever { get { return slider; } }

    void Awake()
    {
        for (int i = 0; i < targetProfiles.Length; i++)
        {
            // The indexer assignment overwrites a duplicate target instead of throwing, as Add
            // would.
            targetProfilesByTarget[targetProfiles[i].TargetPortalData] = targetProfiles[i];
        }

        backBlastShield = backBlastShieldSpawner.SpawnPrefab().GetComponent<BlastShieldController>();
        frontBlastShield = frontBlastShieldSpawner.SpawnPrefab().GetComponent<BlastShieldController>();

        // Only the spawner components are destroyed; the spawned shields remain and are reached
        // through the fields above.
        Destroy(backBlastShieldSpawner);
        Destroy(frontBlastShieldSpawner);
    }

    /// <summary>
    /// Lookups run on every enable, and the subscriptions here are undone in OnDisable, so a
    /// disable/enable cycle leaves exactly one handler per event.
    /// </summary>
    void OnEnable()
    {
        slider = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<BlastShieldLeverReference>(leverData).Lever;
        portal = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(portalData);
        automaticPortalGunController = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<PortalGunController>(automaticPortalGunData);

        portal.OnPlayerFullyCrossedIncoming += Portal_OnPlayerFullyCrossedIncoming;
        portal.OnPlayerFullyCrossedOutgoing += Portal_OnPlayerFullyCrossedOutgoing;

        teleportationController = GlobalStorage.Instance.TeleportationController;
        teleportationController.OnTeleport += TeleportationController_OnPlayerTeleport;
    }

    void OnDisable()
    {
        // Guards the case where OnEnable never assigned these references.
        if (portal != null)
        {
            portal.OnPlayerFullyCrossedIncoming -= Portal_OnPlayerFullyCrossedIncoming;
            portal.OnPlayerFullyCrossedOutgoing -= Portal_OnPlayerFullyCrossedOutgoing;
        }

        if (teleportationController != null)
        {
            teleportationController.OnTeleport -= TeleportationController_OnPlayerTeleport;
        }
    }

    void Update()
    {
        // Runs only while the back shield is raised and the player's current teleport zone is the
        // portal's own zone.
        if (backBlastShield.State == BlastShieldState.Raised && teleportationController != null && portal != null && portal.TeleportZone != null && teleportationController.CurrentZone == portal.TeleportZone)
        {
            Vector3 portalToPlayer = LanlaLinStorage.Instance.MasterHMDAndInputController.CameraTransform.position - backSide.position;
            // Example: a camera 1 unit along backSide.forward gives dot 1, which is greater than
            // 0, so the shields lower. On the other side the dot is negative and nothing happens.
            float dot = Vector3.Dot(portalToPlayer, backSide.forward);

            if (dot > 0)
            {
                // Sends the lever to normalized value 1, the same value the teleport handler
                // tweens it to. Calling Reconfigure every frame here is cheap because repeats
                // return early.
                slider.TweenToNormalizedAxisValue(1.0f, 0.0f, 0.0f, GoEaseType.BackOut);
                Reconfigure(BlastShieldSystemConfiguration.Lowered);
            }
        }
    }

    /// <summary>
    /// Targets without a profile are ignored. The new behaviour only applies at the next crossing.
    /// </summary>
    public void SetTargetPanelBehaviour(UniqueObjectData targetData, TargetPanelBehaviour panelBehaviour)
    {
        TargetProfile profile = null;
        targetProfilesByTarget.TryGetValue(targetData, out profile);
        if (profile != null)
        {
            profile.PanelBehaviour = panelBehaviour;
        }
    }

    public void SetAutoOpenPortal(bool autoOpen)
    {
        autoOpenPortal = autoOpen;
    }

    /// <summary>
    /// Any hand holding the lever is made to release it first, both when locking and when
    /// unlocking. Then the grabbable is enabled or disabled.
    /// </summary>
    public void SetSliderLocked(bool isLocked)
    {
        if (slider.Grabbable.IsCurrInHand)
        {
            slider.Grabbable.CurrInteractableHand.TryRelease(true, true);
        }
        slider.Grabbable.enabled = !isLocked;
    }

    /// <summary>
    /// A repeat request returns without touching a run already in progress. A new value stops the
    /// old coroutine and starts a fresh one, which works from the shields' current states.
    /// </summary>
    public void Reconfigure(BlastShieldSystemConfiguration desiredConfig)
    {
        if (this.desiredConfig == desiredConfig)
        {
            return;
        }

        this.desiredConfig = desiredConfig;

        if (reconfigureCoroutine != null)
        {
            StopCoroutine(reconfigureCoroutine);
            reconfigureCoroutine = null;
        }

        reconfigureCoroutine = StartCoroutine(ReconfigureAsync());
    }

    /// <summary>
    /// Each pass maps desiredConfig to target states: RaisedBack means back Raised and front
    /// Lowered, RaisedFront means front Raised and back Lowered, and anything else lowers both. If
    /// both shields already match, the portal may be reopened and the loop ends. Otherwise the
    /// portal is closed, each shield is commanded and the pass waits before re-checking.
    /// </summary>
    IEnumerator ReconfigureAsync()
    {
        while (true)
        {
            BlastShieldState desiredBackState = (desiredConfig == BlastShieldSystemConfiguration.RaisedBack) ? BlastShieldState.Raised : BlastShieldState.Lowered;
            BlastShieldState desiredFrontState = (desiredConfig == BlastShieldSystemConfiguration.RaisedFront) ? BlastShieldState.Raised : BlastShieldState.Lowered;

            if (backBlastShield.State == desiredBackState && frontBlastShield.State == desiredFrontState)
            {
                // Example: RaisedBack with autoOpenPortal false gives shouldOpen false, so the
                // loop ends and the portal is left as it is.
                bool shouldOpen = desiredConfig == BlastShieldSystemConfiguration.RaisedFront || (autoOpenPortal && desiredConfig == BlastShieldSystemConfiguration.RaisedBack);

                if (shouldOpen && portal.State != PortalEntranceState.Open && portal.State != PortalEntranceState.Opening)
                {
                    // A portal that is still closing finishes closing before it is reattached.
                    yield return new WaitUntil(() => portal.State == PortalEntranceState.Closed);

                    if (desiredConfig == BlastShieldSystemConfiguration.RaisedBack)
                    {
                        portal.AttachTo(backBlastShield.PortalAttachPoint);
                    }
                    else if (desiredConfig == BlastShieldSystemConfiguration.RaisedFront)
                    {
                        portal.AttachTo(frontBlastShield.PortalAttachPoint);
                    }

                    // The gun fires only when the portal has a target.
                    if (portal.Target != null)
                    {
                        automaticPortalGunController.ShootAt(portal);
                    }
                }

                break;
            }

            // An opening portal is allowed to finish opening, so Close is never issued in the
            // middle of opening.
            if (portal.State == PortalEntranceState.Opening)
            {
                yield return new WaitUntil(() => portal.State == PortalEntranceState.Open);
            }

            if (portal.State == PortalEntranceState.Open)
            {
                portal.Close();
            }

            yield return null;

            if (desiredBackState == BlastShieldState.Raised)
			{ 
				backBlastShield.Raise();
			}
            else
            {
                // Pending gun shots are stopped from opening portals before either shield is
                // lowered.
                automaticPortalGunController.StopCurrentShotsFromOpeningPortals();

                backBlastShield.Lower(false);
            }

			if (desiredFrontState == BlastShieldState.Raised)
			{ 
				frontBlastShield.Raise();
			}
            else
            {
                automaticPortalGunController.StopCurrentShotsFromOpeningPortals();

                frontBlastShield.Lower(true);
            }

			// If a shield never reaches its state, this wait lasts until Reconfigure replaces the
			// coroutine.
			yield return new WaitUntil(() => backBlastShield.State == desiredBackState && frontBlastShield.State == desiredFrontState);
        }

        reconfigureCoroutine = null;
    }

    /// <summary>
    /// Teleports into the shield system's own zone are ignored. For an ignored destination, a lever
    /// above 0 is locked at its lower end. Any other destination tweens the lever up to 1 unless it
    /// is already there.
    /// </summary>
    private void TeleportationController_OnPlayerTeleport(TeleportZone to, TeleportZone from)
    {
        if (to.UniqueObjectData != teleportZoneData)
        {
            for (int i = 0;i < ignoreDestinations.Length;i++)
            {
                if (to.UniqueObjectData == ignoreDestinations[i])
                {
                    if (slider.NormalizedAxisValue > 0.0f)
                    {
                        // Stops the lever's running coroutines, such as a tween, so they do not
                        // fight the lock.
                        slider.StopAllCoroutines();
                        slider.LockLower(true, false);
                    }

                    return;
                }
            }

            if (slider.NormalizedAxisValue < 1.0f)
            {
                slider.TweenToNormalizedAxisValue(1.0f, 0.5f, 0.0f, GoEaseType.BackOut);
            }
        }
    }

    /// <summary>
    /// Looks up the profile for the portal's current target. ToggleOnCross raises the front shield
    /// and LowerOnCross lowers both shields.
    /// </summary>
    void Portal_OnPlayerFullyCrossedOutgoing(PortalEntranceController portalEntrance)
    {
        TargetProfile profile = null;
        targetProfilesByTarget.TryGetValue(portal.Target.UniqueObjectData, out profile);
        if (profile != null)
        {
            if (profile.PanelBehaviour == TargetPanelBehaviour.ToggleOnCross)
            {
                Reconfigure(BlastShieldSystemConfiguration.RaisedFront);
            }
            else if (profile.PanelBehaviour == TargetPanelBehaviour.LowerOnCross)
            {
                Reconfigure(BlastShieldSystemConfiguration.Lowered);
            }
        }
    }

    /// <summary>
    /// This mirrors the outgoing handler, except that ToggleOnCross raises the back shield instead.
    /// </summary>
    void Portal_OnPlayerFullyCrossedIncoming(PortalEntranceController portalEntrance)
    {
        TargetProfile profile = null;
        targetProfilesByTarget.TryGetValue(portal.Target.UniqueObjectData, out profile);
        if (profile != null)
        {
            if (profile.PanelBehaviour == TargetPanelBehaviour.ToggleOnCross)
            {
                Reconfigure(BlastShieldSystemConfiguration.RaisedBack);
            }
            else if (profile.PanelBehaviour == TargetPanelBehaviour.LowerOnCross)
            {
                Reconfigure(BlastShieldSystemConfiguration.Lowered);
            }
        }
    }

}
