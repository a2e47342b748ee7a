using UnityEngine;

namespace LanlaLin
{
    // Keeps an extra eye camera (a RemoteEye slice camera) on the current HMD pose: each frame the
    // headset's pose relative to the head origin is applied relative to this camera's parent, the
    // slice view's root.
    public class SteamVRPoseUpdateEnforcer : MonoBehaviour
    {
        private void LateUpdate()
        {
            LanlaLinStorage storage = LanlaLinStorage.no_instantiate_instance;
            if (storage == null || transform.parent == null)
            {
                return;
            }
            MasterHMDAndInputController hmd = storage.MasterHMDAndInputController;
            MimicTransform.Mimic(hmd.CameraTransform, hmd.HeadOrigin, transform, transform.parent);
        }
    }
}
