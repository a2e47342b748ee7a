using UnityEngine;

namespace LanlaLin
{
    // The spectator camera anchors of one scene: its children, in order. It registers with the
    // spectator mode while enabled; lastUsedAnchorIndex lets a return to the scene resume the same anchor.
    public class SpectatorCameraAnchorProvider : MonoBehaviour
    {
        [HideInInspector]
        public int lastUsedAnchorIndex;

        private void OnEnable()
        {
            SpectatorInterfaceController spectatorInterface = LanlaLinStorage.Instance.SpectatorInterfaceController;
            if (spectatorInterface != null)
            {
                spectatorInterface.SpectatorModeLogic.RegisterAnchorProvider(this);
            }
        }

        private void OnDisable()
        {
            LanlaLinStorage storage = LanlaLinStorage.no_instantiate_instance;
            if (storage != null && storage.SpectatorInterfaceController != null)
            {
                storage.SpectatorInterfaceController.SpectatorModeLogic.UnregisterAnchorProvider(this);
            }
        }
    }
}
