/*
 * When an item leaves the collection zone, moves it under the level controller, but only if it was
 * a direct child of this object; other items keep their parent.
 */
using UnityEngine;

using LanlaLin;

public class UnpartentOnExitItemCollectionZone : MonoBehaviour {
	[SerializeField] private ItemCollectionZone itemCollectionZone;
	
	
	//---------------
	// MonoBehaviour Functions
	
	private void OnEnable() {
		itemCollectionZone.OnItemsInCollectionRemoved += Removed;
	}
	
	private void OnDisable() {
		itemCollectionZone.OnItemsInCollectionRemoved -= Removed;
	}
	
	
	//---------------
	// Event Functions
	
	private void Removed(ItemCollectionZone zone, PickupableItem item) {
		if (item.transform.parent == transform) {
			item.transform.parent = LanlaLinStorage.Instance.LevelController.transform;
		}
	}
}
