// Stand-in for the engine's NavMeshHit: the result of a NavMesh query.
namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }

        public bool hit { get; set; }
    }
}
