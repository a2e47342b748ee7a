using LanlaLin;
using LanlaLin.SceneManagement;
using System;
using System.Collections.Generic;
using LanlaLin.Portals;

/// <summary>
/// Holds information about a space pets environment
/// </summary>
public class SpacePetEnvironment : UnityEngine.MonoBehaviour {

    /// <summary>
    /// Raised by PingPets. Pets that subscribe receive each stimulus.
    /// </summary>
    public event Action<SpacePetStimulus> OnStimulusPing;
    public event Action OnPlayerEnter;
    public event Action OnPlayerExit;

    [UnityEngine.SerializeField]
    UniqueObjectData[] playerZoneDatas;

    [UnityEngine.SerializeField]
    UniqueObjectData[] portalEntranceDatas;

    [UnityEngine.SerializeField]
    UniqueObjectData fallbackTargetPortalEntranceData;

    [UnityEngine.SerializeField]
    bool isZeroG = false;

    [UnityEngine.SerializeField]
    bool isHome = false;

    /// <summary>
    /// Is the player in the environment
    /// </summary>
    public bool ContainsPlayer {
        get {
            return containsPlayer;
        }
    }
    bool containsPlayer = false;

    /// <summary>
    /// The pets in this environment
    /// </summary>
    public List<SpacePetController> Pets {
        get {
            return pets;
        }
    }
    List<SpacePetController> pets = new List<SpacePetController>();

    /// <summary>
    /// The points of interest in this environment
    /// </summary>
    public List<SpacePetPointOfInterest> PointsOfInterest {
        get {
            return pointsOfInterest;
        }
    }
    List<SpacePetPointOfInterest> pointsOfInterest = new List<SpacePetPointOfInterest>();

    /// <summary>
    /// Portal entrances relevant to this environment
    /// </summary>
    public List<SwirlyPortalEntranceController> PortalEntrances {
        get {
            return portalEntrances;
        }
    }
    List<SwirlyPortalEntranceController> portalEntrances;

    public bool IsZeroG {
        get {
            return isZeroG;
        }
    }

    public bool IsHome {
        get {
            return isHome;
        }
    }

    /// <summary>
    /// Registers with the manager and listens for scene deactivation, so pets can be sent home when
    /// the scene shuts down.
    /// </summary>
    void Awake() {
        // register with the manager
        SpacePetManager.Instance.RegisterEnvironment(this);

        SceneController sceneController = this.GetSceneController();
        if (sceneController != null) {
            sceneController.OnDeactivationStarted += SceneController_OnDeactivationStarted;
        }
    }

    void OnDestroy() {
        // unregister with the manager
        if (SpacePetManager._instanceNoCreate != null) {
            SpacePetManager._instanceNoCreate.UnregisterEnvironment(this);
        }

        SceneController sceneController = this.GetSceneController();
        if (sceneController != null) {
            sceneController.OnDeactivationStarted -= SceneController_OnDeactivationStarted;
        }
    }

    void OnEnable() {
        // Containment is re-evaluated on enable and after every teleport.
        GlobalStorage.Instance.TeleportationController.OnTeleport += TeleportationController_OnTeleport;
        UpdatePlayerContainment();
    }

    void OnDisable() {
        // Unsubscribes only if the storage and teleportation controller still exist during
        // teardown.
        if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null) {
            GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= TeleportationController_OnTeleport;
        }
    }

    /// <summary>
    /// Resolves portal data to controllers in the same order as portalEntranceDatas.
    /// </summary>
    void GrabReferencesToPortalEntrances() {
        if (UniqueObjectManager._instanceNoCreate == null) {
            return;
        }

        portalEntrances = new List<SwirlyPortalEntranceController>();
        for (int i = 0; i < portalEntranceDatas.Length; i++) {
            portalEntrances.Add(UniqueObjectManager._instanceNoCreate.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(portalEntranceDatas[i]));
        }
    }

    /// <summary>
    /// Returns the first open portal that leads into targetEnv. If there is none, returns the last
    /// one whose target matches the fallback data. Returns null if neither exists. Both
    /// environments' portal lists are filled in lazily here.
    /// </summary>
    public SwirlyPortalEntranceController GetPortalTo(SpacePetEnvironment targetEnv) {
        if (portalEntrances == null) {
            GrabReferencesToPortalEntrances();
        }

        if (targetEnv.portalEntrances == null) {
            targetEnv.GrabReferencesToPortalEntrances();
        }

        SwirlyPortalEntranceController portalEntrance;
        SwirlyPortalEntranceController fallback = null;
        for (int i = 0; i < portalEntrances.Count; i++) {
            portalEntrance = portalEntrances[i];

            // Skips closed portals, portals without a target and portals that point to themselves.
            if (portalEntrance.State != PortalEntranceState.Open || portalEntrance.Target == null || portalEntrance.Target == portalEntrance) {
                // ignore portals that can't lead anywhere
                continue;
            }

            if (targetEnv.portalEntrances.Contains(portalEntrance.Target as SwirlyPortalEntranceController)) {
                return portalEntrance;
            } else if (portalEntrance.Target.UniqueObjectData == fallbackTargetPortalEntranceData) {
                fallback = portalEntrance;
            }
        }

        return fallback;
    }

    /// <summary>
    /// Selects a Space Pet point of interest to go to. Used when Space Pets don't have more specific intentions than to go to a random location.
    /// </summary>
    /// <returns></returns>
    public SpacePetPointOfInterest SelectRandomPointOfInterest() {
        // The int overload of Random.Range excludes its upper bound, so the last entry (the
        // previous pick) can't be chosen. With 4 entries the index is 0 to 2. With one entry it is
        // always 0. The list must not be empty.
        SpacePetPointOfInterest pointOfInterest = pointsOfInterest[UnityEngine.Random.Range(0, pointsOfInterest.Count - 1)];

        // move this point of interest to the end of the list temporarily to avoid choosing it multiple times in a row
        pointsOfInterest.Remove(pointOfInterest);
        pointsOfInterest.Add(pointOfInterest);

        return pointOfInterest;
    }

    /// <summary>
    /// Registers a Space Pet with this Environment.
    /// </summary>
    /// <param name="pet"></param>
    public void RegisterPet(SpacePetController pet) {
        // Duplicate registrations are ignored.
        if (!pets.Contains(pet)) {
            pets.Add(pet);
        }
    }

    /// <summary>
    /// Unregisters a Space Pet with this Environment.
    /// </summary>
    public void UnregisterPet(SpacePetController pet) {
        if (pets.Contains(pet)) {
            pets.Remove(pet);
        }
    }

    /// <summary>
    /// Register a point of interest with this environment
    /// </summary>
    /// <param name="pointOfInterest"></param>
    public void RegisterPointOfInterest(SpacePetPointOfInterest pointOfInterest) {
        if (!pointsOfInterest.Contains(pointOfInterest)) {
            pointsOfInterest.Add(pointOfInterest);
        }
    }

    public void UnregisterPointOfInterest(SpacePetPointOfInterest pointOfInterest) {
        pointsOfInterest.Remove(pointOfInterest);
    }

    /// <summary>
    /// Send a stimulus to all Space Pets in the environment
    /// </summary>
    /// <param name="stimulus"></param>
    public void PingPets(SpacePetStimulus stimulus) {
        // Does nothing when no pet is subscribed.
        if (OnStimulusPing != null) {
            OnStimulusPing(stimulus);
        }
    }

    void UpdatePlayerContainment() {
        // The player counts as present when the current teleport zone's data is one of
        // playerZoneDatas.
        bool playerInZone = Array.IndexOf(playerZoneDatas, GlobalStorage.Instance.TeleportationController.CurrentZone.UniqueObjectData) != -1;

        // Enter and exit events fire only on a change of state. Because containsPlayer starts
        // false, the first check raises OnPlayerEnter if the player is already inside.
        if (playerInZone && !containsPlayer) {
            if (OnPlayerEnter != null) {
                OnPlayerEnter();
            }
        } else if (!playerInZone && containsPlayer) {
            if (OnPlayerExit != null) {
                OnPlayerExit();
            }
        }

        containsPlayer = playerInZone;
    }

    void TeleportationController_OnTeleport(LanlaLin.Teleportation.TeleportZone to, LanlaLin.Teleportation.TeleportZone from) {
        UpdatePlayerContainment();
    }

    void SceneController_OnDeactivationStarted(SceneController sceneController) {
        if (!isHome) {
            // Iterates a copy, so changes GoHome makes to pets don't disturb the loop.
            SpacePetController[] petsArr = pets.ToArray();
            for (int i = 0; i < petsArr.Length; i++) {
                petsArr[i].GoHome();
            }
        }
    }
}
