/*
 * A module completed by attaching the plug to the one lit attachment point. It records which point
 * the plug last attached to and lights a different point on activation. When the plug leaves the
 * trigger zone without being attached anywhere, it is sent back to that last point: at once if it
 * is loose, or on release if it is held. lights and attachablePoints are used as index-aligned
 * arrays.
 */
using UnityEngine;
using LanlaLin;

public class MicroverseModule_Attachables : MicroverseMachineModuleController
{
    [SerializeField] private AttachablePoint[] attachablePoints;
    [SerializeField] private MeshRenderer[] lights;
    [SerializeField] private Material lightOnMaterial;
    [SerializeField] private Material lightOffMaterial;

    /// <summary>
    /// Index of the point the plug was last attached to; it starts at 0.
    /// </summary>
    private int requiredAttachableIndex;
    private int currentAttachableIndex;

    [SerializeField] private RigidbodyEnterExitTriggerEvents rbEvents;
    [SerializeField] private WorldItemData plugData;

    private void OnEnable()
    {
        rbEvents.OnRigidbodyExitTrigger += RbEvents_OnRigidbodyExitTrigger;
        rbEvents.OnRigidbodyEnterTrigger += RbEvents_OnRigidbodyEnterTrigger;

        for(int i = 0; i < attachablePoints.Length; ++i)
        {
            attachablePoints[i].OnObjectWasAttached += ObjectWasAttached;
        }
    }

    private void OnDisable()
    {
        rbEvents.OnRigidbodyExitTrigger -= RbEvents_OnRigidbodyExitTrigger;
        rbEvents.OnRigidbodyEnterTrigger -= RbEvents_OnRigidbodyEnterTrigger;

        for(int i = 0; i < attachablePoints.Length; ++i)
        {
            attachablePoints[i].OnObjectWasAttached -= ObjectWasAttached;
        }
    }

    private void Start()
    {
        // Refills one item on the first point, so the plug starts where currentAttachableIndex
        // already points.
        if(attachablePoints.Length > 0)
        {
            attachablePoints[0].RefillOneItemImmediate();
        }
    }

    private void ObjectWasAttached(AttachablePoint point, AttachableItem item)
    {
        for(int i = 0; i < attachablePoints.Length; ++i)
        {
            if(attachablePoints[i] == point)
            {
                // The position is recorded even when no action is awaited, so the next activation
                // can avoid it.
                currentAttachableIndex = i;

                if(IsAwaitingAction && i == requiredAttachableIndex)
                {
                    CompleteModule();
                }
            }
        }
    }

    protected override void ActivateModule()
    {
        // Random.Range with ints excludes the maximum. A roll equal to the current point steps
        // back one with wrap: with 3 lights and current 0, a roll of 0 becomes 2. With a single
        // light the current point is still chosen.
        requiredAttachableIndex = Random.Range(0, lights.Length);

        if(requiredAttachableIndex == currentAttachableIndex)
        {
            requiredAttachableIndex--;

            if(requiredAttachableIndex < 0)
            {
                requiredAttachableIndex = lights.Length - 1;
            }
        }

        lights[requiredAttachableIndex].material = lightOnMaterial;
    }

    protected override void DeactivateModule()
    {
        for(int i = 0; i < lights.Length; ++i)
        {
            lights[i].material = lightOffMaterial;
        }
    }

    private void RbEvents_OnRigidbodyExitTrigger(Rigidbody obj)
    {
        // did the plug leave the trigger
        AttachableItem attachable = obj.GetComponent<AttachableItem>();
        if(attachable != null && attachable.PickupableItem.InteractableItem.WorldItemData == plugData)
        {
            bool isAttachedToValidPoint = false;

            for(int i = 0; i < attachablePoints.Length; ++i)
            {
                // its attached here
                if(attachablePoints[i].NumAttachedItems > 0 && attachablePoints[i].AttachedItems[0] == attachable)
                {
                    isAttachedToValidPoint = true;
                    break;
                }
            }

            // Only a plug not attached to any point is returned; one that left by being attached
            // to a point is left alone.
            if(!isAttachedToValidPoint)
            {
                if(attachable.PickupableItem.IsCurrInHand)
                {
                    // A held plug is returned only after it is released without passing to the
                    // other hand.
                    attachable.PickupableItem.OnReleasedWasNotSwappedBetweenHands += PickupableItem_OnReleasedWasNotSwappedBetweenHands;
                }
                else
                {
                    attachable.AttachTo(attachablePoints[currentAttachableIndex]);
                }
            }
        }
    }

    private void RbEvents_OnRigidbodyEnterTrigger(Rigidbody obj)
    {
        // did it enter the trigger
        AttachableItem attachable = obj.GetComponent<AttachableItem>();
        if(attachable != null && attachable.PickupableItem.InteractableItem.WorldItemData == plugData)
        {
            // Re-entering the zone cancels a pending return, so a plug brought back while held is
            // not snapped away on release.
            attachable.PickupableItem.OnReleasedWasNotSwappedBetweenHands -= PickupableItem_OnReleasedWasNotSwappedBetweenHands;
        }
    }

    private void PickupableItem_OnReleasedWasNotSwappedBetweenHands(GrabbableItem obj)
    {
        // we return it to the point
        obj.OnReleasedWasNotSwappedBetweenHands -= PickupableItem_OnReleasedWasNotSwappedBetweenHands;
        AttachableItem attachable = obj.GetComponent<AttachableItem>();
        if(attachable != null)
        {
            attachable.AttachTo(attachablePoints[currentAttachableIndex]);
        }
    }
}
