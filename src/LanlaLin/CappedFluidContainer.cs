using UnityEngine;

namespace LanlaLin
{
    // A fluid container with a cap: while the cap is on, its FluidContainerController is disabled, so the
    // fluid neither pours out nor comes in.
    public class CappedFluidContainer : MonoBehaviour
    {
        [SerializeField]
        private FluidContainerController fluidContainer;
        [SerializeField]
        private AttachablePoint capAttachPoint;

        private void OnEnable()
        {
            capAttachPoint.OnObjectWasAttached += CapChanged;
            capAttachPoint.OnObjectWasDetached += CapChanged;
            fluidContainer.enabled = !capAttachPoint.IsOccupied;
        }

        private void OnDisable()
        {
            capAttachPoint.OnObjectWasAttached -= CapChanged;
            capAttachPoint.OnObjectWasDetached -= CapChanged;
        }

        private void CapChanged(AttachablePoint point, AttachableItem cap)
        {
            fluidContainer.enabled = !capAttachPoint.IsOccupied;
        }

        // Something outside (e.g. the combinator) reshaped the container, so the fluid's sides and bottom
        // would no longer fit inside it; only its surface is shown.
        public void OutsideFactorModifiedShapeOfContainer()
        {
            fluidContainer.ShowSidesAndBottom(false, false);
        }
    }
}
