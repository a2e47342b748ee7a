/*
 * When an item is pulled off the attach point, disables the point and reparents the item to this
 * object's parent, keeping its world position.
 */
using UnityEngine;
using LanlaLin;

public class TroyTumorPointController : MonoBehaviour {
    [SerializeField]
    private AttachablePoint attachpoint;

    private void OnEnable() {
        attachpoint.OnObjectWasDetached += Attachpoint_OnObjectWasDetached;
    }

    private void OnDisable() {
        attachpoint.OnObjectWasDetached -= Attachpoint_OnObjectWasDetached;
    }

    private void Attachpoint_OnObjectWasDetached(AttachablePoint point, AttachableItem item) {
        attachpoint.enabled = false;
        item.transform.SetParent(transform.parent, true);
    }
}
