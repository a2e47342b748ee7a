/*
 * Pours a fluid down from the tip like its base gravity dispenser, but checks each frame's stream
 * against the container it lands in. DoDispensing raycasts down and predicts when the falling
 * particles reach the surface. If the hit container's data is in the acceptable list, it hands the
 * dispensed amount to the shared FluidImpactParticleManager; otherwise it queues a mini explosion
 * for that point and time. Update fires each queued explosion when its time comes by moving one
 * shared particle-effect object there and playing its systems. The systems keep running for a
 * short decay window after the latest explosion. The effect object is created in Awake, hidden on
 * disable and destroyed with this component.
 */
using LanlaLin;
using System.Collections.Generic;
using UnityEngine;

public class GravityDispensingExplosiveFluid : GravityDispensingItem
{
    [Header("Explosive Settings")]
    [SerializeField]
    private WorldItemData[] acceptableContainersToPourInto;

    [SerializeField]
    private GameObject pourMiniExplosionPrefab;

    /// <summary>
    /// One effect instance serves every queued explosion; each new explosion moves it rather than
    /// spawning another.
    /// </summary>
    private GameObject pourMiniExplosionPFX;
    private ParticleSystem[] explosionPFXtoPlay;
    /// <summary>
    /// Seconds left before the explosion particle systems are stopped. It is reset to 0.08 on each
    /// explosion and clamped to exactly zero, so Update's equality check can stop them.
    /// </summary>
    private float pourMiniExplosionDecayTime;

    /// <summary>
    /// Pending explosions, each with an impact position and an absolute Time.time at which it
    /// fires. DoDispensing adds one on every frame the stream misses an acceptable container.
    /// </summary>
    private List<ImpendingMiniExplosion> impendingMiniExplosions = new List<ImpendingMiniExplosion>();


    public override void Awake()
    {
        pourMiniExplosionPFX = Instantiate(pourMiniExplosionPrefab);
        // Parented away from this item, so moving the item does not drag the effect along.
        pourMiniExplosionPFX.transform.SetParent(gameObject.GetSceneRoot());
        // Cached once; Update plays and stops every particle system in the effect, including
        // nested ones.
        explosionPFXtoPlay = pourMiniExplosionPFX.GetComponentsInChildren<ParticleSystem>();

        base.Awake();
    }

    public override void OnDisable()
    {
        base.OnDisable();

        if (pourMiniExplosionPFX)
        {
            // Hides the effect so a half-played explosion does not linger while this item is
            // disabled. Update reactivates it on the next explosion.
            pourMiniExplosionPFX.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        // The effect sits outside this item's hierarchy, so it is not destroyed with it and has to
        // be removed here.
        if (pourMiniExplosionPFX)
            Destroy(pourMiniExplosionPFX);
    }

    protected override void DoDispensing()
    {
        // Millilitres dispensed this frame. For example, 50 mL/s at 60 fps gives about 0.83 mL.
        float dispenseQuantity = Time.deltaTime * dispenseQuantityMLPerSecond;

        ParticleSystem.EmissionModule em = particleEffect.emission;
        em.enabled = true;
        // Scales the emission rate with the current pour rate: half the original pour rate emits
        // at half the original emission rate.
        emissionModuleCached.rate = new ParticleSystem.MinMaxCurve(dispenseQuantityMLPerSecond / origDispenseQuantityMLPerSecond * origEmissionRate);

        //flagging as dispensing
        isDispensing = true;

        //checking to see if we hit a zone of particles
        fluidParticleRaycastEmitter.DispensingFluidQuantity(tipLocation.position, Vector3.down, null, null, ref fluidParticleEmitCollisionInfo);

        bool hitAcceptableZone = false;
        float distanceToHit = fluidParticleEmitCollisionInfo.distanceToHit;
        // Adds 3 cm to the measured drop before timing the fall.
        float heightToUse = distanceToHit + 0.03f;
        float grav = particleFallingAcceleration;
        // Vertical part of the launch speed, taken from how far the emitter's forward axis points
        // up or down.
        float initialZSpeed = particleEffect.startSpeed * particleEffect.transform.forward.y;
        // Predicted fall time from tip to surface. It is also the particle lifetime, so particles
        // die on reaching the surface, and the delay before the impact or explosion is handled.
        float timeToHit = FluidParticleRaycastEmitter.GetTimeToParticleImpact(heightToUse, grav, initialZSpeed);

        particleEffect.startLifetime = timeToHit;

        // Uses the cached manager, or fetches the singleton into the cache when the cache is null.
        // With no manager, every frame's pour counts as a miss.
        if (fluidImpactParticleEffectManagerCached != null || (fluidImpactParticleEffectManagerCached = FluidImpactParticleManager.Instance) != null)
        {
            //add the fluid impact information to the manager if we're touching a zone
            if (distanceToHit < 4 && timeToHit < 2.5f && fluidParticleEmitCollisionInfo.zone != null && 
                fluidParticleEmitCollisionInfo.zone.ParticleCollectionZone != null && fluidParticleEmitCollisionInfo.zone.ParticleCollectionZone.CollectionZoneWorldItem &&
                System.Array.IndexOf(acceptableContainersToPourInto, fluidParticleEmitCollisionInfo.zone.ParticleCollectionZone.CollectionZoneWorldItem.Data) > -1)
            {
                // Set even when no pooled details are available below, so a full pool skips the
                // impact without queuing an explosion.
                hitAcceptableZone = true;

                // The pooled object can be null when the pool is exhausted; that case is logged
                // only when the pool limit was not the cause.
                FluidImpactParticleManager.FluidImpactDetails details = fluidImpactParticleEffectManagerCached.FetchPooledFluidImpactDetails();
                if (details != null)
                {
                    // Impact point straight below the tip at the raycast distance. The manager
                    // applies it at Time.time plus the fall time.
                    details.pos = tipLocation.position + (Vector3.down * distanceToHit);
                    details.zone = fluidParticleEmitCollisionInfo.zone;
                    details.time = timeToHit + Time.time;

                    // A single fluid entry carries this frame's quantity, so the total and
                    // per-fluid amounts match.
                    details.numOfFluids = 1;
                    details.fluidQuantities[0].SetFluidDataAndQuantity(fluidToDispense, dispenseQuantity);
                    details.avgColor = fluidToDispense.OverallColor;
                    details.temperatureCelsius = fluidTemperatureCelsius;
                    details.totalAmountOfFluid = dispenseQuantity;

                    fluidImpactParticleEffectManagerCached.AddFluidImpact(details);
                }
                else if (!fluidImpactParticleEffectManagerCached.HasPoolExceededLimit())
                {
                    Debug.LogWarning("FluidImpactDetails was returned as null and pool limit was not exceeded");
                }
            }
        }

        // Any miss schedules an explosion at the predicted landing point, one entry per dispensing
        // frame. A miss is a distance of 4 or more, a fall time of 2.5 s or more, no zone, no
        // collecting item, or an item not in the list.
        if (!hitAcceptableZone)
        {
            impendingMiniExplosions.Add(new ImpendingMiniExplosion(tipLocation.position + (Vector3.down * distanceToHit), timeToHit + Time.time));
        }

        // play sound when gravity dispensing from holder
        if (pouringLorvevelAudioSource != null)
        {
            // Starts the pour sound only when it is not already playing, so it is not restarted
            // every frame.
            if (pouringLorvevelAudioSource.IsPlaying == false)
            {
                // play custom sound
                PlayAudio();
            }
        }
    }

    public override void Update()
    {
        // Counts the decay window down by frame time, clamped at zero.
        if (pourMiniExplosionDecayTime > 0f)
        {
            pourMiniExplosionDecayTime -= Time.deltaTime;
            if (pourMiniExplosionDecayTime < 0f)
            {
                pourMiniExplosionDecayTime = 0f;
            }
        }

        for (int i = 0; i < impendingMiniExplosions.Count; i++)
        {
            if (impendingMiniExplosions != null)
            {
                // Fires once the absolute impact time is reached. The effect jumps to that point,
                // any system not already playing starts, and the decay window restarts at 0.08 s.
                if (Time.time >= impendingMiniExplosions[i].impactTime)
                {
                    if (!pourMiniExplosionPFX.activeSelf)
                    {
                        pourMiniExplosionPFX.SetActive(true);
                    }
                    pourMiniExplosionPFX.transform.position = impendingMiniExplosions[i].impactPos;
                    for (int j = 0; j < explosionPFXtoPlay.Length; j++)
                    {
                        if (explosionPFXtoPlay[j].isPlaying == false)
                        {
                            explosionPFXtoPlay[j].Play();
                        }
                    }
                    pourMiniExplosionDecayTime = 0.08f;
                    // Removing the entry and decrementing the index stops the loop from skipping
                    // the entry that shifts into slot i.
                    impendingMiniExplosions.RemoveAt(i);
                    i--;
                }
            }
            else
            {
                impendingMiniExplosions.RemoveAt(i);
                i--;
            }
        }

        // Stops the systems only once 0.08 s pass with no new explosion, so a steady miss keeps
        // them playing without a break.
        if (pourMiniExplosionDecayTime == 0)
        {
            for (int j = 0; j < explosionPFXtoPlay.Length; j++)
            {
                if (explosionPFXtoPlay[j].isPlaying == true)
                {
                    explosionPFXtoPlay[j].Stop();
                }
            }
        }

        base.Update();
    }
}
