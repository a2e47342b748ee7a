/*
 * Plays up to two particle systems and the next clip of a sequence when the mouth consumes listed
 * WorldItemData. Solid food triggers the effect at once. Fluid counts units until
 * numFluidUnitsToActivate is reached. While an effect runs, consumption is ignored, and the busy
 * flag clears after the longer particle duration through TimeManager.Invoke. OnEffectActivated
 * subscribers are notified before the particles start.
 */
namespace LanlaLin
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;

	public class ItemConsumptionEffect : MonoBehaviour
	{
		[SerializeField]
		private MouthController mouthController;

		[SerializeField]
		private int numFluidUnitsToActivate = 1;

		[SerializeField]
		private WorldItemDataCollection worldItemDataCollection;

		private int currentNumFluidUnitsConsumed;
		private HashSet<WorldItemData> collectionHashSet;

		[SerializeField]
		private ParticleSystem particleEffect1;

		[SerializeField]
		private ParticleSystem particleEffect2;

		[SerializeField]
		private AudioClip[] customConsumptionAudioClip;

		private ElementSequence<AudioClip> customConsumptionAudioSequence;

		private bool isEffectInProgress;

		public event Action<ItemConsumptionEffect> OnEffectActivated;

		public virtual void Awake()
		{
			this.collectionHashSet = new HashSet<WorldItemData>(this.worldItemDataCollection.Collection);
			// Clips are taken in the order ElementSequence hands them out, one per effect.
			this.customConsumptionAudioSequence = new ElementSequence<AudioClip>(customConsumptionAudioClip);
		}

		private void OnEnable()
		{
			this.mouthController.OnWorldItemDataConsumed += this.ItemConsumed;
		}

		private void OnDisable()
		{
			this.mouthController.OnWorldItemDataConsumed -= this.ItemConsumed;
		}

		protected virtual void ItemConsumed(WorldItemData worldItemData, bool isFluid)
		{
			// While an effect is running, fluid units are not counted either, so the count only
			// grows between effects.
			if (!this.isEffectInProgress)
			{
				if (this.collectionHashSet.Contains(worldItemData))
				{
					if (!isFluid)
					{
						this.FoodConsumed(worldItemData);
					}
					else
					{
						this.FluidConsumed(worldItemData);
					}
				}
			}
		}

		protected virtual void FoodConsumed(WorldItemData worldItemData)
		{
			this.InitEffect();
		}

		protected virtual void FluidConsumed(WorldItemData worldItemData)
		{
			this.currentNumFluidUnitsConsumed += 1;
			// Example: with numFluidUnitsToActivate 3 the effect fires on the third unit and the
			// count resets to 0; a setting of 0 or 1 fires on every unit.
			if (this.currentNumFluidUnitsConsumed >= this.numFluidUnitsToActivate)
			{
				this.InitEffect();
				this.currentNumFluidUnitsConsumed = 0;
			}
		}

		protected virtual void InitEffect()
		{
			if (this.OnEffectActivated != null)
			{
				this.OnEffectActivated(this);
			}

			this.isEffectInProgress = true;
			// Busy time is the longer of the two particle durations, or 0 when neither system is
			// set.
			float time = 0f;
			if (this.particleEffect1 != null)
			{
				this.particleEffect1.Play();
				time = this.particleEffect1.duration;
			}

			if (this.particleEffect2 != null)
			{
				this.particleEffect2.Play();
				time = Mathf.Max(time, this.particleEffect2.duration);
			}

			// A sound is played only when at least one clip is configured.
			if (this.customConsumptionAudioClip.Length > 0)
			{
				this.mouthController.PlayOtherMouthSounds(customConsumptionAudioSequence.GetNext());
			}

			TimeManager.Invoke(this.EffectComplete, time);
		}

		private void EffectComplete()
		{
			this.isEffectInProgress = false;
		}
	}
}
