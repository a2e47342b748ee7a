using UnityEngine;
using LanlaLin.Teleportation;

namespace LanlaLin
{
    // Keeps this object with the player: on each teleport it keeps its pose relative to the zone
    // left, in the destination zone, and joins the destination's scene.
    public class FollowWhenPlayerTeleports : MonoBehaviour
    {
        private void OnEnable()
        {
            GlobalStorage.Instance.TeleportationController.OnTeleport += TeleportationController_OnTeleport;
        }

        private void OnDisable()
        {
            if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null)
            {
                GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= TeleportationController_OnTeleport;
            }
        }

        private void TeleportationController_OnTeleport(TeleportZone to, TeleportZone from)
        {
            // The first teleport of a session comes from no zone.
            if (from == null || to == null)
            {
                return;
            }
            MimicTransform.Mimic(transform, from.transform, transform, to.transform);
            transform.SetParent(to.GetTransientSceneRoot(), true);
        }
    }
}
