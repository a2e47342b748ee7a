/*
 * A breakable box. When it is hit through IDamageable, or collides while moving faster than
 * breakThresh, it plays two sounds, spawns a ghost prefab and a cassette at its position, and
 * destroys itself. The cassette is parented to the transient scene root and gets an upward impulse
 * and a random spin. hasSpawned stops later collisions from breaking it again before the Destroy
 * takes effect.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class DemonCaptureBoxController : MonoBehaviour, IDamageable {

    [SerializeField]
    private GrabbableItem grabbableItem;
    [SerializeField]
    private Rigidbody _rigidbody;
    [SerializeField]
    private GameObject ghostPrefab;
    [SerializeField]
    private AudioClip ghostsClip;
    [SerializeField]
    private AudioClip explosionClip;
    [SerializeField]
    private GameObject cassettePrefab;
    [SerializeField]
    private float breakThresh = 3.5f;
    private bool hasSpawned = false;

    public void Hit(float damage, Vector3 hitPoint, DamageInstigator instigator = null)
    {
        Break();
    }


    void OnCollisionEnter(Collision c)
    {
        if (hasSpawned) { return; }
        // Does not break while held, or when struck by a rigidbody on either of two excluded
        // layers.
        if (grabbableItem.IsCurrInHand || (c.rigidbody && (c.rigidbody.gameObject.layer == 21 || c.rigidbody.gameObject.layer == 30))) { return; }

        // Tests the box's own speed, not the speed of the impact. With the default of 3.5, a box
        // moving at 4 units per second breaks and one moving at 3 does not.
        if (_rigidbody.velocity.magnitude > breakThresh)
        {
            Break();
        }
    }

    void Break() {
        hasSpawned = true;
        AudioManager.Instance.Play(explosionClip, transform.position, 1f, 1f);
        AudioManager.Instance.Play(ghostsClip, transform.position, 1f, 1f);
        Instantiate(ghostPrefab, transform.position, Quaternion.Euler(Vector3.up));

        GameObject cassette = Instantiate(cassettePrefab, transform.position, transform.rotation, transform.GetTransientSceneRoot()) as GameObject;
        Rigidbody cassetteRigidbody = cassette.GetComponent<Rigidbody>();
        if(cassetteRigidbody)
        {
            cassetteRigidbody.AddForce(Vector3.up * 4f, ForceMode.Impulse);
            // The spin on each axis is drawn from -20 to 20 radians per second.
            cassetteRigidbody.angularVelocity = new Vector3(Random.Range(-20f, 20f), Random.Range(-20f, 20f), Random.Range(-20f, 20f));
        }
        Destroy(this.gameObject);

    }
}
