using RootMotion.Dynamics;
using UnityEngine;

namespace LanlaLin
{
    // Hurts a character when its hit boxes are struck: HURT is raised and the animator plays "Hurt".
    // While CanDie is set a hit kills instead: KILLED is raised, the animator stops and the ragdoll
    // (the PuppetMaster at full mapping weight) takes over.
    public class RagdollHurtController : MonoBehaviour
    {
        [SerializeField]
        private HurtTarget[] hurtTargets;
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private PuppetMaster puppetMaster;
        [SerializeField]
        private WorldItemData characterData;
        [SerializeField]
        private bool canDie;

        private bool isDead;

        public bool CanDie { get { return canDie; } set { canDie = value; } }

        private void OnEnable()
        {
            for (int i = 0; i < hurtTargets.Length; i++)
            {
                hurtTargets[i].OnTargetHit += Hit;
            }
        }

        private void OnDisable()
        {
            for (int i = 0; i < hurtTargets.Length; i++)
            {
                hurtTargets[i].OnTargetHit -= Hit;
            }
        }

        private void Hit(float damage, Vector3 hitPoint, DamageInstigator instigator)
        {
            if (isDead)
            {
                return;
            }
            if (canDie)
            {
                isDead = true;
                animator.enabled = false;
                puppetMaster.mappingWeight = 1f;
                WorldEventsManager.Instance.EventOccurredSingleItem(characterData, WorldEvents.KILLED);
            }
            else
            {
                animator.SetTrigger("Hurt");
                WorldEventsManager.Instance.EventOccurredSingleItem(characterData, WorldEvents.HURT);
            }
        }
    }
}
