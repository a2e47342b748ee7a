/*
 * Plays up to two particle systems and an optional mouth sound when the mouth bites an edible item
 * whose WorldItem data passes a list filter. The filter mode chooses between only listed items,
 * all but listed items, or every item. While an effect runs, further bites are ignored; the busy
 * flag clears after the longer particle duration through TimeManager.Invoke. OnEffectActivated
 * subscribers are notified before the particles start.
 */
namespace LanlaLin
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class ItemBiteEffect : MonoBehaviour
	{
		[SerializeField]
		private MouthController mouthController;

		[SerializeField]
		private ListFilterType worldItemDataFilterType;

		[SerializeField]
		private WorldItemDataCollection worldItemDataCollection;

		private HashSet<WorldItemData> collectionHashSet;

		[SerializeField]
		private ParticleSystem particleEffect1;

		[SerializeField]
		private ParticleSystem particleEffect2;

		[SerializeField]
		private AudioClip customConsumptionAudioClip;

		[SerializeField]
		private bool setColorOfParticlesBasedOnWorldItemEaten;

		private bool isEffectInProgress;

		public event Action<ItemBiteEffect> OnEffectActivated;

		private enum ListFilterType
		{
			OnlyDoEffectForItemsOnList,
			DoEffectForEverythingExceptItemsOnList,
			DoEffectForEverythingIgnoringList
		}

		public virtual void Awake()
		{
			// The collection is copied into a HashSet once so each bite does a constant-time
			// lookup; duplicate entries collapse into one.
			this.collectionHashSet = new HashSet<WorldItemData>(this.worldItemDataCollection.Collection);
		}

		private void OnEnable()
		{
			this.mouthController.OnBiteTaken += this.BiteTaken;
		}

		private void OnDisable()
		{
			this.mouthController.OnBiteTaken -= this.BiteTaken;
		}

		protected virtual void BiteTaken(EdibleItem edibleItem)
		{
			// A bitten item with no WorldItem, or whose data is null, produces no effect under any
			// filter mode.
			WorldItemData worldItemData = null;
			WorldItem worldItem = edibleItem.GetComponent<WorldItem>();
			if (worldItem != null)
			{
				worldItemData = worldItem.Data;
			}

			if (worldItemData == null)
			{
				return;
			}

			bool doEffect = false;
			if (this.worldItemDataFilterType == ListFilterType.OnlyDoEffectForItemsOnList)
			{
				doEffect = this.collectionHashSet.Contains(worldItemData);
			}
			else if (this.worldItemDataFilterType == ListFilterType.DoEffectForEverythingExceptItemsOnList)
			{
				doEffect = !this.collectionHashSet.Contains(worldItemData);
			}
			else if (this.worldItemDataFilterType == ListFilterType.DoEffectForEverythingIgnoringList)
			{
				doEffect = true;
			}

			if (doEffect)
			{
				this.InitEffect(worldItemData);
			}
		}

		protected virtual void InitEffect(WorldItemData itemBitten)
		{
			// A bite during a running effect neither restarts it nor raises OnEffectActivated.
			if (this.isEffectInProgress)
			{
				return;
			}

			if (this.OnEffectActivated != null)
			{
				this.OnEffectActivated(this);
			}

			this.isEffectInProgress = true;
			// The busy time is the longer particle duration, for example 1.5 and 2 seconds give 2;
			// with no particle systems it is 0.
			float time = 0f;
			if (this.particleEffect1 != null)
			{
				if (this.setColorOfParticlesBasedOnWorldItemEaten)
				{
					// Tints the particles with the bitten item's overall color only when the
					// option is set.
					this.particleEffect1.startColor = itemBitten.OverallColor;
				}

				this.particleEffect1.Play();
				time = this.particleEffect1.duration;
			}

			if (this.particleEffect2 != null)
			{
				if (this.setColorOfParticlesBasedOnWorldItemEaten)
				{
					this.particleEffect2.startColor = itemBitten.OverallColor;
				}

				this.particleEffect2.Play();
				time = Mathf.Max(time, this.particleEffect2.duration);
			}

			if (this.customConsumptionAudioClip != null)
			{
				this.mouthController.PlayOtherMouthSounds(this.customConsumptionAudioClip);
			}

			TimeManager.Invoke(this.EffectComplete, time);
		}

		private void EffectComplete()
		{
			this.isEffectInProgress = false;
		}
	}
}
