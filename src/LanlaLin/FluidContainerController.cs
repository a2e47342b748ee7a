/*
 * Tracks the mix as a volume in mL per WorldItemData plus a running total, filled by
 * collection-zone events and drained by tilting, ManualPourLiquid or Empty. Every change to the
 * amounts goes through FluidCollected or Remove, and both end in UpdateVisuals, so fill height,
 * colour and renderer visibility follow the stored amounts. A tilt pour first raycasts for where
 * the stream lands, then hands a pooled batch holding the pre-pour mix to
 * FluidImpactParticleManager, and only then removes the volume.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Holds the fluid its ParticleCollectionZone collects, up to the container's volume, and shows it. Tipped
    // past the brim it pours out from pourPoint, and the pour lands where FluidImpactParticleManager takes it;
    // ManualPourLiquid drains fluid away and Empty drops all of it. Disabled, it neither collects nor pours.
    public class FluidContainerController : MonoBehaviour
    {
        /// <summary>
        /// Every pour is sent at this temperature, whatever fluids were collected.
        /// </summary>
        private const float ROOM_TEMPERATURE_CELSIUS = 20f;

        [SerializeField]
        private ParticleCollectionZone particleCollectionZone;
        // In mL.
        [SerializeField]
        private float totalContainerVolume = 500f;
        [SerializeField]
        private Transform pourPoint;
        [SerializeField]
        private float pourRateMLPerSecond = 200f;
        // The fluid's body, scaled on y with the fill, and its surface and side/bottom renderers.
        [SerializeField]
        private Transform fluidLevel;
        [SerializeField]
        private Renderer[] fluidRenderers = new Renderer[0];
        [SerializeField]
        private Renderer[] sideRenderers = new Renderer[0];
        [SerializeField]
        private Renderer[] bottomRenderers = new Renderer[0];
        [SerializeField]
        private bool showSides = true;
        [SerializeField]
        private bool showBottom = true;

        /// <summary>
        /// fluidOrder holds the same keys as fluids in the order they were first collected, so
        /// loops and pours run in a stable order; both are cleared together, and totalFluid is kept
        /// equal to the sum of the values.
        /// </summary>
        private readonly Dictionary<WorldItemData, float> fluids = new Dictionary<WorldItemData, float>();
        private readonly List<WorldItemData> fluidOrder = new List<WorldItemData>();
        private float totalFluid;
        /// <summary>
        /// Reused for each pour's raycast; pourCollisionInfo is overwritten by every call.
        /// </summary>
        private FluidParticleRaycastEmitter raycastEmitter = new FluidParticleRaycastEmitter();
        private FluidParticleRaycastEmitter.FluidParticleEmitCollisionInfo pourCollisionInfo;

        public float TotalContainerVolume { get { return totalContainerVolume; } }

        // 0 (empty) to 1 (full).
        public float FluidFullPercent { get { return totalFluid / totalContainerVolume; } }

        // The fluid there is most of; null when empty.
        public WorldItemData CurrMajorityFluidData
        {
            get
            {
                WorldItemData majority = null;
                for (int i = 0; i < fluidOrder.Count; i++)
                {
                    // Strict greater-than keeps the earliest-collected fluid on a tie, e.g. 200 mL
                    // water then 200 mL oil gives water.
                    if (majority == null || fluids[fluidOrder[i]] > fluids[majority])
                    {
                        majority = fluidOrder[i];
                    }
                }
                return majority;
            }
        }

        private void OnEnable()
        {
            if (particleCollectionZone != null)
            {
                // Unsubscribed in OnDisable, so a disabled container collects nothing.
                particleCollectionZone.OnParticleIsCollecting += FluidCollected;
            }
            UpdateVisuals();
        }

        private void OnDisable()
        {
            if (particleCollectionZone != null)
            {
                particleCollectionZone.OnParticleIsCollecting -= FluidCollected;
            }
        }

        private void Update()
        {
            // A fuller container spills at a smaller tilt: brim-full at any tilt, nearly empty only past 90 degrees.
            float spillAngle = 90f * (1f - FluidFullPercent);
            // Tilt runs from 0 when upright to 180 when upside down.
            float tilt = Vector3.Angle(transform.up, Vector3.up);
            if (totalFluid > 0f && tilt > spillAngle)
            {
                // Example: half full gives a spill angle of 45; at a tilt of 67.5 the excess of
                // 22.5 over 45 scales the default rate to 100 mL/s, and full rate comes 45 degrees
                // past the spill angle.
                float amount = Mathf.Min(totalFluid, pourRateMLPerSecond * Time.deltaTime * Mathf.Clamp01((tilt - spillAngle) / 45f));
                PourOut(amount, pourPoint != null ? pourPoint.position : transform.position);
            }
        }

        // Fluid leaves (e.g. down a drain) without landing anywhere; position is where it leaves.
        public void ManualPourLiquid(float ml, Vector3 position)
        {
            Remove(ml);
        }

        public void Empty()
        {
            Remove(totalFluid);
        }

        public void ShowSidesAndBottom(bool sides, bool bottom)
        {
            showSides = sides;
            showBottom = bottom;
            UpdateVisuals();
        }

        private void FluidCollected(ParticleCollectionZone zone, WorldItemData fluid, float amount)
        {
            // What doesn't fit overflows.
            amount = Mathf.Min(amount, totalContainerVolume - totalFluid);
            // The clamp comes first, so a full container gets amount 0 and returns here.
            if (fluid == null || amount <= 0f)
            {
                return;
            }
            if (!fluids.ContainsKey(fluid))
            {
                fluids[fluid] = 0f;
                fluidOrder.Add(fluid);
            }
            fluids[fluid] += amount;
            totalFluid += amount;
            UpdateVisuals();
        }

        // The pour carries the current mix to wherever it lands below position.
        private void PourOut(float ml, Vector3 position)
        {
            FluidImpactParticleManager manager = FluidImpactParticleManager.Instance;
            raycastEmitter.DispensingFluidQuantity(position, Vector3.down, transform, null, ref pourCollisionInfo);
            // The ray skips the container's own hierarchy, and a landing in its own collection
            // zone is not sent on, so it does not pour back into itself.
            if (manager != null && pourCollisionInfo.zone != null && pourCollisionInfo.zone.ParticleCollectionZone != particleCollectionZone)
            {
                FluidImpactParticleManager.FluidImpactDetails details = manager.FetchPooledFluidImpactDetails();
                if (details != null)
                {
                    // Taken before Remove, so each share reflects the mix before this pour; Update
                    // pours only while totalFluid is above zero. E.g. 300 mL water and 100 mL oil
                    // pouring 40 mL gives 0.1, sending 30 and 10.
                    float fraction = ml / totalFluid;
                    details.pos = position + Vector3.down * pourCollisionInfo.distanceToHit;
                    details.zone = pourCollisionInfo.zone;
                    // Landing time is that of a fall from rest over the hit distance.
                    details.time = Time.time + FluidParticleRaycastEmitter.GetTimeToParticleImpact(pourCollisionInfo.distanceToHit, -Physics.gravity.y, 0f);
                    // Only the first MAX_FLUIDS_PER_IMPACT fluids in collection order go into the
                    // batch.
                    details.numOfFluids = System.Math.Min(fluidOrder.Count, FluidImpactParticleManager.MAX_FLUIDS_PER_IMPACT);
                    for (int i = 0; i < details.numOfFluids; i++)
                    {
                        details.fluidQuantities[i].SetFluidDataAndQuantity(fluidOrder[i], fluids[fluidOrder[i]] * fraction);
                    }
                    details.avgColor = MixedColor();
                    details.temperatureCelsius = ROOM_TEMPERATURE_CELSIUS;
                    details.totalAmountOfFluid = ml;
                    manager.AddFluidImpact(details);
                }
            }
            // The volume leaves even when nothing was hit or the pool had no record.
            Remove(ml);
        }

        // Takes ml away from every fluid in proportion; once empty the zone is cleared too.
        private void Remove(float ml)
        {
            if (totalFluid <= 0f)
            {
                return;
            }
            // One keep factor for every fluid keeps the proportions: removing 100 mL from 300
            // water and 100 oil gives 0.75, leaving 225 and 75. Removing more than there is gives
            // 0.
            float keep = Mathf.Max(0f, totalFluid - ml) / totalFluid;
            for (int i = 0; i < fluidOrder.Count; i++)
            {
                fluids[fluidOrder[i]] *= keep;
            }
            totalFluid *= keep;
            // Below 0.001 mL counts as empty, which clears rounding leftovers and resets the
            // collection order.
            if (totalFluid <= 0.001f)
            {
                fluids.Clear();
                fluidOrder.Clear();
                totalFluid = 0f;
                if (particleCollectionZone != null)
                {
                    particleCollectionZone.Clear();
                }
            }
            UpdateVisuals();
        }

        private Color MixedColor()
        {
            Color color = Color.clear;
            for (int i = 0; i < fluidOrder.Count; i++)
            {
                // A volume-weighted average of each fluid's OverallColor; with no fluids it stays
                // Color.clear.
                color += fluidOrder[i].OverallColor * (fluids[fluidOrder[i]] / totalFluid);
            }
            return color;
        }

        private void UpdateVisuals()
        {
            bool hasFluid = totalFluid > 0f;
            if (fluidLevel != null)
            {
                Vector3 scale = fluidLevel.localScale;
                // E.g. 250 of 500 mL sets the y scale to 0.5.
                scale.y = FluidFullPercent;
                fluidLevel.localScale = scale;
            }
            for (int i = 0; i < fluidRenderers.Length; i++)
            {
                fluidRenderers[i].enabled = hasFluid;
                if (hasFluid)
                {
                    fluidRenderers[i].material.color = MixedColor();
                }
            }
            for (int i = 0; i < sideRenderers.Length; i++)
            {
                sideRenderers[i].enabled = hasFluid && showSides;
            }
            for (int i = 0; i < bottomRenderers.Length; i++)
            {
                bottomRenderers[i].enabled = hasFluid && showBottom;
            }
        }
    }
}
