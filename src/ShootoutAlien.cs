/*
 * A pooled target that appears with a random animation and hides itself when that animation ends
 * or after it is shot. OnEnable and Hit each schedule DelayedDeactivation and stop any pending one
 * first, so only the most recently scheduled delay deactivates the object.
 */
using UnityEngine;
using System.Collections;
using LanlaLin.Audio;

public class ShootoutAlien : MonoBehaviour, IDamageable
{
    private const string ANIMATION_PATH = "AnimationPath";

    [SerializeField]
    [Tooltip("Colliders must be included")]
    private GameObject meshAndColliderContainer;

    [SerializeField]
    private ParticleSystem deathPFX;

    [SerializeField]
    private AudioClip deathSFX;

    [SerializeField]
    private Animator animator;

    [SerializeField]
    private AnimationClip[] animationClips;

    private Coroutine delayedDeactivationRoutine;

    private void OnEnable()
    {
        meshAndColliderContainer.SetActive(true);

        // The integer form of Random.Range excludes its upper bound, so for a non-empty array the
        // index is a valid clip index. It selects both the animator path and the wait length.
        int animationIndex = Random.Range(0, animationClips.Length);
        animator.SetInteger(ANIMATION_PATH, animationIndex);

        if (delayedDeactivationRoutine != null)
        {
            StopCoroutine(delayedDeactivationRoutine);
        }
        delayedDeactivationRoutine = StartCoroutine(DelayedDeactivation(animationClips[animationIndex].length));
    }

    public void Hit(float damage, Vector3 hitPoint, DamageInstigator instigator = null)
    {
        // Hiding the container also removes the colliders, so the alien cannot be hit again while
        // the death effects play.
        meshAndColliderContainer.SetActive(false);

        if (deathSFX)
        {
            AudioManager.Instance.Play(deathSFX, transform.position, 1, 1);
        }

        if (deathPFX)
        {
            deathPFX.Play(true);
        }

        float pfxDuration = deathPFX ? deathPFX.duration : 0f;
        float sfxLength = deathSFX ? deathSFX.length : 0f;
        // Waits for the longer of the two effects. Particles lasting 2s and a 1.5s clip give a 2s
        // delay, and with neither assigned the delay is 0.
        float delay = pfxDuration > sfxLength ? pfxDuration : sfxLength;

        if (delayedDeactivationRoutine != null)
        {
            StopCoroutine(delayedDeactivationRoutine);
        }
        delayedDeactivationRoutine = StartCoroutine(DelayedDeactivation(delay));
    }

    private IEnumerator DelayedDeactivation(float delay)
    {
        yield return new WaitForSeconds(delay);
        gameObject.SetActive(false);
    }
}
