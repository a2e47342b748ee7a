/*
 * Serializable helper, not a component, that marks a paper zone once when the expected pencil item
 * enters its trigger. The owner must call RegisterEvents and UnregisterEvents itself. On the first
 * match, the zone shows its marked object, optionally fires a world event and raises OnMarked.
 */
using System;

using LanlaLin;

using UnityEngine;

[Serializable]
public class TroyPaperMarkZone {

    [SerializeField]
    private RigidbodyEnterExitTriggerEvents trigger;

    [SerializeField]
    private WorldItemData pencilWorldItem;

    [SerializeField]
    private WorldItemData worldItemWhenMarked;
    [SerializeField]
    private WorldEventData worldEventWhenMarked;

    [SerializeField]
    private GameObject enableWhenMarked;

    public GameObject EnableWhenMarked {
        get { return enableWhenMarked; }
    }

    private bool isMarked;

    public event System.Action<TroyPaperMarkZone> OnMarked;

    public void RegisterEvents() {
        trigger.OnRigidbodyEnterTrigger += ItemEntered;
    }

    public void UnregisterEvents() {
        trigger.OnRigidbodyEnterTrigger -= ItemEntered;
    }

    private void ItemEntered(Rigidbody obj) {
        if (isMarked)
            return;

        WorldItem wi = obj.GetComponent<WorldItem>();
        // isMarked is never reset, so later pencil entries are ignored even after re-registering.
        if(wi != null && wi.Data == pencilWorldItem) {
            isMarked = true;
            enableWhenMarked.SetActive(true);
            // The world event fires only when both the item and the event data are assigned.
            if (worldEventWhenMarked != null && worldItemWhenMarked != null) {
                WorldEventsManager.Instance.EventOccurredSingleItem(worldItemWhenMarked, worldEventWhenMarked.WorldEventName);
            }
            if(OnMarked != null) {
                OnMarked(this);
            }
        }
    }
    
}
