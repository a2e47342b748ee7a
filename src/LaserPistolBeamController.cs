/*
 * Drives a single beam projectile that flies at speed along its forward axis through its rigidbody
 * and switches itself off once age passes duration. The first qualifying trigger contact plays a
 * hit effect at a raycast point. It then hides the beam without deactivating the object, so the
 * hit particles and impact sound keep playing, and applies damage, a push and shattering to what
 * it struck. SetState toggles visuals, physics and activation together, while SetStateNoSetActive
 * leaves activation alone.
 */
using System;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Random = UnityEngine.Random;

public class LaserPistolBeamController : DamageInstigator
{
    [SerializeField] private ParticleSystem hitParticle;
    [SerializeField] private ParticleSystem travelParticle;
    [SerializeField] private MeshRenderer mesh;
    [SerializeField] private Collider laserCollider;
    [SerializeField] private Rigidbody body;
    [SerializeField] private AudioSourceHelper lorvevelAudioSource;
    [SerializeField] private Transform back;
    [SerializeField] private AudioClip[] impactlist;

    [SerializeField] private float speed = 5;
    [SerializeField] private int damage = 2;
    [SerializeField] private float duration = 1;

    private bool isHit;

    public bool State { get { return mesh.enabled; } }

    private Collider[] collidersToIgnore;
    private float age;

    public float Speed { get { return speed; } }

    public float Age { get { return age; } }

    public event Action<LaserPistolBeamController> OnSetInactive;

    private void Awake()
    {
        collidersToIgnore = new Collider[0];
        // Starts inactive. OnEnable has not run yet, so no OnSetInactive is raised.
        SetState(false);
    }

    private void OnEnable()
    {
        age = 0;
        SetState(true);
        // Each flight picks one impact clip at random, which the parameterless Play in
        // OnTriggerEnter then uses.
        lorvevelAudioSource.Clip = impactlist[Random.Range(0, impactlist.Length)];
        isHit = false;
    }

    private void OnDisable()
    {
        SetState(false);
    }

    private void Update()
    {
        // Keeps counting after a hit, so with duration 1 the object deactivates a little over a
        // second after OnEnable, hit or not.
        age += Time.deltaTime;
        if (age > duration)
        {
            SetState(false);
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        if (isHit) return;
        // Trigger colliders are passed through unless they carry a ForceFieldController, which is
        // notified and then hit like a solid collider.
        if (col.isTrigger)
        {
            ForceFieldController forceField = col.GetComponent<ForceFieldController>();
            if (forceField != null)
            {
                forceField.Impact();
            }
            else
            {
                return;
            }
        }
        foreach (var col2 in collidersToIgnore)
        {
            if (col == col2)
            {
                return;
            }
        }
        RaycastHit hit;
        // The hit effect goes where a ray cast from back along its forward axis lands, not where
        // the trigger touched.
        Physics.Raycast(back.position, back.forward, out hit);
        hitParticle.transform.position = hit.point;
        hitParticle.Play();
        SetStateNoSetActive(false);
        lorvevelAudioSource.Play();
        var damagable = col.GetComponentInParent<IDamageable>();
        if (damagable != null)
        {
            damagable.Hit(damage, transform.position, this);
        }
        if (col.attachedRigidbody != null)
        {
            // A fixed impulse of 5 along the beam's direction, independent of damage.
            col.attachedRigidbody.AddForce(transform.forward * 5, ForceMode.Impulse);
        }
        var shatter = col.GetComponentInParent<ShatterOnCollision>();
        if (shatter != null)
        {
            shatter.Break(false);
        }
        // Blocks further hits until OnEnable resets it for the next flight.
        isHit = true;
    }

    private void SetState(bool state)
    {
        SetStateNoSetActive(state);
        // Read before SetActive changes isActiveAndEnabled; OnSetInactive is raised only for a
        // switch-off while this was false.
        bool wasEnabled = isActiveAndEnabled;
        gameObject.SetActive(state);
        if (!state && !wasEnabled && OnSetInactive != null) OnSetInactive(this);
    }

    private void SetStateNoSetActive(bool state)
    {
        mesh.enabled = state;
        // Kinematic while off so the body stops moving; when on, velocity is speed along forward,
        // e.g. 5 units per second with the default speed.
        body.isKinematic = !state;
        laserCollider.enabled = state;
        if (state)
        {
            body.velocity = transform.forward * speed;
            travelParticle.Play();
        }
        else
        {
            travelParticle.Stop();
        }
    }

    public void SetCollidersToIgnore(Collider[] cols)
    {
        // Stores the caller's array itself, so later edits to that array change what is ignored.
        collidersToIgnore = cols;
    }
}
