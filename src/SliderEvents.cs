/*
 * Turns the slider locking at either end into ACTIVATED or DEACTIVATED world events for one world
 * item, with activateOnUpper choosing which end means activated.
 */
using LanlaLin;
using UnityEngine;

public class SliderEvents : MonoBehaviour
{
    [SerializeField] private GrabbableSlider slider = null;
    [SerializeField] private WorldItem worldItem = null;
    [SerializeField] private bool activateOnUpper = false;

    private void OnEnable()
    {
        slider.OnLowerLocked += Slider_OnLowerLocked;
        slider.OnUpperLocked += Slider_OnUpperLocked;
    }

    private void OnDisable()
    {
        slider.OnLowerLocked -= Slider_OnLowerLocked;
        slider.OnUpperLocked -= Slider_OnUpperLocked;
    }

    private void Slider_OnUpperLocked(GrabbableSlider arg1, bool arg2)
    {
        // Example: with activateOnUpper false, locking at the upper end reports DEACTIVATED and
        // locking at the lower end reports ACTIVATED. The bool argument of the lock events is
        // ignored.
        if(activateOnUpper)
        {
            WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "ACTIVATED");
        }
        else
        {
            WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "DEACTIVATED");
        }
    }

    private void Slider_OnLowerLocked(GrabbableSlider arg1, bool arg2)
    {
        if (!activateOnUpper)
        {
            WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "ACTIVATED");
        }
        else
        {
            WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "DEACTIVATED");
        }
    }

}
