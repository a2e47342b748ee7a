// Stand-in for the engine's Joint: keeps its connected body; with enableCollision off the joined bodies send no collision messages.
namespace UnityEngine
{
    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }

        public bool enableCollision { get; set; }
    }
}
