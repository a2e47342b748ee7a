/*
 * Reports its world item as "ACTIVATED" to the world events manager once, on Start.
 */
using UnityEngine;
using LanlaLin;

public class RicksGarageManager : MonoBehaviour {

    [SerializeField]
    private WorldItem worldItem;

    private void Start() {
        WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "ACTIVATED");
    }
}
