/*
 * Pours fluidToDispense from tipLocation each frame while it has a fluid and a positive rate, and
 * is tipped past pourAngle. The particle emission, the particle lifetime and the pouring sound
 * follow the pour. Each frame it casts straight down from the tip to find the landing distance and
 * zone, and turns the frame's millilitres into one pooled impact record.
 * FluidImpactParticleManager receives that record, stamped with the time the fluid should arrive.
 * Tilting back, a zero rate, clearing the fluid or disabling the component stops emission and
 * sound.
 */
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // Pours an endless stream of one fluid from its tip while enabled and tipped far enough (a bottle, a tap).
    // Each frame it finds where the stream lands and hands that frame's fluid to the FluidImpactParticleManager,
    // which applies it to the zone there when it arrives. Needs particleEffect.
    public class GravityDispensingItem : MonoBehaviour
    {
        [SerializeField]
        protected WorldItemData fluidToDispense;
        [SerializeField]
        protected float dispenseQuantityMLPerSecond = 50f;
        [SerializeField]
        protected float fluidTemperatureCelsius = 20f;
        [SerializeField]
        protected Transform tipLocation;
        [SerializeField]
        protected ParticleSystem particleEffect;
        [SerializeField]
        protected AudioSourceHelper pouringLorvevelAudioSource;
        // Pours while tipped at least this many degrees from upright; 0 pours whenever enabled (a tap).
        [SerializeField]
        private float pourAngle = 90f;

        /// <summary>
        /// Baseline for the emission rate scaling, taken in Awake, so changing
        /// DispenseQuantityMLPerSecond at runtime changes the particle rate in proportion.
        /// </summary>
        protected float origDispenseQuantityMLPerSecond;
        protected float origEmissionRate;
        protected bool isDispensing;
        protected ParticleSystem.EmissionModule emissionModuleCached;
        // Downward acceleration of the particles.
        protected float particleFallingAcceleration;
        protected FluidParticleRaycastEmitter fluidParticleRaycastEmitter;
        protected FluidParticleRaycastEmitter.FluidParticleEmitCollisionInfo fluidParticleEmitCollisionInfo;
        protected FluidImpactParticleManager fluidImpactParticleEffectManagerCached;

        public WorldItemData FluidToDispense { get { return fluidToDispense; } }

        public bool IsDispensing { get { return isDispensing; } }

        public float DispenseQuantityMLPerSecond
        {
            get { return dispenseQuantityMLPerSecond; }
            set { dispenseQuantityMLPerSecond = value; }
        }

        public void SetFluidToDispense(WorldItemData fluid)
        {
            fluidToDispense = fluid;
        }

        public virtual void Awake()
        {
            if (tipLocation == null)
            {
                // With no tip set, the stream starts at the object's own pivot.
                tipLocation = transform;
            }
            origDispenseQuantityMLPerSecond = dispenseQuantityMLPerSecond;
            fluidParticleRaycastEmitter = new FluidParticleRaycastEmitter();
            emissionModuleCached = particleEffect.emission;
            // The authored emission rate is kept as the rate that matches the authored pour rate;
            // emission stays off until pouring starts.
            origEmissionRate = emissionModuleCached.rate.constant;
            emissionModuleCached.enabled = false;
            // Physics.gravity.y is negative, so with the default gravity and a modifier of 1 this
            // is about 9.81, a positive downward acceleration.
            particleFallingAcceleration = -Physics.gravity.y * particleEffect.gravityModifier;
        }

        public virtual void OnDisable()
        {
            StopDispensing();
        }

        public virtual void Update()
        {
            // At the default 90 degrees the item pours only once its up axis is at least
            // horizontal. At 0 the angle test always passes.
            if (fluidToDispense != null && dispenseQuantityMLPerSecond > 0f && Vector3.Angle(transform.up, Vector3.up) >= pourAngle)
            {
                DoDispensing();
            }
            else if (isDispensing)
            {
                StopDispensing();
            }
        }

        protected virtual void DoDispensing()
        {
            // The fluid for this frame, e.g. 50 ml/s over a 0.02 s frame is 1 ml.
            float dispenseQuantity = Time.deltaTime * dispenseQuantityMLPerSecond;

            // The emission module is a handle onto the particle system, so enabling it through
            // this local copy turns emission on.
            ParticleSystem.EmissionModule em = particleEffect.emission;
            em.enabled = true;
            // The particle rate follows the pour rate.
            emissionModuleCached.rate = new ParticleSystem.MinMaxCurve(dispenseQuantityMLPerSecond / origDispenseQuantityMLPerSecond * origEmissionRate);
            isDispensing = true;

            // Casts down from the tip and refills the reused collision info with the distance to
            // the hit and the zone there.
            fluidParticleRaycastEmitter.DispensingFluidQuantity(tipLocation.position, Vector3.down, transform, null, ref fluidParticleEmitCollisionInfo);
            float distanceToHit = fluidParticleEmitCollisionInfo.distanceToHit;
            // The particles live until just past the surface.
            float timeToHit = FluidParticleRaycastEmitter.GetTimeToParticleImpact(distanceToHit + 0.03f, particleFallingAcceleration, particleEffect.startSpeed * particleEffect.transform.forward.y);
            // Particles live about as long as the fall takes, so the visible stream ends where the
            // fluid lands.
            particleEffect.startLifetime = timeToHit;

            // Fluid is delivered only to a zone within 4 units and 2.5 s of falling. Otherwise the
            // particles still show but the fluid goes nowhere. The manager instance is looked up
            // once and then cached.
            if (distanceToHit < 4f && timeToHit < 2.5f && fluidParticleEmitCollisionInfo.zone != null &&
                (fluidImpactParticleEffectManagerCached != null || (fluidImpactParticleEffectManagerCached = FluidImpactParticleManager.Instance) != null))
            {
                FluidImpactParticleManager.FluidImpactDetails details = fluidImpactParticleEffectManagerCached.FetchPooledFluidImpactDetails();
                // With the pool used up, this frame's fluid is lost.
                if (details != null)
                {
                    // The impact sits straight below the tip and is due at the current time plus
                    // the fall time. It carries a single fluid entry holding this frame's
                    // quantity.
                    details.pos = tipLocation.position + (Vector3.down * distanceToHit);
                    details.zone = fluidParticleEmitCollisionInfo.zone;
                    details.time = timeToHit + Time.time;
                    details.numOfFluids = 1;
                    details.fluidQuantities[0].SetFluidDataAndQuantity(fluidToDispense, dispenseQuantity);
                    details.avgColor = fluidToDispense.OverallColor;
                    details.temperatureCelsius = fluidTemperatureCelsius;
                    details.totalAmountOfFluid = dispenseQuantity;
                    fluidImpactParticleEffectManagerCached.AddFluidImpact(details);
                }
            }

            // Sound starts only when it is not already playing, so it runs on across frames until
            // StopDispensing.
            if (pouringLorvevelAudioSource != null && !pouringLorvevelAudioSource.IsPlaying)
            {
                PlayAudio();
            }
        }

        protected void PlayAudio()
        {
            pouringLorvevelAudioSource.Play();
        }

        private void StopDispensing()
        {
            // StopDispensing also runs from OnDisable while the item is not pouring, which just
            // turns emission off and stops the sound if it plays.
            isDispensing = false;
            emissionModuleCached.enabled = false;
            if (pouringLorvevelAudioSource != null && pouringLorvevelAudioSource.IsPlaying)
            {
                pouringLorvevelAudioSource.Stop();
            }
        }
    }
}
