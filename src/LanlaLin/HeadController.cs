using UnityEngine;

namespace LanlaLin
{
    // The player's head body under the HMD camera. It carries the head's WorldItem and takes off
    // what is worn on the head.
    public class HeadController : MonoBehaviour
    {
        [SerializeField]
        private WorldItem worldItem;

        public WorldItem WorldItem
        {
            get
            {
                if (worldItem == null)
                {
                    worldItem = GetComponent<WorldItem>();
                }
                return worldItem;
            }
        }

        // Detaches everything worn on the head (glasses, hat and a pet), e.g. before a scene change.
        public void Cleanup()
        {
            HeadDecoManager decoManager = GetComponent<HeadDecoManager>();
            if (decoManager != null)
            {
                decoManager.CleanUp(false, true);
            }
        }
    }
}
