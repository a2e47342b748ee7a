// Stand-in for the engine's ConstantForce: adds its forces and torques to the object's Rigidbody every physics step.
namespace UnityEngine
{
    [RequireComponent(typeof(Rigidbody))]
    public class ConstantForce : Behaviour
    {
        public Vector3 force { get; set; }

        public Vector3 relativeForce { get; set; }

        public Vector3 torque { get; set; }

        public Vector3 relativeTorque { get; set; }

        internal void Apply()
        {
            Rigidbody body = GetComponent<Rigidbody>();
            if (body != null)
            {
                body.AddForce(force + transform.rotation * relativeForce);
                body.AddTorque(torque + transform.rotation * relativeTorque);
            }
        }
    }
}
