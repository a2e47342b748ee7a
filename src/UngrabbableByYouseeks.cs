using UnityEngine;
using System.Collections;

using LanlaLin;
using System.Collections.Generic;

/// <summary>
/// Makes a Youseeks hand that grabs this item let go of it again on the next frame.
/// </summary>
public class UngrabbableByYouseeks : MonoBehaviour {
    [SerializeField] private GrabbableItem grabbable;

    private void OnEnable() {
        grabbable.OnGrabbed += OnGrabbed;
    }

    private void OnDisable() {
        grabbable.OnGrabbed -= OnGrabbed;
    }

    /// <summary>
    /// Only grabs by a Youseeks hand are undone; other hands keep the item.
    /// </summary>
    private void OnGrabbed(GrabbableItem obj) {
        if (grabbable.CurrInteractableHand.GetComponent<YouseeksHandController>()) {
            // The release is deferred one frame rather than done inside the grab callback.
            StartCoroutine(ForceYouseeksToDropItem());
        }
    }

    private IEnumerator ForceYouseeksToDropItem() {
        yield return null;

        grabbable.CurrInteractableHand.TryRelease(true, true);
    }

    /// <summary>
    /// Editor-only: fills the reference from this object when the component is added or reset.
    /// </summary>
    private void Reset() {
        grabbable = GetComponent<GrabbableItem>();
    }
}
