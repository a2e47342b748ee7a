/*
 * Listens to the AttachableItem found on this object in Awake: on attach it saves the Rigidbody's
 * settings, destroys it at once and nulls the reference; on detach it adds a new Rigidbody with
 * the saved settings. The null reference is the state both handlers share: attach does nothing
 * while it is null, detach does nothing while a body is present, so repeated events don't double
 * up. Subscriptions follow enable and disable, so attach or detach events while disabled are
 * missed.
 */
using System;
using UnityEngine;

namespace LanlaLin
{
    // Takes the object's Rigidbody away while its AttachableItem is attached, so its colliders move with the
    // body it is attached to, and puts an identical one back on detach. Each change is reported.
    public class RigidbodyRemover : MonoBehaviour
    {
        public event Action<RigidbodyRemover> OnRigidbodyWillBeRemoved;
        public event Action<RigidbodyRemover> OnRigidbodyAdded;
        public event Action<RigidbodyRemover> OnRigidbodyRemoved;

        private Rigidbody primaryRigidbody;
        private AttachableItem attachableItem;

        // The removed body's settings, given to the new one.
        private float mass;
        private float drag;
        private float angularDrag;
        private bool useGravity;
        private bool isKinematic;
        private RigidbodyInterpolation interpolation;
        private CollisionDetectionMode collisionDetectionMode;
        private RigidbodyConstraints constraints;

        // Null while removed.
        public Rigidbody PrimaryRigidbody { get { return primaryRigidbody; } }

        private void Awake()
        {
            primaryRigidbody = GetComponent<Rigidbody>();
            // Without an AttachableItem nothing is subscribed, so the remover never acts.
            attachableItem = GetComponent<AttachableItem>();
        }

        private void OnEnable()
        {
            if (attachableItem != null)
            {
                attachableItem.OnAttach += Attached;
                attachableItem.OnDetach += Detached;
            }
        }

        private void OnDisable()
        {
            if (attachableItem != null)
            {
                attachableItem.OnAttach -= Attached;
                attachableItem.OnDetach -= Detached;
            }
        }

        private void Attached(AttachableItem item, AttachablePoint point)
        {
            if (primaryRigidbody == null)
            {
                return;
            }
            // Raised while the body still exists, so listeners can read or let go of it before it
            // is destroyed.
            if (OnRigidbodyWillBeRemoved != null)
            {
                OnRigidbodyWillBeRemoved(this);
            }
            mass = primaryRigidbody.mass;
            drag = primaryRigidbody.drag;
            angularDrag = primaryRigidbody.angularDrag;
            useGravity = primaryRigidbody.useGravity;
            isKinematic = primaryRigidbody.isKinematic;
            interpolation = primaryRigidbody.interpolation;
            collisionDetectionMode = primaryRigidbody.collisionDetectionMode;
            constraints = primaryRigidbody.constraints;
            // DestroyImmediate removes it now rather than at frame end, so listeners of
            // OnRigidbodyRemoved, and the AddComponent on a later detach, find no Rigidbody on the
            // object.
            DestroyImmediate(primaryRigidbody);
            primaryRigidbody = null;
            if (OnRigidbodyRemoved != null)
            {
                OnRigidbodyRemoved(this);
            }
        }

        private void Detached(AttachableItem item, AttachablePoint point)
        {
            if (primaryRigidbody != null)
            {
                return;
            }
            // Velocity is not saved, so the new body starts at rest.
            primaryRigidbody = gameObject.AddComponent<Rigidbody>();
            primaryRigidbody.mass = mass;
            primaryRigidbody.drag = drag;
            primaryRigidbody.angularDrag = angularDrag;
            primaryRigidbody.useGravity = useGravity;
            primaryRigidbody.isKinematic = isKinematic;
            primaryRigidbody.interpolation = interpolation;
            primaryRigidbody.collisionDetectionMode = collisionDetectionMode;
            primaryRigidbody.constraints = constraints;
            if (OnRigidbodyAdded != null)
            {
                OnRigidbodyAdded(this);
            }
        }
    }
}
