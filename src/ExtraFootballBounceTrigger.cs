/*
 * Gives an item entering the collection zone an extra velocity kick, for example a bounce, but
 * only if it is non-kinematic and already moving fast enough.
 */
using LanlaLin;
using UnityEngine;

public class ExtraFootballBounceTrigger : MonoBehaviour
{
    [SerializeField]
    private ItemCollectionZone itemCollectionZone;

    [SerializeField]
    private float requiredVelocity = 1f;

    [SerializeField]
    private Vector3 forceAdd = Vector3.up;


    private void OnEnable()
    {
        itemCollectionZone.OnItemsInCollectionAdded += ItemEntered;
    }

    private void OnDisable()
    {
        itemCollectionZone.OnItemsInCollectionAdded -= ItemEntered;
    }

    private void ItemEntered(ItemCollectionZone zone, PickupableItem item)
    {
        Rigidbody itemRB = item.Rigidbody;

        if(itemRB != null && !itemRB.isKinematic)
        {
            // Compares squared speed, so requiredVelocity 4 needs a speed of 2; VelocityChange
            // adds forceAdd straight to the velocity, regardless of mass.
            if(itemRB.velocity.sqrMagnitude >= requiredVelocity)
            {
                itemRB.AddForce(forceAdd, ForceMode.VelocityChange);
            }
        }
    }
}
