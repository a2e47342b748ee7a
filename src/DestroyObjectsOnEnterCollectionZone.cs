/*
 * Handles each item added to the collection zone: an item with a SpacePetController is sent home,
 * one with a SpectatorCameraController makes the spectator logic find and set a new target, and
 * any other item's GameObject is destroyed.
 */
using UnityEngine;

using LanlaLin;

public class DestroyObjectsOnEnterCollectionZone : MonoBehaviour {
	[SerializeField] private ItemCollectionZone itemCollectionZone;
	
	
	//---------------
	// MonoBehaviour Functions
	
	private void OnEnable() {
		itemCollectionZone.OnItemsInCollectionAdded += ItemsInCollectionAdded;
	}
	
	private void OnDisable() {
		itemCollectionZone.OnItemsInCollectionAdded -= ItemsInCollectionAdded;
	}
	
	
	//---------------
	// Event Functions
	
	private void ItemsInCollectionAdded(ItemCollectionZone zone, PickupableItem item) {
		SpacePetController spacePetController = item.GetComponent<SpacePetController>();
		if (spacePetController != null) {
			spacePetController.GoHome();
		}
		else {
			SpectatorCameraController labObserver = item.GetComponent<SpectatorCameraController>();
			if (labObserver != null) {
				LanlaLinStorage.no_instantiate_instance.SpectatorInterfaceController.SpectatorModeLogic.FindAndSetTarget();
			}
			else {
				Destroy(item.gameObject);
			}
		}
	}
}
