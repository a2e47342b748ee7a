using UnityEngine;

namespace LanlaLin
{
    // Holds its object at a remembered local pose after every physics step: always the position, and the
    // rotation while no hand holds the GrabbableItem on it (so a held cube side can still be turned).
    public class ForceLockJoint : MonoBehaviour
    {
        private Vector3 lockedPosition;
        private Quaternion lockedRotation;
        private GrabbableItem grabbable;
        private Rigidbody body;

        // Remembers the current local position and rotation.
        public void ResetMemory()
        {
            lockedPosition = transform.localPosition;
            ResetRotationMemory();
        }

        public void ResetRotationMemory()
        {
            lockedRotation = transform.localRotation;
        }

        // At Start, so a pose set right after the object was made is the one kept.
        private void Start()
        {
            grabbable = GetComponent<GrabbableItem>();
            body = GetComponent<Rigidbody>();
            ResetMemory();
        }

        private void FixedUpdate()
        {
            transform.localPosition = lockedPosition;
            if (grabbable == null || !grabbable.IsCurrInHand)
            {
                transform.localRotation = lockedRotation;
            }
            if (body != null && !body.isKinematic)
            {
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
        }
    }
}
