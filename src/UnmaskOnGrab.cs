/*
 * Draws the item's outline models at a raised render queue from Start until the item is grabbed,
 * then returns the outline, mesh and additional renderers to their shader's default queue.
 */
using UnityEngine;

using LanlaLin;

public class UnmaskOnGrab : MonoBehaviour {
    private const int BASE_RENDER_QUEUE_VALUE = -1; // A special value that should make it draw in the standard place.
    private const int NEW_RENDER_QUEUE_VALUE = 10001;

    [SerializeField] private PickupableItem pickupableItem;
    [SerializeField] private HighlightableMeshController highlightController;
    [SerializeField] private MeshRenderer[] meshRenderers;
    [SerializeField] private Renderer[] additionalRenderers;
    
    private void OnEnable() {
        pickupableItem.OnGrabbed += PickupableItem_OnGrabbed;
    }

    private void OnDisable() {
        pickupableItem.OnGrabbed -= PickupableItem_OnGrabbed;
    }

    private void Start() {
        // Assumes ModelOutlineContainers has at least as many entries as MeshFilters, since the
        // loop is bounded by one and indexes the other.
        for (int i = 0; i < highlightController.MeshFilters.Length; i++) {
            // Accessing material gives each renderer its own instance, so the queue change does
            // not reach other objects sharing that material.
            highlightController.ModelOutlineContainers[i].ModelRenderer.material.renderQueue = NEW_RENDER_QUEUE_VALUE;
        }
    }

    private void PickupableItem_OnGrabbed(GrabbableItem obj) {
        for (int i = 0; i < highlightController.MeshFilters.Length; i++) {
            highlightController.ModelOutlineContainers[i].ModelRenderer.material.renderQueue = BASE_RENDER_QUEUE_VALUE;
        }

        for (int i = 0; i < meshRenderers.Length; i++) {
            meshRenderers[i].material.renderQueue = BASE_RENDER_QUEUE_VALUE;
        }

        for (int i = 0; i < additionalRenderers.Length; i++) {
            additionalRenderers[i].material.renderQueue = BASE_RENDER_QUEUE_VALUE;
        }
    }
}
