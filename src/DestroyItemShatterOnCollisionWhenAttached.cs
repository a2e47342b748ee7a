/*
 * When an item is attached to the given point, removes a ShatterOnCollision component from that
 * item or its children. The removal is permanent, so the item stays without it even after it is
 * detached.
 */
using UnityEngine;
using LanlaLin;

public class DestroyItemShatterOnCollisionWhenAttached : MonoBehaviour
{

    [SerializeField]
    private AttachablePoint attachPoint;

    public void OnEnable()
    {
        attachPoint.OnObjectWasAttached += Point_OnObjectWasAttached;
    }

    public void OnDisable()
    {
        attachPoint.OnObjectWasAttached -= Point_OnObjectWasAttached;
    }

    void Point_OnObjectWasAttached(AttachablePoint point, AttachableItem item)
    {
        if (item != null)
        {
            // GetComponentInChildren returns a single match, so only one shatter component is
            // removed per attach.
            ShatterOnCollision shatter = item.GetComponentInChildren<ShatterOnCollision>();
            if(shatter != null)
            {
                Destroy(shatter);
            }

        }
    }

    
}
