/*
 * Polls in Start, once per frame, until the reference object registered under
 * itemToCheckDistanceAgainst can be found, then keeps its transform. Update does nothing until
 * that transform and all three serialized references are set; after that it checks the distance
 * every frame.
 */
using UnityEngine;
using System.Collections;
using LanlaLin;
using LanlaLin.Brain;

/// <summary>
/// Not a brain module. It raises the fetch event while the tracked item is farther than
/// distancetToFetch from the looked-up reference object.
/// </summary>
public class BrainControlledModule_FetchReturnObject : MonoBehaviour
{
    [SerializeField]
    private GrabbableItem trackedItem;
    [SerializeField]
    private WorldItemData trackedItemData;
    [SerializeField]
    private WorldEventData blueprintFetchEvent;

    [SerializeField]
    private float distancetToFetch;

    [SerializeField]
    private UniqueObjectData itemToCheckDistanceAgainst;
    private Transform transformToCheckDistanceAgainst;

    private IEnumerator Start()
    {
        // Retries each frame because the reference object may register with UniqueObjectManager
        // after this starts.
        while(transformToCheckDistanceAgainst == null)
        {
            var objectToCheckDistanceAgainst = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(itemToCheckDistanceAgainst);
            if(objectToCheckDistanceAgainst != null)
                transformToCheckDistanceAgainst = objectToCheckDistanceAgainst.transform;
            yield return null;
        }
    }

    void Update ()
    {
	    if(trackedItem && trackedItemData && blueprintFetchEvent && transformToCheckDistanceAgainst)
        {
            if(Vector3.Distance(transformToCheckDistanceAgainst.position, trackedItem.transform.position) > distancetToFetch)
            {
                // Fires on every frame the item stays out of range, not just once; the event is
                // named by the event asset's name.
                WorldEventsManager.Instance.EventOccurredSingleItem(trackedItemData, blueprintFetchEvent.name);
            }
        }
    }
}
