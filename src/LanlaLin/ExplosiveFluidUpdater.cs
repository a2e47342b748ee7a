using UnityEngine;

namespace LanlaLin
{
    // Sits on a container of explosive fluid and can defuse it.
    public class ExplosiveFluidUpdater : MonoBehaviour
    {
        // Stops every dispenser in the container for good and empties its fluid containers.
        public void MakeEmptyAndInert()
        {
            GravityDispensingItem[] dispensers = GetComponentsInChildren<GravityDispensingItem>(true);
            for (int i = 0; i < dispensers.Length; i++)
            {
                dispensers[i].SetFluidToDispense(null);
                dispensers[i].enabled = false;
            }
            FluidContainerController[] containers = GetComponentsInChildren<FluidContainerController>(true);
            for (int i = 0; i < containers.Length; i++)
            {
                containers[i].Empty();
            }
        }
    }
}
