using UnityEngine;

namespace LanlaLin
{
    // Marks a body that an ItemContainmentVolume may hold inside a capped container.
    public class ContainedItem : MonoBehaviour
    {
        [SerializeField]
        private float radius = 0.05f;

        // Where the body last sat fully inside, in the volume's local space; kept by the volume.
        [HideInInspector]
        public Vector3 lastGoodLocalPosition;

        private Rigidbody ownRigidbody;

        public float Radius { get { return radius; } }

        // Follows the RigidbodyRemover when there is one.
        public Rigidbody Rigidbody { get { return RigidbodyRemover != null ? RigidbodyRemover.PrimaryRigidbody : ownRigidbody; } }

        public RigidbodyRemover RigidbodyRemover { get; private set; }

        public PickupableItem PickupableItem { get; private set; }

        public EdibleItem EdibleItem { get; private set; }

        private void Awake()
        {
            ownRigidbody = GetComponent<Rigidbody>();
            RigidbodyRemover = GetComponent<RigidbodyRemover>();
            PickupableItem = GetComponent<PickupableItem>();
            EdibleItem = GetComponent<EdibleItem>();
        }
    }
}
