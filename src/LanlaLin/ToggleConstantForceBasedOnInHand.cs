using UnityEngine;

namespace LanlaLin
{
    // Turns the item's ConstantForce on only while the item is held, or, with enableWhileInHand off,
    // only while it is not.
    public class ToggleConstantForceBasedOnInHand : MonoBehaviour
    {
        [SerializeField]
        private GrabbableItem grabbable;
        [SerializeField]
        private ConstantForce force;
        [SerializeField]
        private bool enableWhileInHand = true;

        private void OnEnable()
        {
            grabbable.OnGrabbed += Grabbed;
            grabbable.OnReleased += Released;
            force.enabled = grabbable.IsCurrInHand == enableWhileInHand;
        }

        private void OnDisable()
        {
            grabbable.OnGrabbed -= Grabbed;
            grabbable.OnReleased -= Released;
        }

        private void Grabbed(GrabbableItem item)
        {
            force.enabled = enableWhileInHand;
        }

        private void Released(GrabbableItem item)
        {
            force.enabled = !enableWhileInHand;
        }
    }
}
