using System;
using UnityEngine;

namespace LanlaLin
{
    // Collects the fluid that lands in it (ApplyParticleQuantity, from its ParticleImpactZone or directly) and reports
    // each batch, each whole unit collected and each clearing. Its container's FluidContainerController holds the
    // fluid itself and clears the zone once emptied.
    public class ParticleCollectionZone : MonoBehaviour
    {
        // The item the zone belongs to; the nearest WorldItem up from here unless one is set.
        [SerializeField]
        private WorldItem collectionZoneWorldItem;
        // The quantity (mL) that makes one unit for OnParticleQuantityUnitAdded: one swallow for a mouth.
        [SerializeField]
        private float quantityPerUnit = 10f;

        private float totalQuantity;
        private float quantityTowardsUnit;

        public event Action<ParticleCollectionZone, WorldItemData, float> OnParticleIsCollecting;
        public event Action<ParticleCollectionZone, WorldItemData> OnParticleQuantityUnitAdded;
        public event Action<ParticleCollectionZone> OnParticlesBeingRemoved;

        public WorldItem CollectionZoneWorldItem { get { return collectionZoneWorldItem; } }

        private void Awake()
        {
            if (collectionZoneWorldItem == null)
            {
                collectionZoneWorldItem = GetComponentInParent<WorldItem>();
            }
        }

        public float GetTotalQuantity()
        {
            return totalQuantity;
        }

        // The temperature is that of the fluid arriving; the zone does not keep it.
        public void ApplyParticleQuantity(WorldItemData fluid, float quantity, float temperatureCelsius)
        {
            totalQuantity += quantity;
            quantityTowardsUnit += quantity;
            if (OnParticleIsCollecting != null)
            {
                OnParticleIsCollecting(this, fluid, quantity);
            }
            // A listener may Clear the zone, which also ends this.
            while (quantityTowardsUnit >= quantityPerUnit)
            {
                quantityTowardsUnit -= quantityPerUnit;
                if (OnParticleQuantityUnitAdded != null)
                {
                    OnParticleQuantityUnitAdded(this, fluid);
                }
            }
        }

        public void Clear()
        {
            bool hadFluid = totalQuantity > 0f;
            totalQuantity = 0f;
            quantityTowardsUnit = 0f;
            if (hadFluid && OnParticlesBeingRemoved != null)
            {
                OnParticlesBeingRemoved(this);
            }
        }
    }
}
