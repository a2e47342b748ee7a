/*
 * Brain effects drive the smart watch through these methods: setting and clearing call data,
 * ringing, queuing clips, blocking calls and attaching it to a hand. Each forwards to the
 * SmartWatchController on the same GameObject, found in Awake, so that component must be present
 * before any effect runs. Most complete the effect at once; AttachSmartWatchToHand can defer
 * completion to a coroutine that waits for a hand attach point to become active.
 */
using System.Collections;
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_SmartWatch : BrainControlledModule
{
    private SmartWatchController _smartWatch = null;

    public override void Awake()
    {
        base.Awake();
        _smartWatch = GetComponent<SmartWatchController>();
    }

    public void SetCallData(BrainEffectInstance requestingEffect, SmartWatchCallData callData)
    {
        _smartWatch.SetCallData(callData);
        Complete(requestingEffect);  
    }

    public void SetCallDataAndNotifyIncoming(BrainEffectInstance requestingEffect, SmartWatchCallData callData)
    {
        // Notifying after setting means NotifyIncoming runs with the new call data already in
        // place.
        _smartWatch.SetCallData(callData);
        _smartWatch.NotifyIncoming();
        Complete(requestingEffect);
    }

    public void NotifyIncoming(BrainEffectInstance requestingEffect)
    {
        _smartWatch.NotifyIncoming();
        Complete(requestingEffect);
    }

    public void AddRandomizedCallClip(BrainEffectInstance requestingEffect, AudioClip clip)
    {
        _smartWatch.AddRandomizedCallClip(clip);
        Complete(requestingEffect);
    }

    public void RemoveRandomizedCallClip(BrainEffectInstance requestingEffect, AudioClip clip)
    {
        _smartWatch.RemoveRandomizedCallClip(clip);
        Complete(requestingEffect);
    }

    public void QueueQuickClip(BrainEffectInstance requestingEffect, AudioClip clip)
    {
        // Differs from PlayQuipIfPossible only in passing true as the second argument.
        _smartWatch.QueueQuickClip(clip, true);
        Complete(requestingEffect);
    }

    public void ClearCallData(BrainEffectInstance requestingEffect)
    {
        _smartWatch.ClearCallData();
        Complete(requestingEffect);
    }

	/// <summary>
	/// Attach the smart watch to a hand.
	/// </summary>
    public void AttachSmartWatchToHand(BrainEffectInstance requestingEffect)
    {
        // A watch resting on a stand is detached first, so the check below treats it as free and
        // moves it to a hand.
        if (_smartWatch.Attachable.CurrentlyAttachedTo != null && _smartWatch.Attachable.CurrentlyAttachedTo.GetComponentInParent<SmartWatchStandController>() != null)
        {
            _smartWatch.Attachable.Detach(false, false);
        }

        if (_smartWatch.Attachable.CurrentlyAttachedTo == null)
        {
            // Point one comes from Hands[0] and point two from Hands[1]; the coroutine decides
            // which is left from Hands[0].Handedness.
            AttachablePoint rightHandPoint = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].GetComponent<SmartWatchAttachPointPointer>().AttachPoint;
            AttachablePoint leftHandPoint = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[1].GetComponent<SmartWatchAttachPointPointer>().AttachPoint;

            // The effect completes inside the coroutine, not here; if no hand attach point ever
            // becomes active it never completes.
            StartCoroutine(WaitForHandEnabledAndAttach(requestingEffect, rightHandPoint, leftHandPoint));
        }
        else
        {
            // Already on something other than the stand (a wrist): it stays there.
            Complete(requestingEffect);
        }
    }

	/// <summary>
	/// Coroutine to wait for either hand to be enabled and attach the smart watch to it.
	/// </summary>
    private IEnumerator WaitForHandEnabledAndAttach(BrainEffectInstance requestingEffect, AttachablePoint first, AttachablePoint second)
    {
        // Polls once per frame while neither attach point is active in the hierarchy.
        while (first.gameObject.activeInHierarchy == false && second.gameObject.activeInHierarchy == false)
        {
            yield return null;
        }

        AttachablePoint leftHand;
        AttachablePoint rightHand;

        if (LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].Handedness == Handedness.Left)
        {
            leftHand = first;
            rightHand = second;
        }
        else
        {
            leftHand = second;
            rightHand = first;
        }

        // The left hand wins when both are active; the right is used only if the left is inactive.
        if (leftHand.gameObject.activeInHierarchy)
        {
            _smartWatch.ReattachWatch(leftHand);
        }
        else
        {
            _smartWatch.ReattachWatch(rightHand);
        }

        Complete(requestingEffect);
    }

    public void TemporarilyBlockCalls(BrainEffectInstance requestingEffect, bool state)
    {
        _smartWatch.TemporarilyBlockCalls(state);
        Complete(requestingEffect);
    }

	/// <summary>
	/// Plays the audio clip if the conditions in SmartWatchController.QueueQuickClip() are met.
	/// </summary>
    public void PlayQuipIfPossible(BrainEffectInstance requestingEffect, AudioClip audioClip)
    {
        _smartWatch.QueueQuickClip(audioClip, false);
        Complete(requestingEffect);
    }

    public void SetRickIsInSceneWithPlayer(BrainEffectInstance requestingEffect, bool rickInScene)
    {
        // The notification is stopped whether rickInScene is true or false.
        _smartWatch.RickInSceneWithPlayer = rickInScene;
        _smartWatch.StopNotification();
        Complete(requestingEffect);
    }

    public void ResetIndefiniteRinging(BrainEffectInstance requestingEffect)
    {
        // The argument 300 is fixed here; callers cannot choose it.
        _smartWatch.ResetIndefiniteRinging(300);
        Complete(requestingEffect);
    }
}
