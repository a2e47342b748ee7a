/*
 * Raises a world event the first time the helmet is attached to the player's hat point, and
 * reverses that setup on the next teleport. The first attach to the hat point cancels and disables
 * teleporting, then raises the event. Detaching from a helmet rest remembers that rest. A teleport
 * after the start detaches the helmet, clears the head decorations, resets scale, returns the
 * helmet to the remembered rest and clears the started flag so the sequence can run again.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Teleportation;

public class TroyHelmetController : MonoBehaviour {
    [SerializeField] private AttachableItem attachableItem;
    [SerializeField] private PickupableItem pickupableItem;
    [SerializeField] private WorldItemData eventWorldItemData;
    [SerializeField] private WorldEventData eventEventData;
    [SerializeField] private AttachablePointData hatAttachPointData;
    [SerializeField] private AttachablePointData helmetRestAttachPointData;

    private AttachablePoint hatAttachPoint;

    private bool hasCausedTroyToStart = false;
    private AttachablePoint lastUsedRestPoint;

    //------
    // MonoBehaviours

    private void OnEnable() {
        attachableItem.OnAttach += AttachableItem_OnAttach;
        attachableItem.OnDetach += AttachableItem_OnDetach;
        if (GlobalStorage.Instance.TeleportationController != null) {
            GlobalStorage.Instance.TeleportationController.OnTeleport += TeleportationController_OnTeleport;
        }
    }

    private void OnDisable() {
        attachableItem.OnAttach -= AttachableItem_OnAttach;
        attachableItem.OnDetach -= AttachableItem_OnDetach;
        // Unsubscribes only when the storage and its teleportation controller still exist.
        if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null) {
            GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= TeleportationController_OnTeleport;
        }
    }

    private void Start() {
        MasterHMDAndInputController player = LanlaLinStorage.Instance.MasterHMDAndInputController;
        // The hat point is looked up once from the player's head, so OnTriggerEnter does nothing
        // until Start has run.
        hatAttachPoint = player.Head.GetComponent<HeadDecoManager>().HatAttachPoint;
    }

    private void OnTriggerEnter(Collider col) {
        // While the helmet is held, a rigidbody on layer 21 entering this trigger detaches a
        // different item from the occupied hat point.
        if (pickupableItem.IsCurrInHand && hatAttachPoint && hatAttachPoint.IsOccupied && col.attachedRigidbody && col.attachedRigidbody.gameObject.layer == 21 && hatAttachPoint.AttachedItems[0] != null && hatAttachPoint.AttachedItems[0] != attachableItem) {
            hatAttachPoint.AttachedItems[0].Detach(false, false);
        }
    }

    private void AttachableItem_OnAttach(AttachableItem item, AttachablePoint point) {
        // Points are matched by item name, and hasCausedTroyToStart limits the event to once until
        // a teleport resets it.
        if (point.Data.ItemName == hatAttachPointData.ItemName && !hasCausedTroyToStart) {
            Debug.Log("Started Troy");
            GlobalStorage.Instance.TeleportationController.CancelTeleport();
            GlobalStorage.Instance.TeleportationController.CanTeleport = false;
            hasCausedTroyToStart = true;
            WorldEventsManager.Instance.EventOccurredSingleItem(eventWorldItemData, eventEventData.WorldEventName);
        }
    }

    private void AttachableItem_OnDetach(AttachableItem item, AttachablePoint point) {
        if (point.Data == helmetRestAttachPointData) {
            lastUsedRestPoint = point;
        }
    }

    private void TeleportationController_OnTeleport(TeleportZone to, TeleportZone from) {
        if (hasCausedTroyToStart) {
            attachableItem.Detach(false, false);
            MasterHMDAndInputController player = LanlaLinStorage.Instance.MasterHMDAndInputController;
            player.Head.GetComponent<HeadDecoManager>().CleanUp(false, false);
            transform.localScale = Vector3.one;
            if (lastUsedRestPoint != null) {
                attachableItem.AttachTo(lastUsedRestPoint, -1, false, false);
            }
            hasCausedTroyToStart = false;
        }
    }
}
