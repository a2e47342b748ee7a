/*
 * Kills any Youseeks whose head enters this zone: the entering head's object is searched for a
 * YouseeksHeadController, and Death is called on it if one is found, while other heads are
 * ignored.
 */
using UnityEngine;
using LanlaLin;

public class YouseeksHeadTelefragger : MonoBehaviour
{
    [SerializeField]
    private BodyPartDetectionZone bodyPartDetectionZone;

    private void OnEnable()
    {
        bodyPartDetectionZone.OnHeadEntered += OnHeadEntered;
    }

    private void OnDisable()
    {
        bodyPartDetectionZone.OnHeadEntered -= OnHeadEntered;
    }

    private void OnHeadEntered(BodyPartDetectionZone bodyPartDetectionZone, HeadController headController)
    {
        YouseeksHeadController youseeksHeadController = headController.GetComponent<YouseeksHeadController>();
        if(youseeksHeadController != null)
        {
            youseeksHeadController.Death();
        }
    }
}
