/*
 * Turns a grabbable item into a grenade that explodes either a fixed delay after being thrown or
 * on its first collision after being thrown, depending on useDelay. Explode plays a sound and a
 * spawned particle effect and pushes each rigidbody in the radius other than its own with an
 * impulse. It also kills the player if the player's head is hit and deals a direct hit to any
 * TestEnemy. It then hides the grenade and despawns it and the effect after despawnDelay.
 */
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;

public class Grenade : MonoBehaviour
{
    [SerializeField]
    private GrabbableItem item;
    /// <summary>
    /// Armed flag, set on release and cleared by Explode. In delay mode it also stops a second
    /// release from scheduling another explosion.
    /// </summary>
    private bool canExplode;
    [SerializeField]
    private GameObject explosionParticle;
    private GameObject explosion;
    [SerializeField]
    private float delay;

    [SerializeField]
    private AudioSourceHelper lorvevelAudioSource;
    [SerializeField]
    private AudioClip grenadeArmingClip;
    [SerializeField]
    private AudioClip explosionClip;
    [SerializeField]
    private Renderer mesh;

    [SerializeField]
    private float explosiveForce = 10f;

    [SerializeField]
    private float explosionRadius = 2f;

    [SerializeField]
    private float upwardsModifier = 5f;

    [SerializeField]
    private bool useDelay = true;

    [SerializeField]
    private float despawnDelay = 3f;

    void Start()
    {
        // Only releases that were not a hand-to-hand swap arm the grenade.
        item.OnReleasedWasNotSwappedBetweenHands += Thrown;
        item.OnGrabbed += Grabbed;
    }

    void Grabbed(GrabbableItem i)
    {
    }

    void Thrown(GrabbableItem item)
    {
        if (!useDelay)
        {
            canExplode = true;
        }
        else if (!canExplode && mesh.enabled)
        {
            // In delay mode, arming happens only once and only while the mesh is visible, so a
            // grenade that has already exploded cannot be armed again.
            lorvevelAudioSource.Play(grenadeArmingClip);
            canExplode = true;
            TimeManager.Invoke(Explode, delay);
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    //this is when this object enters another object with a collider layer set
    void OnCollisionEnter(Collision collision)
    {
        // Impact mode only; in delay mode collisions are ignored and the timer calls Explode.
        if (canExplode && !useDelay)
        {
            Explode();
        }
    }

    void Explode()
    {
        lorvevelAudioSource.Play(explosionClip);

        explosion = Instantiate(explosionParticle);
        explosion.transform.position = transform.position;
        explosion.GetComponent<ParticleSystem>().Play();

        canExplode = false;

        // Collects each collider overlapping the radius. A rigidbody with several colliders is
        // pushed once per collider.
        Collider[] hittingColliders = Physics.OverlapSphere(transform.position, explosionRadius);
        foreach (Collider t in hittingColliders)
        {
            if (t.attachedRigidbody != null && t.gameObject != gameObject)
            {
                // A rigidbody carrying a HeadController triggers the player's death before the
                // push is applied.
                if (t.attachedRigidbody.GetComponent<HeadController>())
                {
                    DeathController.Instance.PlayerDeath();
                }

                t.attachedRigidbody.AddExplosionForce(explosiveForce, transform.position, explosionRadius, upwardsModifier, ForceMode.Impulse);
            }

            // Checked on the collider itself, whether or not it has a rigidbody.
            TestEnemy enemy = t.GetComponent<TestEnemy>();
            if (enemy != null)
            {
                enemy.DirectHit(1000f, transform.position, null);
            }
        }

        mesh.enabled = false;
        // Disabled so the spent grenade stops colliding while it waits to despawn.
        GetComponent<Collider>().enabled = false;

        TimeManager.Invoke(Despawn, despawnDelay);
    }

    private void Despawn()
    {
        if (item.IsCurrInHand)
        {
            // Released first so the hand is not left holding a destroyed item.
            item.CurrInteractableHand.TryRelease(releaseIfZeroVelocity: true);
        }
        Destroy(gameObject);

        Destroy(explosion);
    }
}
