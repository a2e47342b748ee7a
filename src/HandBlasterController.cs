/*
 * Drives a hand-mounted hit-scan gun: each frame Update reads the trigger through ParseInputs and
 * calls Shoot, which enforces the fire interval, the safety raycast and either an ammo count or a
 * heat budget before FireHitScanBullet plays effects and fetches a pooled bullet. Ammo and heat
 * share one reload coroutine, and while it runs every trigger pull only plays a refusal sound. In
 * overheat mode, heat is drawn on renderer emission each frame and drained by a cooldown coroutine
 * once firing pauses. OnEnable resets the mechanic and blocks firing until the materialize effect
 * finishes.
 */
using System;
using System.Collections;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;

/// <summary>Controls the hand blaster: firing, ammo or overheating, reloading and the shooting safety.</summary>
public class HandBlasterController : MonoBehaviour
{
    [SerializeField]
    [Header("References")]
    Transform bulletOrigin;
    [SerializeField]
    MaterializeEffect materializer;
    /// <summary>
    /// Set only after Materialize finishes, and cleared on enable and disable; Update skips the
    /// overheat tint and cooling until it is true.
    /// </summary>
    bool materializeComplete;
    [SerializeField]
    HitScanBullet bulletPrefab;
    /// <summary>
    /// Bullets return to this pool through BulletReadyToBeReleased rather than being destroyed.
    /// </summary>
    ObjectPool<HitScanBullet> bulletPool;

    [SerializeField]
    [Header("VFX")]
    GameObjectPrefabSpawner muzzleFlashSpawner;
    ParticleSystem muzzleFlash;
    [SerializeField]
    ParticleSystem[] onReloadPFX;
    [SerializeField]
    UnityEngine.ParticleSystem bulletCartridgePFX;

    [SerializeField]
    [Header("Animations")]
    private Animator animator;
    [SerializeField]
    private AnimationClip fireAnimationClip;
    [SerializeField]
    AnimationClip reloadAnimationClip;

    Ray safetyRay;
    RaycastHit safetyHit;

    [SerializeField]
    LayerMask safetyMask;
    [SerializeField]
    WorldItemData[] safetyTargets;
    
    HapticInfoObject hapticObject;
    [SerializeField]
    [Range(1000f, 5000f)]
    int hapticPulseRate = 3750;
    HapticsController hapticsController;
    HandController handController;

    bool triggerDown;
    bool trigger;
    bool triggerUp;

    Coroutine reloadRoutine;
    /// <summary>
    /// Lets the refusal clip play once per trigger press: Shoot clears it after playing and
    /// ParseInputs sets it again on trigger release.
    /// </summary>
    bool cantFireClipIsPlayable;
    /// <summary>
    /// Either 0 or 1; chooses which of the two audio helpers plays the next shot, and flips after
    /// each shot.
    /// </summary>
    int audioSourceCounter;

    [SerializeField]
    [Header("Ammo Config")]
    int maxAmmo;
    int currentAmmo;

    /// <summary>
    /// Fraction of the clip left, e.g. 3 of 6 rounds gives 0.5.
    /// </summary>
    float ammoRatio => currentAmmo == 0 ? 0 : (float)currentAmmo / maxAmmo;
    
    [SerializeField]
    [Header("Overheat Config")]
    MeshRenderer[] renderersToHeatUp;
    Color[] renderersToHeatUpInitalColor;
    [SerializeField]
    Color overheatedMeterColor;
    /// <summary>
    /// Cached shader property ID for "_EmissionColor", set in Awake and used for both reading and
    /// writing the heat tint.
    /// </summary>
    int colorParam;

    float currentHeat;
    /// <summary>
    /// Heat as a fraction of the overheat limit, e.g. 50 of 100 gives 0.5; it can pass 1 because
    /// Shoot only checks the limit before adding heat.
    /// </summary>
    float heatMeterRatio => currentHeat == 0 ? 0 : currentHeat / maxHeatBeforeOverheat;

    Coroutine cooldownRoutine;

    [Header("Audio")]
    [SerializeField]
    AudioSourceHelper audioSourceHelper1;
    [SerializeField]
    AudioSourceHelper audioSourceHelper2;
    [SerializeField]
    AudioClip[] fireClips;
    [SerializeField]
    AudioClip onEquipClip;
    [Tooltip("Length is used for overheatDuration")]
    [SerializeField]
    AudioClip reloadAudioClip;
    [Tooltip("The Fire sound made when can't shoot")]
    [SerializeField]
    AudioClip cantFireAudioClip;

    [Space]
    [Header("Config")]
    [SerializeField]
    [Range(0f, 2f)]
    float rateOfFire = 1;
    [SerializeField]
    FiringMechanic firingMechanic;
    [SerializeField]
    float delayFireOnEquip;
    /// <summary>
    /// Time of the last shot attempt; it gates both the fire interval and the start of cooling, and
    /// OnEnable sets it far ahead to block firing.
    /// </summary>
    float timeOfLastFire;
    [SerializeField]
    float bulletSpread = .1f;
    [SerializeField]
    bool fireWhileEquipped;
    [Tooltip("Continue Fire While Trigger Is Down")]
    [SerializeField]
    bool isAutomatic;
    [Range(0f, 5f)]
    [SerializeField]
    float reloadDuration = 1.6f;
    [SerializeField]
    float bulletHeatCost = 10;
    [SerializeField]
    float maxHeatBeforeOverheat = 100;
    [Tooltip("Time to pass before cooling starts")]
    [Range(0f, 5f)]
    [SerializeField]
    float timeTillCoolingStart = 1f;
    [Tooltip("Time it takes to cool off")]
    [Range(0f, 5f)]
    [SerializeField]
    float timeTillCoolingComplete = 2f;
    /// <summary>
    /// Recomputed by TestSafetyFlags on every shot attempt; while true, no shot fires and no reload
    /// starts.
    /// </summary>
    bool safetyEnabled;
    
    /// <summary>
    /// Builds the runtime pieces once: a muzzle flash from the spawner if none is set, a haptic
    /// object that starts inactive, the bullet pool, and each heated renderer's starting emission
    /// color.
    /// </summary>
    void Awake()
    {
        colorParam = Shader.PropertyToID("_EmissionColor");
        if (muzzleFlash == null)
        {
            this.muzzleFlash = this.muzzleFlashSpawner.SpawnPrefab().GetComponent<UnityEngine.ParticleSystem>();
        }
        if (this.hapticObject == null)
        {
            this.hapticObject = new HapticInfoObject((float)this.hapticPulseRate, this.rateOfFire);
            this.hapticObject.DeactiveHaptic();
        }
        bulletPool = new ObjectPool<HitScanBullet>(bulletPrefab, 25, true, true,
                                        MultiSceneGameObjectExtensions.GetTransientSceneRoot(transform), Vector3.zero);
        renderersToHeatUpInitalColor = new Color[renderersToHeatUp.Length];
        for (int i = 0; i < renderersToHeatUpInitalColor.Length; i++)
            renderersToHeatUpInitalColor[i] = renderersToHeatUp[i].material.GetColor(colorParam);
    }

    /// <summary>
    /// Resets the weapon each time it is shown: full ammo or zero heat, no pending reload, an equip
    /// sound, and firing blocked until Materialize completes.
    /// </summary>
    void OnEnable()
    {
        materializeComplete = false;
        if (firingMechanic == FiringMechanic.Ammo)
            currentAmmo = maxAmmo;
        else if (firingMechanic == FiringMechanic.Overheat)
        {
            currentHeat = 0;
            cooldownRoutine = null;
            // Called directly because Update skips it until materialize completes; with heat at 0
            // this resets every renderer to its starting color at once.
            OverheatingMechanicUpdate();
        }
        // A reload still recorded here would block Shoot, so the animation is jumped to its last
        // 0.1 s and the record is cleared.
        if (reloadRoutine != null)
        {
            if (reloadAnimationClip != null && animator != null)
                animator.Play(reloadAnimationClip.name, -1, reloadAnimationClip.length - 0.1f);
            reloadRoutine = null;
        }
        if (audioSourceHelper1 != null && onEquipClip != null)
            audioSourceHelper1.Play(onEquipClip);
        timeOfLastFire = Time.time + 1000; // To not allow for firing until fully materialized
        StartCoroutine(Materialize());
    }

    /// <summary>
    /// Waits for the materialize effect plus one more frame, then sets timeOfLastFire to now so the
    /// first shot still respects the fire interval.
    /// </summary>
    IEnumerator Materialize()
    {
        yield return materializer.MaterializeItem(gameObject);
        yield return null;
        materializeComplete = true;
        timeOfLastFire = Time.time;
    }

    void OnDisable()
    {
        audioSourceHelper1.Stop();
        audioSourceHelper2.Stop();
        if (hapticsController)
            hapticsController.RemoveHaptic(hapticObject);
        materializeComplete = false;
    }

    /// <summary>
    /// Fire choice: fireWhileEquipped shoots every frame without reading input; otherwise an
    /// automatic gun fires while the trigger is held, and any gun fires on the frame the trigger
    /// goes down, with Shoot limiting the real rate.
    /// </summary>
    void Update()
    {
        if (firingMechanic == FiringMechanic.Overheat && materializeComplete) // To let materialize complete
            OverheatingMechanicUpdate();
        if (fireWhileEquipped)
        {
            Shoot();
            return;
        }
        ParseInputs();
        if (trigger && isAutomatic)
            Shoot();
        else if (triggerDown)
            Shoot();
    }

    /// <summary>
    /// Finds the hand and haptics controllers in the parents on first use; if either is missing it
    /// logs and returns without touching the trigger flags, so they keep their last values.
    /// </summary>
    void ParseInputs()
    {
        if (handController == null)
            handController = GetComponentInParent<HandController>();
        if (hapticsController == null)
            hapticsController = GetComponentInParent<HapticsController>();
        if (hapticsController == null || handController == null)
        {
            Debug.LogWarning("HandWeaponController is designed to only function  as an alternative to a hand and must be spawned under the hand prefab");
            return;
        }
        // On Rift hardware the trigger button or the grip fires; on other hardware the grab button
        // does; in the editor the F key also works.
        if (VRPlatform.GetCurrVRPlatformHardwareType() == VRPlatformHardwareType.OculusRift)
        {
            
            trigger = handController.InteractionHandController.IsTriggerInputButton() || handController.TrackedController.GetButton(TrackedController.ControllerButton.Grip) || (Input.GetKey(KeyCode.F) && Application.isEditor);
            triggerDown = handController.InteractionHandController.IsTriggerInputButtonDown() || (Input.GetKeyDown(KeyCode.F) && Application.isEditor);
            triggerUp = handController.InteractionHandController.IsTriggerInputButtonUp() || (Input.GetKeyUp(KeyCode.F) && Application.isEditor);
        }
        else
        {
            trigger = handController.InteractionHandController.IsGrabInputButton() || (Input.GetKey(KeyCode.F) && Application.isEditor);
            triggerDown = handController.InteractionHandController.IsGrabInputButtonDown() || (Input.GetKeyDown(KeyCode.F) && Application.isEditor);
            triggerUp = handController.InteractionHandController.IsGrabInputButtonUp() || (Input.GetKeyUp(KeyCode.F) && Application.isEditor);
        }
        if (triggerUp)
            cantFireClipIsPlayable = true;
    }

    /// <summary>
    /// Tints each heated renderer from its starting color toward 1.5 times the overheat color by
    /// the heat ratio, e.g. 0.5 heat lands halfway, and starts cooling when allowed.
    /// </summary>
    void OverheatingMechanicUpdate()
    {
        for (int i = 0; i < renderersToHeatUp.Length; i++)
        {
            renderersToHeatUp[i].material.SetColor(colorParam, Color.Lerp(renderersToHeatUpInitalColor[i], overheatedMeterColor*1.5f, heatMeterRatio));
        }
        // Cooling starts only once timeTillCoolingStart has passed since the last shot attempt,
        // with no cooldown or reload running and some heat left.
        if (Time.time > timeOfLastFire + timeTillCoolingStart && cooldownRoutine == null && reloadRoutine == null && currentHeat != 0)
            cooldownRoutine = StartCoroutine(CooldownRoutine(timeTillCoolingComplete));
    }

    /// <summary>
    /// Lerps heat from its starting value to 0 over duration seconds, e.g. 80 heat over 2 s is 40
    /// after 1 s; Mathf.Lerp clamps the ratio, so the last step lands on exactly 0.
    /// </summary>
    IEnumerator CooldownRoutine(float duration)
    {
        float startingHeat = currentHeat;
        float startTime = Time.time;
        float ratio = 0;
        while (ratio < 1)
        {
            ratio = (Time.time - startTime) / duration;
            currentHeat = Mathf.Lerp(startingHeat, 0, ratio);
            yield return null;
        }
        cooldownRoutine = null;
    }

    /// <summary>
    /// Plays reload particles, animation and sound, waits duration seconds, then stops the
    /// particles, refills ammo in ammo mode and clears reloadRoutine so Shoot can fire again.
    /// </summary>
    IEnumerator ReloadWeaponRoutine(float duration)
    {
        if (onReloadPFX.Length != 0)
            for (int i = 0; i < onReloadPFX.Length; i++)
                onReloadPFX[i].Play(true);
        if (reloadAnimationClip != null && animator != null)
            animator.Play(reloadAnimationClip.name);
        if (reloadAudioClip != null)
        {
            // Stops the second shot source so its clip does not play over the reload sound.
            audioSourceHelper2.Stop();
            audioSourceHelper1.Pitch = 1;
            audioSourceHelper1.Play(reloadAudioClip);
        }
        yield return new WaitForSeconds(duration);
        if (onReloadPFX.Length != 0)
            for (int i = 0; i < onReloadPFX.Length; i++)
                onReloadPFX[i].Stop(true);

        if (firingMechanic == FiringMechanic.Ammo)
            currentAmmo = maxAmmo;
        reloadRoutine = null;
    }

    /// <summary>
    /// Sets timeOfLastFire before any other check, so blocked attempts also use up the fire
    /// interval and postpone cooling.
    /// </summary>
    void Shoot()
    {
        if (Time.time - timeOfLastFire < rateOfFire)
            return;
        timeOfLastFire = Time.time;
        TestSafetyFlags();
        // Overheat example: cost 10 and limit 100 allow ten shots; the eleventh attempt starts a
        // reload together with a cooldown of the same length, so heat reaches 0 when the reload
        // ends.
        if (firingMechanic == FiringMechanic.Overheat && !safetyEnabled && currentHeat >= maxHeatBeforeOverheat && reloadRoutine == null)
        {
            reloadRoutine = StartCoroutine(ReloadWeaponRoutine(reloadDuration));
            cooldownRoutine = StartCoroutine(CooldownRoutine(reloadDuration));
        }
        // Ammo example: with 6 rounds, six shots empty the clip and the seventh attempt starts a
        // reload instead of firing.
        if (firingMechanic == FiringMechanic.Ammo && !safetyEnabled && currentAmmo <= 0 && reloadRoutine == null)
            reloadRoutine = StartCoroutine(ReloadWeaponRoutine(reloadDuration));
        // Refused when the safety is on or a reload is running, including one started just above;
        // the refusal clip plays at a random pitch.
        if (safetyEnabled || reloadRoutine != null)
        {
            if (cantFireClipIsPlayable)
            {
                audioSourceHelper1.Pitch = UnityEngine.Random.Range(0.8f, 1.1f);
                audioSourceHelper1.Play(cantFireAudioClip);
                cantFireClipIsPlayable = false;
            }
            return;
        }
        // Unlimited mode takes neither branch and fires with no cost.
        if (firingMechanic == FiringMechanic.Ammo)
            currentAmmo --;
        FireHitScanBullet();
    }

    /// <summary>
    /// Clears the safety, then, unless the player may shoot themselves, casts an unlimited-range
    /// ray from the muzzle against safetyMask, trigger colliders included; the safety turns on if
    /// the hit rigidbody's WorldItem data matches any entry in safetyTargets.
    /// </summary>
    void TestSafetyFlags()
    {
        safetyEnabled = false;
        if (DeathController.Instance.PlayerCanShootSelf)
            return; // Don't check for safety flags
        safetyRay.origin = bulletOrigin.transform.position;
        safetyRay.direction = bulletOrigin.forward * 100;
        if (Physics.Raycast(safetyRay, out safetyHit, Mathf.Infinity, safetyMask, QueryTriggerInteraction.Collide))
        {
            if (safetyHit.rigidbody)
            {
                WorldItem hitWorldItem = safetyHit.rigidbody.GetComponent<WorldItem>();
                if (hitWorldItem && hitWorldItem.Data)
                    for (int i = 0; i < safetyTargets.Length; i++)
                        if (safetyTargets[i] == hitWorldItem.Data)
                            safetyEnabled = true;
            }
        }
    }

    void FireHitScanBullet()
    {
        // Firing cancels any running cooldown, so heat accumulates across quick shots and cools
        // only after the next pause.
        if (firingMechanic == FiringMechanic.Overheat)
        {
            if (cooldownRoutine != null)
            {
                StopCoroutine(cooldownRoutine);
                cooldownRoutine = null;
            }
            currentHeat += bulletHeatCost;
        }
        // Shots alternate between the two audio helpers, so back-to-back shots play on different
        // sources.
        if (audioSourceCounter == 0)
        {
            audioSourceHelper1.Pitch = UnityEngine.Random.Range(0.8f, 1.1f);
            audioSourceHelper1.Play(fireClips[UnityEngine.Random.Range(0, fireClips.Length)]);
            audioSourceCounter = 1;
        }
        else
        {
            audioSourceHelper2.Pitch = UnityEngine.Random.Range(0.8f, 1.1f);
            audioSourceHelper2.Play(fireClips[UnityEngine.Random.Range(0, fireClips.Length)]);
            audioSourceCounter = 0;
        }
        if (this.animator != null && this.fireAnimationClip != null)
            this.animator.Play(this.fireAnimationClip.name);
        if (this.muzzleFlash != null)
        {
            // Clearing before playing restarts the flash from its start on every shot.
            this.muzzleFlash.Clear(true);
            this.muzzleFlash.Play(true);
        }
        if (bulletCartridgePFX != null)
        {
            bulletCartridgePFX.Emit(1);
        }

        if (this.hapticsController != null)
        {
            // The haptic object is restarted and then added to the haptics controller again on
            // each shot.
            this.hapticObject.Restart();
            this.hapticsController.AddNewHaptic(this.hapticObject);
        }

        HitScanBullet hsBullet = bulletPool.Fetch(bulletOrigin.position, bulletOrigin.rotation);
        // The handler is added on every fetch and removed again when the bullet is released, so a
        // reused bullet has only one subscription.
        hsBullet.OnReadyToBeReleasedToPool += BulletReadyToBeReleased;
        // The random spread is applied after the bullet is fetched, so it tilts the muzzle used by
        // the following shot; e.g. spread 0.1 gives pitch and yaw each in the range -0.1 to 0.1
        // degrees.
        bulletOrigin.transform.localEulerAngles = new Vector3(UnityEngine.Random.Range(-bulletSpread, bulletSpread), UnityEngine.Random.Range(-bulletSpread, bulletSpread), 0);

    }

    /// <summary>
    /// Removes itself before returning the bullet, so the pooled bullet carries no handler into its
    /// next use.
    /// </summary>
    void BulletReadyToBeReleased(HitScanBullet bullet)
    {
        bullet.OnReadyToBeReleasedToPool -= BulletReadyToBeReleased;
        bulletPool.Release(bullet);
    }

    /// <summary>
    /// Selects how Shoot limits firing: heat that forces a cooling reload, a clip that forces a
    /// refill reload, or no limit.
    /// </summary>
    enum FiringMechanic
    {
        Overheat,
        Ammo,
        Unlimited
    }
}
