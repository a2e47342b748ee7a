/*
 * Keeps a list of the rigidbodies of laundry items that enter its collection zone, and drops them
 * on request. Zone events are subscribed in OnEnable and released in OnDisable, so the list only
 * changes while this component is enabled. DropLaundry moves each listed body under the transient
 * scene root and makes it dynamic with gravity, without clearing the list.
 */
using System.Collections.Generic;
using LanlaLin;
using UnityEngine;
using Gi.MultiSceneGameObject;


public class LaundryBasketController : MonoBehaviour
{
    [SerializeField]
    private ItemCollectionZone zone;
    [SerializeField]
    private List<Rigidbody> rigidbodies;

    private void OnEnable()
    {
        zone.OnItemsInCollectionAdded += Added;
        zone.OnItemsInCollectionRemoved += Removed;
    }

    private void OnDisable()
    {
        zone.OnItemsInCollectionAdded -= Added;
        zone.OnItemsInCollectionRemoved -= Removed;
    }

    private void Added(ItemCollectionZone itemZone, GrabbableItem item)
    {
        Rigidbody rigid = item.GetComponent<Rigidbody>();
        LaundryItem laundry = item.GetComponent<LaundryItem>();
        if(rigid != null && laundry != null)
        {
            // No duplicate check: an item reported twice is listed twice, and each Remove call
            // takes out one entry.
            rigidbodies.Add(rigid);
        }
    }

    private void Removed(ItemCollectionZone itemZone, GrabbableItem item)
    {
        Rigidbody rigid = item.GetComponent<Rigidbody>();
        LaundryItem laundry = item.GetComponent<LaundryItem>();
        if (rigid != null && laundry != null)
        {
            rigidbodies.Remove(rigid);
        }
    }

    public void DropLaundry()
    {
        Transform sceneTransform = this.GetTransientSceneRoot();
        for(int i = 0; i < rigidbodies.Count; i++)
        {
            Rigidbody rigid = rigidbodies[i];
            rigid.transform.parent = sceneTransform;
            rigid.isKinematic = false;
            rigid.useGravity = true;
        }
    }

}
