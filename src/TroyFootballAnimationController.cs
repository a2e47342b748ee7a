/*
 * Replays a football throw each time this object is enabled. It first resets the ball to a
 * kinematic rest at its local origin. Catching the ball raises ACTIVATED and detaches it from this
 * object. If it is not caught within timeBeforeConsideredDropped seconds, DEACTIVATED is raised
 * once.
 */
using LanlaLin;
using UnityEngine;

public class TroyFootballAnimationController : MonoBehaviour
{
    [SerializeField]
    private Animation animToPlay;

    [SerializeField]
    private GrabbableItem grabbable;

    [SerializeField]
    private Rigidbody ballRB;

    private bool thrown;
    private bool caught;
    private bool failed;

    [SerializeField]
    private WorldItemData worldItemForCatch;

    [SerializeField]
    private float timeBeforeConsideredDropped = 15f;
    private float timeStartedPlaying = -1f;

    private void OnEnable()
    {
        ballRB.isKinematic = true;
        ballRB.transform.localPosition = Vector3.zero;
        ballRB.transform.localRotation = Quaternion.identity;
        // thrown is cleared in OnDisable, so the drop timer only runs while enabled.
        thrown = true;
        caught = false;
        failed = false;
        animToPlay.Play();
        timeStartedPlaying = Time.timeSinceLevelLoad;

        grabbable.OnGrabbed += Grabbed;
    }

    private void OnDisable()
    {
        thrown = false;

        grabbable.OnGrabbed -= Grabbed;
    }

    private void Grabbed(GrabbableItem item)
    {
        // Moves the ball under this object's parent, keeping its world pose, so it no longer
        // follows this object.
        item.transform.SetParent(transform.parent, true);
        caught = true;

        WorldEventsManager.Instance.EventOccurredSingleItem(worldItemForCatch, "ACTIVATED");
    }

    private void Update()
    {
        if (thrown && !caught && !failed)
        {
            // For example, with the default of 15 seconds, the ball counts as dropped 15 seconds
            // after the latest enable.
            if (Time.timeSinceLevelLoad - timeStartedPlaying >= timeBeforeConsideredDropped)
            {
                failed = true;
                WorldEventsManager.Instance.EventOccurredSingleItem(worldItemForCatch, "DEACTIVATED");
            }
        }
    }
}
