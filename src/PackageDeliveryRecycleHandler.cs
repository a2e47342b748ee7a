/*
 * Handles an item the recycler wants to destroy by sending it through the package delivery
 * teleport system. An optional cleanup sound plays at the item, but only for important items. An
 * optional particle effect is moved to the item and played. The teleport system is looked up once
 * through the unique object manager and cached, then it runs a delivery coroutine to a spawn
 * location chosen by the recycling manager.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class PackageDeliveryRecycleHandler : RecycleHandler {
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

		// The coroutine is started on the teleport system's own component, so it runs under that
		// object's lifetime rather than this handler's.
		packageDeliveryTeleportSystem.StartCoroutine(packageDeliveryTeleportSystem.DeliverItemViaRecycler(item.PickupableItem.gameObject, spawnLocation, manager));
	}

	public override void HandleItemWasSpawnedByRecycler(GameObject spawnedPrefab, bool spawnedIntoInactiveScene) {
		base.HandleItemWasSpawnedByRecycler(spawnedPrefab, spawnedIntoInactiveScene);
	}

}
