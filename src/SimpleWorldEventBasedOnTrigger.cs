/*
 * Turns rigidbodies that enter or leave a trigger into world events. A single trigger and a
 * compound trigger can both be wired in, and both feed the same enter and exit handlers. Those
 * handlers look for a WorldItem on the rigidbody, check its data against the watch list and report
 * the configured event. The event is reported for worldItemToCallEventOn's data when that field is
 * set, and otherwise for the moving item's own data. Either trigger may be left unset, and its
 * subscriptions are added and removed with enabling.
 */
using LanlaLin;
using UnityEngine;

/// <summary>
/// Component for shorcutting RigidbodyEnter / Exit -> WorldEvent stuff.
/// </summary>
public class SimpleWorldEventBasedOnTrigger : MonoBehaviour
{
    [SerializeField] private RigidbodyEnterExitTriggerEvents trigger = null;
    [SerializeField] private CompoundRigidbodyEnterExitTriggerEvents compoundTrigger = null;
    /// <summary>
    /// Membership is tested with Array.IndexOf, so this array must be assigned whenever an enter or
    /// exit event is set, or the lookup throws.
    /// </summary>
    [SerializeField] private WorldItemData[] worldItemsToWatchFor = null;
    [SerializeField] private WorldItem worldItemToCallEventOn = null;
    /// <summary>
    /// Leaving an event null turns off that direction entirely, and the WorldItem lookup is then
    /// skipped.
    /// </summary>
    [SerializeField] private WorldEventData worldEventToCallWhenEntered = null;
    [SerializeField] private WorldEventData worldEventToCallWhenExited = null;

    private void OnEnable()
    {
        if(trigger != null)
        {
            trigger.OnRigidbodyEnterTrigger += Trigger_OnRigidbodyEnterTrigger;
            trigger.OnRigidbodyExitTrigger += Trigger_OnRigidbodyExitTrigger;
        }
        if(compoundTrigger != null)
        {
            compoundTrigger.OnRigidbodyAdded += CompoundTrigger_OnRigidbodyEnterTrigger;
            compoundTrigger.OnRigidbodyRemoved += CompoundTrigger_OnRigidbodyExitTrigger;
        }
    }

    private void OnDisable()
    {
        if (trigger != null)
        {
            trigger.OnRigidbodyEnterTrigger -= Trigger_OnRigidbodyEnterTrigger;
            trigger.OnRigidbodyExitTrigger -= Trigger_OnRigidbodyExitTrigger;
        }
        if (compoundTrigger != null)
        {
            compoundTrigger.OnRigidbodyAdded -= CompoundTrigger_OnRigidbodyEnterTrigger;
            compoundTrigger.OnRigidbodyRemoved -= CompoundTrigger_OnRigidbodyExitTrigger;
        }
    }

    /// <summary>
    /// This adapter and the next one drop the compound trigger argument so the compound events can
    /// reuse the single-trigger handlers.
    /// </summary>
    private void CompoundTrigger_OnRigidbodyEnterTrigger(CompoundRigidbodyEnterExitTriggerEvents trig, Rigidbody obj)
    {
        Trigger_OnRigidbodyEnterTrigger(obj);
    }

    private void CompoundTrigger_OnRigidbodyExitTrigger(CompoundRigidbodyEnterExitTriggerEvents trig, Rigidbody obj)
    {
        Trigger_OnRigidbodyExitTrigger(obj);
    }

    private void Trigger_OnRigidbodyEnterTrigger(Rigidbody obj)
    {
        if(worldEventToCallWhenEntered != null)
        {
            // Looks only on the rigidbody's own GameObject, so a WorldItem placed on a parent or
            // child object is not found.
            WorldItem item = obj.gameObject.GetComponent<WorldItem>();
            if(item != null)
            {
                if (System.Array.IndexOf(worldItemsToWatchFor, item.Data) > -1)
                {
                    // Example: with this field set to a machine's item and a watched key entering,
                    // the event is reported for the machine's data and not the key's.
                    if (worldItemToCallEventOn != null)
                    {
                        WorldEventsManager.Instance.EventOccurredSingleItem(worldItemToCallEventOn.Data, worldEventToCallWhenEntered.WorldEventName);
                    }
                    else
                    {
                        WorldEventsManager.Instance.EventOccurredSingleItem(item.Data, worldEventToCallWhenEntered.WorldEventName);
                    }
                }
            }
        }
    }

    private void Trigger_OnRigidbodyExitTrigger(Rigidbody obj)
    {
        // Mirrors the enter handler, but uses the exit event.
        if (worldEventToCallWhenExited != null)
        {
            WorldItem item = obj.gameObject.GetComponent<WorldItem>();
            if (item != null)
            {
                if (System.Array.IndexOf(worldItemsToWatchFor, item.Data) > -1)
                {
                    if (worldItemToCallEventOn != null)
                    {
                        WorldEventsManager.Instance.EventOccurredSingleItem(worldItemToCallEventOn.Data, worldEventToCallWhenExited.WorldEventName);
                    }
                    else
                    {
                        WorldEventsManager.Instance.EventOccurredSingleItem(item.Data, worldEventToCallWhenExited.WorldEventName);
                    }
                }
            }
        }
    }
}
