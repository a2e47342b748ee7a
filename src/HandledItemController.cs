/*
 * Merges a second object into this held item so the two act as one. AttachObject strips the second
 * object's standalone behaviour components and points its collider pointers at this object's
 * GrabbableItem. If the second object has no HandledItemController, it is parented under
 * attachPoint. If it has one, the things attached to it are moved across and it is destroyed. The
 * highlight mesh list is then rebuilt from this object and attachPoint's direct children. Finally
 * ItemAttached is raised for each CombinatedItemController directly under attachPoint.
 */
using UnityEngine;
using System.Collections.Generic;
using LanlaLin;

public class HandledItemController : MonoBehaviour
{
    [SerializeField] private Transform attachPoint;

    /// <summary>
    /// Raised once per direct CombinatedItemController child of attachPoint on every attach, so
    /// pieces attached earlier are reported again.
    /// </summary>
    public event System.Action<CombinatedItemController> ItemAttached;

    public Transform AttachPoint
    {
        get { return attachPoint; }
    }

    public void AttachObject(GameObject objectToAttach)
    {
        // Runs before any reparenting; this strips the second object's Rigidbody and pickup
        // components.
        RemoveDangerousComponentsOnSecondaryObject(objectToAttach);

        InteractableColliderPointer[] secondaryColliderPointers = objectToAttach.GetComponentsInChildren<InteractableColliderPointer>();
        GrabbableItem grabber = GetComponent<GrabbableItem>();
        GrabbableItem grabbing = objectToAttach.GetComponent<GrabbableItem>();
        for (int i = 0; i < secondaryColliderPointers.Length; i++) {
            // Only pointers that targeted the second object's own GrabbableItem are redirected;
            // pointers tied to any other grabbable keep their reference.
            if (secondaryColliderPointers[i].GrabbableItem == grabbing) {
                secondaryColliderPointers[i].SetGrabbableItem(grabber);
            }
        }

        HandledItemController secondaryHandler = objectToAttach.GetComponent<HandledItemController>();
        if (secondaryHandler == null) {
            objectToAttach.transform.SetParent(attachPoint);
            objectToAttach.transform.position = attachPoint.position;
            CombinatorHandleOrientationOverrider orientationOverrider = objectToAttach.transform.GetComponent<CombinatorHandleOrientationOverrider>();
            if (orientationOverrider) {
                Debug.Log("Applied Orientation Override To Combinated Handle Item");
                // The override's Euler offset is multiplied on the right, so it is applied in the
                // attach point's local frame.
                objectToAttach.transform.rotation = attachPoint.rotation * Quaternion.Euler(orientationOverrider.overrideOrientation);
            } else {
                objectToAttach.transform.rotation = attachPoint.rotation;
            }
        } else {
            // Aligning the second attach point with ours moves its children to our pose first.
            // SetParent then keeps their world placement, so they end up in the same spot relative
            // to our attach point.
            secondaryHandler.AttachPoint.position = attachPoint.position;
            secondaryHandler.AttachPoint.rotation = attachPoint.rotation;

            Transform[] secondaryTransforms = secondaryHandler.AttachPoint.GetComponentsInChildren<Transform>();
            for (int i = 0; i < secondaryTransforms.Length; i++) {
                // GetComponentsInChildren also returns the attach point itself and deeper
                // descendants; the parent check limits the move to its direct children.
                if (secondaryTransforms[i].parent == secondaryHandler.AttachPoint) {
                    secondaryTransforms[i].SetParent(attachPoint);
                }
            }

            // Safe to destroy only after its attached children have been moved out above,
            // otherwise they would be destroyed with it.
            Destroy(objectToAttach);
        }

        HighlightableMeshController highlightController = GetComponent<HighlightableMeshController>();
        // Only components whose transform is a direct child of attachPoint contribute their mesh
        // filters; nested ones are skipped by the parent check.
        HighlightableMeshController[] secondaryHighlightControllers = attachPoint.GetComponentsInChildren<HighlightableMeshController>();
        List<MeshFilter> highlightableMeshFiltersList = new List<MeshFilter>();
        highlightableMeshFiltersList.AddRange(highlightController.MeshFilters);
        for (int i = 0; i < secondaryHighlightControllers.Length; i++) {
            if (secondaryHighlightControllers[i].transform.parent == attachPoint.transform) {
                highlightableMeshFiltersList.AddRange(secondaryHighlightControllers[i].MeshFilters);
            }
        }
        MeshFilter[] highlightableMeshFilters = highlightableMeshFiltersList.ToArray();

        highlightController.MeshFilters = highlightableMeshFilters;
        highlightController.ForceRefreshMeshes(true);

        CombinatedItemController[] combinatedControllers = attachPoint.GetComponentsInChildren<CombinatedItemController>();
        for (int i = 0; i < combinatedControllers.Length; i++) {
            if (combinatedControllers[i].transform.parent == attachPoint && ItemAttached != null) {
                ItemAttached(combinatedControllers[i]);
            }
        }
    }

    /// <summary>
    /// Destroys components that make the second object behave as its own item: reparent-on-start,
    /// pickup and physics, edible, unique-object and some pet stimuli. The Rigidbody-related ones
    /// are removed only when a PickupableItem is present.
    /// </summary>
    private void RemoveDangerousComponentsOnSecondaryObject(GameObject secondaryObject)
    {
        ReparentOnStart reparentOnStart = secondaryObject.GetComponent<ReparentOnStart>();
        if (reparentOnStart != null) {
            Destroy(reparentOnStart);
        }

        PickupableItem pickupableItem = secondaryObject.GetComponent<PickupableItem>();
        if (pickupableItem != null) {
            // The Rigidbody comes from the pickup component and may sit on a different object than
            // secondaryObject, so later lookups use rb's object.
            Rigidbody rb = pickupableItem.Rigidbody;
            Destroy(pickupableItem);

            ToggleConstantForceBasedOnInHand toggleBasedOnInHand = rb.GetComponent<ToggleConstantForceBasedOnInHand>();
            if (toggleBasedOnInHand != null) {
                Destroy(toggleBasedOnInHand);
            }

            FlyingDiskController flyingDiskController = secondaryObject.GetComponent<FlyingDiskController>();
            if (flyingDiskController != null) {
                Destroy(flyingDiskController);
            }

            // ConstantForce depends on a Rigidbody, so it is destroyed before the body itself.
            ConstantForce constantForce = rb.GetComponent<ConstantForce>();
            if (constantForce != null) {
                Destroy(constantForce);
            }

            Destroy(rb);
        }

        EdibleItem edibleItem = secondaryObject.GetComponent<EdibleItem>();
        if (edibleItem != null) {
            Destroy(edibleItem);
        }

        SpacePetStimulus spacePetStimulus = secondaryObject.GetComponent<SpacePetStimulus>();
        if (spacePetStimulus != null) {
            // Only eating and medicating stimuli are removed; a stimulus with any other attitude
            // stays on the attached piece.
            if (spacePetStimulus.PetAttitude == SpacePetAttitude.Eat || spacePetStimulus.PetAttitude == SpacePetAttitude.Medicate) {
                Destroy(spacePetStimulus);
            }
        }

        UniqueObject uniqueObject = secondaryObject.GetComponent<UniqueObject>();
        if (uniqueObject != null) {
            Destroy(uniqueObject);
        }
    }
}
