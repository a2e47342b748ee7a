using UnityEngine;

namespace LanlaLin
{
	/// <summary>
	/// Place this marker somewhere in a scene along with a type which defines how it is used. On enable it registers itself with the recycling manager
	/// identified by its unique object data, and unregisters itself on disable.
	/// </summary>
	public class RemoteSceneRecyclingVolume : MonoBehaviour
	{
		public enum RecyclingVolumeTypes
		{
			CleanupZone,
			SafeZone
		}

		[SerializeField]
		private CompoundItemCollectionZone triggerVolume;

		[SerializeField]
		private RecyclingVolumeTypes volumeType;

		[SerializeField]
		private UniqueObjectData uniqueObjectOfDesiredRecyclingManager;

		private ItemRecyclingManager manager;

		public CompoundItemCollectionZone TriggerVolume
		{
			get
			{
				return triggerVolume;
			}
		}

		public RecyclingVolumeTypes VolumeType
		{
			get
			{
				return volumeType;
			}
		}

		#region UNITY_METHODS
		private void OnEnable()
		{
			// If no manager is found, the volume stays unregistered without any warning.
			this.manager = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<ItemRecyclingManager>(uniqueObjectOfDesiredRecyclingManager);

			if (this.manager != null)
			{
				this.manager.RegisterRemoteVolume(this);
			}
		}

		private void OnDisable()
		{
			// When the instance is null, the manager cached in OnEnable is used to unregister.
			if (UniqueObjectManager._instanceNoCreate != null)
			{
				this.manager = UniqueObjectManager._instanceNoCreate.GetComponentByUniqueObjectData<ItemRecyclingManager>(uniqueObjectOfDesiredRecyclingManager);
			}

			if (this.manager != null)
			{
				this.manager.UnregisterRemoteVolume(this);
			}
		}
		#endregion
	}
}
