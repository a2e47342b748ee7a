/*
 * Moves this object under the prefab the linked spawner spawned most recently and snaps it to that
 * prefab's origin.
 */
using System.Collections;
using UnityEngine;
using LanlaLin;

public class BathroomPortalHeadMaskController : MonoBehaviour
{
    [SerializeField] private MonoBehaviourPrefabSpawner spawner;

    // Use this for initialization
    private void Start()
    {
        StartCoroutine(ParentToPortalDelayedAsync());
    }

    private IEnumerator ParentToPortalDelayedAsync()
    {
        // skip a frame to get things in place
        yield return null;

        // Passing false keeps local rather than world values, and the resets below then align the
        // object exactly with the spawned prefab.
        transform.SetParent(spawner.LastSpawnedPrefab.transform, false);

        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        transform.localScale = Vector3.one;
    }
}
