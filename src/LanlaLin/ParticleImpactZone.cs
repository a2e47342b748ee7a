using System;
using UnityEngine;

namespace LanlaLin
{
    // A surface (on a collider) that poured fluid lands on: it reports each batch that lands and passes it on to the
    // collection zone it feeds, if any (the one on this object unless one is set).
    public class ParticleImpactZone : MonoBehaviour
    {
        [SerializeField]
        private ParticleCollectionZone particleCollectionZone;

        public event Action<ParticleImpactZone, WorldItemData, float, Vector3> OnSpecificParticleAppliedUpdate;

        public ParticleCollectionZone ParticleCollectionZone { get { return particleCollectionZone; } }

        private void Awake()
        {
            if (particleCollectionZone == null)
            {
                particleCollectionZone = GetComponent<ParticleCollectionZone>();
            }
        }

        public void ApplyParticleImpact(WorldItemData fluid, float quantity, Vector3 position, float temperatureCelsius)
        {
            if (OnSpecificParticleAppliedUpdate != null)
            {
                OnSpecificParticleAppliedUpdate(this, fluid, quantity, position);
            }
            if (particleCollectionZone != null)
            {
                particleCollectionZone.ApplyParticleQuantity(fluid, quantity, temperatureCelsius);
            }
        }
    }
}
