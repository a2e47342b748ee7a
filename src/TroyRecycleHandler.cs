/*
 * Sends an item the recycler would destroy to the package delivery teleport system, following the
 * same flow as the package delivery handler. A cleanup sound plays at the item only for important
 * items, and an optional particle effect plays at its position. The teleport system is looked up
 * on first use and cached, then runs a delivery coroutine to the spawn location the recycling
 * manager returns.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class TroyRecycleHandler : RecycleHandler {

	[SerializeField]
	private UniqueObjectData packageDeliverySystemUniqueObject;
	private PackageDeliveryTeleportSystem packageDeliveryTeleportSystem;

	public override void HandleRecyclerWantsToDestroyItem(LanlaLin.TrackedRecyclableItem item, LanlaLin.RecycleInfoStatusController info, LanlaLin.ItemRecyclingManager manager, bool isImportant) {

		if (this.soundToPlayOnCleanup != null && isImportant) {
			AudioManager.Instance.Play(this.soundToPlayOnCleanup, item.PickupableItem.transform.position, 1, 1f);
		}

		if (this.pfxToPlayOnCleanup != null) {
			this.pfxToPlayOnCleanup.transform.position = item.PickupableItem.transform.position;
			this.pfxToPlayOnCleanup.Play();
		}

		if (this.packageDeliveryTeleportSystem == null) {
			this.packageDeliveryTeleportSystem = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<PackageDeliveryTeleportSystem>(this.packageDeliverySystemUniqueObject);
		}

		RecycleSpawnLocation spawnLocation = manager.GetValidSpawnLocation(info);
		
		packageDeliveryTeleportSystem.StartCoroutine(packageDeliveryTeleportSystem.DeliverItemViaRecycler(item.PickupableItem.gameObject, spawnLocation, manager));

	}

	public override void HandleItemWasSpawnedByRecycler(GameObject spawnedPrefab, bool spawnedIntoInactiveScene) {
		base.HandleItemWasSpawnedByRecycler(spawnedPrefab, spawnedIntoInactiveScene);
	}


}
