/*
 * Drives a Unity Animator from brain effects: plain state plays, triggers, crossfades, stops, and
 * plays combined with teleporting or reparenting, most of them also firing matching foley. The
 * voice variants hand the clip to a voice module on the same GameObject and start a coroutine.
 * That coroutine delays the animation by the gap between the time the voice module returns and the
 * clip length. Completion of the effect is scheduled for that returned time. When the animator is
 * set to stay disabled until needed, Awake switches it off and every entry point switches it back
 * on before driving it.
 */
using UnityEngine;
using System.Collections;
using LanlaLin.Brain;
using LanlaLin.Audio;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_Animation : BrainControlledModule
    {
        /// <summary>
        /// When set, the animator is disabled in Awake and enabled again by each method that drives
        /// it.
        /// </summary>
        [SerializeField]
        private bool disableAnimatorUntilNeeded = false;
        [SerializeField]
        private Animator animator;
        [SerializeField]
        private AnimatorClipInfo[] clips;

        /// <summary>
        /// Optional; when assigned, every method that starts a named animation, except the
        /// crossfade method, also plays the foley keyed by that name.
        /// </summary>
        [SerializeField]
        private FoleyController foleyController;

        /// <summary>
        /// Looked up on this GameObject in Awake; when absent, the voice methods log an error and
        /// complete the effect without animating.
        /// </summary>
        private BrainControlledModule_Voice optionalVoiceModule;

        /// <summary>
        /// The voice module is cached before base.Awake runs; disabling the animator here keeps it
        /// idle until a brain effect asks for an animation.
        /// </summary>
        public override void Awake()
        {
            optionalVoiceModule = GetComponent<BrainControlledModule_Voice>();
            base.Awake();
            if (disableAnimatorUntilNeeded)
            {
                animator.enabled = false;
            }
        }

        /// <summary>
        /// Sets the trigger and completes immediately; the resulting transition is left to the
        /// animator controller, and foley is keyed by the trigger name.
        /// </summary>
        public void PlayAnimationTrigger(BrainEffectInstance requestingEffect, string animationToTrigger)
        {
            if (disableAnimatorUntilNeeded)
            {
                animator.enabled = true;
            }

            animator.SetTrigger(animationToTrigger);

            if (foleyController != null)
            {
                foleyController.PlayFoleyForAnimation(animationToTrigger);
            }
            Complete(requestingEffect);
        }

        /// <summary>
        /// Jumps straight to the named state with no blend and completes the effect immediately,
        /// without waiting for the animation to finish.
        /// </summary>
        public void PlayAnimation(BrainEffectInstance requestingEffect, string animation)
        {
            if (disableAnimatorUntilNeeded)
            {
                animator.enabled = true;
            }
            animator.Play(animation);

            if (foleyController != null)
            {
                foleyController.PlayFoleyForAnimation(animation);
            }
            Complete(requestingEffect);
        }

        /// <summary>
        /// Plays a voice clip together with an animation state. The effect completes after the time
        /// returned by the voice module, not when the animation ends.
        /// </summary>
        public void PlayAnimationWithVoice(BrainEffectInstance requestingEffect, string animStateName, AudioClip clip)
        {
            if (optionalVoiceModule != null)
            {
                if (disableAnimatorUntilNeeded)
                {
                    animator.enabled = true;
                }

                float returnTime = 0;
                bool animationStateFound = false;

                // Searches every layer for the state by hash, and the result is passed to the
                // voice module as a flag; a null or empty name counts as not found.
                if (!string.IsNullOrEmpty(animStateName))
                {
                    int animHash = Animator.StringToHash(animStateName);
                    // Search all layers for a matching state
                    for (int i = 0; i < animator.layerCount; i++)
                    {
                        if (animator.HasState(i, animHash))
                        {
                            animationStateFound = true;
                            break;
                        }
                    }
                }
                
                // The delay is how much longer the returned time is than the clip: a returned 4.0
                // s for a 3.2 s clip starts the animation 0.8 s later. A negative difference also
                // means no wait, because the coroutine waits only when the delay is positive.
                returnTime = optionalVoiceModule.PlayVO_NonBrainAndGetLength(clip, !animationStateFound);
                float waitTimeDifference = returnTime - clip.length;
                if (returnTime == 0.0f)
                {
                    waitTimeDifference = 0;
                }

                // The coroutine and the completion timer run independently, so completing the
                // effect does not wait on the state lookup or the crossfade.
                StartCoroutine(WaitAndDoAnimation(animStateName, clip, waitTimeDifference));
                TimeManager.Invoke(Complete, requestingEffect, returnTime);
            }
            else
            {
                Debug.LogError("Can't do PlayAnimationWithVoice because a voice module was not found!", gameObject);
                Complete(requestingEffect);
            }
        }
        
        /// <summary>
        /// Uses the clip's asset name as the state name, so a state must be named exactly like the
        /// clip for anything to animate.
        /// </summary>
        public void PlayAnimationWithVoiceSameName(BrainEffectInstance requestingEffect, AudioClip clip)
        {
            PlayAnimationWithVoice(requestingEffect, clip.name, clip);
        }

        /// <summary>
        /// Same flow as PlayAnimationWithVoice, except that the voice module also receives the
        /// possible interrupt clips, and a null clip counts as length zero.
        /// </summary>
        public void PlayAnimationWithVoiceWithInterrupt(BrainEffectInstance requestingEffect, string animStateName, AudioClip clip, AudioClip[] possibleInterruptClips)
        {
            if (optionalVoiceModule != null)
            {
                if (disableAnimatorUntilNeeded)
                {
                    animator.enabled = true;
                }

                float returnTime = 0;
                bool animationStateFound = false;

                if (!string.IsNullOrEmpty(animStateName))
                {
                    int animHash = Animator.StringToHash(animStateName);
                    // Search all layers for a matching state
                    for (int i = 0; i < animator.layerCount; i++)
                    {
                        if (animator.HasState(i, animHash))
                        {
                            animationStateFound = true;
                            break;
                        }
                    }
                }

                returnTime = optionalVoiceModule.PlayVOWithInterrupt_NonBrainAndGetLength(clip, possibleInterruptClips, !animationStateFound);
                // A returned 5.0 s with a 4.0 s clip delays the animation by 1.0 s; with a null
                // clip, the whole returned time becomes the delay.
                float waitTimeDifference = returnTime - (clip != null ? clip.length : 0);
                if (returnTime == 0.0f)
                {
                    waitTimeDifference = 0;
                }

                StartCoroutine(WaitAndDoAnimation(animStateName, clip, waitTimeDifference));
                TimeManager.Invoke(Complete, requestingEffect, returnTime);
            }
            else
            {
                Debug.LogError("Can't do PlayAnimationWithVoice because a voice module was not found!", gameObject);
                Complete(requestingEffect);
            }
        }

        /// <summary>
        /// The state name comes from clip.name, so this entry point needs a non-null clip.
        /// </summary>
        public void PlayAnimationWithVoiceWithInterruptSameName(BrainEffectInstance requestingEffect, AudioClip clip, AudioClip[] possibleInterruptClips)
        {
            PlayAnimationWithVoiceWithInterrupt(requestingEffect, clip.name, clip, possibleInterruptClips);
        }

        /// <summary>
        /// Waits delayTime seconds when it is positive, then starts the named state on the first
        /// layer that contains it; forceNoCrossFade makes it restart the state instead of blending.
        /// </summary>
        IEnumerator WaitAndDoAnimation(string animStateName, AudioClip clip, float delayTime, bool forceNoCrossFade = false)
        {
            if (delayTime > 0)
            {
                yield return new WaitForSeconds(delayTime);
            }

            if (!string.IsNullOrEmpty(animStateName))
            {
                if (disableAnimatorUntilNeeded)
                {
                    animator.enabled = true;
                }
                int animHash = Animator.StringToHash(animStateName);
                // Search all layers for a matching state
                for (int i = 0; i < animator.layerCount; i++)
                {
                    if (animator.HasState(i, animHash))
                    {
                        // If the layer already sits in the requested state, Play restarts it from
                        // normalized time 0; otherwise it crossfades over 0.025 of normalized
                        // time.
                        int oldState = animator.GetCurrentAnimatorStateInfo(i).shortNameHash;
                        
                        // Use shorthash match to prevent hash collision matching
                        if (oldState == animHash || forceNoCrossFade)
                        {
                            animator.Play(animHash, i, 0);
                        }
                        else
                        {
                            animator.CrossFade(animStateName, 0.025f);
                        }

                        if (foleyController != null)
                        {
                            foleyController.PlayFoleyForAnimation(animStateName);
                        }

                        // Compares the current clip length on the matched layer with the voice
                        // clip: 3.5 s against 3.2 s gives 0.3 s, above the 0.1 s tolerance, so a
                        // warning is logged, while 3.0 s against 3.2 s passes. Either way the loop
                        // stops at this layer. The layer's current state needs at least one clip.
                        float checkAnimLength = animator.GetCurrentAnimatorClipInfo(i)[0].clip.length;
                        float checkClipLength = clip != null ? clip.length : 0;
                        float checkDifference = checkAnimLength - checkClipLength;
                        if (checkDifference <= 0.1f)
                        {
                            break;
                        }
                        else
                        {
                            Debug.LogWarning("Time validation failed on the WaitAndDoAnimation side, letting it go for now (talk to Alex about this)", gameObject);
                            break;
                        }
                    }
                }
            }
        }

        public void StopAnimating(BrainEffectInstance requestingEffect)
        {
            if (disableAnimatorUntilNeeded)
            {
                animator.enabled = true;
            }
            animator.Stop();
            Complete(requestingEffect);
        }
        
        /// <summary>
        /// Blends over 0.025 of normalized time and completes immediately; unlike the other play
        /// methods, it plays no foley.
        /// </summary>
        public void PlayAnimationWithCrossfade(BrainEffectInstance requestingEffect, string animation)
        {
            if (disableAnimatorUntilNeeded)
            {
                animator.enabled = true;
            }
            animator.CrossFade(animation, 0.025f);
            Complete(requestingEffect);
        }

        /// <summary>
        /// Moves to the point before playing; if the point cannot be resolved, the object stays
        /// where it is and the animation still plays.
        /// </summary>
        public void TeleportAndPlayAnimation(BrainEffectInstance requestingEffect, UniqueObjectData point, string animation)
        {
            if (disableAnimatorUntilNeeded)
            {
                animator.enabled = true;
            }

            TeleportToPoint(point);
            animator.Play(animation);

            if (foleyController != null)
            {
                foleyController.PlayFoleyForAnimation(animation);
            }
            Complete(requestingEffect);
        }

        /// <summary>
        /// Reparents before playing; a null newParent moves the object under the transient scene
        /// root instead of leaving it in place.
        /// </summary>
        public void ParentSelfAndPlayAnimation(BrainEffectInstance requestingEffect, UniqueObjectData newParent, bool zeroOutTransformAfterParenting, string animation)
        {
            if (disableAnimatorUntilNeeded)
            {
                animator.enabled = true;
            }

            ParentSelf(newParent, zeroOutTransformAfterParenting);

            animator.Play(animation);

            if (foleyController != null)
            {
                foleyController.PlayFoleyForAnimation(animation);
            }
            Complete(requestingEffect);
        }

        /// <summary>
        /// Copies the resolved object's world position and rotation only; scale is left unchanged.
        /// </summary>
        private void TeleportToPoint(UniqueObjectData point)
        {
            UniqueObject pointObj = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(point);
            if (pointObj != null)
            {
                transform.position = pointObj.transform.position;
                transform.rotation = pointObj.transform.rotation;
            }
        }

        /// <summary>
        /// A non-null parent that cannot be resolved leaves the hierarchy unchanged and logs
        /// nothing.
        /// </summary>
        private void ParentSelf(UniqueObjectData newParent, bool zeroOutTransformAfterParenting)
        {
            if (newParent != null)
            {
                UniqueObject newParentObj = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(newParent);
                if (newParentObj != null)
                {
                    SetParentInternal(transform, newParentObj.transform, zeroOutTransformAfterParenting);
                }
            }
            else
            {
                SetParentInternal(transform, this.GetTransientSceneRoot(), zeroOutTransformAfterParenting);
            }
        }

        /// <summary>
        /// SetParent keeps the world pose; zeroing afterwards snaps the object to the parent's
        /// origin with identity rotation and unit scale.
        /// </summary>
        private void SetParentInternal(Transform setting, Transform parent, bool zeroOutTransformAfterParenting)
        {
            setting.SetParent(parent);
            if (zeroOutTransformAfterParenting)
            {
                setting.transform.localPosition = Vector3.zero;
                setting.transform.localRotation = Quaternion.identity;
                setting.transform.localScale = Vector3.one;
            }
        }
    }
}
