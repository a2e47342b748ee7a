// Stand-in for the engine's Collider: enabled and trigger flags, material, attached rigidbody and a world bounding box.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool enabledFlag = true;
        [NonSerialized] PhysicMaterial instanceMaterial;

        public bool enabled
        {
            get { return enabledFlag; }
            set { enabledFlag = value; }
        }

        public bool isTrigger { get; set; }

        public PhysicMaterial sharedMaterial { get; set; }

        // Like the engine, the first read gives this collider its own copy of the shared material.
        public PhysicMaterial material
        {
            get
            {
                if (instanceMaterial == null || sharedMaterial != instanceMaterial)
                {
                    instanceMaterial = sharedMaterial != null ? Instantiate(sharedMaterial) : new PhysicMaterial();
                    sharedMaterial = instanceMaterial;
                }
                return instanceMaterial;
            }
            set { sharedMaterial = instanceMaterial = value; }
        }

        // The Rigidbody on this object or the nearest parent.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        // The world axis-aligned box; empty when the collider is disabled or inactive, as in the engine.
        public Bounds bounds
        {
            get
            {
                if (!enabledFlag || isDestroyed || !gameObject.activeInHierarchy)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                return WorldBounds();
            }
        }

        internal virtual Bounds WorldBounds()
        {
            return new Bounds(transform.position, Vector3.zero);
        }

        // The world box around a local box, through the transform's position, rotation and scale.
        internal Bounds BoxBounds(Vector3 center, Vector3 size)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 e = size * 0.5f;
            Vector3 extents = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(m.MultiplyPoint3x4(center), extents * 2f);
        }

        internal Vector3 AbsoluteScale()
        {
            Vector3 s = transform.lossyScale;
            return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
        }
    }
}
