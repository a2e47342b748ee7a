/*
 * Stops the head's colliders from colliding with whatever this hand grabs. On a successful grab it
 * collects the item's solid colliders belonging to its rigidbody and has physics ignore them
 * against each head collider; on release it restores collisions and clears the list. The ignore is
 * applied or undone only while the hand collider object is active, and a flag records whether a
 * grab is in effect.
 */
using UnityEngine;
using System.Collections.Generic;

using LanlaLin;

public class IgnoreGrabbableWithHeadColliders : MonoBehaviour
{
    [SerializeField]
    private InteractionHandController interactionHandController;
    [SerializeField]
    private YouseeksHandController handController;

    /// <summary>
    /// True from a grab until its release; checked on release to decide whether to undo the ignore.
    /// </summary>
    private bool areCurrentCollidersBeeningIgnored;

    /// <summary>
    /// Colliders of the held item; filled on grab and cleared on every release.
    /// </summary>
    private List<Collider> currCollidersBeeningIgnored = new List<Collider>();


    private void OnEnable()
    {
        interactionHandController.OnGrabSuccess += GrabSuccess;
        interactionHandController.OnReleasedGrabbable += ReleaseSuccess;
    }

    private void OnDisable()
    {
        interactionHandController.OnGrabSuccess -= GrabSuccess;
        interactionHandController.OnReleasedGrabbable -= ReleaseSuccess;
    }

    private void GrabSuccess(InteractionHandController controller, GrabbableItem grabbableItem)
    {
        BuildCollidersIgnoreList(grabbableItem);

        // The ignore is only applied while the hand collider object is active.
        if (handController.HandColliderGO.activeSelf)
        {
            TogglePhysicsIgnoreOtherHandGrabbableColliders(true);
        }

        areCurrentCollidersBeeningIgnored = true;
    }

    private void ReleaseSuccess(InteractionHandController controller, GrabbableItem grabbableItem)
    {
        if (areCurrentCollidersBeeningIgnored)
        {
            //There will be no colliders in this list if the rigidbody in IgnoreIgnoreGrabbableWithHeadColliders.BuildCollidersIgnoreList = null.  Ignoring this problem for now.
            if (handController.HandColliderGO.activeSelf)
            {
                TogglePhysicsIgnoreOtherHandGrabbableColliders(false);
            }
        }        
        // Cleared regardless of the flag so the next grab starts with an empty list.
        currCollidersBeeningIgnored.Clear();

        areCurrentCollidersBeeningIgnored = false;
    }

    public void TogglePhysicsIgnoreOtherHandGrabbableColliders(bool isIgnore)
    {
        // An empty list means nothing to change, such as after grabbing an item without a
        // rigidbody.
        if (currCollidersBeeningIgnored.Count > 0)
        {
            for (int i = 0; i < handController.HeadController.HeadColliders.Length; i++)
            {
                for (int c = 0; c < currCollidersBeeningIgnored.Count; c++)
                {
                    // Pairs every head collider with every collected collider; e.g. 3 head
                    // colliders and 4 item colliders make 12 calls.
                    PhysicsSafe.IgnoreCollision(handController.HeadController.HeadColliders[i], currCollidersBeeningIgnored[c], isIgnore);
                }
            }
        }
    }

    public void BuildCollidersIgnoreList(GrabbableItem grabbableItem)
    {
        if(currCollidersBeeningIgnored.Count > 0)
        {
           Debug.LogWarning("Should never have any currently ignored colliders when trying to ignore more of them");
        }

        if(areCurrentCollidersBeeningIgnored)
        {
            Debug.LogWarning("Flag set to other colliders are currently ignore is true, when building a list of new colliders to ignore");
        }

        Collider[] cols = grabbableItem.GetComponentsInChildren<Collider>();
        Rigidbody rb = grabbableItem.Rigidbody;
        if(rb != null)
        {
            for (int i = 0; i < cols.Length; i++)
            {
                Collider col = cols[i];

                // Triggers are skipped since they produce no collision contacts.
                if (col.isTrigger)
                    continue;

                // Layer pairs already set to ignore each other need no per-pair ignore.
                if (Physics.GetIgnoreLayerCollision(col.gameObject.layer, this.gameObject.layer))
                {
                    continue;
                }

                // Only colliders attached to the item's own rigidbody are collected, leaving
                // colliders on other rigidbodies alone.
                if (((col).attachedRigidbody == rb))
                {
                    currCollidersBeeningIgnored.Add(col);
                }
            }
        }
        else
        {
             Debug.LogWarning("Could not ignore grabbable colliders with hand because GrabbableItem did not have a rigidbody", grabbableItem.gameObject);
        }
    }
}
