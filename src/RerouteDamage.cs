using UnityEngine;

/// <summary>
/// Reroutes all damage received on this object to the target enemy controller.
/// </summary>
public class RerouteDamage : MonoBehaviour, IDamageable
{
    public EnemyController rerouteTarget;

    /// <summary>
    /// Editor-only: when the component is added or reset, it picks the first EnemyController found.
    /// </summary>
    void Reset()
    {
        if(rerouteTarget == null)
        {
            rerouteTarget = FindObjectOfType<EnemyController>();
        }
    }

    public void Hit(float damage, Vector3 hitPoint, DamageInstigator instigator = null)
    {
        // The instigator is dropped, so the target always sees null.
        rerouteTarget.Hit(damage, hitPoint, null);
    }
}
