using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Holds the fluid that is falling from pours, from a fixed pool of records, and applies each batch to
    // its ParticleImpactZone when it lands. One per scene; Instance is null without one.
    public class FluidImpactParticleManager : MonoBehaviour
    {
        public const int MAX_FLUIDS_PER_IMPACT = 8;

        public class FluidQuantity
        {
            public WorldItemData fluidData;
            public float quantity;

            public void SetFluidDataAndQuantity(WorldItemData data, float amount)
            {
                fluidData = data;
                quantity = amount;
            }
        }

        // One batch of falling fluid: where and when it lands and what it is.
        public class FluidImpactDetails
        {
            public Vector3 pos;
            public ParticleImpactZone zone;
            public float time;
            public int numOfFluids;
            public FluidQuantity[] fluidQuantities = new FluidQuantity[MAX_FLUIDS_PER_IMPACT];
            public Color avgColor;
            public float temperatureCelsius;
            public float totalAmountOfFluid;

            public FluidImpactDetails()
            {
                for (int i = 0; i < fluidQuantities.Length; i++)
                {
                    fluidQuantities[i] = new FluidQuantity();
                }
            }
        }

        [SerializeField]
        private int poolLimit = 1000;
        // Optional splash, moved to each landing and tinted with the fluid's colour.
        [SerializeField]
        private ParticleSystem splashEffect;

        private readonly Stack<FluidImpactDetails> pool = new Stack<FluidImpactDetails>();
        private readonly List<FluidImpactDetails> falling = new List<FluidImpactDetails>();
        private int numCreated;

        public static FluidImpactParticleManager Instance { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        // Null when every record of the pool is in use.
        public FluidImpactDetails FetchPooledFluidImpactDetails()
        {
            if (pool.Count > 0)
            {
                return pool.Pop();
            }
            if (numCreated < poolLimit)
            {
                numCreated++;
                return new FluidImpactDetails();
            }
            return null;
        }

        public bool HasPoolExceededLimit()
        {
            return numCreated >= poolLimit && pool.Count == 0;
        }

        public void AddFluidImpact(FluidImpactDetails details)
        {
            falling.Add(details);
        }

        private void Update()
        {
            for (int i = 0; i < falling.Count; i++)
            {
                FluidImpactDetails details = falling[i];
                if (Time.time < details.time)
                {
                    continue;
                }
                falling.RemoveAt(i);
                i--;
                Land(details);
                details.zone = null;
                details.numOfFluids = 0;
                pool.Push(details);
            }
        }

        private void Land(FluidImpactDetails details)
        {
            if (splashEffect != null)
            {
                splashEffect.transform.position = details.pos;
                splashEffect.startColor = details.avgColor;
                splashEffect.Emit(1);
            }
            // The zone may have gone while the fluid fell.
            if (details.zone == null)
            {
                return;
            }
            for (int i = 0; i < details.numOfFluids; i++)
            {
                FluidQuantity fluid = details.fluidQuantities[i];
                details.zone.ApplyParticleImpact(fluid.fluidData, fluid.quantity, details.pos, details.temperatureCelsius);
            }
        }
    }
}
