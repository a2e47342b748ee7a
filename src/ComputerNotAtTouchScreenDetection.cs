/*
 * Raises a TOUCHED world event for the screen item each time a hand enters the zone; the handler
 * is attached only while the component is enabled.
 */
using UnityEngine;
using LanlaLin;

public class ComputerNotAtTouchScreenDetection : MonoBehaviour
{
    [SerializeField] private BodyPartDetectionZone handDetector;
    [SerializeField] private WorldItemData screenData;

    private void OnEnable()
    {
        handDetector.OnHandEntered += HandDetected;
    }

    private void OnDisable()
    {
        handDetector.OnHandEntered -= HandDetected;
    }

    private void HandDetected(BodyPartDetectionZone zone, HandController handController)
    {
        WorldEventsManager.Instance.EventOccurredSingleItem(screenData, "TOUCHED");
    }
}
