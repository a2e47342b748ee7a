/*
 * Plays voice clips through a left and a right audio source for brain effects, then calls Complete
 * on the requesting effect once the left clip's length has passed, or at once when stopped. Both
 * play methods set looping on both sources, cancel any pending wait and start
 * SetAndPlayStereoClip, which does the playing and the timed completion.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;
using System.Collections;

public class BrainControlledModule_CassettePlayer : LanlaLin.Brain.BrainControlledModule
{

    [SerializeField]
    private AudioSourceHelper lLorvevelAudioSource;
    [SerializeField]
    private AudioSourceHelper rLorvevelAudioSource;

    public void PlayVoiceStereoLoop(LanlaLin.Brain.BrainEffectInstance requestingEffect, AudioClip leftClip, AudioClip rightClip)
    {
        // Cancels an earlier pending wait, so the effect that started it never gets Complete from
        // that coroutine.
        StopAllCoroutines();
        lLorvevelAudioSource.UnityAudioSource.loop = true;
        rLorvevelAudioSource.UnityAudioSource.loop = true;
        StartCoroutine(SetAndPlayStereoClip(requestingEffect, leftClip, rightClip));
       
    }

    public void PlayVoiceMonoNoLoop(LanlaLin.Brain.BrainEffectInstance requestingEffect, AudioClip audioClip)
    {
        StopAllCoroutines();
        lLorvevelAudioSource.UnityAudioSource.loop = false;
        rLorvevelAudioSource.UnityAudioSource.loop = false;
        StartCoroutine(SetAndPlayStereoClip(requestingEffect, audioClip, null));
    }

    /// <summary>
    /// Waits for leftClip.length even when looping, so a looping pair keeps sounding after the
    /// effect completes. For example, a 4-second left clip completes the effect after 4 seconds
    /// while both sources carry on looping.
    /// </summary>
    private IEnumerator SetAndPlayStereoClip(LanlaLin.Brain.BrainEffectInstance requestingEffect, AudioClip leftClip, AudioClip rightClip)
    {
        // A mono call passes null here, so both sources play the same clip.
        if (rightClip == null) rightClip = leftClip; 

        lLorvevelAudioSource.Play(leftClip);
        rLorvevelAudioSource.Play(rightClip);
        yield return new WaitForSeconds(leftClip.length);
        Complete(requestingEffect);
    }

    public void StopAudio(LanlaLin.Brain.BrainEffectInstance requestingEffect)
    {
        // Completes at once, with no wait on any running coroutine.
        lLorvevelAudioSource.Stop();        
        rLorvevelAudioSource.Stop(); 
        Complete(requestingEffect);
    }
}
