/*
 * Carries a container's contents along when the player teleports while holding it. After each
 * teleport, if the container's grabbable is in hand, every collected pickupable that is not itself
 * held is mapped from the old zone's frame to the new one. Each such item is then reparented under
 * the new zone's transient scene root.
 */
using UnityEngine;

namespace LanlaLin.Teleportation
{
    public class TeleporterSafeContainer : MonoBehaviour
    {
        [SerializeField]
        private ItemCollectionZone collectionZone;

        [SerializeField]
        private GrabbableItem grabbable;

		private void OnEnable()
        {
            GlobalStorage.Instance.TeleportationController.OnTeleport += TeleportationController_OnTeleport;
        }

        private void OnDisable()
        {
            // Unsubscribes while disabled, so an inactive container moves nothing on teleport.
            GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= TeleportationController_OnTeleport;
        }

        private void TeleportationController_OnTeleport(TeleportZone to, TeleportZone from)
        {
            if (collectionZone != null && grabbable != null && grabbable.IsCurrInHand)
			{
                for (int i = 0; i < collectionZone.ItemsInCollection.Count; i++)
				{
					PickupableItem item = collectionZone.ItemsInCollection[i];
					if (item != null && !item.IsCurrInHand)
					{
						MimicTransform.Mimic(item.transform, from.transform, item.transform, to.transform);
						item.transform.SetParent(to.GetTransientSceneRoot(), true);
					}
				}
			}
		}
    }
}
