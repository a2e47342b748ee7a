/*
 * Raises an ACTIVATED event for the wine item data each time the bottle is grabbed, but only while
 * the quip flag is set, either in the inspector or through Setup.
 */
using UnityEngine;
using LanlaLin;

public class WineQuipController : MonoBehaviour
{
    [SerializeField]
    private bool isQuipWine;

    [SerializeField]
    private PickupableItem pickupableItem;

    [SerializeField]
    private WorldItemData wineWorldItemData;

    private void OnEnable()
    {
        // Without a pickupable item there is no subscription, so no event is ever raised.
        if(pickupableItem != null)
        {
            pickupableItem.OnGrabbed += OnItemGrabbed;
        }
    }

    private void OnDisable()
    {
        if (pickupableItem != null)
        {
            pickupableItem.OnGrabbed -= OnItemGrabbed;
        }
    }

    public void Setup(bool shouldPlayQuip)
    {
        isQuipWine = shouldPlayQuip;
    }

    void OnItemGrabbed(GrabbableItem obj)
    {
        if(isQuipWine)
        {
            WorldEventsManager.Instance.EventOccurredSingleItem(wineWorldItemData, "ACTIVATED");
        }
    }
}
