/*
 * Shows attachMaterial on a renderer while the item is attached and detachMaterial after it
 * detaches, driven by the item's attach and detach events.
 */
using UnityEngine;
using LanlaLin;

public class MaterialSwapOnAttach : MonoBehaviour
{
    [SerializeField]
    private Renderer rendererToSwapMat;

    [SerializeField]
    private AttachableItem item;

    [SerializeField]
    private Material attachMaterial;
    [SerializeField]
    private Material detachMaterial;

    private void Start()
    {
        if(item.CurrentlyAttachedTo != null)
        {
            OnAttach(item, item.CurrentlyAttachedTo);
        }
    }

    private void OnEnable()
    {
        item.OnAttach += OnAttach;
        item.OnDetach += OnDetach;

        // Reapplying here covers an item that was attached while this component was disabled and
        // so missed the event.
        if (item.CurrentlyAttachedTo != null)
        {
            OnAttach(item, item.CurrentlyAttachedTo);
        }
    }

    private void OnDisable()
    {
        item.OnAttach -= OnAttach;
        item.OnDetach -= OnDetach;
    }

    private void OnDetach(AttachableItem attachableItem, AttachablePoint attachablePoint)
    {
        rendererToSwapMat.material = detachMaterial;
    }

    private void OnAttach(AttachableItem attachableItem, AttachablePoint attachablePoint)
    {
        rendererToSwapMat.material = attachMaterial;
    }
}
