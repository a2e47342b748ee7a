/*
 * Reports one fixed world event for one fixed item's data each time the button is pushed, and
 * listens only while enabled.
 */
using LanlaLin;
using UnityEngine;

public class SimpleWorldEventOnButtonPress : MonoBehaviour
{
    [SerializeField] private PushableButton button = null;
    [SerializeField] private WorldItemData eventWorldItemData = null;
    [SerializeField] private WorldEventData eventEventData = null;

    private void OnEnable()
    {
        button.OnButtonPushed += Button_OnButtonPushed;
    }

    private void OnDisable()
    {
        button.OnButtonPushed -= Button_OnButtonPushed;
    }

    private void Button_OnButtonPushed(PushableButton obj)
    {
        // The button argument is ignored, so every push reports the same item and event pair.
        WorldEventsManager.Instance.EventOccurredSingleItem(eventWorldItemData, eventEventData.WorldEventName);
    }
}
