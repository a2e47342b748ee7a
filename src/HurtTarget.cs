/*
 * Damage receiver that only forwards each hit's damage, point and instigator to OnTargetHit
 * subscribers.
 */
using UnityEngine;

public class HurtTarget : MonoBehaviour, IDamageable
{
    public event System.Action<float, Vector3, DamageInstigator> OnTargetHit;

    public void Hit(float damage, Vector3 hitPoint, DamageInstigator instigator = null)
    {
        if(OnTargetHit != null)
        {
            OnTargetHit(damage, hitPoint, instigator);
        }
    }
}
