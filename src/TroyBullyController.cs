/*
 * Detects a punch by a hand moving fast enough in the detection zone, then plays the punch
 * animation and raises ACTIVATED. If timeBeforeGivingUp seconds pass after enabling first, it
 * raises DEACTIVATED instead. Neither flag is reset, so only one of the two events is ever raised
 * per component.
 */
using LanlaLin;
using UnityEngine;

public class TroyBullyController : MonoBehaviour
{
    [SerializeField]
    private BodyPartDetectionZone partDetector;

    private bool hasPunched;

    private bool hasGivenUp;

    [SerializeField]
    private Animation animationOnPunch;

    [SerializeField]
    private WorldItemData worldItemForBullyEvents;

    [SerializeField]
    private float requiredPunchVelocity = 2f;
    private float timeEnabled = -1f;

    [SerializeField]
    private float timeBeforeGivingUp = 10f;

    private void OnEnable()
    {
        // The give-up timer counts from the latest enable.
        timeEnabled = Time.timeSinceLevelLoad;
    }

    private void Update()
    {
        if (!hasPunched && !hasGivenUp)
        {
            if(Time.timeSinceLevelLoad - timeEnabled >= timeBeforeGivingUp && !hasGivenUp)
            {
                hasGivenUp = true;
                WorldEventsManager.Instance.EventOccurredSingleItem(worldItemForBullyEvents, "DEACTIVATED");
            }

            if (!hasGivenUp)
            {
                for (int i = 0; i < partDetector.DetectedHandControllers.Count; i++)
                {
                    // Squared speed is compared, so the default of 2 needs a raw hand speed of
                    // about 1.41; hasPunched keeps later hands in the loop from firing again.
                    if (partDetector.DetectedHandControllers[i].InteractionHandController.GetRawHandVelocity().sqrMagnitude >= requiredPunchVelocity && !hasPunched)
                    {
                        hasPunched = true;
                        animationOnPunch.Play();
                        WorldEventsManager.Instance.EventOccurredSingleItem(worldItemForBullyEvents, "ACTIVATED");
                    }
                }
            }
        }
    }
}
