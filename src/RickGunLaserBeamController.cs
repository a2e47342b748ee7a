/*
 * Fires a one-shot laser beam each time the object is enabled. It raycasts along its forward axis,
 * damages the nearest solid hit, stretches the beam particles to that distance, and turns itself
 * off once its age exceeds the duration. The owner must call SetCollidersToIgnore before the beam
 * is enabled. OnEnable sets up the shot, OnTriggerEnter applies it once, and Update times out the
 * object.
 */
using System;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class RickGunLaserBeamController : DamageInstigator {
    [SerializeField]
    private float speed = 5;

    public float Speed {
        get {
            return speed;
        }
    }

    [SerializeField]
    private int damage = 2;

    [SerializeField]
    private float duration = 2000;

    [SerializeField]
    private ParticleSystem hitParticle, mainParticle;

    [SerializeField]
    private AudioSourceHelper lorvevelAudioSource;

    [SerializeField]
    private Transform back;

    [SerializeField]
    private AudioClip[] impactlist;

    /// <summary>
    /// Set once a hit has been applied. Later trigger contacts in the same shot are then ignored,
    /// and OnEnable clears it again.
    /// </summary>
    private bool isHit;
    private Collider[] collidersToIgnore;

    private Ray LazerRay;
    private RaycastHit raycastHit;
    private float age;
    private int layerMask;

    public float Age {
        get {
            return age;
        }
    }

    private void Start()
    {
        // Hits every layer except 19. A fresh object's first OnEnable runs before Start, while
        // layerMask is still zero and the raycast can hit nothing, so Start re-runs OnEnable with
        // the real mask.
        layerMask = LayerMaskHelper.EverythingBut(new int[] { 19 });
        OnEnable();
    }

    private void Awake() {
        SetState(false);
    }

    private void OnEnable() {
        age = 0;
        SetState(true);

        lorvevelAudioSource.Clip = impactlist[UnityEngine.Random.Range(0, impactlist.Length)];

        isHit = false;

        // Keeps the nearest qualifying hit. Trigger colliders and hits without a transform are
        // skipped, and if nothing qualifies raycastHit keeps a null collider.
        float closestdis = 1000000;
        raycastHit = new RaycastHit();

        LazerRay = new Ray(transform.position, transform.forward);

        RaycastHit[]hits = Physics.RaycastAll(LazerRay, 1000f, layerMask);
        
        if (hits.Length > 0)
        {
            foreach (RaycastHit hit in hits)
            {
                if(hit.transform != null && hit.collider != null && !hit.collider.isTrigger && hit.distance < closestdis)
                {
                    raycastHit = hit;
                    closestdis = raycastHit.distance;
                }
            }            
        }

        if (raycastHit.collider != null)
        {
            // This direct call hurts the target and sets isHit, so later physics trigger contacts are
            // ignored.
            OnTriggerEnter(raycastHit.collider);


            hitParticle.transform.position = raycastHit.point;
            hitParticle.Play();
            // The beam is centred at half the hit distance and scaled to the full distance. For a
            // hit 8 units away, it sits at x = -4 with a z scale of 8.
            mainParticle.transform.localPosition = new Vector3(-raycastHit.distance/2f, 0, 0);
            mainParticle.transform.localScale = new Vector3(1, 1, raycastHit.distance);
            mainParticle.Play();
        }
        else
        {
            // On a miss, the beam gets a fixed length of 50, centred at -25.
            mainParticle.transform.localPosition = new Vector3(-25, 0, 0);
            mainParticle.transform.localScale = new Vector3(1, 1, 50);
            mainParticle.Play();
        }

        
    }

    private void OnDisable() {
        SetState(false);
    }

    private void Update() {
     

        Debug.DrawRay(LazerRay.origin, LazerRay.direction, Color.red);

        age += Time.deltaTime;

        // age grows by frame time in seconds, so duration is in the same unit.
        if(age > duration) {
            SetState(false);
        }
    }

    private void OnTriggerEnter(Collider col) {
        if(isHit) {
            return;
        }

        // A trigger collider only counts if it carries a ForceFieldController, which then receives
        // Impact. Any other trigger is ignored.
        if(col.isTrigger) {
            var forceField = col.GetComponent<ForceFieldController>();
            if(forceField != null) {
                forceField.Impact();
            } else {
                return;
            }
        }

        // collidersToIgnore must already be set to a non-null array, because its Length is read
        // here.
        for(int i = 0; i < collidersToIgnore.Length; i++) {
            if(col == collidersToIgnore[i]) {
                return;
            }
        }

        SetStateNoSetActive(false);
        lorvevelAudioSource.Play();

        var hurtTarget = col.GetComponent<HurtTarget>();
        if(hurtTarget != null) {
            hurtTarget.Hit(damage, col.transform.position, this);
        }

      

        if(col.attachedRigidbody != null) {
            // The struck rigidbody gets a fixed impulse of 5 along the beam's forward axis.
            col.attachedRigidbody.AddForce(transform.forward * 5f, ForceMode.Impulse);
        }

        var shatterOnTriggerColider = col.GetComponentInParent<ShatterOnCollision>();
        if(shatterOnTriggerColider != null) {
            shatterOnTriggerColider.Break(false);
        }

        isHit = true;
    }

    private void SetState(bool state) {
        SetStateNoSetActive(state);
        
        gameObject.SetActive(state);
    }

    private void SetStateNoSetActive(bool state) {
    }

    public void SetCollidersToIgnore(Collider[] cols) {
        collidersToIgnore = cols;
    }
}
