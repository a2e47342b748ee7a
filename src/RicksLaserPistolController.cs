/*
 * Runs a laser pistol that keeps firing while held. Grabbing sets up the gun for the hand. After a
 * 0.5 s delay, StartShooting turns on auto-fire, and Update then shoots every timeBetweenShots
 * seconds until release. A joke-gun mode set by InitJokeGun replaces auto-fire with a single joke
 * shot that reveals a textured flag. Each real shot first passes a safety check and is skipped if
 * the fire point aims at or overlaps a listed safety target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

[RequireComponent(typeof(ProjectileGunController))]
public class RicksLaserPistolController : MonoBehaviour {

    private const int HAPTICS_CLICK_PULSE_RATE_MCIRO_SEC = 650;
    private const float HAPTICS_CLICK_LENGTH_SECONDS = 0.02f;
    [SerializeField]
    private GrabbableItem grabbableItem;

    [SerializeField]
    private AudioClip chargeUp;

    [SerializeField]
    private AudioSourceHelper lorvevelAudioSource;

    [SerializeField]
    private float timeBetweenShots = 0.5f;

    [SerializeField]
    private ProjectileGunController gun;

    bool isHeld = false;
    /// <summary>
    /// Not reset on release, so time left over from one hold carries into the next hold.
    /// </summary>
    float timeSinceLastShot;

    /// <summary>
    /// Raised after each shot that produced a beam.
    /// </summary>
    public event Action<RicksLaserPistolController, LaserPistolBeamController> OnShoot;

    bool isJokeGun = false;
    bool hasJokeGunFired = false;
    [SerializeField]
    private GameObject flag;

    [SerializeField]
    private Renderer flagRenderer;

    [Header("Safety Check")]

    [SerializeField]
    private LayerMask safetyLayerMask;

    [SerializeField]
    private Transform firePoint;

    private RaycastHit safetyHit;

    [Tooltip("If These Items Are Hit They Will Stop The Gun From Shooting")]
    [SerializeField]
    private List<WorldItemData> safetyTargets = new List<WorldItemData>();

    [SerializeField]
    private float safetySphereCastRadius = 0.25f;

    private void OnEnable() {
        if(grabbableItem != null) {
            grabbableItem.OnGrabbed += Grabbed;
            grabbableItem.OnReleased += Released;
        }
    }

    private void OnDisable() {
        if(grabbableItem != null) {
            grabbableItem.OnGrabbed -= Grabbed;
            grabbableItem.OnReleased -= Released;
        }
    }

    private void Grabbed(GrabbableItem item) {
        gun.SetUpGun(item.CurrInteractableHand.HandController);
        gun.ReadyToFire = true;

        if(!isJokeGun) {
            // Auto-fire starts after a 0.5 s delay. Released cancels this if the gun is dropped
            // sooner.
            TimeManager.Invoke(StartShooting, 0.5f);
            lorvevelAudioSource.Play(chargeUp);
        } else {
            // hasJokeGunFired is only set after the 1.5 s wait, so regrabbing within that window
            // fires the joke shot again.
            if(!hasJokeGunFired) {
                StartCoroutine(FireJokeGun());
                lorvevelAudioSource.Play(chargeUp);
            }
        }
    }

    IEnumerator FireJokeGun() {
        gun.JokeShoot();
        yield return new WaitForSeconds(1.5f);
        hasJokeGunFired = true;
        flag.SetActive(true);
    }

    private void StartShooting() {
        isHeld = true;
    }

    private void Update() {
        if(isHeld) {
            timeSinceLastShot += Time.deltaTime;

            if(timeSinceLastShot >= timeBetweenShots) {
                Shoot();
                timeSinceLastShot = 0;
            }
        }
    }

    private void Released(GrabbableItem item) {
        gun.RemoveGun();
        TimeManager.CancelInvoke(StartShooting);
        isHeld = false;
    }

    private void Shoot() {
        // Safety check for pointing at targets that shouldn't be shot!
        if(firePoint) {
            // First safety test: the nearest hit on safetyLayerMask straight ahead, including
            // triggers, blocks the shot if it is a listed target.
            if(Physics.Raycast(firePoint.position, firePoint.forward * 100, out safetyHit, Mathf.Infinity, safetyLayerMask, QueryTriggerInteraction.Collide)) {
                var hitTarget = safetyHit.collider.GetComponent<GazeTargetController>();
                if(hitTarget && safetyTargets.Contains(hitTarget.GetWorldItemData())) {
                    return;
                }
            }

            // Sphere case backup because the raycast can sometimes miss the hit as trigger volumes are difficult to find
            Collider[] colls = Physics.OverlapSphere(firePoint.position + (firePoint.forward * safetySphereCastRadius), safetySphereCastRadius, safetyLayerMask, QueryTriggerInteraction.Collide);
            if(colls != null && colls.Length > 0) {
                for(int i = 0; i < colls.Length; i++) {
                    var coll = colls[i];
                    var gazeTarg = coll.GetComponent<GazeTargetController>();
                    if(gazeTarg && safetyTargets.Contains(gazeTarg.GetWorldItemData())) {
                        return;
                    }
                }
            }
        }

        LaserPistolBeamController beam = gun.Shoot();

        if(beam != null && OnShoot != null) {
            OnShoot(this, beam);
        }
    }

    private void OnDrawGizmosSelected() {
        if(firePoint) {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(firePoint.position + (firePoint.forward * safetySphereCastRadius), safetySphereCastRadius);
        }
    }

    /// <summary>
    /// Arms joke mode and hides the flag until the joke shot completes. Call this before the gun is
    /// grabbed.
    /// </summary>
    public void InitJokeGun(Texture texture) {
        isJokeGun = true;
        hasJokeGunFired = false;
        flag.SetActive(false);
        flagRenderer.material.mainTexture = texture;
    }
}
