/*
 * Two paths feed the same consumed event: trigger contacts with held edibles go through TakeBite,
 * and fluid units arrive through a handler subscribed to the drinking zone only while enabled. The
 * flag on OnWorldItemDataConsumed is true for fluid and false for food.
 */
using System;
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // The eating and drinking mouth on a head. A held edible item that enters the mouth's trigger
    // loses a bite; the last bite consumes it. Each swallowed unit of fluid from the drinking zone
    // counts as consumed fluid. Bite sounds come from the audio matrix.
    public class MouthController : MonoBehaviour
    {
        [SerializeField]
        private HeadController headController;
        [SerializeField]
        private ParticleCollectionZone drinkingCollectionZone;
        [SerializeField]
        private AudioSourceHelper mouthAudioSource;
        [SerializeField]
        private MouthInteractionAudioMatrix audioMatrix;

        public event Action<EdibleItem> OnBiteTaken;
        public event Action<WorldItemData, bool> OnWorldItemDataConsumed;

        public HeadController HeadController
        {
            get
            {
                // The lookup repeats on each access while no HeadController is found in the
                // parents.
                if (headController == null)
                {
                    headController = GetComponentInParent<HeadController>();
                }
                return headController;
            }
        }

        public void PlayOtherMouthSounds(AudioClip clip)
        {
            // With no source or no clip nothing plays, so a matrix lacking a clip for an item
            // stays silent.
            if (mouthAudioSource != null && clip != null)
            {
                mouthAudioSource.Play(clip);
            }
        }

        private void OnEnable()
        {
            if (drinkingCollectionZone != null)
            {
                // Paired with the removal in OnDisable, so a disabled mouth ignores fluid.
                drinkingCollectionZone.OnParticleQuantityUnitAdded += FluidUnitAdded;
            }
        }

        private void OnDisable()
        {
            if (drinkingCollectionZone != null)
            {
                drinkingCollectionZone.OnParticleQuantityUnitAdded -= FluidUnitAdded;
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            // A collider on a rigidbody is checked on the rigidbody's object only; a loose
            // collider searches itself and its parents.
            EdibleItem edible = other.attachedRigidbody != null ? other.attachedRigidbody.GetComponent<EdibleItem>() : other.GetComponentInParent<EdibleItem>();
            // Only enabled edibles held in a hand get bitten; a dropped item touching the mouth is
            // ignored.
            if (edible == null || !edible.enabled || edible.PickupableItem == null || !edible.PickupableItem.IsCurrInHand)
            {
                return;
            }

            // Read before the bite, which may destroy the item.
            WorldItem worldItem = edible.GetComponent<WorldItem>();
            WorldItemData data = worldItem != null ? worldItem.Data : null;
            EdibleItem.BiteResultType result = edible.TakeBite(this);
            // NoBite plays no sound and raises no event.
            if (result == EdibleItem.BiteResultType.NoBite)
            {
                return;
            }

            if (audioMatrix != null && data != null)
            {
                PlayOtherMouthSounds(audioMatrix.GetBiteAudioClip(data));
            }
            if (OnBiteTaken != null)
            {
                OnBiteTaken(edible);
            }
            // Needs WorldItem data, so an item without one raises only OnBiteTaken.
            if (result == EdibleItem.BiteResultType.ItemConsumed && data != null && OnWorldItemDataConsumed != null)
            {
                OnWorldItemDataConsumed(data, false);
            }
        }

        private void FluidUnitAdded(ParticleCollectionZone zone, WorldItemData fluid)
        {
            // The drinking clip starts only while the source is idle, so a stream of units doesn't
            // restart it every unit.
            if (audioMatrix != null && fluid != null && (mouthAudioSource == null || !mouthAudioSource.IsPlaying))
            {
                PlayOtherMouthSounds(audioMatrix.GetDrinkingAudioClip(fluid));
            }
            // Unlike the sound, this is raised even when fluid is null.
            if (OnWorldItemDataConsumed != null)
            {
                OnWorldItemDataConsumed(fluid, true);
            }
        }
    }
}
