using UnityEngine;

namespace LanlaLin.Computer
{
    // The PC's power supply. Frying it cuts the power; while fried the computer cannot turn on.
    public class PSUDevice : MonoBehaviour
    {
        public bool IsFried { get; private set; }

        public void Fry()
        {
            IsFried = true;
            GetComponentInParent<ComputerController>().TurnOff();
        }

        public void Unfry()
        {
            IsFried = false;
        }
    }
}
