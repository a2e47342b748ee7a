/*
 * Handles a hit on a detachable limb. It first reports the scaled damage through OnJointBlastOff,
 * then hides the limb's renderer, plays the removal particle effect and disables every listed
 * collider. A nested enum names the five limb sockets, and Reset fills the removal effect from the
 * object's children.
 */
using System;
using UnityEngine;

public class DestructableLimbController : MonoBehaviour, IDamageable
{

    public event Action<DestructableLimbController, float> OnJointBlastOff;

    [SerializeField]
    private SkinnedMeshRenderer jointRenderer;

    [SerializeField]
    private ParticleSystem removedJointFX;
    public ParticleSystem RemovedJointFX
    {
        get
        {
            return removedJointFX;
        }
    }

    [SerializeField]
    private LimbSocket jointSocket;
    public LimbSocket JointSocket
    {
        get
        {
            return jointSocket;
        }
    }

    [SerializeField]
    private Collider[] colliders;
    [SerializeField]
    private float damageMultiplyer = 1.0f;

    public void Hit(float damage, Vector3 hitPoint, DamageInstigator instigator = null)
    {
        if (OnJointBlastOff != null)
        {
            // Subscribers run before the limb is hidden and receive damage times damageMultiplyer.
            // For example, 10 damage with a multiplier of 1.5 arrives as 15.
            OnJointBlastOff(this, damage * damageMultiplyer);
        }

        jointRenderer.enabled = false;
        removedJointFX.Play(true);
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }
    }

    private void Reset()
    {
        if (removedJointFX == null)
        {
            removedJointFX = GetComponentInChildren<ParticleSystem>();
        }
    }

    public enum LimbSocket
    {
        Head = 0,
        LeftArm = 1,
        LeftLeg = 2,
        RightArm = 3,
        RightLeg = 4,
    }
}
