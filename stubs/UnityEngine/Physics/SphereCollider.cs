// Stand-in for the engine's SphereCollider: a local sphere (center, radius) whose world bounds are computed for real.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        internal override Bounds WorldBounds()
        {
            Vector3 s = AbsoluteScale();
            float r = radius * Mathf.Max(s.x, Mathf.Max(s.y, s.z));
            return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
        }
    }
}
