/*
 * Drives a hatchable egg item. Init adds the identity, world-item and brain components after
 * spawning, and gives the brain module a reference back to this controller. While enabled, the egg
 * listens to its pickup, attach and hurt components. Once CanHatch is set, Hatch runs a coroutine
 * that waits out the dryer, shakes the shell, spawns broken shells and the pet, frees the holding
 * hand, stops recycler tracking and destroys the egg.
 */
using LanlaLin;
using LanlaLin.Audio;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SpacePetEggController : MonoBehaviour {
    [SerializeField] private GameObjectPrefabSpawner petSpawner;
    [SerializeField] private GameObjectPrefabSpawner[] brokenShellSpawners;
    [SerializeField] private Transform shellRoot;
    [SerializeField] private float hatchDelay = 1f;
    [SerializeField] private float hatchShakeDuration = 2f;
    [SerializeField] private AudioClip hatchSound;
    [SerializeField] private PickupableItem pickupable;
    [SerializeField] private AttachableItem attachable;
    [SerializeField] private HurtTarget hurtTarget;

    private bool canHatch;
    private bool isHatching;
    /// <summary>
    /// A single haptic instance is shared by the egg and whichever hand holds it; the hatch
    /// coroutine restarts and stops it, so the holder feels the shake.
    /// </summary>
    private HapticInfoObject hatchShakeHaptics = new HapticInfoObject(100f);

    /// <summary>
    /// Accumulated warmth, raised each frame by the warming zone while the egg is inside it.
    /// </summary>
    [HideInInspector] public float temperature;

    private bool isInDryer;
    public bool IsInDryer {
        get { return isInDryer; }
        set { isInDryer = value; }
    }

    public bool CanHatch {
        get { return canHatch; }
        set { canHatch = value; }
    }

    public void Init(UniqueObjectData uniqueObjData, WorldItemData worldItemData, bool deactivateAfterAwake) {
        if (deactivateAfterAwake) {
            gameObject.AddComponent<DeactivateOnEndOfAwake>();
        }

        if (uniqueObjData != null) {
            UniqueObject uniqueObj = gameObject.AddComponent<UniqueObject>();
            uniqueObj.ManualChangeUniqueObjectData(uniqueObjData);
        }

        if (worldItemData != null) {
            pickupable.InteractableItem.WorldItem.ManualSetData(worldItemData);
        }

        gameObject.AddComponent<LanlaLin.Brain.BrainControlledModule_GameObject>();
        BrainControlledModule_SpacePetEgg brain = gameObject.AddComponent<BrainControlledModule_SpacePetEgg>();
        brain.EggController = this;
    }

    private void OnEnable() {
        pickupable.OnGrabbed += Pickupable_OnGrabbed;
        pickupable.OnReleased += Pickupable_OnReleased;
        attachable.OnAttach += Attachable_OnAttach;
        hurtTarget.OnTargetHit += OnDamaged;
    }

    private void Attachable_OnAttach(AttachableItem item, AttachablePoint point) {
        // Once attached to a point, the egg stops being pickupable; nothing in this class turns
        // pickup back on.
        pickupable.enabled = false;
    }

    private void OnDisable() {
        pickupable.OnGrabbed -= Pickupable_OnGrabbed;
        pickupable.OnReleased -= Pickupable_OnReleased;
        attachable.OnAttach -= Attachable_OnAttach;
        hurtTarget.OnTargetHit -= OnDamaged;
    }

    public void Hatch() {
        // Both flags gate the coroutine, and CanHatch must be set from outside before anything
        // happens.
        if (canHatch && !isHatching) {
            StartCoroutine(HatchAsync());
        }
    }

    private IEnumerator HatchAsync() {
        // Hatching is held off, one frame at a time, for as long as IsInDryer stays true.
        while (isInDryer) {
            yield return null;
        }

        isHatching = true;
        hatchShakeHaptics.Restart();

        yield return new WaitForSeconds(hatchDelay);

        float hatchShakeTime = 0;
        // Elapsed time is added after the yield. With the default 2 s, the shell is moved each
        // frame to a random point 0.005 units from its parent origin for about two seconds.
        while (hatchShakeTime < hatchShakeDuration) {
            shellRoot.transform.localPosition = Random.onUnitSphere * 0.005f;
            yield return null;
            hatchShakeTime += Time.deltaTime;
        }
        hatchShakeHaptics.DeactiveHaptic();

        AudioManager.Instance.Play(hatchSound, transform.position, 1f, 1f);

        Transform sceneRoot = this.GetTransientSceneRoot();
        for (int i = 0; i < brokenShellSpawners.Length; i++) {
            GameObject shell = brokenShellSpawners[i].SpawnPrefab();
            shell.transform.parent = sceneRoot;
            // Each shell piece gets a speed of 1 unit per second, straight outward from the egg's
            // centre.
            shell.GetComponent<Rigidbody>().velocity = (shell.transform.position - transform.position).normalized * 1f;
        }

        petSpawner.SpawnPrefab().transform.parent = sceneRoot;

        // The holding hand is made to let go before the egg object is destroyed below.
        if (pickupable.IsCurrInHand) {
            pickupable.CurrInteractableHand.TryRelease(true, true);
        }

        GlobalStorage.Instance.MainItemRecyclerManager.StopTrackingEntryContainingWorldItem(pickupable.InteractableItem.WorldItemData);
        Destroy(gameObject);
    }

    private void Pickupable_OnGrabbed(GrabbableItem grabbable) {
        grabbable.CurrInteractableHand.HapticsController.AddNewHaptic(hatchShakeHaptics);
    }

    private void Pickupable_OnReleased(GrabbableItem grabbable) {
        grabbable.CurrInteractableHand.HapticsController.RemoveHaptic(hatchShakeHaptics);
    }

    private void OnDamaged(float damage, Vector3 hitPoint, DamageInstigator instigator) {
        // Every hit, whatever its damage, is reported as the egg being heated to 100 degrees.
        WorldEventsManager.Instance.EventOccurredSingleItemWithAmount(pickupable.InteractableItem.WorldItemData, "HEATED_TO_DEGREES", 100f);
    }
}
