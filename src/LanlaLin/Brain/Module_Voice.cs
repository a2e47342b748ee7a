/*
 * Drives a character's voice-over for brain effects and for plain callers. Brain-facing methods
 * play a clip, optionally after first cutting off current speech with a short random interrupt
 * line, and complete the requesting effect when the clip's length has elapsed. The _NonBrain
 * methods return the expected duration instead. isInterruptPlaying is set when an interrupt starts
 * and cleared when the delayed clip begins or a second interrupt request arrives. isMute is
 * checked at the moment of playback.
 */
using LanlaLin.Audio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Brain
{
    /// <summary>
    /// Pairs a voice, identified by its unique object data, with a VO clip; both are set in the
    /// inspector and read-only in code.
    /// </summary>
    [Serializable]
    public class VoiceInterruptSetting
    {
        [SerializeField]
        UniqueObjectData whenInterruptingThisVoice;

        [SerializeField]
        AudioClip useThisVO;

        public UniqueObjectData WhenInterruptingThisVoice { get { return whenInterruptingThisVoice; } }
        public AudioClip UseThisVO { get { return useThisVO; } }
    }


    public class BrainControlledModule_Voice : BrainControlledModule
    {
        /// <summary>
        /// Extra delay added after an interrupt clip before the main clip starts; a 1.5 s interrupt
        /// delays the main clip by 1.7 s.
        /// </summary>
        private const float BUFFER_TIME_AFTER_PLAYING_INTERRUPT = 0.2f;
        /// <summary>
        /// Window at the end of a clip inside which stopping it counts as finishing, so the
        /// animator Cancel trigger is not sent. With a 3 s clip, stopping at 2.95 s skips Cancel,
        /// while stopping at 1 s sends it.
        /// </summary>
        private const float INTERRUPT_PADDING_TIME = 0.1f;

        public Action<BrainControlledModule_Voice> OnVoiceDidStart;
        public Action<BrainControlledModule_Voice> OnVoiceDidComplete;
        public Action<bool> OnMute;
        
        [SerializeField]
        private AudioSourceHelper voiceLorvevelAudioSource;

        [SerializeField]
        private RealTimeLipSync realTimeLipSync;

        [SerializeField]
        private Animator animator;
        public Animator Animator { get { return animator; } }


        /// <summary>
        /// Serialized so a voice can start muted; changed at run time by MuteVoice.
        /// </summary>
        [SerializeField]
        private bool isMute = false;
        public bool IsMute { get { return isMute; } }

        public AudioSourceHelper VoiceLorvevelAudioSource { get { return voiceLorvevelAudioSource; } }
        
        bool isInterruptPlaying = false;

        /// <summary>
        /// Picks a random interrupt clip; int Range excludes the upper bound, so each index from 0
        /// to Length-1 is possible. When no interrupt is running, it silences current speech and
        /// plays the pick. When one is running, it stops the source and clears the flag without
        /// playing anything, yet still returns the pick, so callers still wait its length.
        /// </summary>
        private AudioClip DoInterruptLogicAndGetInterruptClip(AudioClip[] potentialClips)
        {
            AudioClip interruptClip = null;
            if (potentialClips != null && potentialClips.Length > 0)
            {
                interruptClip = potentialClips[UnityEngine.Random.Range(0, potentialClips.Length)];
            }
            else
            {
                // Returns before touching any state, so callers fall back to playing the main clip
                // with no delay.
                Debug.LogError("No possible interrupt clips were specified, there's no point in this effect using an interrupt.", gameObject);
                return null;
            }

            if (isInterruptPlaying == false)
            {
                if (voiceLorvevelAudioSource.IsPlaying)
                {
                    if (voiceLorvevelAudioSource.Time >= voiceLorvevelAudioSource.Clip.length - INTERRUPT_PADDING_TIME)
                    {
                        voiceLorvevelAudioSource.Stop();
                    }
                    else
                    {
                        voiceLorvevelAudioSource.Stop();
                        if (animator != null)
                        {
                            Debug.Log("CANCELING CURRENT ANIMATION AND PLAYING IDLE");
                            animator.SetTrigger("Cancel");
                        }
                    }

                }
                else
                {
                    // we need to try and find this module in other objects to interrupt all of their voices
                    string controlledModuleId = this.GetType().ToString();
                    // Other voices are only searched when this one is silent. Each registered
                    // instance with a voice module under this type's name gets the same
                    // end-of-clip check as above.
                    for (int i = 0; i < BrainManager.Instance.RegisteredInstanceStatusControllers.Count; ++i)
                    {
                        var instance = BrainManager.Instance.RegisteredInstanceStatusControllers[i].ObjectInstance;

                        if (instance.RegisteredModuleEvents.ContainsKey(controlledModuleId))
                        {
                            BrainControlledModule_Voice voiceModule = ((BrainControlledModule_Voice)instance.RegisteredModuleEvents[controlledModuleId]);
                            if (voiceModule.VoiceLorvevelAudioSource.IsPlaying)
                            {
                                if (voiceModule.VoiceLorvevelAudioSource.Time >= voiceModule.VoiceLorvevelAudioSource.Clip.length - INTERRUPT_PADDING_TIME)
                                {
                                    voiceModule.VoiceLorvevelAudioSource.Stop();
                                }
                                else
                                {
                                    voiceModule.VoiceLorvevelAudioSource.Stop();
                                    if (voiceModule.Animator != null)
                                    {
                                        voiceModule.Animator.SetTrigger("Cancel");
                                    }
                                }
                            }

                        }
                    }
                }

                // Muting suppresses the interrupt audio, but the clip is still returned, so
                // callers still delay by its length while isInterruptPlaying stays false.
                if (interruptClip != null && isMute == false)
                {
                    if (realTimeLipSync != null)
                    {
                        realTimeLipSync.enabled = true;
                    }

                    voiceLorvevelAudioSource.Play(interruptClip);
                    isInterruptPlaying = true;
                }
            }
            else
            {
                if (voiceLorvevelAudioSource.IsPlaying)
                {
                    voiceLorvevelAudioSource.Stop();
                }
                isInterruptPlaying = false;
            }

            return interruptClip;
        }


        public void PlayVO(BrainEffectInstance requestingEffect, AudioClip clip)
        {
            // Unity cannot start a coroutine on an inactive object, so the effect is completed at
            // once instead of waiting on playback.
            if (gameObject.activeInHierarchy)
                StartCoroutine(WaitThenPlayVO(requestingEffect, clip, 0));
            else
            {
                Debug.LogWarning(gameObject.name + " will not play voice clip '" + clip.name + "' because it is inactive.");
                Complete(requestingEffect);
            }
        }

        public void ResetRealtimeLipSync(BrainEffectInstance requestingEffect)
        {
            if (realTimeLipSync != null)
            {
                realTimeLipSync.enabled = true;
            }
            Complete(requestingEffect);
        }

        public void DisableRealTimeLipSync(BrainEffectInstance requestingEffect)
        {
            if (realTimeLipSync != null)
            {
                realTimeLipSync.enabled = false;
            }
            Complete(requestingEffect);
        }

        public void PlayVOWithInterrupt(BrainEffectInstance requestingEffect, AudioClip clip, AudioClip[] possibleInterruptClips)
        {
            if (gameObject.activeInHierarchy)
            {
                // The interrupt, if any, plays now; WaitThenPlayVO then delays the main clip by
                // its length plus the buffer.
                AudioClip possibleInterrupt = DoInterruptLogicAndGetInterruptClip(possibleInterruptClips);
                if (possibleInterrupt != null)
                    StartCoroutine(WaitThenPlayVO(requestingEffect, clip, possibleInterrupt.length));
                else
                {
                    Debug.LogWarning("Failed to find interrupt when playing " + clip.name + " on " + gameObject.name, gameObject);
                    StartCoroutine(WaitThenPlayVO(requestingEffect, clip, 0));
                }
            }
            else
            {
                Debug.LogWarning(gameObject.name + " will not play voice clip '" + clip.name + "' because it is inactive.");
                Complete(requestingEffect);
            }
        }

        IEnumerator WaitThenPlayVO(BrainEffectInstance requestingEffect, AudioClip clip, float waitTime)
        {
            // With a zero wait no yield is reached, so the whole coroutine runs inside the
            // StartCoroutine call.
            if (waitTime > 0)
            {
                yield return new WaitForSeconds(waitTime + BUFFER_TIME_AFTER_PLAYING_INTERRUPT);
                // The interrupt counts as over once the wait ends, so the next interrupt request
                // plays instead of cutting off.
                isInterruptPlaying = false;
            }

            // isMute is checked now, not when the request was made, so muting during the wait
            // skips the clip and completes the effect directly.
            if (clip != null && isMute == false)
            {
                voiceLorvevelAudioSource.Play(clip);
                CallDidStartActions();

                // Completion is timed by the clip's length rather than by the audio source
                // stopping.
                TimeManager.Invoke(CompleteEffectAndCallActions, requestingEffect, clip.length);
            }
            else
            {
                Complete(requestingEffect);
            }
        }

        /// <summary>
        /// Returns the clip length in seconds, or 0 when muted or the clip is null, so callers can
        /// schedule what follows.
        /// </summary>
        public float PlayVO_NonBrainAndGetLength(AudioClip clip, bool useRealTimeLipSync = false)
        {
            if (isMute == false)
            {
                if (clip != null)
                {
                    StartCoroutine(WaitThenPlayVONonBrain(clip, useRealTimeLipSync, 0));
                    return clip.length;
                }
                else
                    return 0;
            }
            else
            {
                return 0;
            }
        }

        public float PlayVOWithInterrupt_NonBrainAndGetLength(AudioClip clip, AudioClip[] possibleInterruptLines, bool useRealTimeLipSync = false)
        {
            // The interrupt logic runs before the mute check, so even a muted call stops current
            // speech.
            AudioClip possibleInterrupt = DoInterruptLogicAndGetInterruptClip(possibleInterruptLines);
            if (isMute == false)
            {
                if (possibleInterrupt != null)
                {
                    StartCoroutine(WaitThenPlayVONonBrain(clip, useRealTimeLipSync, possibleInterrupt.length));
                    // The total covers interrupt, buffer and clip, e.g. 1.5 + 0.2 + 2.0 = 3.7 s;
                    // with a null clip only the first two count.
                    return possibleInterrupt.length + BUFFER_TIME_AFTER_PLAYING_INTERRUPT + (clip != null ? clip.length : 0);
                }
                else if (clip != null)
                {
                    StartCoroutine(WaitThenPlayVONonBrain(clip, useRealTimeLipSync, 0));
                    return clip.length;
                }
                else
                    return 0;
            }
            else
            {
                return 0;
            }
        }

        IEnumerator WaitThenPlayVONonBrain(AudioClip clip, bool useRealTimeLipSync, float waitTime)
        {
            if (waitTime > 0)
            {
                yield return new WaitForSeconds(waitTime + BUFFER_TIME_AFTER_PLAYING_INTERRUPT);
                isInterruptPlaying = false;
            }

            if (clip != null && isMute == false)
            {
                // Non-brain playback sets lip sync from the argument, so it may be turned off;
                // brain playback leaves lip sync as it is.
                if (realTimeLipSync != null)
                    realTimeLipSync.enabled = useRealTimeLipSync;

                voiceLorvevelAudioSource.Play(clip);
                CallDidStartActions();

                // Only OnVoiceDidComplete fires, since there is no effect to complete. A null or
                // muted clip fires neither the start nor the complete event.
                TimeManager.Invoke(VoiceDidCompleteEventNoBrain, clip.length);
            }
        }

        public void PlayVOUnimportant(BrainEffectInstance requestingEffect, AudioClip clip)
        {
            // Low-priority lines are dropped, not queued, when anything is already playing or the
            // voice is muted; the effect still completes right away.
            if (voiceLorvevelAudioSource.IsPlaying == false && isMute == false)
            {
                if (clip != null)
                {
                    voiceLorvevelAudioSource.Play(clip);
                    CallDidStartActions();
                    TimeManager.Invoke(CompleteEffectAndCallActions, requestingEffect, clip.length);
                }
                else
                {
                    Complete(requestingEffect);
                }
            }
            else
            {
                Complete(requestingEffect);
            }
        }

        private void CallDidStartActions()
        {
            if (OnVoiceDidStart != null)
            {
                OnVoiceDidStart(this);
            }
        }

        /// <summary>
        /// Listeners hear about the end of the clip before the effect is completed.
        /// </summary>
        private void CompleteEffectAndCallActions(object effect)
        {
            if (OnVoiceDidComplete != null)
            {
                OnVoiceDidComplete(this);
            }

            Complete(effect);
        }

        private void VoiceDidCompleteEventNoBrain()
        {
            if (OnVoiceDidComplete != null)
            {
                OnVoiceDidComplete(this);
            }
        }

        public void ShutUp(BrainEffectInstance requestingEffect)
        {
            if (voiceLorvevelAudioSource.IsPlaying)
            {
                voiceLorvevelAudioSource.Stop();
            }

            // A null effect is allowed, letting code outside the brain silence the voice without
            // completing anything.
            if (requestingEffect != null)
                Complete(requestingEffect);
        }

        public void MuteVoice(BrainEffectInstance requestingEffect, bool mute)
        {
            // Only later playback is affected; audio already playing keeps going.
            isMute = mute;
            if (OnMute != null)
                OnMute(isMute);
            Complete(requestingEffect);
        }
    }
}
