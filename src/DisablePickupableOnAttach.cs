/*
 * Disables the PickupableItem component of each item attached to the referenced attach point while
 * this component is enabled.
 */
using UnityEngine;
using LanlaLin;


public class DisablePickupableOnAttach : MonoBehaviour {
    [SerializeField]
    private AttachablePoint attachPoint;

    private void OnEnable() {
        attachPoint.OnObjectWasAttached += ObjectWasAttached;
    }

    private void OnDisable() {
        attachPoint.OnObjectWasAttached -= ObjectWasAttached;
    }

    private void ObjectWasAttached(AttachablePoint point, AttachableItem item) {
        item.PickupableItem.enabled = false;
    }
}
