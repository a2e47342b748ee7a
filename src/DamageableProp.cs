/*
 * Reacts to a hit on a prop by playing the animator's Hit state. It can also play a particle
 * system and disable the prop's colliders. When the component is added or reset in the editor,
 * Reset fills any unassigned references from this object and its children, and turns off
 * play-on-awake for a particle system it finds.
 */
using UnityEngine;

public class DamageableProp : MonoBehaviour, IDamageable {

    private const string HIT_STATE = "Hit";

    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private ParticleSystem _particleSystem;

    [SerializeField]
    private bool disableCollidersOnHit;
    [SerializeField]
    private AnimationClip hitClip;
    private float lastHit;
    [SerializeField]
    private Collider[] colliders;

    void Reset()
    {
        if(_animator == null)
        {
            _animator = GetComponent<Animator>();
        }

        if(_particleSystem == null)
        {
            _particleSystem = GetComponentInChildren<ParticleSystem>();
            if(_particleSystem != null)
                _particleSystem.playOnAwake = false;
        }

        if(colliders == null || colliders.Length == 0)
        {
            colliders = GetComponentsInChildren<Collider>(true);
        }

    }

    public void Hit(float damage, Vector3 hitPoint, DamageInstigator instigator = null)
    {
        // A hit is ignored while Time.time + 2 - lastHit is below the clip length. With a 3 second
        // clip, any hit less than 1 second after the last accepted one is dropped.
        if(hitClip != null && Time.time + 2 - lastHit < hitClip.length)
        {
            return;
        }

        lastHit = Time.time;

        _animator.Play(HIT_STATE);

        if (_particleSystem)
        {
            _particleSystem.Play(true);
        }

        if(disableCollidersOnHit)
        {
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = false;
            }
        }
    }

}
