/*
 * Turns this object every frame to face a target; if usePlayerHeadAsTarget is set, OnEnable makes
 * the player's headset camera the target.
 */
using UnityEngine;
using LanlaLin;

public class SimpleLookAt : MonoBehaviour
{
    public Transform target;

    [SerializeField] private bool usePlayerHeadAsTarget = false;

    private void OnEnable()
    {
        if(usePlayerHeadAsTarget)
        {
            target = LanlaLinStorage.Instance.MasterHMDAndInputController.HMDCamera.transform;
        }
    }

    private void Update()
    {
        if (target != null)
        {
            transform.LookAt(target);
        }
    }
}
