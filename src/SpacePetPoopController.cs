/*
 * Ages an object every frame and, once age reaches duration, explodes it once: forces it out of
 * any hand, disables pickup, plays sound and particles, freezes physics, hides the meshes, enables
 * the trigger, and destroys the object 0.3 seconds later.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

class SpacePetPoopController : MonoBehaviour
{
    [SerializeField]
    private float duration;

    [SerializeField]
    private AudioClip explosionClip;

    [SerializeField]
    private ParticleSystem explosionPfx;

    [SerializeField]
    private PickupableItem pickupable;

    [SerializeField]
    private Collider explosionTrigger;

    [SerializeField]
    private MeshRenderer[] renderers;

    [SerializeField]
    private Rigidbody rb;

    public bool IsExploded { get { return age >= duration; } }

    private float age = 0f;
    private bool exploding = false;

    void Update()
    {
        age += Time.deltaTime;

        // Age keeps growing until destruction, so the exploding flag keeps Explode to one call.
        if(age >= duration && !exploding)
        {
            exploding = true;
            Explode();
        }
    }

    void Explode()
    {
        if(pickupable.IsCurrInHand)
        {
            pickupable.CurrInteractableHand.TryRelease(true, true);
        }

        pickupable.enabled = false;

        AudioManager.Instance.Play(explosionClip, transform.position, 1f, 1f);
        explosionPfx.gameObject.SetActive(true);
        rb.isKinematic = true;

        for(int i=0; i<renderers.Length; ++i)
        {
            renderers[i].enabled = false;
        }
        explosionTrigger.enabled = true;

        Destroy(gameObject, 0.3f);
    }
}
