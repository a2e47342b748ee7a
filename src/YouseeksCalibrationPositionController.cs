/*
 * Reports the player's head entering the detection zone as an ADDED_TO world event and its exit as
 * a REMOVED_FROM world event. In both, the player-head item is applied to this object's world item
 * data.
 */
using UnityEngine;
using LanlaLin;

public class YouseeksCalibrationPositionController : MonoBehaviour
{
    [SerializeField] BodyPartDetectionZone detection;
    [SerializeField] WorldItem worldItem;
    [SerializeField] WorldItemData playerHead;

    void OnEnable()
    {
        detection.OnHeadEntered += OnHeadEntered;
        detection.OnHeadExited += OnHeadExited;
    }

    void OnDisable()
    {
        detection.OnHeadEntered -= OnHeadEntered;
        detection.OnHeadExited -= OnHeadExited;
    }


    void OnHeadEntered(BodyPartDetectionZone zone, HeadController headController)
    {
        WorldEventsManager.Instance.EventOccurredItemAppliedToItem(playerHead, worldItem.Data, "ADDED_TO");
    }

    void OnHeadExited(BodyPartDetectionZone zone, HeadController headController)
    {
        WorldEventsManager.Instance.EventOccurredItemAppliedToItem(playerHead, worldItem.Data, "REMOVED_FROM");
    }
}
