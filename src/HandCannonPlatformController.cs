/*
 * Equips the visor weapon when the player has a hand in both the left and the right detection
 * zones. Each zone's enter and exit events keep a list of hands; an entry restarts the TryEquipGun
 * coroutine and an exit cancels it. TryEquipGun waits until every hand teleport zone equals the
 * head's current zone, then frees the glasses attach point and attaches a newly spawned visor
 * there. hasEquippedGuns blocks a second equip until the player dies or teleports into one of
 * zonesWhereGunsDetach.
 */
using System.Collections;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Teleportation;
using UnityEngine;

/// <summary>Equips the visor gun when the player puts a hand on each hand platform area.</summary>
public class HandCannonPlatformController : MonoBehaviour
{
    [SerializeField]
    private BodyPartDetectionZone leftBodyPartDetector;
    [SerializeField]
    private BodyPartDetectionZone rightBodyPartDetector;
    [SerializeField]
    private GameObjectPrefabSpawner visorSpawner;
    [SerializeField]
    private UniqueObjectData[] zonesWhereGunsDetach;

    /// <summary>
    /// Hands now inside the left zone; duplicates are not added, and the list is cleared on
    /// disable.
    /// </summary>
    private List<HandController> leftPlatformHandTracker = new List<HandController>();
    private List<HandController> rightPlatformHandTracker = new List<HandController>();
    private bool hasEquippedGuns;
    private Coroutine tryEquipGunRoutine;

    /// <summary>
    /// Polls each frame because DeathController.Instance may not exist yet; once it does,
    /// subscribes to death and teleport events.
    /// </summary>
    private IEnumerator Start()
    {
        while (DeathController.Instance == null)
            yield return null;
        DeathController.Instance.OnDeath += this.PlayerDeath;
        GlobalStorage.Instance.TeleportationController.OnTeleport += TeleportationController_OnTeleport;
    }

    private void OnDestroy()
    {
        if (DeathController.Instance != null)
            DeathController.Instance.OnDeath -= this.PlayerDeath;
        // Unsubscribes from teleports only while storage and its teleportation controller still
        // exist.
        if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null)
            GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= TeleportationController_OnTeleport;
    }

    private void OnEnable()
    {
        leftBodyPartDetector.OnHandEntered += LeftBodyPartDetector_OnHandEntered;
        leftBodyPartDetector.OnHandExited += LeftBodyPartDetector_OnHandExited;
        rightBodyPartDetector.OnHandEntered += RightBodyPartDetector_OnHandEntered;
        rightBodyPartDetector.OnHandExited += RightBodyPartDetector_OnHandExited;
    }

    private void OnDisable()
    {
        leftBodyPartDetector.OnHandEntered -= LeftBodyPartDetector_OnHandEntered;
        leftBodyPartDetector.OnHandExited -= LeftBodyPartDetector_OnHandExited;
        rightBodyPartDetector.OnHandEntered -= RightBodyPartDetector_OnHandEntered;
        rightBodyPartDetector.OnHandExited -= RightBodyPartDetector_OnHandExited;
        // Lists are emptied because exit events are not received while unsubscribed, so stale
        // hands would otherwise count as present later.
        leftPlatformHandTracker.Clear();
        rightPlatformHandTracker.Clear();
    }

    private void LeftBodyPartDetector_OnHandEntered(BodyPartDetectionZone zone, HandController handController)
    {
        if (!leftPlatformHandTracker.Contains(handController))
            leftPlatformHandTracker.Add(handController);
        // Any earlier attempt is stopped first, so only one TryEquipGun runs at a time.
        if (tryEquipGunRoutine != null)
            StopCoroutine(tryEquipGunRoutine);
        tryEquipGunRoutine = StartCoroutine(TryEquipGun());
    }

    private void LeftBodyPartDetector_OnHandExited(BodyPartDetectionZone zone, HandController handController)
    {
        if (leftPlatformHandTracker.Contains(handController))
            leftPlatformHandTracker.Remove(handController);
        // Leaving either zone cancels a pending attempt, such as one still waiting for the
        // teleport zones to match.
        if (tryEquipGunRoutine != null)
        {
            StopCoroutine(tryEquipGunRoutine);
            tryEquipGunRoutine = null;
        }
    }

    private void RightBodyPartDetector_OnHandEntered(BodyPartDetectionZone zone, HandController handController)
    {
        if (!rightPlatformHandTracker.Contains(handController))
            rightPlatformHandTracker.Add(handController);
        if (tryEquipGunRoutine != null)
            StopCoroutine(tryEquipGunRoutine);
        tryEquipGunRoutine = StartCoroutine(TryEquipGun());
    }

    private void RightBodyPartDetector_OnHandExited(BodyPartDetectionZone zone, HandController handController)
    {
        if (rightPlatformHandTracker.Contains(handController))
            rightPlatformHandTracker.Remove(handController);
        if (tryEquipGunRoutine != null)
        {
            StopCoroutine(tryEquipGunRoutine);
            tryEquipGunRoutine = null;
        }
    }

    private IEnumerator TryEquipGun()
    {
        // The hand counts are checked only once, on entry; after that the coroutine waits only on
        // teleport zones, and only a zone exit stops it.
        if (!hasEquippedGuns && leftPlatformHandTracker.Count > 0 && rightPlatformHandTracker.Count > 0)
        {
            Debug.Log("TryEquipGun");
            if (leftPlatformHandTracker.Count > 1 || rightPlatformHandTracker.Count > 1)
                Debug.LogError("Somehow one of the hand platforms had multiple hands in it while trying to equip guns!", this);
            bool handsMatchHeadTeleportZone = false;
            // Checks again each frame until every entry in CurrentHandZones equals CurrentZone; an
            // empty array passes at once.
            while (!handsMatchHeadTeleportZone)
            {
                handsMatchHeadTeleportZone = true;
                for (int i = 0; i < GlobalStorage.Instance.TeleportationController.CurrentHandZones.Length; i++)
                {
                    if (GlobalStorage.Instance.TeleportationController.CurrentZone != GlobalStorage.Instance.TeleportationController.CurrentHandZones[i])
                    {
                        handsMatchHeadTeleportZone = false;
                        break;
                    }
                }
                if (!handsMatchHeadTeleportZone)
                    yield return null;
            }
            // Whatever holds the glasses attach point first is detached so the new visor can take
            // its place.
            AttachablePoint glassesAP = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.GetComponent<HeadDecoManager>().GlassesAttachPoint;
            if (glassesAP.IsOccupied)
                glassesAP.AttachedItems[0].Detach(false, false);
            visorSpawner.SpawnPrefab().GetComponent<AttachableItem>().AttachTo(glassesAP, -1, false, false);
            hasEquippedGuns = true;
        }
        // Cleared on every path so the enter handlers know no attempt is running.
        tryEquipGunRoutine = null;
    }

    private void PlayerDeath()
    {
        hasEquippedGuns = false;
    }

    /// <summary>When teleporting to a zone listed in zonesWhereGunsDetach, the guns may be equipped again. If not, then nothing happens.</summary>
    /// <param name="to">Zone the player is teleporting to.</param>
    /// <param name="from">Zone the player is teleporting from.</param>
    private void TeleportationController_OnTeleport(TeleportZone to, TeleportZone from)
    {
        // A teleport into a listed zone clears the flag, so the next time both platforms hold a
        // hand the visor is spawned again.
        if (hasEquippedGuns)
            for (int i = 0; i < zonesWhereGunsDetach.Length; i++)
                if (zonesWhereGunsDetach[i] == to.UniqueObjectData)
                    hasEquippedGuns = false;
    }
}
