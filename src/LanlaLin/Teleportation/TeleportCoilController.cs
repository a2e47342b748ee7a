/*
 * Gives feedback for a teleport coil. SetSelected shows and aims a cone, spins the spinner, starts
 * the particles and starts the coil sound. SetDeselected and Spark stop the spin and the sound,
 * and Spark also plays a spark effect at the destination at the same offset the head had from the
 * source. The coil sound runs as start clip, then loop, then end clip, with three flags keeping
 * the two coroutines from overlapping.
 */
using System.Collections;
using UnityEngine;
using LanlaLin.Audio;

namespace LanlaLin.Teleportation
{
    public class TeleportCoilController : MonoBehaviour
    {
        [SerializeField] GameObject cone;
        [SerializeField] Renderer coneRenderer;
        [SerializeField] ParticleSystem teleportPFX;
        [SerializeField] Animator animator;
        [SerializeField] Color teleportDefaultColor = Color.cyan;
        [SerializeField] Color teleportBlockedColor = Color.red;
        [SerializeField] float spinnerSpeedAtMax = 100f;
        [SerializeField] RotateAtSpeedWithAcceleration spinner;
        [SerializeField] TeleportSparkFX teleportSparkFX;
        
        [SerializeField] private AudioSourceHelper coilLorvevelAudioSource;
        [SerializeField] private AudioClip coilStartClip;
        [SerializeField] private AudioClip coilLooptClip;
        [SerializeField] private AudioClip coilEndClip;
        [SerializeField] private AudioClip telecortSmokeClip;
        [SerializeField] private AudioClip coneDropSound;
            
        /// <summary>
        /// Set when the start clip begins and cleared after the end clip plays, so each selection
        /// starts the sound at most once.
        /// </summary>
        private bool didCoilStart = false;
        private bool isAudioLooping = false;
        /// <summary>
        /// True while a stop waits for the start clip to finish, which blocks a second stop in that
        /// window.
        /// </summary>
        private bool isWaitingStartClip = false;
        private float clipLength;
        
        public void SetSelected(Vector3 coneTarget)
        {
            // Only the first selection while the cone is hidden turns it on, plays the drop sound
            // and scales it in; later calls only re-aim it.
            if (!cone.activeInHierarchy)
            {
                cone.SetActive(true);
                AudioManager.Instance.Play(coneDropSound, cone.transform.position, 1f, 1f);
                TeleportTween(cone.transform);
            }

            cone.transform.LookAt(coneTarget);
            spinner.SetSpeed(Vector3.up * spinnerSpeedAtMax);
            
            if (teleportPFX != null && !teleportPFX.isPlaying)
            {
                teleportPFX.Play();
            }

            // Runs on every call, but StartCoilSound does nothing while the source is playing or a
            // start is already under way.
            StartCoroutine(StartCoilSound());
        }

        public void SetDeselected()
        {
            // StartCoroutine needs an active, enabled component, so an inactive coil skips hiding
            // and stopping here.
            if(this.isActiveAndEnabled)
            {
                cone.SetActive(false);
                spinner.SetSpeed(Vector3.zero);
                
                StartCoroutine(StopCoilSound());
            }
        }

        public void SetBlockedColor()
        {
            // Renderer.material gives this renderer its own material copy, so the tint changes
            // only this coil.
            coneRenderer.material.SetColor("_TintColor", teleportBlockedColor);
        }

        public void SetClearColor()
        {
            coneRenderer.material.SetColor("_TintColor", teleportDefaultColor);
        }

        public void SetExtended(bool isExtended)
        {
            animator.SetBool("IsExtended", isExtended);
        }

        static void TeleportTween(Transform t)
        {
            Go.killAllTweensWithTarget(t);
            t.localScale = Vector3.zero;
            Go.to(t, 0.3f, new GoTweenConfig().scale(Vector3.one, false));
        }

        /// <summary>
        /// Positions the spark by taking the head's position in from's local space, keeping its x
        /// and z with the effect's previous y value, and mapping that point through to. Example: a
        /// head 0.5 to the right of from puts the spark 0.5 to the right of to.
        /// </summary>
        public void Spark(Transform from, Transform to)
        {
            // The spin and coil sound stop only when a spinner is assigned.
            if (spinner != null)
            {
                spinner.SetSpeed(Vector3.zero);
                StartCoroutine(StopCoilSound());
            }

            if (teleportSparkFX != null)
            {
                float storedSparkY;
                
                storedSparkY = teleportSparkFX.transform.position.y;

                teleportSparkFX.transform.position =
                    from.InverseTransformPoint(LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform.position);

                teleportSparkFX.transform.position = to.TransformPoint(new Vector3(teleportSparkFX.transform.position.x,
                    storedSparkY,
                    teleportSparkFX.transform.position.z));
                
                StartCoroutine(teleportSparkFX.PlaySpark());
                AudioManager.Instance.Play(telecortSmokeClip, teleportSparkFX.transform, 1f, 1f);
            }
        }
        
        /// <summary>
        /// Plays the start clip once, waits its full length, then switches the same source to the
        /// looping clip.
        /// </summary>
        IEnumerator StartCoilSound()
        {
            if (coilLorvevelAudioSource != null && !coilLorvevelAudioSource.IsPlaying && !didCoilStart)
            {
                didCoilStart = true;
                
                coilLorvevelAudioSource.Clip = coilStartClip;
                coilLorvevelAudioSource.UnityAudioSource.loop = false;
                isAudioLooping = false;
                coilLorvevelAudioSource.Play();

                clipLength = coilStartClip.length;

                yield return new WaitForSeconds(clipLength);

                coilLorvevelAudioSource.Clip = coilLooptClip;
                coilLorvevelAudioSource.UnityAudioSource.loop = true;
                coilLorvevelAudioSource.Play();
                isAudioLooping = true;
                
            }
        }

        /// <summary>
        /// Runs only after a start and not during another stop. If the start clip is still playing,
        /// it waits that clip's length, then plays the end clip once and clears the flags so the
        /// next selection can start again.
        /// </summary>
        IEnumerator StopCoilSound()
        {
            if (coilLorvevelAudioSource != null && coilLorvevelAudioSource.IsPlaying && !isWaitingStartClip && didCoilStart)
            {
                if (!isAudioLooping)
                {
                    isWaitingStartClip = true;
                    
                    clipLength = coilStartClip.length;
                    yield return new WaitForSeconds(clipLength);
                }
                
                coilLorvevelAudioSource.Stop();
                coilLorvevelAudioSource.Clip = coilEndClip;
                coilLorvevelAudioSource.UnityAudioSource.loop = false;
                isAudioLooping = false;
                coilLorvevelAudioSource.Play();
                isWaitingStartClip = false;
                didCoilStart = false;
            }
        }
    }
}
