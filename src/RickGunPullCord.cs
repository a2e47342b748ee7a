/*
 * Charges a gun while its pull cord is held out, and fires once it is fully charged. Every frame,
 * Update drives the charge value, glow colours, barrel shake, particle emission, animator and
 * haptics. All of this runs only while a barrel occupies mustBeAttached. A shot happens either
 * when the cord's pulled event arrives while charged, or when the cord handle is let go while
 * charged. After a shot, the cord collider stays disabled until the charge drains back to zero.
 * While the gun is held, Update also reports world items on layer 19 that the fire point is aimed
 * at.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class RickGunPullCord : MonoBehaviour {
    [SerializeField]
    private PullCordController pullCord;

    [SerializeField]
    private Collider pullCordInteractableCollider;

    [SerializeField]
    private InteractableColliderPointer pullcordInteractablePointer;

    [SerializeField]
    private LaserGunController gun;

    [SerializeField]
    private AttachablePoint mustBeAttached;

    [SerializeField]
    private Transform FirePoint;

    [SerializeField]
    private GrabbableItem grabbable;


    [Header("PFX")]
    [SerializeField]
    private ParticleSystem Sparks;

    [SerializeField]
    private ParticleSystem SparkBurst;

    [SerializeField]
    private ParticleSystem Charge;

    [SerializeField]
    private ParticleSystem ChargeBurst;

    [SerializeField]
    private ParticleSystem ChargeFizz;

    [SerializeField]
    private ParticleSystem CoolDown;

    [SerializeField]
    private Transform Orient;
    private Vector3 OrientOrig;

    [SerializeField]
    private Material GunGlow;

    private int layerMask;

    /// <summary>
    /// Charge rises at 0.15 per second, so going from 0 to this cap takes about 2.3 seconds of
    /// pulling.
    /// </summary>
    private float maxcharge = 0.35f;
    private float charge = 0;
    /// <summary>
    /// Becomes true on the first frame the cap is reached. Any frame with the handle not pulled out
    /// clears it again.
    /// </summary>
    private bool charged = false;

    [Header("Color Settings")]

    [SerializeField]
    private Color GunColor;

    [SerializeField]
    private Color GunEmisColor;

    [SerializeField]
    private Color ChargeColor;

    [SerializeField]
    private Color ChargeEmisColor;

    [SerializeField]
    private Color FullChargeColor;

    [SerializeField]
    private Color FullChargeEmisColor;

    [Header("AudioSettings")]
    [SerializeField]
    private AudioSourceHelper audioSourceHelper;

    [SerializeField]
    private AudioSourceHelper sparksAudioSourceHelper;

    [SerializeField]
    private AudioSourceHelper fullyChargedLoopHelper;

    [SerializeField]
    private AudioClip chargingClip;

    [SerializeField]
    private AudioClip chargedClip;

    private Animator BarrelAnimator;

    private bool isCharging = false;

    HapticInfoObject chargeHaptics;
    HapticInfoObject blastHaptics;
    HapticsController hapticsController;

    private void Start() {
        OrientOrig = Orient.transform.localPosition;

        layerMask = LayerMaskHelper.OnlyIncluding(new int[] { 19 });

        GunGlow.SetColor(Shader.PropertyToID("_Color"), GunColor);
        GunGlow.SetColor(Shader.PropertyToID("_EmissionColor"), GunEmisColor);
    }

    private void OnEnable() {
        pullCord.OnPullCordPulled += PullCordPulled;
        chargeHaptics = new HapticInfoObject(0);
        // chargeHaptics is made permanent but starts deactivated. It is only attached to a hand in
        // OnGunGrabbed.
        blastHaptics = new HapticInfoObject(10000, 0.2f);
        chargeHaptics.SetAsPermanent();
        chargeHaptics.DeactiveHaptic();

        grabbable.OnGrabbed += OnGunGrabbed;
        grabbable.OnReleased += OnGunReleased;
    }

    private void OnDisable() {
        pullCord.OnPullCordPulled -= PullCordPulled;

        grabbable.OnGrabbed -= OnGunGrabbed;
        grabbable.OnReleased -= OnGunReleased;
    }

    private void PullCordPulled(PullCordController obj) {

        // Fires only with a barrel attached and full charge. The cord collider is then disabled,
        // which makes Update drain the charge faster and re-enable the collider at zero.
        if (mustBeAttached.IsOccupied && charged) {
            gun.Safety = true;
            gun.ReadyToFire = true;
            gun.Shoot();
            pullCordInteractableCollider.enabled = false;
            CoolDown.Play();
            StartCoroutine(BlastHaptics());
        }
    }

    private void Update() {


        // Editor-only shortcut: pressing C fires straight away, skipping the charge check.
        if(Input.GetKeyDown(KeyCode.C) && Application.isEditor) {
            gun.ReadyToFire = true;
            gun.Shoot();

           
        }

   

        if (mustBeAttached.IsOccupied) {



            // The first attached item's Animator is fetched on one frame, and the "Charge" value
            // is written from the next frame onward.
            if( BarrelAnimator == null ){
                BarrelAnimator = mustBeAttached.AttachedItems[0].transform.GetComponent<Animator>();
            } else {
                BarrelAnimator.SetFloat("Charge", charge);
            }

            


            ParticleSystem.EmissionModule em = Charge.emission;

            // Haptic pulse rate scales with the charge fraction. At half charge (0.175) it is 500.
            chargeHaptics.PulseRateMicroSec = Mathf.Lerp(0, 1000, charge / maxcharge);


            // Charging needs the cord grabbed and its handle pulled beyond 0.15.
            if (pullcordInteractablePointer.GrabbableItem.IsCurrInHand && pullCord.handleDistance > 0.15f) {

                if (charge < maxcharge) {

                    if (!isCharging) {
                        isCharging = true;
                        audioSourceHelper.Play(chargingClip);
                        
                    }

                    GunGlow.SetColor(Shader.PropertyToID("_Color"), Color.Lerp(GunColor, ChargeColor, charge / maxcharge));
                    GunGlow.SetColor(Shader.PropertyToID("_EmissionColor"), Color.Lerp(GunEmisColor, ChargeEmisColor, charge / maxcharge));

                    charge += .15f * Time.deltaTime;
                    // Shake amplitude grows with charge. At a charge of 0.2, each axis is offset
                    // by up to ±0.005 around the original position.
                    Orient.transform.localPosition = new Vector3(OrientOrig.x + (UnityEngine.Random.value - 0.5f) * (charge) * 0.05f, OrientOrig.y + (UnityEngine.Random.value - 0.5f) * (charge) * 0.05f, OrientOrig.z);
                    // Emission rate is charge × 100 − 0.5, clamped at 0. Near full charge, 0.35,
                    // this gives 34.5.
                    em.rate = Mathf.Clamp((charge * 100) - 0.5f, 0f, 1000f);
                    Charge.gameObject.GetComponent<RotateAtSpeed>().SetSpeed(new Vector3(0, 0, charge * 1500));
                   
                    ChargeFizz.Stop();

                } else {
                    // The full-charge effects, colour, burst and sounds, run once, on the frame
                    // charged first becomes true.
                    if (!charged) {
                        GunGlow.SetColor(Shader.PropertyToID("_Color"), FullChargeColor);
                        GunGlow.SetColor(Shader.PropertyToID("_EmissionColor"), FullChargeEmisColor);
                        ChargeBurst.Play();
                        charged = true;
                        isCharging = false;

                        audioSourceHelper.Play(chargedClip);
                        fullyChargedLoopHelper.Play();
                        ChargeFizz.Play();
                    }
                    // Once full, the shake shrinks to a fixed ±0.00125 and charge particles stop
                    // emitting.
                    Orient.transform.localPosition = new Vector3(OrientOrig.x + (UnityEngine.Random.value - 0.5f) * 0.05f * .05f, OrientOrig.y + (UnityEngine.Random.value - 0.5f) * 0.05f * 0.05f, OrientOrig.z);
                    em.rate = 0f;
                }
            } else {


                // Letting go of the cord while charged fires the gun. This branch runs every
                // non-pulling frame, but charged is cleared below it, so only one shot results.
                if (charged && !pullcordInteractablePointer.GrabbableItem.IsCurrInHand) {

                    gun.Safety = true;
                    gun.ReadyToFire = true;
                    gun.Shoot();
                    pullCordInteractableCollider.enabled = false;

                    CoolDown.Play();
                    StartCoroutine(BlastHaptics());
                }else {
                    // The charging sound is stopped only if the gun's shoot sound is not playing.
                    if(!gun.IsShootSound)
                        audioSourceHelper.Stop();
                }

                fullyChargedLoopHelper.Stop();

                GunGlow.SetColor(Shader.PropertyToID("_Color"), Color.Lerp(GunColor, ChargeColor, charge / maxcharge));
                GunGlow.SetColor(Shader.PropertyToID("_EmissionColor"), Color.Lerp(GunEmisColor, ChargeEmisColor, charge / maxcharge));
                Orient.transform.localPosition = new Vector3(OrientOrig.x + (UnityEngine.Random.value - 0.5f) * charge * 0.05f, OrientOrig.y + (UnityEngine.Random.value - 0.5f) * charge * 0.05f, OrientOrig.z);

                em.rate = Mathf.Clamp((charge * 100) - .5f, 0f, 1000f);
                Charge.gameObject.GetComponent<RotateAtSpeed>().SetSpeed(new Vector3(0, 0, charge * 1500));
                ChargeFizz.Stop();
                charged = false;
                isCharging = false;


                if (!pullCordInteractableCollider.enabled) {
                    // After a shot, charge drains at 0.6 per second, so 0.35 reaches zero in about
                    // 0.6 s and the cord becomes usable again. Without a shot, it drains at 0.35
                    // per second and the collider stays enabled.
                    charge = Mathf.MoveTowards(charge, 0f, .6f * Time.deltaTime);
                    if (charge <= 0f) {
                        pullCordInteractableCollider.enabled = true;
                    }
                } else {
                    charge = Mathf.MoveTowards(charge, 0f, .35f * Time.deltaTime);
                }

            }

            //Turn excess sparks off
            if(Sparks.isPlaying) {
                Sparks.Stop();
                SparkBurst.Stop();
                SparkBurst.Play();
                sparksAudioSourceHelper.Stop();
                mustBeAttached.AttachedItems[0].transform.FindChild("PFX_Sparks_RickGun").GetComponent<ParticleSystem>().Stop();
                mustBeAttached.AttachedItems[0].transform.FindChild("PFX_Sparks_RickGun").GetComponent<AudioSourceHelper>().Stop();
            }

            UnityEngine.Ray pointRay;
            
            PickupableItem pickup = gameObject.GetComponent<PickupableItem>();

            if(pickup != null && pickup.IsCurrInHand)
            {
                pointRay = new UnityEngine.Ray(FirePoint.transform.position, -transform.forward);
                // At most 10 hits are stored. Unused entries stay default with a null transform,
                // which the loop below skips.
                RaycastHit[] hits = new RaycastHit[10];
                if(Physics.RaycastNonAlloc(pointRay, hits, 1000f, layerMask, QueryTriggerInteraction.Collide) > 0) {
                    foreach(var item in hits) {
                        if(item.transform != null && item.transform.GetComponent<WorldItem>() != null) {
                            WorldEventsManager.Instance.EventOccurredItemAppliedToItem(gameObject.GetComponent<InteractableItem>().WorldItemData, item.transform.GetComponent<WorldItem>().Data, "POINTED_AT");
                        }
                    }
                }

            }
        }

    }

    private void OnGunGrabbed(GrabbableItem obj) {
        // Uses the haptics controller of whichever hand grabbed the gun. BlastHaptics and
        // OnGunReleased rely on this reference.
        hapticsController = grabbable.CurrInteractableHand.HapticsController;
        hapticsController.AddNewHaptic(chargeHaptics);
        chargeHaptics.Restart();
    }

    private IEnumerator BlastHaptics() {
        chargeHaptics.DeactiveHaptic();
        // Waits one frame after deactivating the charge haptic, then plays the blast haptic for
        // 0.2 s before restarting the charge haptic.
        yield return null;
        if(hapticsController != null && blastHaptics != null) {
            hapticsController.AddNewHaptic(blastHaptics);
            blastHaptics.Restart();
        }
        yield return new WaitForSeconds(0.2f);
        chargeHaptics.Restart();
    }

    private void OnGunReleased(GrabbableItem obj) {
        if(hapticsController != null) {
            hapticsController.RemoveHaptic(chargeHaptics);
            hapticsController.RemoveHaptic(blastHaptics);
            hapticsController = null;
        }
    }
}
