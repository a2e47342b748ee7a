/*
 * Plays, stops and fades audio for brain effects. It prefers an assigned AudioSourceHelper and
 * otherwise falls back to the shared AudioManager at a chosen transform. Non-looping plays
 * complete the effect after the clip's length, looping plays and stops complete at once, and fades
 * complete at the last key time of their volume curve. The optional preset is applied to the
 * helper before playing, or passed to AudioManager on the fallback path.
 */
using UnityEngine;
using LanlaLin.Brain;
using LanlaLin.Audio;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_Audio : BrainControlledModule
    {
        /// <summary>
        /// When null, only non-looping clips can be played, and they go through AudioManager.
        /// </summary>
        [SerializeField]
        private AudioSourceHelper sourceHelper;
        /// <summary>
        /// Position for fallback sounds; this object's own transform is used when it is unset.
        /// </summary>
        [SerializeField]
        private Transform OptionalNoHelperLocation;
        [SerializeField]
        private AudioSourceHelper optionalPreset;

        /// <summary>
        /// The defaults rise from 0 to 1 and fall from 1 to 0 over one second; each curve's last
        /// key time decides when its fade completes the effect.
        /// </summary>
        [SerializeField]
        private AnimationCurve fadeInCurve = AnimationCurve.Linear(0, 0, 1, 1);
        [SerializeField]
        private AnimationCurve fadeOutCuve = AnimationCurve.Linear(0, 1, 1, 0);

        /// <summary>
        /// A looping clip completes the effect right away, while a non-looping one completes after
        /// its length, so a 2.4 s clip completes 2.4 s later. The loop flag is written on every
        /// call, so an earlier looping play does not carry over.
        /// </summary>
        public void Play(BrainEffectInstance requestingEffect, AudioClip clipToPlay, bool loopAudio)
        {
            if (sourceHelper != null)
            {
                if (loopAudio)
                {
                    sourceHelper.UnityAudioSource.loop = loopAudio;
                    if (optionalPreset != null)
                    {
                        sourceHelper.ApplyPreset(optionalPreset);
                    }
                    sourceHelper.Play(clipToPlay);
                    Complete(requestingEffect);
                }
                else
                {
                    sourceHelper.UnityAudioSource.loop = loopAudio;
                    if (optionalPreset != null)
                    {
                        sourceHelper.ApplyPreset(optionalPreset);
                    }
                    sourceHelper.Play(clipToPlay);
                    TimeManager.Invoke(Complete, requestingEffect, clipToPlay.length);
                }
            }
            else
            {
                // Without a helper, only one-shot playback through AudioManager is done; a looping
                // request just logs an error.
                if (!loopAudio)
                {
                    Transform location = null;
                    if (OptionalNoHelperLocation != null)
                    {
                        location = OptionalNoHelperLocation;
                    }
                    else
                    {
                        location = transform;
                    }

                    if (optionalPreset != null)
                    {
                        AudioManager.Instance.Play(clipToPlay, optionalPreset, location, 1, 1);
                    }
                    else
                    {
                        AudioManager.Instance.Play(clipToPlay, location, 1, 1);
                    }
                    TimeManager.Invoke(Complete, requestingEffect, clipToPlay.length);
                }
                else
                {
                    Debug.LogError("Cannot play looping sound without AudioSource on " + gameObject.name, gameObject);
                }
            }
        }

        /// <summary>
        /// Stops the helper's source if one is assigned, and completes immediately either way.
        /// </summary>
        public void Stop(BrainEffectInstance requestingEffect)
        {
            if (sourceHelper != null)
            {
                sourceHelper.Stop();
            }
            Complete(requestingEffect);
        }

        /// <summary>
        /// Always goes through AudioManager at the fallback location, ignoring both the helper and
        /// the preset, and completes after the clip's length.
        /// </summary>
        public void PlayWithoutAudioSource(BrainEffectInstance requestingEffect, AudioClip clipToPlay)
        {
            Transform location = null;
            if (OptionalNoHelperLocation != null)
            {
                location = OptionalNoHelperLocation;
            }
            else
            {
                location = transform;
            }

            AudioManager.Instance.Play(clipToPlay, location, 1, 1);
            TimeManager.Invoke(Complete, requestingEffect, clipToPlay.length);
        }

        /// <summary>
        /// Unless overrideCurveLength is set, a length of zero is passed to ApplyVolumeCurve.
        /// Completion is always timed from fadeInCurve's last key, which is one second with the
        /// default curve.
        /// </summary>
        public void FadeIn(BrainEffectInstance requestingEffect, AudioClip clipToPlay, bool overrideCurveLength = false, float newFadeOutLength = 0)
        {
            if (sourceHelper != null)
            {
                if (!overrideCurveLength)
                {
                    newFadeOutLength = 0;
                }
                sourceHelper.Play(clipToPlay);
                sourceHelper.ApplyVolumeCurve(fadeInCurve, newFadeOutLength);
            }
            else
            {
                Debug.LogError("Couldn't find an AudioSource on " + gameObject.name, gameObject);
            }
            TimeManager.Invoke(Complete, requestingEffect, fadeInCurve.keys[fadeInCurve.keys.Length - 1].time);
        }

        /// <summary>
        /// Only fades a source that is already playing. Stop is scheduled when the applied fade ends, and
        /// the effect completes at the curve's last key time even after an error.
        /// </summary>
        public void FadeOut(BrainEffectInstance requestingEffect, bool overrideCurveLength = false, float newFadeOutLength = 0)
        {
            if (sourceHelper != null)
            {
                if (sourceHelper.IsPlaying)
                {
                    if (!overrideCurveLength)
                    {
                        newFadeOutLength = 0;
                    }
                    sourceHelper.ApplyVolumeCurve(fadeOutCuve, newFadeOutLength);
                    // Stop waits for the override length when it is non-zero, and otherwise for
                    // the curve's last key time: an override of 2.5 s stops after 2.5 s, the
                    // default curve after 1 s.
                    TimeManager.Invoke(sourceHelper.Stop, newFadeOutLength != 0 ? newFadeOutLength : fadeOutCuve.keys[fadeOutCuve.keys.Length - 1].time);
                }
                else
                {
                    Debug.LogError("Cannot Fade Out AudioSource without it playing." + sourceHelper.gameObject.name, sourceHelper.gameObject);
                }
            }
            else
            {
                Debug.LogError("Couldn't find an AudioSource on " + gameObject.name, gameObject);
            }
            TimeManager.Invoke(Complete, requestingEffect, fadeOutCuve.keys[fadeOutCuve.keys.Length - 1].time);
        }
    }
}
