/*
 * Lets a brain-driven character take specific items handed to it and give them back when grabbed
 * again. Awake finds the Troy manager module, and OnEnable registers this character's voice with
 * it. Setup (called by TroyCharacterPrefabIniter.Init) sets the identity, graphic, hand-over range
 * and walk-in options, and Start reads those options, so Setup must run before Start.
 * BeginLookingForItem adds wanted item data, and a matching rigidbody entering the hand-over
 * trigger is parented to the hand-over point and raises an ADDED_TO event. Grabbing that item
 * again, or calling ClearHeldItem, goes through CancelItemPickup, which restores its parent and
 * physics and raises REMOVED_FROM.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_TroyCharacter : BrainControlledModule
{
    [SerializeField]
    private UniqueObject uniqueObject;

    [SerializeField]
    private WorldItem worldItem;

    [SerializeField]
    private BrainControlledModule_Voice voiceModule;

    [SerializeField]
    private RigidbodyEnterExitTriggerEvents itemHandOverTrigger;
    [SerializeField]
    private SphereCollider handOverSphere;
    [SerializeField]
    private Transform itemHandOverPoint;

    [SerializeField]
    private Transform graphicSpot;

    /// <summary>
    /// Resting position captured in Start; the walk-in tween always ends here.
    /// </summary>
    private Vector3 desiredPosition;

    private Vector3 walkInFromOffset = Vector3.zero;
    private bool doWalkInAnimation;

    /// <summary>
    /// At most one item is held at a time; a second matching item entering the trigger is logged
    /// and ignored.
    /// </summary>
    private PickupableItem currentHeldItem;
    /// <summary>
    /// Parent the held item had before hand-over, restored by CancelItemPickup when the manager has
    /// no current room.
    /// </summary>
    private Transform currentHeldItemOriginalParent;

    /// <summary>
    /// Item data this character currently accepts; BeginLookingForItem keeps entries unique, and
    /// each accepted hand-over removes its own entry.
    /// </summary>
    private List<WorldItemData> lookingForItems = new List<WorldItemData>();

    [SerializeField]
    private UniqueObjectData troyManagerUniqueData;
    private BrainControlledModule_TroyManager managerModule;

    public override void Awake()
    {
        base.Awake();
        // Resolved once in Awake and used unguarded by OnEnable and InitWalkin, so the manager
        // must already be registered with UniqueObjectManager.
        managerModule = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<BrainControlledModule_TroyManager>(troyManagerUniqueData);
    }

    private void Start()
    {
        desiredPosition = transform.position;

        if (doWalkInAnimation)
        {
            InitWalkin();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        itemHandOverTrigger.OnRigidbodyEnterTrigger += ItemHandOverTrigger_OnRigidbodyEnterTrigger;

        managerModule.RegisterCutoutCharacterVoiceModule(voiceModule);

        // OnDisable drops this subscription, so re-enabling while still holding an item restores
        // the grab-to-cancel behaviour.
        if (currentHeldItem != null)
        {
            currentHeldItem.OnGrabbed += CancelItemPickup;
        }
    }

    private void InitWalkin()
    {
        // The character jumps to the offset start point and walks back. A 3-unit offset gives a
        // 6-second tween, started after a random delay of 0 to 1 seconds. Its voice is registered
        // with the manager again once it has arrived.
        transform.position = desiredPosition + walkInFromOffset;
        Go.killAllTweensWithTarget(transform);
        Go.to(transform, Vector3.Distance(transform.position, desiredPosition) * 2f, new GoTweenConfig().position(desiredPosition).setEaseType(GoEaseType.QuadInOut).setDelay(Random.Range(0f, 1f))
            .onComplete(thisTween => managerModule.RegisterCutoutCharacterVoiceModule(voiceModule)));

        // OnEnable has already registered the voice, so this removes it for as long as the walk
        // lasts.
        managerModule.UnregisterCutoutCharacterVoiceModule(voiceModule);
    }

    protected override void OnDisable()
    {
        // Killing the walk-in tween also skips its onComplete, so a character disabled mid-walk
        // does not re-register its voice here.
        if (doWalkInAnimation)
        {
            Go.killAllTweensWithTarget(transform);
        }

        if (currentHeldItem != null)
        {
            currentHeldItem.OnGrabbed -= CancelItemPickup;
        }

        base.OnDisable();

        itemHandOverTrigger.OnRigidbodyEnterTrigger -= ItemHandOverTrigger_OnRigidbodyEnterTrigger;
    }

    /// <summary>
    /// Accepts the item only if something is wanted, the rigidbody has a PickupableItem with a
    /// WorldItem, its data is in lookingForItems and nothing is held yet.
    /// </summary>
    private void ItemHandOverTrigger_OnRigidbodyEnterTrigger(Rigidbody obj)
    {
        if (lookingForItems.Count > 0)
        {
            PickupableItem pickupableItem = obj.gameObject.GetComponent<PickupableItem>();
            if (pickupableItem != null)
            {
                WorldItem worldItem = pickupableItem.InteractableItem.WorldItem;
                if (worldItem != null)
                {
                    if (lookingForItems.Contains(worldItem.Data))
                    {
                        if (currentHeldItem != null)
                        {
                            Debug.Log("Troy character " + gameObject.name + " was handed " + obj.gameObject.name + ", but was already holding " + currentHeldItem.gameObject.name + ". Ignoring.", gameObject);
                        }
                        else
                        {
                            // Forces the player's hand to let go first, so the hand does not keep
                            // driving the item once it is re-parented.
                            if (pickupableItem.IsCurrInHand && pickupableItem.CurrInteractableHand != null)
                            {
                                pickupableItem.CurrInteractableHand.TryRelease(true, true);
                            }

                            if (pickupableItem.Rigidbody != null)
                            {
                                pickupableItem.Rigidbody.isKinematic = true;
                            }
                            currentHeldItemOriginalParent = pickupableItem.transform.parent;
                            // Keeping the world pose makes the item start from where it entered;
                            // the one-second tween below then slides it to the hand-over point's
                            // local origin.
                            pickupableItem.transform.SetParent(itemHandOverPoint, true);

                            Go.to(pickupableItem.transform, 1f, new GoTweenConfig().localPosition(Vector3.zero).localRotation(Quaternion.identity).setEaseType(GoEaseType.QuadInOut));
                            lookingForItems.Remove(worldItem.Data);
                            // The local worldItem shadows the field, so this.worldItem names the
                            // character as the item it was applied to.
                            WorldEventsManager.Instance.EventOccurredItemAppliedToItem(worldItem.Data, this.worldItem.Data, "ADDED_TO");

                            currentHeldItem = pickupableItem;
                            // A later grab of the held item by the player calls CancelItemPickup.
                            currentHeldItem.OnGrabbed += CancelItemPickup;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reverses a hand-over: it unsubscribes, kills any running placement tween so it stops moving
    /// the item under its new parent, and makes the rigidbody non-kinematic again.
    /// </summary>
    private void CancelItemPickup(GrabbableItem item)
    {
        item.OnGrabbed -= CancelItemPickup;
        currentHeldItem = null;

        Go.killAllTweensWithTarget(item.transform);

        // The manager's current room is preferred as the new parent; without a manager or room the
        // item returns to its original parent.
        if (managerModule != null)
        {
            if (managerModule.CurrentRoom != null)
            {
                item.transform.SetParent(managerModule.CurrentRoom.transform, true);
            }
            else
            {
                item.transform.SetParent(currentHeldItemOriginalParent, true);
            }
        }
        else
        {
            item.transform.SetParent(currentHeldItemOriginalParent, true);
        }

        if (item.Rigidbody != null)
        {
            item.Rigidbody.isKinematic = false;
        }
        WorldEventsManager.Instance.EventOccurredItemAppliedToItem(item.InteractableItem.WorldItemData, worldItem.Data, "REMOVED_FROM");
    }

    /// <summary>
    /// Each of these brain calls finishes by completing the requesting effect, even when nothing
    /// changed.
    /// </summary>
    public void BeginLookingForItem(BrainEffectInstance requestingEffect, WorldItemData item)
    {
        if (!lookingForItems.Contains(item))
        {
            lookingForItems.Add(item);
        }
        Complete(requestingEffect);
    }

    public void StopLookingForItem(BrainEffectInstance requestingEffect)
    {
        lookingForItems.Clear();
        Complete(requestingEffect);
    }

    public void ClearHeldItem(BrainEffectInstance requestingEffect)
    {
        if (currentHeldItem != null)
        {
            // CancelItemPickup clears currentHeldItem, so the reference is copied first to destroy
            // the right object.
            GrabbableItem item = currentHeldItem;
            CancelItemPickup(item);
            Destroy(item.gameObject);
        }
        Complete(requestingEffect);
    }

    public void Setup(UniqueObjectData uniqueObjData, WorldItemData worldItemData, bool shouldAnimateIntoPos, Vector3 animateInOffset, GameObject graphicPrefab, float handOverRangeModifier)
    {
        uniqueObject.ManualChangeUniqueObjectData(uniqueObjData);

        if (worldItemData != null)
        {
            worldItem.ManualSetData(worldItemData);
        }

        if (graphicPrefab != null)
        {
            GameObject graphicInstance = Instantiate(graphicPrefab);
            graphicInstance.transform.SetParent(graphicSpot);
            graphicInstance.transform.localPosition = Vector3.zero;
            // The graphic faces backwards relative to the spot, turned 180 degrees about Y.
            graphicInstance.transform.localEulerAngles = Vector3.up * 180f;
            graphicInstance.transform.localScale = Vector3.one;
        }
        else
        {
            Debug.LogError("No graphic prefab assigned on Troy character: " + gameObject.name, gameObject);
        }

        doWalkInAnimation = shouldAnimateIntoPos;
        walkInFromOffset = animateInOffset;

        gameObject.name = uniqueObjData.UniqueName;

        // Adds to the radius set in the prefab, e.g. 0.5 with a modifier of 0.25 gives 0.75;
        // calling Setup again adds again.
        handOverSphere.radius += handOverRangeModifier;
    }
}
