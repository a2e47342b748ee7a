/*
 * Gives feedback when the recycling manager removes or spawns an item. On removal it plays an
 * optional sound and particle effect, records a DESTROYED world event for the item's data, and
 * then destroys the item's object. On spawn it plays the optional spawn sound and effect. The
 * particle systems are reused by moving them to the item's position and replaying them, and both
 * methods are virtual so subclasses can replace this behavior.
 */
using UnityEngine;
using LanlaLin.Audio;

namespace LanlaLin
{
	public class RecycleHandler : MonoBehaviour
	{
		[SerializeField]
		protected AudioClip soundToPlayOnCleanup;

		[SerializeField]
		protected ParticleSystem pfxToPlayOnCleanup;

		[SerializeField]
		private AudioClip soundToPlayOnSpawn;

		[SerializeField]
		private ParticleSystem pfxToPlayOnSpawn;

		public virtual void HandleRecyclerWantsToDestroyItem(TrackedRecyclableItem item, RecycleInfoStatusController info, ItemRecyclingManager manager, bool isImportant)
		{
			// Sound plays only for important cleanups, but the particle effect below plays for
			// every cleanup regardless of isImportant.
			if (soundToPlayOnCleanup != null && isImportant)
			{
				AudioManager.Instance.Play(soundToPlayOnCleanup, item.PickupableItem.transform.position, 1, 1);
			}

			if (pfxToPlayOnCleanup != null)
			{
				pfxToPlayOnCleanup.transform.position = item.PickupableItem.transform.position;
				pfxToPlayOnCleanup.Play();
			}

			// NOTE: the data needs to be saved under the destroyed item, the item may be spawned by the recycler under a different type with a different data blob
			WorldEventsManager.Instance.EventOccurredSingleItem(item.PickupableItem.InteractableItem.WorldItemData, "DESTROYED");

			Debug.Log("Item was cleaned up: " + item.PickupableItem.gameObject.name);
			Destroy(item.PickupableItem.gameObject);
		}

		public virtual void HandleItemWasSpawnedByRecycler(GameObject spawnedPrefab, bool spawnedIntoInactiveScene)
		{
			// Spawns into an inactive scene get no sound or particles; nothing else is done here
			// in either case.
			if (!spawnedIntoInactiveScene)
			{
				if (soundToPlayOnSpawn != null)
				{
					AudioManager.Instance.Play(soundToPlayOnSpawn, spawnedPrefab.transform.position, 1, 1);
				}

				if (pfxToPlayOnSpawn != null)
				{
					pfxToPlayOnSpawn.transform.position = spawnedPrefab.transform.position;
					pfxToPlayOnSpawn.Play();
				}
			}
		}
	}
}
