/*
 * Drives a faucet from one or more grabbable hinges. Each frame the hinge positions set the
 * dispenser's flow. Hinge activation and reset events keep a count of open handles, which plays
 * the handle sounds and, in single-direction mode, switches the dispenser on or off. In
 * dual-direction mode the computed flow switches it instead. An optional drain pours collected
 * fluid out of a container. Awake must run before Update, so that the dispenser's starting rate is
 * saved as the maximum before Update overwrites it.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class FaucetController : MonoBehaviour
{
    [SerializeField]
    private GrabbableHinge[] waterHinges;

    [SerializeField]
    private bool useFluidContainer = true;

    [SerializeField]
    private bool dualDirectional = false;

    [SerializeField]
    private GravityDispensingItem waterDispenser;

    [SerializeField]
    private AudioSourceHelper waterLorvevelAudioSource;

    [SerializeField]
    private AudioClip[] handleAudio;

    private ElementSequence<AudioClip> handleAudioSequence;

    [SerializeField]
    private AudioClip handlesShuttingOffSound;

    [SerializeField]
    private AudioSourceHelper fluidDrainingSoundSource;

    [SerializeField]
    private AudioClip fluidDrainingLoop;

    [SerializeField]
    private AudioClip fluidDrainingFinish;

    private bool wasPlayingDraingingSound = false;

    [SerializeField]
    private float drainSpeedMLperSecond = 100f;

    [SerializeField]
    private ParticleCollectionZone particleCollectionZone;

    [SerializeField]
    private FluidContainerController fluidContainer;

    [SerializeField]
    private Transform fluidDrainSpot;

    [SerializeField]
    private float waterRatioClamp = 0.05f;

    /// <summary>
    /// Flow ratio above which the running-water pitch starts rising; see Update.
    /// </summary>
    private float waterTurnOnThreshold = 0.9f;

    /// <summary>
    /// Open-handle count, kept between zero and the number of hinges by ChangeHingeCount.
    /// </summary>
    private int hingesActive = 0;

    private float maxWaterDispenseRate;

    private void OnEnable()
    {
        for (int i = 0; i < waterHinges.Length; i++)
        {
            waterHinges[i].OnHingeActivated += HingeActivated;
            waterHinges[i].OnHingeReset += HingeReset;
        }
    }

    private void OnDisable()
    {
        for (int i = 0; i < waterHinges.Length; i++)
        {
            waterHinges[i].OnHingeActivated -= HingeActivated;
            waterHinges[i].OnHingeReset -= HingeReset;
        }
    }

    private void Awake()
    {
        handleAudioSequence = new ElementSequence<AudioClip>(handleAudio);
        // Saved once, because Update rewrites this property every frame as a fraction of this
        // maximum.
        maxWaterDispenseRate = waterDispenser.DispenseQuantityMLPerSecond;

        // Without a container the collection zone and the container are switched off, and Update
        // skips the drain branch.
        if (!useFluidContainer)
        {
            particleCollectionZone.gameObject.SetActive(false);
            fluidContainer.enabled = false;
        }
    }

    private void HingeActivated(GrabbableHinge hinge)
    {
        ChangeHingeCount(hinge, 1);
    }

    private void HingeReset(GrabbableHinge hinge)
    {
        ChangeHingeCount(hinge, -1);
    }

    private void ChangeHingeCount(GrabbableHinge hinge, int amt)
    {
        hingesActive += amt;
        // The clamp keeps an extra reset from driving the count below zero, and an extra
        // activation from pushing it above the hinge count.
        hingesActive = Mathf.Clamp(hingesActive, 0, waterHinges.Length);

        if (!dualDirectional)
        {
            waterDispenser.enabled = hingesActive > 0;
        }

        // A handle sound plays on every activation and every reset, taking the next clip from the
        // sequence.
        if (handleAudio.Length > 0)
        {
            AudioManager.Instance.Play(handleAudioSequence.GetNext(), hinge.transform.position, 1f, 1f);
        }

        // The shut-off sound plays whenever a change leaves the count at zero, positioned at the
        // drain sound source.
        if (hingesActive == 0)
        {
            if (handlesShuttingOffSound != null)
            {
                AudioManager.Instance.Play(handlesShuttingOffSound, fluidDrainingSoundSource.transform.position);
            }
        }
    }

    private void Update()
    {
        // The ratio is the average over all hinges. In single-direction mode a hinge at 0
        // contributes fully, so two hinges at 0.2 and 1.0 give (0.8 + 0) / 2 = 0.4. In
        // dual-direction mode each hinge contributes its distance from the middle, so two hinges
        // at 0 give 0.5.
        float waterRatio = 0f;
        for (int i = 0; i < waterHinges.Length; i++)
        {
            if (dualDirectional)
            {
                waterRatio += (Mathf.Abs(waterHinges[i].NormalizedAxisValue - 0.5f)) / waterHinges.Length;
            }
            else
            {
                waterRatio += (1 - waterHinges[i].NormalizedAxisValue) / waterHinges.Length;
            }
        }

        // Small openings, up to waterRatioClamp (0.05 by default), count as fully closed.
        if (Mathf.Abs(waterRatio) <= waterRatioClamp)
        {
            waterRatio = 0f;
        }

        if (dualDirectional)
        {
            waterDispenser.enabled = waterRatio > 0f;
        }

        waterDispenser.DispenseQuantityMLPerSecond = waterRatio * maxWaterDispenseRate;

        // Pitch stays at 1 up to a ratio of 0.9 and rises above it; a ratio of 1.0 gives 1.1, and
        // the result is capped at 1.5.
        waterLorvevelAudioSource.Pitch = Mathf.Min(Mathf.Max(0f, waterRatio - (waterTurnOnThreshold)) + 1, 1.5f);

        if (useFluidContainer)
        {
            if (particleCollectionZone.GetTotalQuantity() > 0.01f)
            {
                // Drains a fixed amount per frame; for example, 100 mL/s at 60 frames per second
                // is about 1.67 mL per frame.
                fluidContainer.ManualPourLiquid(drainSpeedMLperSecond * Time.deltaTime, fluidDrainSpot.position);

                // The flag makes the loop start only once when draining begins, and the finish
                // clip play only once when draining stops.
                if (!wasPlayingDraingingSound)
                {
                    wasPlayingDraingingSound = true;
                    fluidDrainingSoundSource.Loop = true;
                    fluidDrainingSoundSource.Clip = fluidDrainingLoop;
                    fluidDrainingSoundSource.Play();
                }
            }
            else if (wasPlayingDraingingSound)
            {
                wasPlayingDraingingSound = false;
                fluidDrainingSoundSource.Loop = false;
                fluidDrainingSoundSource.Clip = fluidDrainingFinish;
                fluidDrainingSoundSource.Play();
            }
        }
    }
}
