using System;
using UnityEngine;

namespace LanlaLin
{
    // The boss's weak-point sac. While unlocked it can be grabbed and pulled away from its rest point;
    // pulldist runs from 1 at rest to 0 at maxPullDistance, where the pull counts: the hand lets go
    // and OnSacPulled fires.
    public class FinalBossSacController : MonoBehaviour
    {
        public event Action OnSacPulled;

        [SerializeField]
        private GrabbableItem grabbable;
        [SerializeField]
        private Transform restPoint;
        [SerializeField]
        private float maxPullDistance = 0.5f;

        public float pulldist = 1f;

        // Set once a pull has counted, until the sac leaves the hand.
        private bool pulled;

        public GrabbableItem Grabbable { get { return grabbable; } }

        // A locked sac cannot be grabbed.
        public void SetSacState(bool locked)
        {
            grabbable.enabled = !locked;
        }

        private void Update()
        {
            if (!grabbable.IsCurrInHand)
            {
                pulled = false;
                return;
            }
            pulldist = 1f - Mathf.Clamp01(Vector3.Distance(grabbable.transform.position, restPoint.position) / maxPullDistance);
            if (pulldist <= 0f && !pulled)
            {
                pulled = true;
                grabbable.CurrInteractableHand.TryRelease(false, true);
                if (OnSacPulled != null)
                {
                    OnSacPulled();
                }
            }
        }
    }
}
