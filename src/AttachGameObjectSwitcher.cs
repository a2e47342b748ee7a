/*
 * Switches between two optional GameObjects when the AttachableItem attaches to or detaches from a
 * point. Only points whose Data appears in validAttachablePointData are acted on. An attach shows
 * detachGameObject and hides attachGameObject; a detach does the reverse. Either object may be
 * left null, and that side is then skipped.
 */
using UnityEngine;
using LanlaLin;

public class AttachGameObjectSwitcher : MonoBehaviour
{
    [SerializeField] private AttachableItem item;

    [SerializeField] private GameObject attachGameObject;

    [SerializeField] private GameObject detachGameObject;
    
    /// <summary>
    /// If this array is empty, the check never matches and neither object is ever toggled.
    /// </summary>
    [SerializeField] private AttachablePointData[] validAttachablePointData;

    private void OnEnable()
    {
        item.OnAttach += OnAttach;
        item.OnDetach += OnDetach;
    }

    private void OnDisable ()
    {
        item.OnAttach -= OnAttach;
        item.OnDetach -= OnDetach;
    }

    private void OnDetach (AttachableItem attachableItem, AttachablePoint attachablePoint)
    {
        if(CheckWorldItemData(attachablePoint))
        {
            if(detachGameObject != null)
            {
                detachGameObject.SetActive(false);
            }

            if(attachGameObject != null)
            {
                attachGameObject.SetActive(true);
            }
        }
    }

    private void OnAttach (AttachableItem attachableItem, AttachablePoint attachablePoint)
    {
        if(CheckWorldItemData(attachablePoint))
        {
            if(detachGameObject != null)
            {
                detachGameObject.SetActive(true);
            }

            if(attachGameObject != null)
            {
                attachGameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Linear search that compares each entry with the point's Data using ==. It stops at the first
    /// match and returns false when nothing matches.
    /// </summary>
    private bool CheckWorldItemData (AttachablePoint attachablePoint)
    {
        bool temp = false;

        for(int i = 0; i < validAttachablePointData.Length; i++)
        {
            if(attachablePoint.Data == validAttachablePointData[i])
            {
                temp = true;
                break;
            }
        }

        return temp;
    }
}
