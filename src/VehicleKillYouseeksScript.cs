/*
 * On trigger contact with a collider that has a HurtTarget, shatters this object through its own
 * ShatterOnCollision if present, then hits the target for 100; bus instances also complete
 * achievement 0.
 */
using UnityEngine;
using LanlaLin;

public class VehicleKillYouseeksScript : DamageInstigator
{
    [SerializeField]
    private bool isBus;

    private void OnTriggerEnter(Collider collider)
    {
        HurtTarget target = collider.GetComponent<HurtTarget>();

        if (target != null)
        {
            ShatterOnCollision shatter = GetComponent<ShatterOnCollision>();

            if (shatter != null)
            {
                shatter.Break(false);
            }

            target.Hit(100f, target.transform.position, this);

            if (isBus)
            {
                AchievementManager.CompleteAchievement(0);
            }
            
            return;
        }
    }
}
