/*
 * Warms one egg while it stays inside a trigger. Entering starts a per-frame coroutine that raises
 * the egg's temperature and reports a heat event with the running total. Leaving clears the
 * in-range flag, so the loop ends.
 */
using UnityEngine;
using LanlaLin;

public class SpacePetEggWarmingZone : MonoBehaviour {
    [SerializeField] private RigidbodyEnterExitTriggerEvents triggerEvents;
    [SerializeField] private WorldItemData eggData;
    [SerializeField] private float degreesPerSecond = 1f;

    /// <summary>
    /// Set from the first egg that enters and kept afterwards; other rigidbodies count only if they
    /// belong to that egg.
    /// </summary>
    private SpacePetEggController egg;
    private Rigidbody eggRB;
    private bool eggInRange;

    private Coroutine WarmEggRoutine;

    private void OnEnable() {
        triggerEvents.OnRigidbodyEnterTrigger += OnRigidBodyEnter;
        triggerEvents.OnRigidbodyExitTrigger += OnRigidBodyExit;
    }

    private void OnDisable() {
        triggerEvents.OnRigidbodyEnterTrigger -= OnRigidBodyEnter;
        triggerEvents.OnRigidbodyExitTrigger -= OnRigidBodyExit;
        StopAllCoroutines();
    }

    private System.Collections.IEnumerator WarmEgg() {
        while (eggInRange && egg != null) {
            // At the default 1 degree per second and 60 fps, each frame adds about 0.017 degrees.
            egg.temperature += degreesPerSecond * Time.deltaTime;
            WorldEventsManager._instanceNoCreate.EventOccurredSingleItemWithAmount(eggData, "HEATED_TO_DEGREES", egg.temperature);

            yield return null;
        }
    }

    private void OnRigidBodyEnter(Rigidbody obj) {
        if (egg == null) {
            egg = obj.GetComponent<SpacePetEggController>();
        }

        if (egg != null && obj.gameObject == egg.gameObject) {
            eggInRange = true;
            eggRB = egg.GetComponent<Rigidbody>();
            // Restarting keeps a single warming loop, even if the egg re-enters before the old
            // loop has ended.
            if (WarmEggRoutine != null) StopCoroutine(WarmEggRoutine);
            WarmEggRoutine = StartCoroutine(WarmEgg());
        }
    }

    private void OnRigidBodyExit(Rigidbody obj) {
        if (obj == eggRB) {
            eggInRange = false;
        }
    }
}
