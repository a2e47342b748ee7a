/*
 * On every teleport, drops the item from any hand holding it. The item stays grabbable only if the
 * zone the player is now in matches one of teleportZoneDatas. The check reads CurrentZone from the
 * controller rather than the destination passed by the event.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Teleportation;

public class DisableGrabbableIfPlayerNotInZones : MonoBehaviour {

    [SerializeField]
    private GrabbableItem grabbable;
    [SerializeField]
    private UniqueObjectData[] teleportZoneDatas;

    private void OnEnable()
    {
        GlobalStorage.Instance.TeleportationController.OnTeleport += OnTeleport;
    }

    private void OnDisable()
    {
        if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null)
        {
            GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= OnTeleport;
        }
    }

    void OnTeleport(TeleportZone to, TeleportZone from)
    {
        if (grabbable.IsCurrInHand)
        {
            grabbable.CurrInteractableHand.TryRelease();
        }

        // Disables the item first and re-enables it on the first match. With an empty array, the
        // item stays disabled after any teleport.
        grabbable.enabled = false;
        if (!grabbable.enabled)
        {
            for (int i = 0; i < teleportZoneDatas.Length; i++)
            {
                // The same null checks apply here, so if the storage or its controller is gone the
                // item stays disabled.
                if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null && GlobalStorage.no_instantiate_instance.TeleportationController.CurrentZone.UniqueObjectData == teleportZoneDatas[i])
                {
                    grabbable.enabled = true;
                    break;
                }
            }
        }
    }
}
