/*
 * Plays a destruction and regrowth sequence on one hand. The hand's interaction is disabled and
 * the normal hand model is swapped for the destruction animation object. After the given delay the
 * animator is triggered to regrow, and once it leaves its Regrow state the models swap back and
 * interaction is re-enabled. GrowHands and DestroyHands both start this same sequence.
 */
using LanlaLin;
using LanlaLin.Audio;
using System.Collections;
using UnityEngine;

//this script controls the hands destruction

public class HandDestruction : MonoBehaviour
{
    [SerializeField]
    private GameObject handRoot;
    [SerializeField]
    private GameObject handDestructionAnim;
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private AudioClip handDestructionAudioClip;

    /// <summary>
    /// Guards against overlapping sequences; a call made while one is running is ignored.
    /// </summary>
    private bool isAnimating;

    public void GrowHands(float delay)
    {
        StartCoroutine(GrowHandsCoroutine(delay));
    }

    public void DestroyHands(float delay)
    {
        StartCoroutine(GrowHandsCoroutine(delay));
    }

    IEnumerator GrowHandsCoroutine(float delay)
    {
        if (isAnimating)
            yield break;

        isAnimating = true;

        GetComponent<InteractionHandController>().enabled = false;

        //start the animation playing
        handDestructionAnim.SetActive(true);
        if (handDestructionAudioClip != null)
            AudioManager.Instance.Play(handDestructionAudioClip, transform);
        handRoot.SetActive(false);

        yield return new WaitForSeconds(delay);

        animator.SetTrigger("regrow");
        // Gives the animator a frame to act on the trigger. If layer 0 is not in the Regrow state
        // by then, the loop below ends at once.
        yield return new WaitForEndOfFrame();
        //hand grow
        while (animator.GetCurrentAnimatorStateInfo(0).IsName("Regrow"))
        {
            yield return null;
        }

        //hide the graphic and show hand after animation is done
        handDestructionAnim.SetActive(false);
        handRoot.SetActive(true);

        GetComponent<InteractionHandController>().enabled = true;
        isAnimating = false;
    }
}
