/*
 * Makes an AudioSourceHelper directional: each frame while the helper plays, the angle between
 * this object's forward axis and the current audio listener becomes a 0-to-1 scalar that sets the
 * helper's VolumeScale and a low-pass cutoff. The component starts disabled and is switched on and
 * off by the helper's play-started and play-finished callbacks, so Update runs only during
 * playback. Subscribing to onPlayFinished also makes the helper start its completion watcher on
 * Play.
 */
using UnityEngine;

namespace LanlaLin.Audio
{
    [RequireComponent(typeof(AudioLowPassFilter))]
    [RequireComponent(typeof(AudioSourceHelper))]
    public class DirectionalAudio : MonoBehaviour
    {
        #region Private Constants

        private const float DefaultLowPassFreq = 5000f;

        #endregion

        #region Private Fields, Properties

        private AudioLowPassFilter lowPassFilter;
        private AudioSourceHelper audioSourceHelper;

        #endregion

        #region Serialized Fields

        /// <summary>
        /// Inside this angle from forward the scalar is 1; at or beyond directionFalloffAngle it is
        /// 0, falling linearly in between.
        /// </summary>
        [Range(0f, 180f)]
        [SerializeField]
        private float directionConeAngle = 25f;

        [Range(0f, 180f)]
        [SerializeField]
        private float directionFalloffAngle = 90f;

        /// <summary>
        /// Floor for the volume scale, reached when the listener is at or beyond the falloff angle.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float directionMinVolumeScale = 0.2f;

        [SerializeField]
        [Range(0f, 22000f)]
        private float directionMinLowPassFreq = 1500f;

        [Range(0f, 22000f)]
        [SerializeField]
        private float directionMaxLowPassFreq = 22000;

        #endregion

        #region Public Properties

        public float DirectionConeAngle
        {
            get
            {
                return directionConeAngle;
            }
            set
            {
                directionConeAngle = value;
            }
        }

        public float DirectionFalloffAngle
        {
            get
            {
                return directionFalloffAngle;
            }
            set
            {
                directionFalloffAngle = value;
            }
        }

        public float DirectionMinVolumeScale
        {
            get
            {
                return directionMinVolumeScale;
            }
            set
            {
                directionMinVolumeScale = value;
            }
        }

        public float DirectionMinLowPassFreq
        {
            get
            {
                return directionMinLowPassFreq;
            }
            set
            {
                directionMinLowPassFreq = value;
            }
        }

        public float DirectionMaxLowPassFreq
        {
            get
            {
                return directionMaxLowPassFreq;
            }
            set
            {
                directionMaxLowPassFreq = value;
            }
        }

        #endregion

        #region MonoBehaviour Functions

        private void Awake()
        {
            audioSourceHelper = GetComponent<AudioSourceHelper>();
            audioSourceHelper.OnPlayStarted += AudioSourceHelper_OnPlayStarted;
            // With onPlayFinished non-null, Play on the helper starts its watcher, so natural ends
            // as well as interruptions switch this component off.
            audioSourceHelper.onPlayFinished += AudioSourceHelper_OnPlayFinished;

            // Reuses the filter that the RequireComponent attribute adds, and creates one only
            // when none is found.
            lowPassFilter = GetOrCreateLowPassFilter();

            // Disable until the Audio Source plays
            enabled = false;
        }

        private void OnDestroy()
        {
            if (audioSourceHelper != null)
            {
                audioSourceHelper.OnPlayStarted -= AudioSourceHelper_OnPlayStarted;
                // Unsubscribes so the helper holds no handlers that point at this destroyed
                // component.
                audioSourceHelper.onPlayFinished -= AudioSourceHelper_OnPlayFinished;
            }
        }

        private void AudioSourceHelper_OnPlayStarted(AudioSourceHelper source, AudioClip clip)
        {
            enabled = true;
        }

        private void AudioSourceHelper_OnPlayFinished(AudioSourceHelper source, bool didComplete)
        {
            enabled = false;
        }

        private void OnDrawGizmosSelected()
        {
            // Draw (cached off) audio source helper... if that reference is set.
            if (audioSourceHelper == null)
            {
                // Gizmos draw in the editor, where Awake may not have run, so the reference is
                // looked up on demand.
                audioSourceHelper = GetComponent<AudioSourceHelper>();
            }

            if (audioSourceHelper != null)
            {
                DirectionalAudioRenderer.DrawDirectionalAudioGizmo(audioSourceHelper, this,
                                                                   Color.red, Color.yellow);
            }
        }

        private void Update()
        {
            // The manager must supply a current listener on every frame the component is enabled.
            AudioListener listener = AudioManager.Instance.CurrentAudioListener;
            float directionalScalar = CalculateDirectionalScalar(listener.transform);

            // Scale volume
            float directionalVolumeMultiplier = 1f - directionMinVolumeScale;
            // Maps the scalar onto directionMinVolumeScale to 1: with a minimum of 0.2 and a
            // scalar of 0.5 the scale is 0.6. The helper's volume curve coroutine writes the same
            // VolumeScale when one runs.
            audioSourceHelper.VolumeScale = directionMinVolumeScale + directionalScalar * directionalVolumeMultiplier;

            // With the default 1500 and 22000 Hz limits, a scalar of 0.5 gives a cutoff of 11750
            // Hz.
            lowPassFilter.cutoffFrequency = Mathf.Lerp(directionMinLowPassFreq,
                                                       directionMaxLowPassFreq, 
                                                       directionalScalar);
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Determines how much the given transform lies in front of this transform.
        /// It calculates the angle between this transform's forward axis and the direction to the target
        /// and returns a normalized float value, where 1.0 means the target lies within the direction cone
        /// and 0.0 means it lies at or beyond the falloff angle.
        /// </summary>
        public float CalculateDirectionalScalar(Transform targetTransform)
        {
            // Convert the target's position to local space.
            // Local space has "z" along the forward axis.
            Vector3 localAudioListenerPos = transform.worldToLocalMatrix.MultiplyPoint3x4(targetTransform.position); // World to local
            // The angle is measured in local space, so it follows this object's rotation as well
            // as the listener's position.
            float angleFromAxis = Vector3.Angle(localAudioListenerPos.normalized, Vector3.forward);
            // Example with a cone of 25 and a falloff of 90: an angle of 57.5 gives (57.5 - 90) /
            // (25 - 90) = 0.5, an angle of 10 gives 1.23, clamped to 1, and an angle of 120 gives
            // a negative value, clamped to 0.
            return Mathf.Clamp01((angleFromAxis - directionFalloffAngle) / (directionConeAngle - directionFalloffAngle));
        }

        #endregion

        #region Private Functions

        private AudioLowPassFilter GetOrCreateLowPassFilter()
        {
            AudioLowPassFilter filter = GetComponent<AudioLowPassFilter>();
            if (filter == null)
            {
                filter = gameObject.AddComponent<AudioLowPassFilter>();
            }

            return filter;
        }
        #endregion
    }
}
