/*
 * Plays a swing sound when a held object moves fast enough. While it is grabbed, Update starts one
 * sampling coroutine at a time, which estimates speed from the position change since the last
 * sample divided by refreshRate. That coroutine then starts a second one, which plays a random
 * clip with volume scaled by speed and a random pitch. It then blocks further sounds for
 * timeToWaitBetweenSwings. Releasing resets the first-sample flag, so each new grab starts from a
 * fresh position baseline.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin.Audio;

namespace LanlaLin
{
    public class SwingController : MonoBehaviour
    {
        [Header("Physics Settings")]
        [SerializeField]
        private float minimumVelocityToSwing = 1.5f;

        [SerializeField]
        private float velocityForMaxVolume = 5f;

        [SerializeField]
        private float timeToWaitBetweenSwings = 0.2f;

        [SerializeField]
        [Tooltip("RefreshRate is to optimize")]
        private float refreshRate = 0.05f;

        [SerializeField]
        private Transform swingEdgePos;
        
        [SerializeField]
        [Header("Audio Settings")]
        private AudioClip[] swingClips;

        [SerializeField]
        private GrabbableItem grabbableItem;

        private bool isSoundPlaying = false;
        private bool isHeld;
        private Vector3 prevPos;
        private float velocity;
        private bool isUpdatingVelocity;
        private bool isFirstTime = true;

        private void OnEnable()
        {
            // Falls back to a GrabbableItem on a parent. If none is found, no grab events arrive,
            // isHeld stays false and nothing plays.
            if (grabbableItem == null)
                grabbableItem = GetComponentInParent<GrabbableItem>();

            if (grabbableItem != null)
            {
                grabbableItem.OnGrabbed += Grabbed;
                grabbableItem.OnReleased += Released;
            }
        }

        private void OnDisable()
        {
            if (grabbableItem != null)
            {
                grabbableItem.OnGrabbed -= Grabbed;
                grabbableItem.OnReleased -= Released;
            }
            // The coroutines are stopped and their flags cleared, so Update restarts them.
            StopAllCoroutines();
            isUpdatingVelocity = false;
            isSoundPlaying = false;
        }

        private void Grabbed(GrabbableItem item)
        {
            isHeld = true;
        }

        private void Released(GrabbableItem item)
        {
            isHeld = false;
            // The next grab's first sample only resets prevPos, so movement made while not held is
            // never counted as a swing.
            isFirstTime = true;
        }

        private void Start()
        {
            prevPos = transform.position;
            velocity = 0;
        }

        private void Update()
        {
            if (isHeld && !isUpdatingVelocity)
                StartCoroutine(UpdateVelocity());
        }

        private IEnumerator UpdateVelocity()
        {
            isUpdatingVelocity = true;
            // Divides by refreshRate rather than the time actually elapsed. For example, moving
            // 0.1 units with a refreshRate of 0.05 reads as 2 units per second.
            velocity = Mathf.Abs(((transform.position - prevPos) / refreshRate).magnitude);
            if (isFirstTime)
            {
                prevPos = transform.position;
                isUpdatingVelocity = false;
                isFirstTime = false;
                yield break;
            }
            // Runs as its own coroutine, so the cooldown after a sound never delays sampling.
            StartCoroutine(PlaySoundIfFastEnough());
            prevPos = transform.position;
            yield return new WaitForSeconds(refreshRate);
            isUpdatingVelocity = false;
        }
        
        private IEnumerator PlaySoundIfFastEnough()
        {
            // Speeds of 100 or more are ignored, so a single large jump in position plays nothing.
            if(velocity >= minimumVelocityToSwing && velocity < 100f && swingClips != null && !isSoundPlaying)
            {
                isSoundPlaying = true;
                // Volume runs from 0.2 to 0.6. With velocityForMaxVolume at 5, a speed of 2.5
                // gives 0.4, and any speed of 5 or more gives 0.6.
                float swingVolume = Mathf.Lerp(0.2f, 0.6f, Mathf.Min(velocity / velocityForMaxVolume, 1f));
                // The integer overload of Random.Range excludes its upper bound, so every index in
                // the array can be chosen.
                int randomizedSwingClip = UnityEngine.Random.Range(0, swingClips.Length);
                AudioManager.Instance.Play(swingClips[randomizedSwingClip], this.transform, swingVolume, UnityEngine.Random.Range(0.8f, 1.1f));
                // isSoundPlaying stays true for this wait, so swings during the cooldown are
                // skipped, not queued.
                yield return new WaitForSeconds(timeToWaitBetweenSwings);
                isSoundPlaying = false;
            }
        }
    }
}
