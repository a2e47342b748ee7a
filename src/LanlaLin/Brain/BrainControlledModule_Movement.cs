/*
 * Moves and rotates this object for brain effects, either over time with coroutines or instantly.
 * Only one request is tracked at a time. Every public method first calls CheckRequest, which stops
 * any running tween, completes the previous effect and records the new one. TweenComplete later
 * completes the recorded effect and clears it. Each routine lerps from the pose captured at its
 * start to the target by elapsed/duration and finally snaps to the exact target, so a zero or
 * negative duration gives an instant move.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_Movement : BrainControlledModule
    {
        /// <summary>
        /// Holds the effect whose completion is still owed, and is null when idle. Superseded
        /// effects are completed, not dropped, so anything waiting on them is released.
        /// </summary>
        BrainEffectInstance currentRequestingEffect = null;

        /// <summary>
        /// Handle kept so that a new request can stop the tween already running.
        /// </summary>
        Coroutine currentTweenRoutine = null;

        public void TweenToPositionOfPoint(BrainEffectInstance requestingEffect, UniqueObjectData point, float duration)
        {
            CheckRequest(requestingEffect);

            // If the point cannot be resolved, the request completes at once with a warning and
            // nothing moves.
            var localObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(point);
            if (localObject != null)
            {
                currentTweenRoutine = StartCoroutine(MoveRoutine(localObject.transform.position, duration));
            }
            else
            {
                Debug.LogWarning("Invalid Transform");
                TweenComplete();
            }
        }

        public void TweenToPosition(BrainEffectInstance requestingEffect, Vector3 position, bool isRelative, float duration)
        {
            CheckRequest(requestingEffect);

            Vector3 finalPos = position;
            if(isRelative)
            {
                // Relative offsets are in world space and are added to the current position: an
                // offset of (0,1,0) with the object at (2,0,0) targets (2,1,0).
                finalPos += this.transform.position;
            }
            currentTweenRoutine = StartCoroutine(MoveRoutine(finalPos, duration));
        }

        IEnumerator MoveRoutine(Vector3 pos, float duration)
        {
            // Progress is elapsed/duration, clamped to 1. With a duration of 2 and a 0.5 s frame,
            // t is 0.25. The last frame is clamped so that t ends at exactly 1.
            if(duration > 0)
            {
                Vector3 originalPosition = this.transform.position;

                float timeElapsed = 0;
                while (timeElapsed < duration)
                {
                    timeElapsed += Time.deltaTime;
                    if (timeElapsed > duration)
                    {
                        timeElapsed = duration;
                    }
                    this.transform.position = Vector3.Lerp(originalPosition, pos, timeElapsed / duration);
                    yield return null;
                }
            }
            

            // The final snap lands on the exact target even when a duration of 0 or less skipped
            // the loop.
            this.transform.position = pos;
            this.TweenComplete();
        }

        public void TweenToLocalPosition(BrainEffectInstance requestingEffect, Vector3 localPosition, bool isRelative, float duration)
        {
            CheckRequest(requestingEffect);
            
            Vector3 finalPos = localPosition;
            if(isRelative)
            {
                // The target is in the parent's space, so the object follows the parent if the
                // parent moves during the tween.
                finalPos += this.transform.localPosition;
            }
            currentTweenRoutine = StartCoroutine(MoveLocalRoutine(finalPos, duration));
        }

        IEnumerator MoveLocalRoutine(Vector3 pos, float duration)
        {
            
            if(duration > 0)
            {
                Vector3 originalPosition = this.transform.localPosition;

                float timeElapsed = 0;
                while (timeElapsed < duration)
                {
                    timeElapsed += Time.deltaTime;
                    if (timeElapsed > duration)
                    {
                        timeElapsed = duration;
                    }
                    this.transform.localPosition = Vector3.Lerp(originalPosition, pos, timeElapsed / duration);
                    yield return null;
                }
            }
           

            this.transform.localPosition = pos;
            this.TweenComplete();
        }

        public void TweenToRotationOfPoint(BrainEffectInstance requestingEffect, UniqueObjectData point, float duration)
        {
            CheckRequest(requestingEffect);

            var localObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(point);
            if (localObject != null)
            {
                currentTweenRoutine = StartCoroutine(RotateRoutine(localObject.transform.rotation, duration));
            }
            else
            {
                // Unlike the position variant, an unresolved point completes here without a
                // warning.
                TweenComplete();
            }
        }

        public void TweenToRotation(BrainEffectInstance requestingEffect, Vector3 rotation, bool isRelative, float duration)
        {
            CheckRequest(requestingEffect);
            
            Vector3 finalPos = rotation;
            if(isRelative)
            {
                // Relative rotation adds Euler angles component by component: (0,90,0) on a
                // current (0,30,0) gives (0,120,0).
                finalPos += this.transform.eulerAngles;
            }
            currentTweenRoutine = StartCoroutine(RotateRoutine(Quaternion.Euler(finalPos), duration));
        }
        
        IEnumerator RotateRoutine(Quaternion rotation, float duration)
        {
            if(duration > 0)
            {
                float timeElapsed = 0;
                
                Quaternion originalRotation = this.transform.rotation;
                while (timeElapsed < duration)
                {
                    timeElapsed += Time.deltaTime;
                    if(timeElapsed > duration)
                    {
                        timeElapsed = duration;
                    }
                    this.transform.rotation = Quaternion.Lerp(originalRotation, rotation, timeElapsed / duration);
                    yield return null;
                }
            }
            

            this.transform.rotation = rotation;
            
            TweenComplete();
        }

        public void TweenToPosRotOfPoint(BrainEffectInstance requestingEffect, UniqueObjectData point, float duration)
        {
            CheckRequest(requestingEffect);

            var localObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(point);
            if (localObject != null)
            {
                currentTweenRoutine = StartCoroutine(MoveAndRotateRoutine(localObject.transform.position, localObject.transform.rotation, duration));
            }
            else
            {
                TweenComplete();
            }
        }

        public void TweenToPosRot(BrainEffectInstance requestingEffect, Vector3 position, bool positionIsRelative, Vector3 rotation, bool rotationIsRelative, float duration)
        {
            CheckRequest(requestingEffect);

            Vector3 finalPos = position;
            if (positionIsRelative)
            {
                finalPos += this.transform.position;
            }

            Vector3 finalRot = rotation;
            if(rotationIsRelative)
            {
                finalRot += this.transform.eulerAngles;
            }

            currentTweenRoutine = StartCoroutine(MoveAndRotateRoutine(finalPos, Quaternion.Euler(finalRot), duration));
        }

        IEnumerator MoveAndRotateRoutine(Vector3 pos, Quaternion rot, float duration)
        {
            if(duration > 0)
            {
                float timeElapsed = 0;
                Quaternion originalRotation = this.transform.rotation;
                Vector3 originalPosition = this.transform.position;
                while (timeElapsed < duration)
                {
                    timeElapsed += Time.deltaTime;
                    if(timeElapsed > duration)
                    {
                        timeElapsed = duration;
                    }
                    // Position and rotation share one t, so both arrive on the same frame.
                    this.transform.rotation = Quaternion.Lerp(originalRotation, rot, timeElapsed / duration);
                    this.transform.position = Vector3.Lerp(originalPosition, pos, timeElapsed / duration);
                    yield return null;
                }
            }
            
            
            this.transform.position = pos;
            this.transform.rotation = rot;
           
            TweenComplete();
        }

        public void TeleportToPoint(BrainEffectInstance requestingEffect, UniqueObjectData point)
        {
            CheckRequest(requestingEffect);

            var localObject = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(point);
            if(localObject != null)
            {
                // Teleporting also goes through CheckRequest, so it cancels any tween in progress
                // before snapping.
                this.transform.position = localObject.transform.position;
                this.transform.rotation = localObject.transform.rotation;
            }
            // The teleport completes right away, whether or not the point resolved.
            TweenComplete();
        }

        void CheckRequest(BrainEffectInstance requestingEffect)
        {
            // The old routine is stopped before anything is completed. Otherwise it could later
            // call TweenComplete and complete the new effect early.
            if (currentTweenRoutine != null)
            {
                StopCoroutine(currentTweenRoutine);
                currentTweenRoutine = null;
            }
            if(currentRequestingEffect != null)
            {
                // The superseded effect is completed rather than abandoned.
                Complete(currentRequestingEffect);
            }
            currentRequestingEffect = requestingEffect;
        }

        void TweenComplete()
        {
            if (currentRequestingEffect != null)
            {
                Complete(currentRequestingEffect);
            }
            currentRequestingEffect = null;
        }
    }
}
