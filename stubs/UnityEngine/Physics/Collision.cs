// Stand-in for the engine's Collision: what a collision message tells about the other side and the contacts.
namespace UnityEngine
{
    public class Collision
    {
        internal Collider otherCollider;
        internal Rigidbody otherBody;
        internal Vector3 relative;
        internal ContactPoint[] contactPoints;

        public Collider collider
        {
            get { return otherCollider; }
        }

        public Rigidbody rigidbody
        {
            get { return otherBody; }
        }

        public GameObject gameObject
        {
            get { return otherBody != null ? otherBody.gameObject : otherCollider.gameObject; }
        }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        // The other side's velocity relative to this one.
        public Vector3 relativeVelocity
        {
            get { return relative; }
        }

        public ContactPoint[] contacts
        {
            get { return contactPoints; }
        }
    }
}
