/*
 * Triggers the player's death whenever a head enters the detection zone.
 */
using UnityEngine;

using LanlaLin;

public class KillPlayerOnZoneEnter : MonoBehaviour 
{
    [SerializeField]
    private BodyPartDetectionZone bodyDetect;

    private void OnEnable()
    {
        //Events
        bodyDetect.OnHeadEntered += BodyDetect_OnHeadEntered;
    }

    private void OnDisable()
    {
        //Events
        bodyDetect.OnHeadEntered -= BodyDetect_OnHeadEntered;
    }

    private void BodyDetect_OnHeadEntered(BodyPartDetectionZone zone, HeadController headController)
    {
        // Any head entering counts; neither the zone nor the controller is checked.
        DeathController.Instance.PlayerDeath();
    }
}
