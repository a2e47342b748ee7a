/*
 * Lets one hand take an item straight out of another hand by holding the grab input while the
 * item's rigidbody enters this hand's auto-grab trigger. The trigger handler is registered only
 * once the owning rig's head is found, and is unregistered whenever this hand releases an item.
 * Each release is tracked in a dictionary until the item is grabbed again or reported as fully
 * released; only then, after a short delay, is the handler registered again. A hand that gives an
 * item away is flagged for the same delay. Successful swaps raise ItemAutograbbed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;

[RequireComponent(typeof(HandController))]
public class HandPassingController : MonoBehaviour
{
    /// <summary>
    /// Raised after this hand re-grabs an item through auto-grab, passing this controller.
    /// </summary>
    public event Action<HandPassingController> ItemAutograbbed;

    [SerializeField]
    private HandController myHandController;
    [SerializeField]
    private RigidbodyEnterExitTriggerEvents autoGrabTrigger;

    [SerializeField]
    [Tooltip("In seconds")]
    private float delayBeforeReenablingAutoGrab = 0.5f;

    [SerializeField]
    private bool canPerformAutoSwapWithOppositeHand;

    [HideInInspector]
    public HandController referenceHandController;

    /// <summary>
    /// True during the delay after this hand gives an item away; blocks auto-grabs.
    /// </summary>
    private bool wasRecentlyGivenItem = false;

    /// <summary>
    /// Head of the rig this hand belongs to, used for distance checks. It stays null until the wait
    /// coroutine finds it.
    /// </summary>
    private GameObject myHead;

    [SerializeField]
    private List<WorldItemData> ignoredAutoGrabs = new List<WorldItemData>();

    //keeps track of if, after releasing, a grabbable item has been re-grabbed by the opposite hand, or if it's fully released
    private enum ItemActionStates
    {
        Releasing,
        ReGrabbed,
        FullyReleased
    }

    /// <summary>
    /// State of each released item until its outcome is known. WaitForKnownItemAction removes
    /// entries, and OnDisable clears them all.
    /// </summary>
    private Dictionary<GrabbableItem, ItemActionStates> releasingItems;

    private void Awake()
    {
        //setting this variable to assure that it is properly set
        if (myHandController == null)
        {
            myHandController = GetComponent<HandController>();
        }

        // The reference hand defaults to this hand itself.
        referenceHandController = myHandController;

        releasingItems = new Dictionary<GrabbableItem, ItemActionStates>();
    }

    private void OnEnable()
    {
        if (autoGrabTrigger == null)
        {
            Debug.LogError("No auto-grab trigger assigned. Hand passing will not work if you don't have one.", this);
            // Without a trigger the handlers are never registered.
            return;
        }

        StartCoroutine(WaitForHeadThenRegisterEvents());
    }

    private void OnDisable()
    {
        autoGrabTrigger.OnRigidbodyEnterTrigger -= ItemEnteredAutoGrabTrigger;
        myHandController.InteractionHandController.OnGrabSuccess -= InteractionHandController_OnGrabSuccess;

        // Forgets pending releases, so a later release of the same item starts fresh.
        releasingItems.Clear();
    }

    private IEnumerator WaitForHeadThenRegisterEvents()
    {
        // Polls once per frame until a head is found, checking a MasterHMDAndInputController
        // parent and then a YouseeksController parent. If both exist, the latter's head wins.
        while (myHead == null)
        {
            var hmdController = myHandController.GetComponentInParent<MasterHMDAndInputController>();

            if (hmdController != null)
            {
                myHead = hmdController.Head.gameObject;
            }

            YouseeksController ys = myHandController.GetComponentInParent<YouseeksController>();

            if (ys != null)
            {
                myHead = ys.Head.gameObject;
            }

            yield return null;
        }

        // Both handlers are hooked only after the head is known, since the trigger handler
        // measures distance to it.
        autoGrabTrigger.OnRigidbodyEnterTrigger += ItemEnteredAutoGrabTrigger;
        myHandController.InteractionHandController.OnGrabSuccess += InteractionHandController_OnGrabSuccess;
    }

    private void InteractionHandController_OnGrabSuccess(InteractionHandController interactionHandController, GrabbableItem item)
    {
        // Each grab subscribes to that item's release; Item_OnReleased unsubscribes it again.
        item.OnReleased += Item_OnReleased;
    }

    private void Item_OnReleased(GrabbableItem item)
    {
        if (item == null)
        {
            return;
        }

        item.OnReleased -= Item_OnReleased;

        // Auto-grab is off while the release outcome is pending, so this hand cannot take back
        // what it just let go of.
        autoGrabTrigger.OnRigidbodyEnterTrigger -= ItemEnteredAutoGrabTrigger;

        //setting this item in our grabbable's dictionary that its action has not been determined
        if (releasingItems.ContainsKey(item))
        {
            Debug.LogWarning("This shouldn't happen, but we're going to handle it anyway. This key should have been removed from the dictionary, but it wasn't", item);
            releasingItems[item] = ItemActionStates.Releasing;
        }
        else
        {
            releasingItems.Add(item, ItemActionStates.Releasing);
        }

        //listen to get grabbed event of item
        item.OnGrabbed += Item_OnGrabbed;

        //listen to item was not swapped between hands
        item.OnReleasedWasNotSwappedBetweenHands += Item_OnReleasedWasNotSwappedBetweenHands;

        // The wait starts only while this hand is active; otherwise the trigger handler is not
        // re-registered here, and enabling again registers it through OnEnable.
        if (myHandController.isActiveAndEnabled)
        {
            StartCoroutine(WaitForKnownItemAction(item));
        }
    }

    private void Item_OnGrabbed(GrabbableItem item)
    {
        //unregister from opposite event
        item.OnGrabbed -= Item_OnGrabbed;
        item.OnReleasedWasNotSwappedBetweenHands -= Item_OnReleasedWasNotSwappedBetweenHands;

        // Marks the release as ending in a re-grab by whichever hand took the item; the waiting
        // coroutine sees the change on its next frame.
        if (releasingItems.ContainsKey(item))
        {
            releasingItems[item] = ItemActionStates.ReGrabbed;
        }
    }

    private void Item_OnReleasedWasNotSwappedBetweenHands(GrabbableItem item)
    {
        //unregister for events
        item.OnReleasedWasNotSwappedBetweenHands -= Item_OnReleasedWasNotSwappedBetweenHands;
        item.OnGrabbed -= Item_OnGrabbed;

        // Marks the item as dropped for good, which also ends the wait.
        if (releasingItems.ContainsKey(item))
        {
            releasingItems[item] = ItemActionStates.FullyReleased;
        }
    }

    private IEnumerator WaitForKnownItemAction(GrabbableItem item)
    {
        if (item != null)
        {
            if (releasingItems.ContainsKey(item))
            {
                //detect whether this grabbable item has just been re-grabbed or fully released before re-enabling the grab
                ItemActionStates itemState = releasingItems[item];
                // Re-reads the state every frame until either event moves it off Releasing or the
                // item is destroyed.
                while (item != null &&
                    itemState == ItemActionStates.Releasing)
                {
                    itemState = releasingItems[item];
                    yield return null;
                }
            }

            //remove from the dictionary only if it exists there
            if (releasingItems.ContainsKey(item))
            {
                releasingItems.Remove(item);
            }
        }

        // Once the outcome is known, or at once if the item was missing or untracked, waits the
        // re-enable delay (0.5 s by default) before auto-grab resumes.
        if (delayBeforeReenablingAutoGrab > 0)
        {
            yield return new WaitForSeconds(delayBeforeReenablingAutoGrab);
        }

        // Removed first, so overlapping waits leave a single handler.
        autoGrabTrigger.OnRigidbodyEnterTrigger -= ItemEnteredAutoGrabTrigger;
        autoGrabTrigger.OnRigidbodyEnterTrigger += ItemEnteredAutoGrabTrigger;
    }

    public void SetWasRecentlyGivenItem()
    {
        // Ignored while already flagged, so the delay runs from the first give-away and is not
        // extended.
        if (!wasRecentlyGivenItem)
        {
            wasRecentlyGivenItem = true;
            StartCoroutine(RecentlyGivenItemAsync());
        }
    }

    private IEnumerator RecentlyGivenItemAsync()
    {
        if (delayBeforeReenablingAutoGrab > 0)
        {
            yield return new WaitForSeconds(delayBeforeReenablingAutoGrab);
        }

        wasRecentlyGivenItem = false;
    }

    private void ItemEnteredAutoGrabTrigger(Rigidbody rigidbody)
    {
        //referenceHandController is used to get the Trigger "Button" state, because it will be hidden otherwise - just a convenience
        if (!wasRecentlyGivenItem
            && referenceHandController.InteractionHandController.IsGrabInputButton()
            && !myHandController.InteractionHandController.IsGrabbableCurrInHand)
        {
            PickupableItem descriptor = rigidbody.GetComponent<PickupableItem>();

            WorldItem wi = rigidbody.GetComponent<WorldItem>();
            // Ignored item types return before any hand checks.
            if (wi && ignoredAutoGrabs.Contains(wi.Data))
            {
                return;
            }

            // Only rigidbodies with a PickupableItem are considered, and only while some hand
            // holds them.
            if (descriptor != null)
            {
                //if the object is currently in a hand
                if (descriptor.IsCurrInHand)
                {
                    if (canPerformAutoSwapWithOppositeHand ||
                        descriptor.CurrInteractableHand != myHandController.InteractionHandController.OtherHandInteractionHandController)
                    {
                        //do not swap if the object is closer to head than my hand.
                        if (Vector3.Distance(descriptor.transform.position, myHead.transform.position) <
                            Vector3.Distance(myHandController.transform.position, myHead.transform.position)
                            && descriptor.CurrInteractableHand != myHandController.InteractionHandController.OtherHandInteractionHandController)
                        {
                            return;
                        }

                        // Flags the giving hand, if it has this component, so it waits
                        // delayBeforeReenablingAutoGrab before auto-grabbing again.
                        var otherHand = descriptor.CurrInteractableHand.GetComponent<HandPassingController>();

                        if (otherHand != null)
                        {
                            //tell the currently held hand that it's just given an item away
                            otherHand.SetWasRecentlyGivenItem();
                        }

                        //perform auto-re-grab by swapping to the other hand
                        myHandController.InteractionHandController.ReGrabGrabbable(descriptor);

                        // Raised only after the re-grab call in the held-item branch; free items
                        // entering the trigger are never auto-grabbed here.
                        if (ItemAutograbbed != null)
                        {
                            ItemAutograbbed(this);
                        }
                    }
                }
            }
        }
    }
}
