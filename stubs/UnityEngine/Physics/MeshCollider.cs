// Stand-in for the engine's MeshCollider: keeps its mesh and convex flag; its world bounds are the mesh's bounds through the transform.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public bool convex { get; set; }

        // Without a mesh, a unit box.
        internal override Bounds WorldBounds()
        {
            return sharedMesh != null ? BoxBounds(sharedMesh.bounds.center, sharedMesh.bounds.size) : BoxBounds(Vector3.zero, Vector3.one);
        }
    }
}
