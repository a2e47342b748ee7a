/*
 * Runs the voice monitor for brain effects. The monitor extends, plays static and then a voice
 * clip while sprite flags mark the speaker, completes the effect, plays static again and retracts
 * after a delay. Every start of a sequence calls StopAllCoroutines, so only one sequence runs at a
 * time. Mute and stop requests end that sequence through ShutUpInternal.
 */
using UnityEngine;
using System.Collections;
using LanlaLin.Brain;
using LanlaLin.Audio;
public class BrainControlledModule_BabyMonitor : BrainControlledModule
{
    // -----------------------
    // Config Values
    // -----------------------
    [SerializeField] float timeToWaitBeforeAutoRetract = 3.0f;


    [SerializeField] Animator monitorMachineryAnimator;
    [SerializeField] Animator talkingSpritesAnimator;
    [SerializeField]
    AudioSourceHelper machineryLorvevelAudioSource;
    [SerializeField]
    AudioSourceHelper talkingLorvevelAudioSource;

    [SerializeField] AudioClip staticSound;
    [SerializeField] AudioClip movingMachinerySound;

    bool isMuted = false;
    /// <summary>
    /// Tracks whether Extend has been sent without a Retract since, so neither trigger is fired
    /// twice in a row.
    /// </summary>
    bool monitorIsExtended = false;

    /// <summary>
    /// Raised with each clip this monitor starts, so listeners can react to the audio.
    /// </summary>
    public System.Action<AudioClip> OnMonitorStartedPlayingAudioClip;

    /// <summary>
    /// A muted request completes immediately with no sound. Otherwise any running sequence is
    /// stopped and this clip's sequence replaces it.
    /// </summary>
    public void PlayVoice(BrainEffectInstance requestingEffect, AudioClip voiceClip)
    {
        if (isMuted)
        {
            Complete(requestingEffect);
        }
        else
        {
            StopAllCoroutines();
            StartCoroutine(WaitForSetupThenPlayClip(requestingEffect, voiceClip));
        }
    }

    /// <summary>
    /// Like PlayVoice, but while a clip is playing the request is completed at once, so it never
    /// interrupts a voice.
    /// </summary>
    public void PlayVoiceUnimportant(BrainEffectInstance requestingEffect, AudioClip voiceClip)
    {
        if (isMuted || talkingLorvevelAudioSource.IsPlaying)
        {
            Complete(requestingEffect);
        }
        else
        {
            StopAllCoroutines();
            StartCoroutine(WaitForSetupThenPlayClip(requestingEffect, voiceClip));
        }
    }

    /// <summary>
    /// Muting plays static and retracts. Unmuting only clears the flag. In both cases the effect
    /// completes immediately.
    /// </summary>
    public void SetMuteState(BrainEffectInstance requestingEffect, bool muteState)
    {
        isMuted = muteState;
        if (isMuted)
        {
            ShutUpInternal(true);
        }
        Complete(requestingEffect);
    }

    /// <summary>
    /// Silences the talking source without static, resets the sprites, retracts if extended, then
    /// completes.
    /// </summary>
    public void StopAudio(BrainEffectInstance brainFX)
    {
        ShutUpInternal(false);

        Complete(brainFX);
    }

    /// <summary>
    /// Stops any pending sequence, so an interrupted effect is not completed by that sequence.
    /// </summary>
    void ShutUpInternal(bool playStatic = false)
    {
        //stop all current waiting pending brainy things
        StopAllCoroutines();

        //shut up shut up shut up shut up
        if (playStatic)
        {
            talkingLorvevelAudioSource.Play(staticSound);
            if (OnMonitorStartedPlayingAudioClip != null)
            {
                OnMonitorStartedPlayingAudioClip(staticSound);
            }
        }
        else
        {
            talkingLorvevelAudioSource.Stop();
        }
        talkingSpritesAnimator.SetTrigger("Cancel");
        talkingSpritesAnimator.SetBool("RickTalking", false);
        talkingSpritesAnimator.SetBool("MortyTalking", false);

        // Retract now if we are extended
        if (monitorIsExtended)
        {
            monitorMachineryAnimator.SetTrigger("Retract");
            monitorMachineryAnimator.SetBool("Talking", false);
            monitorIsExtended = false;
            machineryLorvevelAudioSource.Play(movingMachinerySound);
        }
    }

    /// <summary>
    /// The order is: extend if needed, static for its own length, the voice, completing the effect,
    /// static again, then an auto retract after timeToWaitBeforeAutoRetract.
    /// </summary>
    IEnumerator WaitForSetupThenPlayClip(BrainEffectInstance requestingEffect, AudioClip voiceClip)
    {
        talkingSpritesAnimator.SetTrigger("Cancel");
        talkingSpritesAnimator.SetBool("RickTalking", false);
        talkingSpritesAnimator.SetBool("MortyTalking", false);

        if (!monitorIsExtended)
        {
            monitorMachineryAnimator.SetTrigger("Extend");
            monitorMachineryAnimator.SetBool("Talking", true);
            monitorIsExtended = true;
            machineryLorvevelAudioSource.Play(movingMachinerySound);
            if (OnMonitorStartedPlayingAudioClip != null)
            {
                OnMonitorStartedPlayingAudioClip(movingMachinerySound);
            }

            // This wait is skipped when the monitor is already extended, so back-to-back voices do
            // not wait for the machinery.
            yield return new WaitForSeconds(2.1f);
        }

        talkingLorvevelAudioSource.Play(staticSound);
        if (OnMonitorStartedPlayingAudioClip != null)
        {
            OnMonitorStartedPlayingAudioClip(staticSound);
        }

        yield return new WaitForSeconds(staticSound.length);

        // The speaker comes from the clip name, matched case-insensitively. A name containing both
        // words sets both flags, and a name with neither sets none.
        talkingSpritesAnimator.SetBool("RickTalking", voiceClip.name.ToLower().Contains("rick"));
        talkingSpritesAnimator.SetBool("MortyTalking", voiceClip.name.ToLower().Contains("morty"));
        talkingLorvevelAudioSource.Play(voiceClip);

        if (OnMonitorStartedPlayingAudioClip != null)
        {
            OnMonitorStartedPlayingAudioClip(voiceClip);
        }
        yield return new WaitForSeconds(voiceClip.length);
        talkingSpritesAnimator.SetTrigger("Cancel");
        talkingSpritesAnimator.SetBool("RickTalking", false);
        talkingSpritesAnimator.SetBool("MortyTalking", false);

        Complete(requestingEffect);
        //Its very important we complete the brain fx here - otherwise the monitor will stay on for a really long time if we have brainFX waiting...

        talkingLorvevelAudioSource.Play(staticSound);
        if (OnMonitorStartedPlayingAudioClip != null)
        {
            OnMonitorStartedPlayingAudioClip(staticSound);
        }

        yield return new WaitForSeconds(timeToWaitBeforeAutoRetract);

        // Don't retract if we went the brainedness wand and turned our talking off.
        if (monitorIsExtended)
        {
            monitorMachineryAnimator.SetTrigger("Retract");
            monitorMachineryAnimator.SetBool("Talking", false);
            monitorIsExtended = false;
            machineryLorvevelAudioSource.Play(movingMachinerySound);
            if (OnMonitorStartedPlayingAudioClip != null)
            {
                OnMonitorStartedPlayingAudioClip(movingMachinerySound);
            }
        }
    }
}
