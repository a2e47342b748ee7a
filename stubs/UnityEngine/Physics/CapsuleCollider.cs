// Stand-in for the engine's CapsuleCollider: a local capsule (center, radius, height, direction) whose world bounds are computed for real.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }

        public float radius { get; set; } = 0.5f;

        public float height { get; set; } = 2f;

        // The capsule's axis: 0 = X, 1 = Y, 2 = Z.
        public int direction { get; set; } = 1;

        internal override Bounds WorldBounds()
        {
            Vector3 s = AbsoluteScale();
            Vector3 axis = Vector3.zero;
            axis[direction] = 1f;
            float r = radius * Mathf.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            float half = Mathf.Max(0f, height * s[direction] * 0.5f - r);
            Vector3 along = transform.rotation * axis * half;
            Vector3 extents = new Vector3(Mathf.Abs(along.x), Mathf.Abs(along.y), Mathf.Abs(along.z)) + Vector3.one * r;
            return new Bounds(transform.TransformPoint(center), extents * 2f);
        }
    }
}
