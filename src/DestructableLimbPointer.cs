/*
 * Forwards every hit on this object to a limb controller and always passes a null instigator.
 * Reset looks up the controller in the parents when none is assigned.
 */
using UnityEngine;

public class DestructableLimbPointer : MonoBehaviour, IDamageable {

    [SerializeField]
    private DestructableLimbController limbController;

    public void Hit(float damage, Vector3 hitPoint, DamageInstigator instigator = null)
    {
        limbController.Hit(damage, hitPoint, null);
    }

    private void Reset()
    {
        if (limbController == null)
        {
            limbController = GetComponentInParent<DestructableLimbController>();
        }
    }

}
