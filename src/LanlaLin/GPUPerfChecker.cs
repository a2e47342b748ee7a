using UnityEngine;

namespace LanlaLin
{
    // Decides at start whether the graphics card is a low-end one (its name contains one of the
    // listed models) and lets the subclass set up for it.
    public abstract class GPUPerfChecker : MonoBehaviour
    {
        // The minimum-spec cards for VR.
        [SerializeField]
        private string[] lowPerfGPUNames = { "GTX 970", "GTX 1060", "R9 290", "R9 390", "RX 470", "RX 480" };

        protected abstract void SetupBasedOnPerf(bool isLowPerf);

        private void Start()
        {
            string deviceName = (SystemInfo.graphicsDeviceName ?? string.Empty).ToUpperInvariant();
            bool isLowPerf = false;
            for (int i = 0; i < lowPerfGPUNames.Length; i++)
            {
                isLowPerf |= deviceName.Contains(lowPerfGPUNames[i].ToUpperInvariant());
            }
            SetupBasedOnPerf(isLowPerf);
        }
    }
}
