using UnityEngine;

namespace LanlaLin
{
    // The base of grabbables that the hand moves only along one axis of a joint: the GrabbableItem on the same
    // object tells it when the hand takes it, moves and lets go, and it turns that into joint motion.
    [RequireComponent(typeof(GrabbableItem))]
    public abstract class IndirectGrabbableController : MonoBehaviour
    {
        public enum AxisTypes
        {
            X,
            Y,
            Z
        }

        [SerializeField]
        private AxisTypes axis;

        public AxisTypes Axis { get { return axis; } }

        protected Vector3 AxisVector
        {
            get { return axis == AxisTypes.X ? Vector3.right : axis == AxisTypes.Y ? Vector3.up : Vector3.forward; }
        }

        // The hand's position in the space the joint moves in (the parent's).
        protected Vector3 HandPoint(InteractionHandController hand)
        {
            Vector3 world = hand.transform.position;
            return transform.parent != null ? transform.parent.InverseTransformPoint(world) : world;
        }

        internal abstract void HandGrabbed(InteractionHandController hand);

        internal abstract void HandMoved(InteractionHandController hand);

        internal abstract void HandReleased();
    }
}
