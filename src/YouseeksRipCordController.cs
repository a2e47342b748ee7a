/*
 * Treats a slider handle as a one-use rip cord. When the handle locks at its lower end, a USED
 * event is raised for the item and the cord is released from any hand holding it. The handle is
 * then locked back at the top and the object is deactivated.
 */
using UnityEngine;
using LanlaLin;

public class YouseeksRipCordController : MonoBehaviour 
{
    [SerializeField]
    private GrabbableSlider handle;

    [SerializeField]
    private WorldItem worldItem;

    [SerializeField]
    private GrabbableItem grabbable;

    void OnEnable()
    {
        handle.OnLowerLocked += OnLowerLocked;
    }

    void OnDisable()
    {
        handle.OnLowerLocked -= OnLowerLocked;
    }

    void OnLowerLocked( GrabbableSlider slider, bool isInitial )
    {
        WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "USED");
        Disable();
    }
    private void Disable()
    {
        if(grabbable.IsCurrInHand == true)
        {
            grabbable.CurrInteractableHand.TryRelease(true, true);
        }
        Reset();
        gameObject.SetActive(false);
    }

    private void Reset()
    {
        handle.LockUpper();
    }
}
