/*
 * Drives the staged visuals of a planet that is shot out, grown, terraformed and later shrunk
 * away. Six nested stage objects each own part of the planet's look and expose Begin, End and
 * SetProgress. The controller maps one overall progress value in 0..1 onto them, so each stage
 * covers a sixth of the range. Creation and destruction run as coroutines guarded by the State
 * field, and terraforming runs in its own coroutine that eases toward the latest target. Awake
 * must build the stages before Start resets them, since the stages cache material instances and
 * original values.
 */
using System.Collections;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

/// <summary>
/// Manages the visuals for the planet maker in the microverse.
/// </summary>
public class MicroversePlanetMakerController : MonoBehaviour
{
    // Inner class for terraforming visual-related logic for the various stages.
    #region Terraforming Stages

    private abstract class TerraformingStage
    {
        /// <summary>
        /// Empty defaults let a stage override only the hooks it needs. The controller calls Begin
        /// once on entering a stage and SetProgress with 0..1 while inside it. On leaving, it calls
        /// SetProgress(1) and then End.
        /// </summary>
        public virtual void Begin() { }
        public virtual void End() { }
        public virtual void SetProgress(float progress) { }
    }

    /// <summary>
    /// Stage 0, covering overall progress 0 to about 0.167: glowing, distorted lava that cools as
    /// progress rises.
    /// </summary>
    private class MoltenTerraformingStage : TerraformingStage
    {
        private Renderer lava;
        private Material lavaMat;
        private RotateAtSpeed fanSpinner;
        private AudioSourceHelper fanAudio;
        private int emissionColorParam;
        private int distortStrengthParam;
        private float origLavaDistortStrength;
        private Color origLavaEmissionColor;

        public MoltenTerraformingStage(Renderer lava, RotateAtSpeed fanSpinner, AudioSourceHelper fanAudio)
        {
            this.lava = lava;
            this.lavaMat = lava.material;
            this.fanSpinner = fanSpinner;
            this.fanAudio = fanAudio;
            this.emissionColorParam = Shader.PropertyToID("_EmissionColor");
            this.distortStrengthParam = Shader.PropertyToID("_DistortStrength");
            // The starting shader values are read once so that SetProgress can scale from them on
            // every later pass, including after a reset.
            this.origLavaEmissionColor = lavaMat.GetColor(emissionColorParam);
            this.origLavaDistortStrength = lavaMat.GetFloat(distortStrengthParam);
        }

        public override void Begin()
        {
            lava.gameObject.SetActive(true);
            fanSpinner.enabled = true;
            fanAudio.Play();
        }

        public override void End()
        {
            // Zeroing both values leaves the lava fully cooled and dark. The lava object itself
            // stays active until the land stage ends.
            lavaMat.SetFloat(distortStrengthParam, 0);
            lavaMat.SetColor(emissionColorParam, Color.black);
            fanSpinner.enabled = false;
            fanAudio.Stop();
        }

        public override void SetProgress(float progress)
        {
            // Both values fade linearly to zero. At progress 0.25 the factor is 0.75, so
            // distortion and each color channel are three quarters of their originals; the
            // three-argument Color has alpha 1.
            float p = 1 - progress;
            lavaMat.SetFloat(distortStrengthParam, origLavaDistortStrength * p);
            lavaMat.SetColor(emissionColorParam, new Color(
                origLavaEmissionColor.r * p,
                origLavaEmissionColor.g * p,
                origLavaEmissionColor.b * p));
        }
    }

    /// <summary>
    /// Stage 1: water grows and fades in while a particle stream and its audio play.
    /// </summary>
    private class OceanTerraformingStage : TerraformingStage
    {
        private Renderer water;
        private ParticleSystem waterStream;
        private Material waterMat;
        private AudioSourceHelper waterStreamAudio;
        private float minOceanScale;
        private float maxOceanScale;
        private Material opaqueWaterMat;
        private Color origWaterColor;

        public OceanTerraformingStage(Renderer water, ParticleSystem waterStream, AudioSourceHelper waterStreamAudio, float minOceanScale, float maxOceanScale, Material opaqueWaterMat)
        {
            this.water = water;
            this.waterStream = waterStream;
            this.waterStreamAudio = waterStreamAudio;
            this.minOceanScale = minOceanScale;
            this.maxOceanScale = maxOceanScale;
            this.opaqueWaterMat = opaqueWaterMat;
            // This is the cached transparent instance. Begin puts it back because End swaps in
            // opaqueWaterMat, so after a reset the fading material is used again.
            this.waterMat = water.material;
            this.origWaterColor = waterMat.color;
        }

        public override void Begin()
        {
            water.gameObject.SetActive(true);
            water.material = waterMat;
            waterStream.Play();
            waterStreamAudio.Play();
        }

        public override void End()
        {
            // Once the stage is finished, the water switches to the opaque material, which does
            // not carry the faded alpha.
            water.material = opaqueWaterMat;
            waterStream.Stop();
            waterStreamAudio.Stop();
        }

        public override void SetProgress(float progress)
        {
            // With the defaults 0.95 and 1, progress 0.5 gives a scale of 0.975. Alpha follows the
            // SteepAcceleration curve of progress rather than rising linearly.
            water.transform.localScale = Vector3.one * Mathf.Lerp(minOceanScale, maxOceanScale, progress);
            waterMat.color = new Color(
                origWaterColor.r,
                origWaterColor.g,
                origWaterColor.b,
                origWaterColor.a * CommonCurves.SteepAcceleration.Evaluate(progress));
        }
    }

    /// <summary>
    /// Stage 2: terrain grows to full size, and the lava is hidden when the stage ends.
    /// </summary>
    private class LandTerraformingStage : TerraformingStage
    {
        private Renderer lava;
        private Renderer terrain;
        private float minLandScale;
        private float maxLandScale;

        public LandTerraformingStage(Renderer lava, Renderer terrain, float minLandScale, float maxLandScale)
        {
            this.lava = lava;
            this.terrain = terrain;
            this.minLandScale = minLandScale;
            this.maxLandScale = maxLandScale;
        }

        public override void Begin()
        {
            terrain.gameObject.SetActive(true);
            // Renderer.material gives the terrain's own material instance, the same one the plants
            // stage cached. This restarts the plants blend at 0 before the terrain first shows.
            terrain.material.SetFloat("_LerpFactor", 0);
        }

        public override void End()
        {
            // The lava stays visible through the ocean and land stages and is hidden only here.
            lava.gameObject.SetActive(false);
        }

        public override void SetProgress(float progress)
        {
            terrain.transform.localScale = Vector3.one * Mathf.Lerp(minLandScale, maxLandScale, progress);
        }
    }

    /// <summary>
    /// Stage 3: blends the terrain material through _LerpFactor while radiation rings and their
    /// audio play.
    /// </summary>
    private class PlantsTerraformingStage : TerraformingStage
    {
        private Material terrainMat;
        private ParticleSystem radiationRings;
        private AudioSourceHelper radiationAudio;
        private int lerpFactorParam;

        public PlantsTerraformingStage(Renderer terrain, ParticleSystem radiationRings, AudioSourceHelper radiationAudio)
        {
            this.terrainMat = terrain.material;
            this.radiationRings = radiationRings;
            this.radiationAudio = radiationAudio;
            this.lerpFactorParam = Shader.PropertyToID("_LerpFactor");
        }

        public override void Begin()
        {
            radiationRings.Play();
            radiationAudio.Play();
        }

        public override void End()
        {
            radiationRings.Stop();
            radiationAudio.Stop();
        }

        public override void SetProgress(float progress)
        {
            // Progress maps straight onto the shader blend factor, which ends at 1 when the stage
            // is left.
            terrainMat.SetFloat(lerpFactorParam, progress);
        }
    }

    /// <summary>
    /// Stage 4: the atmosphere shell scales up and fades in linearly.
    /// </summary>
    private class AtmosphereTerraformingStage : TerraformingStage
    {
        private Renderer atmosphere;
        private Material atmosphereMat;
        private float minAtmosphereScale;
        private float maxAtmosphereScale;
        private Color origAtmosphereColor;

        public AtmosphereTerraformingStage(Renderer atmosphere, float minAtmosphereScale, float maxAtmosphereScale)
        {
            this.atmosphere = atmosphere;
            this.atmosphereMat = atmosphere.material;
            this.origAtmosphereColor = atmosphereMat.color;
            this.minAtmosphereScale = minAtmosphereScale;
            this.maxAtmosphereScale = maxAtmosphereScale;
        }

        public override void Begin()
        {
            atmosphere.gameObject.SetActive(true);
        }

        public override void End()
        {
            // No change.
        }

        public override void SetProgress(float progress)
        {
            // Alpha is the original alpha times progress, so 0.5 gives half. Once the stage ends,
            // SetProgress(1) leaves the original color in place.
            atmosphere.transform.localScale = Vector3.one * Mathf.Lerp(minAtmosphereScale, maxAtmosphereScale, progress);
            atmosphereMat.color = new Color(
                origAtmosphereColor.r,
                origAtmosphereColor.g,
                origAtmosphereColor.b,
                origAtmosphereColor.a * progress);
        }
    }

    /// <summary>
    /// Stage 5, covering overall progress from about 0.833 to 1: the civilization object appears
    /// and grows, from 0.75 to 1 by default.
    /// </summary>
    private class CivilizationTerraformingStage : TerraformingStage
    {
        private Transform civilization;
        private float minCivilizationScale;
        private float maxCivilizationScale;

        public CivilizationTerraformingStage(Transform civilization, float minCivilizationScale, float maxCivilizationScale)
        {
            this.civilization = civilization;
            this.minCivilizationScale = minCivilizationScale;
            this.maxCivilizationScale = maxCivilizationScale;
        }

        public override void Begin()
        {
            civilization.gameObject.SetActive(true);
        }

        public override void End()
        {
            // No change.
        }

        public override void SetProgress(float progress)
        {
            civilization.localScale = Vector3.one * Mathf.Lerp(minCivilizationScale, maxCivilizationScale, progress);
        }
    }

    #endregion

    // States for the controller to be in.
    private enum State
    {
        /// <summary>
        /// Idle allows CreatePlanet and TerraformingPlanet allows DestroyPlanet. The other two
        /// values mark a running animation and block both calls.
        /// </summary>
        Idle, CreatingPlanet, TerraformingPlanet, DestroyingPlanet
    }

    [SerializeField]
    private Material opaqueWaterMaterial;
    [SerializeField]
    private Transform planet;
    [SerializeField]
    private MeshRenderer lava;
    [SerializeField]
    private MeshRenderer water;
    [SerializeField]
    private MeshRenderer terrain;
    [SerializeField]
    private MeshRenderer atmosphere;
    [SerializeField]
    private Transform civilization;
    [SerializeField]
    private float minOceanScale = 0.95f;
    [SerializeField]
    private float maxOceanScale = 1f;
    [SerializeField]
    private float minLandScale = 0.95f;
    [SerializeField]
    private float maxLandScale = 1f;
    [SerializeField]
    private float minAtmosphereScale = 0.95f;
    [SerializeField]
    private float maxAtmosphereScale = 1f;
    [SerializeField]
    private float minCivilizationScale = 0.75f;
    [SerializeField]
    private float maxCivilizationScale = 1f;
    [SerializeField]
    private ParticleSystem waterStream;
    [SerializeField]
    private ParticleSystem radiationRings;
    /// <summary>
    /// Sets the speed of the eased terraforming coroutine, whose time parameter advances by
    /// deltaTime times this value. A rate of 1 means about one second per change; a rate of 2 means
    /// about half a second.
    /// </summary>
    [SerializeField]
    private float terraformingScrubRate = 1;
    [SerializeField]
    private RotateAtSpeed fanSpinner;
    [SerializeField]
    private AudioSourceHelper waterStreamAudio;
    [SerializeField]
    private AudioSourceHelper radiationAudio;
    [SerializeField]
    private AudioSourceHelper fanAudio;
    [SerializeField]
    private AudioClip planetShrinkSound;
    [SerializeField]
    private Transform planetSpawnPoint;
    [SerializeField]
    private float planetShootDuration = 0.5f;
    [SerializeField]
    private float planetGrowDuration = 0.3f;
    /// <summary>
    /// Uniform scale of the planet while it travels as an orb, before it grows to scale 1.
    /// </summary>
    [SerializeField]
    private float planetOrbScale = 0.05f;

    private State state;

    private float speed;
    /// <summary>
    /// Overall progress in 0..1, shared between SetTerraformingProgress and its coroutine. NaN
    /// means a reset has happened and no stage has begun yet.
    /// </summary>
    private float terraformingProgress;
    private TerraformingStage[] terraformingStages;
    /// <summary>
    /// Only one terraforming coroutine runs at a time. This handle lets a new target or a reset
    /// stop the old one.
    /// </summary>
    private Coroutine terraformingCoroutine;
    private Vector3 planetFinalPos;

    private void Awake()
    {
        // The planet's scene position is where it lands after being shot out and where it leaves
        // from on destruction.
        planetFinalPos = planet.localPosition;

        // Order matters: a stage's index times one sixth is where it starts in overall progress.
        // The land stage also hides the lava that the molten stage showed.
        terraformingStages = new TerraformingStage[] {
            new MoltenTerraformingStage(lava, fanSpinner, fanAudio),
            new OceanTerraformingStage(water, waterStream, waterStreamAudio, minOceanScale, maxOceanScale, opaqueWaterMaterial),
            new LandTerraformingStage(lava, terrain, minLandScale, maxLandScale),
            new PlantsTerraformingStage(terrain, radiationRings, radiationAudio),
            new AtmosphereTerraformingStage(atmosphere, minAtmosphereScale, maxAtmosphereScale),
            new CivilizationTerraformingStage(civilization, minCivilizationScale, maxCivilizationScale)
        };
    }

    private void Start()
    {
        // Restores the starting look and hides the planet until CreatePlanet runs.
        ResetTerraformingProgress();
        planet.gameObject.SetActive(false);
    }

    /// <summary>
    /// Creates the in-game planet.
    /// </summary>
    /// <param name="initialTerraformingProgress">Initial terraforming progress</param>
    /// <returns>Coroutine to create the planet; null if the call was invalid.</returns>
    public Coroutine CreatePlanet(float initialTerraformingProgress)
    {
        // Only valid from Idle. A call during creation, terraforming or destruction returns null
        // and starts nothing.
        if (state != State.Idle)
            return null;

        return StartCoroutine(CreatePlanetAsync(initialTerraformingProgress));
    }

    private IEnumerator CreatePlanetAsync(float initialTerraformingProgress)
    {
        // The state is set before the first yield, so a second CreatePlanet in the same frame is
        // refused.
        state = State.CreatingPlanet;

        planet.gameObject.SetActive(true);
        planet.localScale = Vector3.one * planetOrbScale;

        // Terraforming starts at once in its own coroutine and runs alongside the flight and
        // growth.
        SetTerraformingProgress(initialTerraformingProgress);

        float progress = 0;

        while (progress < 1)
        {
            // LerpUnclamped lets the Overshoot curve carry the planet past its final position.
            // Progress rises after the yield, so the first frame shows the spawn point; with the
            // 0.5 default the flight takes about half a second.
            planet.localPosition = Vector3.LerpUnclamped(planetSpawnPoint.localPosition, planetFinalPos, CommonCurves.Overshoot.Evaluate(progress));
            yield return null;
            progress += Time.deltaTime / planetShootDuration;
        }

        // The last drawn position came from the frame before progress reached 1, so the end value
        // is set exactly here.
        planet.localPosition = planetFinalPos;

        progress = 0;

        while (progress < 1)
        {
            // Grows from planetOrbScale to 1 over planetGrowDuration, using the same overshooting
            // curve.
            planet.localScale = Vector3.one * Mathf.LerpUnclamped(planetOrbScale, 1, CommonCurves.Overshoot.Evaluate(progress));
            yield return null;
            progress += Time.deltaTime / planetGrowDuration;
        }

        planet.localScale = Vector3.one;

        // From here on, DestroyPlanet is accepted.
        state = State.TerraformingPlanet;

        yield break;
    }

    /// <summary>
    /// Destroys the in-game planet.
    /// </summary>
    /// <returns>Coroutine to destroy the planet; null if the call was invalid.</returns>
    public Coroutine DestroyPlanet()
    {
        // Only a fully created planet can be destroyed; any other state returns null.
        if (state != State.TerraformingPlanet)
            return null;

        return StartCoroutine(DestroyPlanetAsync());
    }

    private IEnumerator DestroyPlanetAsync()
    {
        state = State.DestroyingPlanet;

        float progress = 0;

        while (progress < 1)
        {
            // Reverses the growth by evaluating the curve at 1 - progress, so the planet starts at
            // full size and ends at orb scale.
            planet.localScale = Vector3.one * Mathf.LerpUnclamped(planetOrbScale, 1, CommonCurves.Overshoot.Evaluate(1 - progress));
            yield return null;
            progress += Time.deltaTime / planetGrowDuration;
        }

        planet.localScale = Vector3.one * planetOrbScale;

        // The shrink sound plays on the planet's transform once the planet is back to orb size.
        AudioManager.Instance.Play(planetShrinkSound, planet, 1, 1);

        progress = 0;

        while (progress < 1)
        {
            // Flies back from the final position to the spawn point, again reversing the creation
            // curve.
            planet.localPosition = Vector3.LerpUnclamped(planetSpawnPoint.localPosition, planetFinalPos, CommonCurves.Overshoot.Evaluate(1 - progress));
            yield return null;
            progress += Time.deltaTime / planetShootDuration;
        }

        planet.localPosition = planetSpawnPoint.localPosition;

        // Stages are reset before the planet is hidden, so the next CreatePlanet starts from the
        // molten look.
        ResetTerraformingProgress();
        planet.gameObject.SetActive(false);

        state = State.Idle;

        yield break;
    }

    /// <summary>
    /// Sets the terraforming progress.
    /// </summary>
    /// <param name="progress">Terraform progress, between 0 and 1.</param>
    public void SetTerraformingProgress(float progress)
    {
        // Out-of-range input is clamped: 1.3 becomes 1 and -0.2 becomes 0. After a reset,
        // terraformingProgress is NaN, so the comparison below is false and no second reset
        // happens.
        progress = Mathf.Clamp01(progress);

        // The stages only build up, so a lower target restarts from a fresh planet.
        if (progress < terraformingProgress)
            ResetTerraformingProgress();

        // A newer target replaces any easing still running. The new coroutine starts from wherever
        // the old one had reached.
        if (terraformingCoroutine != null)
            StopCoroutine(terraformingCoroutine);

        terraformingCoroutine = StartCoroutine(SetTerraformingProgressAsync(progress));
    }

    private IEnumerator SetTerraformingProgressAsync(float targetProgress)
    {
        float p = 0;

        int stageIndex = -1;
        // NaN means no stage has begun. Progress restarts at 0, and stageIndex -1 makes the first
        // pass call Begin on stage 0.
        if (float.IsNaN(terraformingProgress))
            terraformingProgress = 0;
        else
            stageIndex = (int)(terraformingProgress * terraformingStages.Length);

        float startingProgress = terraformingProgress;
        bool reachedTarget = false;
        while (!reachedTarget)
        {
            // The check uses p from before this pass. As a result, one extra pass after p reaches
            // 1 writes the exact target instead of a curve value.
            reachedTarget = p >= 1;
            terraformingProgress = reachedTarget ? targetProgress : Mathf.Lerp(startingProgress, targetProgress, CommonCurves.Deceleration.Evaluate(p));

            // At progress 1 this is 6, one past the last stage, which lets the last stage end
            // without another one beginning.
            int newStageIndex = (int)(terraformingProgress * terraformingStages.Length);

            if (newStageIndex != stageIndex)
            {
                // A stage being left is first driven to its finished look, then ended.
                if (stageIndex >= 0)
                {
                    terraformingStages[stageIndex].SetProgress(1);
                    terraformingStages[stageIndex].End();
                }

                if (newStageIndex < terraformingStages.Length)
                {
                    terraformingStages[newStageIndex].Begin();
                }
            }

            if (newStageIndex >= 0 && newStageIndex < terraformingStages.Length)
            {
                // Gives the fraction of the current stage's sixth. Progress 0.4 gives 2.4 - 2 =
                // 0.4 for the land stage, and an exact boundary such as 0.5 gives the new stage 0.
                float stageProgress = Mathf.Clamp01(terraformingProgress * terraformingStages.Length - newStageIndex);
                terraformingStages[newStageIndex].SetProgress(stageProgress);
            }

            stageIndex = newStageIndex;

            yield return null;
            // With a scrub rate of 1 at 60 frames per second, p reaches 1 after about 60 frames.
            p += Time.deltaTime * terraformingScrubRate;
        }

        yield break;
    }

    private void ResetTerraformingProgress()
    {
        // NaN tells SetTerraformingProgressAsync to start again from stage 0.
        terraformingProgress = float.NaN;

        if (terraformingCoroutine != null)
        {
            StopCoroutine(terraformingCoroutine);
            terraformingCoroutine = null;
        }

        // Shows the molten starting look and switches off everything the other stages turn on.
        // Lava material values are not restored here; the molten stage rewrites them from its
        // cached originals.
        lava.gameObject.SetActive(true);

        water.gameObject.SetActive(false);
        terrain.gameObject.SetActive(false);
        atmosphere.gameObject.SetActive(false);
        civilization.gameObject.SetActive(false);

        fanSpinner.enabled = false;

        waterStream.Stop();
        radiationRings.Stop();

        fanAudio.Stop();
        waterStreamAudio.Stop();
        radiationAudio.Stop();
    }

    public void ResetPlanetMaker()
    {
        // Stops creation, destruction and terraforming coroutines at once. It then restores the
        // starting look and returns to Idle, whatever the previous state was.
        StopAllCoroutines();
        ResetTerraformingProgress();
        planet.gameObject.SetActive(false);
        state = State.Idle;
    }
}
