/*
 * Works once: on the first detach it unsubscribes, then destroys the AttachableItem passed by the
 * event and then itself. The AttachableItem is looked up on the same GameObject in Awake; if it is
 * missing, an error is logged.
 */
using UnityEngine;
using LanlaLin;

/// <summary>
///     Removes attachableItem component on detach so it cannot be attached by default rules. 
/// </summary>
public class DisableAttachableItemOnDetach : MonoBehaviour {

    AttachableItem attachableItem;

	void Awake () {
        attachableItem = GetComponent<AttachableItem>();
        if(attachableItem == null)
        {
            Debug.LogError("Attachable Item not found. Please remove this component.");
        }
	}

    private void OnEnable()
    {
        attachableItem.OnDetach += OnDetach;
    }

    private void OnDisable()
    {
        attachableItem.OnDetach -= OnDetach;
    }
	
    void OnDetach(AttachableItem attachableItem, AttachablePoint attachablePoint)
    {
        // The parameter hides the field, so the handler removes itself from the item that raised
        // the event, before that item is destroyed.
        attachableItem.OnDetach -= OnDetach;
        Destroy(attachableItem);
        Destroy(this);
    }
}
