// Stand-in for the engine's Rigidbody: keeps its settings, takes forces and integrates velocity, gravity and drag each physics step; no solver.
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        const float SleepThreshold = 0.005f;
        const float SleepDelay = 0.4f;

        bool kinematic;
        [NonSerialized] Vector3 linearVelocity;
        [NonSerialized] Vector3 spin;
        [NonSerialized] Vector3 pendingAcceleration;
        [NonSerialized] Vector3 pendingVelocityChange;
        [NonSerialized] Vector3 pendingAngularAcceleration;
        [NonSerialized] Vector3 pendingAngularVelocityChange;
        [NonSerialized] Vector3? targetPosition;
        [NonSerialized] Quaternion? targetRotation;
        [NonSerialized] bool sleeping;
        [NonSerialized] float stillTime;

        public Vector3 velocity
        {
            get { return linearVelocity; }
            set { linearVelocity = value; WakeUp(); }
        }

        // In radians per second, as in the engine.
        public Vector3 angularVelocity
        {
            get { return spin; }
            set { spin = value; WakeUp(); }
        }

        public float mass { get; set; } = 1f;

        public float drag { get; set; }

        public float angularDrag { get; set; } = 0.05f;

        public bool useGravity { get; set; } = true;

        public bool isKinematic
        {
            get { return kinematic; }
            set
            {
                kinematic = value;
                WakeUp();
            }
        }

        public RigidbodyConstraints constraints { get; set; }

        /// <summary>
        /// Stored only: the step never reads it, while Unity smooths the transform between physics
        /// steps.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }

        /// <summary>
        /// Stored only: every body here uses the same bounds-overlap test, while Unity switches to
        /// continuous detection for the modes other than Discrete.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        public float maxAngularVelocity { get; set; } = 7f;

        public bool detectCollisions { get; set; } = true;

        // Relative to the transform's position and rotation.
        public Vector3 centerOfMass { get; set; }

        /// <summary>
        /// The center of mass defaults to the transform's origin here, whereas Unity computes it
        /// from the attached colliders until it is set.
        /// </summary>
        public Vector3 worldCenterOfMass
        {
            get { return transform.position + transform.rotation * centerOfMass; }
        }

        public Vector3 position
        {
            get { return transform.position; }
            set { transform.position = value; }
        }

        public Quaternion rotation
        {
            get { return transform.rotation; }
            set { transform.rotation = value; }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            Push(force, mode, false);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            Push(force, mode, false);
            Push(Vector3.Cross(position - worldCenterOfMass, force), mode, true);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Push(torque, mode, true);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Push(transform.rotation * torque, mode, true);
        }

        // Pushes away from the explosion (lowered by upwardsModifier), fading linearly to nothing at the radius.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier = 0f, ForceMode mode = ForceMode.Force)
        {
            Vector3 center = worldCenterOfMass;
            float distance = Vector3.Distance(center, explosionPosition);
            if (explosionRadius > 0f && distance > explosionRadius)
            {
                return;
            }
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            Vector3 away = (center - (explosionPosition - Vector3.up * upwardsModifier)).normalized;
            AddForce(away * (explosionForce * falloff), mode);
        }

        public void MovePosition(Vector3 position)
        {
            // The position is set at the start of the next physics step with no sweep and no
            // velocity given to the body, unlike Unity, where a kinematic body moved this way
            // pushes the bodies in its path.
            targetPosition = position;
        }

        public void MoveRotation(Quaternion rot)
        {
            targetRotation = rot;
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint)
        {
            return linearVelocity + Vector3.Cross(spin, worldPoint - worldCenterOfMass);
        }

        public void Sleep()
        {
            sleeping = true;
            linearVelocity = spin = Vector3.zero;
        }

        public void WakeUp()
        {
            sleeping = false;
            stillTime = 0f;
        }

        public bool IsSleeping()
        {
            return sleeping;
        }

        // Force and Acceleration act over the next step, Impulse and VelocityChange at once on it.
        // Torque uses an inertia equal to the mass, as there are no collider shapes to compute a tensor from.
        void Push(Vector3 amount, ForceMode mode, bool angular)
        {
            if (kinematic)
            {
                return;
            }
            Vector3 change = mode == ForceMode.Force || mode == ForceMode.Impulse ? amount / mass : amount;
            bool overTime = mode == ForceMode.Force || mode == ForceMode.Acceleration;
            if (angular && overTime)
            {
                pendingAngularAcceleration += change;
            }
            else if (angular)
            {
                pendingAngularVelocityChange += change;
            }
            else if (overTime)
            {
                pendingAcceleration += change;
            }
            else
            {
                pendingVelocityChange += change;
            }
            WakeUp();
        }

        internal void Step(float dt, Vector3 gravity)
        {
            if (targetPosition.HasValue)
            {
                transform.position = targetPosition.Value;
                targetPosition = null;
            }
            if (targetRotation.HasValue)
            {
                transform.rotation = targetRotation.Value;
                targetRotation = null;
            }
            Vector3 acceleration = pendingAcceleration + (useGravity ? gravity : Vector3.zero);
            Vector3 velocityChange = pendingVelocityChange;
            Vector3 angularAcceleration = pendingAngularAcceleration;
            Vector3 angularChange = pendingAngularVelocityChange;
            pendingAcceleration = pendingVelocityChange = pendingAngularAcceleration = pendingAngularVelocityChange = Vector3.zero;
            if (kinematic || sleeping)
            {
                return;
            }

            Quaternion rot = transform.rotation;
            int flags = (int)constraints;
            linearVelocity = Lock(linearVelocity + acceleration * dt + velocityChange, flags >> 1);
            spin = rot * Lock(Quaternion.Inverse(rot) * (spin + angularAcceleration * dt + angularChange), flags >> 4);
            linearVelocity *= 1f / (1f + drag * dt);
            spin = Vector3.ClampMagnitude(spin * (1f / (1f + angularDrag * dt)), maxAngularVelocity);

            if (spin != Vector3.zero)
            {
                Vector3 pivot = worldCenterOfMass;
                Quaternion turn = Quaternion.AngleAxis(spin.magnitude * dt * Mathf.Rad2Deg, spin.normalized);
                transform.rotation = turn * rot;
                transform.position = pivot + turn * (transform.position - pivot);
            }
            transform.position += linearVelocity * dt;

            // Like the engine, a body that stays nearly still with nothing pushing it falls asleep.
            bool still = 0.5f * (linearVelocity.sqrMagnitude + spin.sqrMagnitude) < SleepThreshold;
            bool pushed = acceleration != Vector3.zero || angularAcceleration != Vector3.zero;
            stillTime = still && !pushed ? stillTime + dt : 0f;
            if (stillTime >= SleepDelay)
            {
                Sleep();
            }
        }

        static Vector3 Lock(Vector3 v, int axes)
        {
            if ((axes & 1) != 0)
            {
                v.x = 0f;
            }
            if ((axes & 2) != 0)
            {
                v.y = 0f;
            }
            if ((axes & 4) != 0)
            {
                v.z = 0f;
            }
            return v;
        }
    }

    public enum ForceMode
    {
        Force = 0,
        Impulse = 1,
        VelocityChange = 2,
        Acceleration = 5
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2,
        FreezePositionY = 4,
        FreezePositionZ = 8,
        FreezePosition = 14,
        FreezeRotationX = 16,
        FreezeRotationY = 32,
        FreezeRotationZ = 64,
        FreezeRotation = 112,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None,
        Interpolate,
        Extrapolate
    }

    public enum CollisionDetectionMode
    {
        Discrete,
        Continuous,
        ContinuousDynamic,
        ContinuousSpeculative
    }
}
