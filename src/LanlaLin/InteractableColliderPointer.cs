using UnityEngine;

namespace LanlaLin
{
    // Put on a secondary collider so a hand touching it grabs the GrabbableItem it points at.
    public class InteractableColliderPointer : MonoBehaviour
    {
        [SerializeField]
        private GrabbableItem grabbableItem;

        public GrabbableItem GrabbableItem { get { return grabbableItem; } }

        public void SetGrabbableItem(GrabbableItem grabbableItem)
        {
            this.grabbableItem = grabbableItem;
        }
    }
}
