/*
 * Runs the blast shield through Lowered, Raising, Raised and Lowering, starting in Lowered. Raise
 * and Lower each start a coroutine that sets the moving state, fires its event, triggers the
 * animation and sound, waits, then sets the rest state and fires the matching event. Only one
 * coroutine runs at a time: starting one stops the other, and the raiseCoroutine and
 * lowerCoroutine fields are what the guards check. Start may shift the portal attach point for
 * small rooms.
 */
using UnityEngine;
using System.Collections;
using LanlaLin;
using LanlaLin.Audio;

public class BlastShieldController : MonoBehaviour 
{
    public event BlastShieldEventHandler Raising;
    public event BlastShieldEventHandler Raised;
    public event BlastShieldEventHandler Lowering;
    public event BlastShieldEventHandler Lowered;
    
    [SerializeField]
    private Animator animator;
    [SerializeField]
    private float raiseDuration = 1;

    [SerializeField]
    private AudioClip blastOpenClip;
    [SerializeField]
    private AudioClip blastCloseClip;
    [SerializeField]
    private AudioSourceHelper lorvevelAudioSource;

    [SerializeField]
    private AttachablePortalPoint portalAttachPoint;

    BlastShieldState state = BlastShieldState.Lowered;
    Coroutine raiseCoroutine;
    Coroutine lowerCoroutine;

    #region Properties

    public BlastShieldState State
    {
        get { return state; }
    }

    public AttachablePortalPoint PortalAttachPoint
    {
        get { return portalAttachPoint; }
    }

    #endregion Properties

    void Start()
    {
        // When the active room's x size is under 2.5 m, e.g. 2.2, the attach point moves up 0.08
        // in its own local space; otherwise it stays put.
        if (LanlaLin.PlaySpaceCustomizer.Room.hasActiveConfiguration)
        {
            if (LanlaLin.PlaySpaceCustomizer.Room.activeRoom.configuration.sizeInMeters.x < 2.5f)
            {
                portalAttachPoint.transform.Translate(0, 0.08f, 0, Space.Self);
            }
        }
    }

    public void Raise()
    {
        // Ignores repeated calls while raising or already raised.
        if (state == BlastShieldState.Raising || state == BlastShieldState.Raised || raiseCoroutine != null) { return; }
        if (lowerCoroutine != null)
        {
            // Cutting a lower short means its Lowered state and event never occur; RaiseAsync then
            // sets Raising.
            StopCoroutine(lowerCoroutine);
            lowerCoroutine = null;
        }

        raiseCoroutine = StartCoroutine(RaiseAsync());
    }

    IEnumerator RaiseAsync()
    {
        state = BlastShieldState.Raising;
        if (Raising != null)
        {
            Raising(this);
        }

        animator.SetTrigger("Raise");
        if(blastOpenClip != null && lorvevelAudioSource != null)
            lorvevelAudioSource.Play(blastOpenClip);

        // Waiting one frame and then raiseDuration makes a raise last about raiseDuration plus one
        // frame, e.g. 1 s plus a frame.
        yield return null;

        yield return new WaitForSeconds(raiseDuration);

        state = BlastShieldState.Raised;
        raiseCoroutine = null;
        if (Raised != null)
        {
            Raised(this);
        }
    }

    public void Lower(bool immediate = false)
    {
        // Ignores repeated calls while lowering or already lowered.
        if (state == BlastShieldState.Lowering || state == BlastShieldState.Lowered || lowerCoroutine != null) { return; }
        if (raiseCoroutine != null)
        {
            StopCoroutine(raiseCoroutine);
            raiseCoroutine = null;
        }

        lowerCoroutine = StartCoroutine(LowerAsync(immediate));
    }

    IEnumerator LowerAsync(bool immediate)
    {
        state = BlastShieldState.Lowering;
        if (Lowering != null)
        {
            Lowering(this);
        }
        // Immediate jumps layer 0 to the end of the Lowered state with no sound and never yields,
        // so Lowered fires before Lower returns.
        if (immediate)
        {
            animator.Play("Lowered", 0, 1);
        }
        else
        {
            animator.SetTrigger("Lower");
            if (blastCloseClip != null && lorvevelAudioSource != null)
                lorvevelAudioSource.Play(blastCloseClip);

            yield return null;

            // Lowering reuses raiseDuration for its wait.
            yield return new WaitForSeconds(raiseDuration);
        }

        state = BlastShieldState.Lowered;
        lowerCoroutine = null;
        if (Lowered != null)
        {
            Lowered(this);
        }
    }
}
