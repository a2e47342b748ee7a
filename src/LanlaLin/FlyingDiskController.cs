using UnityEngine;

namespace LanlaLin
{
    // Flight for a thrown disc: it gets lift along its own up axis that grows with the square of its
    // speed across its face, so a flat, fast throw glides.
    public class FlyingDiskController : MonoBehaviour
    {
        [SerializeField]
        private float liftCoefficient = 0.02f;

        private Rigidbody body;

        private void Awake()
        {
            body = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            Vector3 planarVelocity = Vector3.ProjectOnPlane(body.velocity, transform.up);
            body.AddForce(transform.up * (liftCoefficient * planarVelocity.sqrMagnitude));
        }
    }
}
