using System.Collections;
using UnityEngine;

namespace LanlaLin
{
    // Runs the final boss's ranged attacks. ExecuteAttack runs the pattern as a coroutine on this
    // component, so the boss can wait for it or cut it off with StopAllCoroutines.
    public class FinalBossAttackController : MonoBehaviour
    {
        public enum FinalBossAttackPattern
        {
            Scatter
        }

        [SerializeField]
        private Animator bossAnimator;
        [SerializeField]
        private Rigidbody projectilePrefab;
        [SerializeField]
        private Transform firePoint;
        [SerializeField]
        private int scatterCount = 5;
        // Each projectile leaves up to this many degrees off the line to the player's head.
        [SerializeField]
        private float scatterAngle = 20f;
        [SerializeField]
        private float projectileSpeed = 6f;
        [SerializeField]
        private float delayBetweenShots = 0.3f;

        // Scatter is the only pattern.
        public Coroutine ExecuteAttack(FinalBossAttackPattern pattern)
        {
            return StartCoroutine(Scatter());
        }

        private IEnumerator Scatter()
        {
            Transform head = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform;
            for (int i = 0; i < scatterCount; i++)
            {
                bossAnimator.SetTrigger("FireSmall");
                Quaternion aim = Quaternion.LookRotation(head.position - firePoint.position)
                    * Quaternion.Euler(Random.Range(-scatterAngle, scatterAngle), Random.Range(-scatterAngle, scatterAngle), 0f);
                Rigidbody projectile = Instantiate(projectilePrefab, firePoint.position, aim, this.GetTransientSceneRoot());
                projectile.velocity = aim * Vector3.forward * projectileSpeed;
                yield return new WaitForSeconds(delayBetweenShots);
            }
        }
    }
}
