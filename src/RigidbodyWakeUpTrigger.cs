/*
 * Keeps any rigidbody that enters the trigger awake for keepAwakeForSeconds, by checking it every
 * 0.25 s and waking it if it has fallen asleep. Each entry starts its own coroutine, so the
 * default 3 s means 12 checks.
 */
using System.Collections;
using UnityEngine;

public class RigidbodyWakeUpTrigger : MonoBehaviour {
    [SerializeField]
    private float keepAwakeForSeconds = 3f;

    private readonly WaitForSeconds tickSpeed = new WaitForSeconds(0.25f);

    void OnTriggerEnter(Collider other) {
        if(other.attachedRigidbody) {
            StartCoroutine(KeepAwake(other.attachedRigidbody));
        }
    }

    IEnumerator KeepAwake(Rigidbody rb) {
        var totalTime = 0f;
        while(totalTime < keepAwakeForSeconds) {
            if(rb.IsSleeping()) {
                rb.WakeUp();
            }

            totalTime += 0.25f;

            yield return tickSpeed; 
        }
    }
}
