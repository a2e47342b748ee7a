/*
 * Wraps an audio playback implementation, obtained from the AudioManager in Awake, in a
 * MonoBehaviour that keeps base volume and pitch apart from multiplying scales and pushes their
 * product to the implementation whenever either changes. Play starts the implementation and raises
 * OnPlayStarted, and if onPlayFinished is set it also runs a per-frame watcher that reports
 * completion. A new Play, Stop or disabling the component reports an interrupted play instead.
 * Presets copy settings from another helper, and coroutines drive the volume or pitch scale along
 * an AnimationCurve while playback lasts. With the enabling optimization on, the component
 * switches itself off when idle at Start, on Stop and when the watcher sees playback end, and
 * switches back on in Play.
 */
using UnityEngine;

namespace LanlaLin.Audio
{
    public class AudioSourceHelper : MonoBehaviour
    {
        #region Inner Classes, Structs, Enums, and Delegates

        /// <summary>
        /// Raised from Play after the implementation starts, with the clip the implementation then
        /// reports; for the parameterless Play this is whatever clip was already assigned.
        /// </summary>
        public delegate void PlayStartedHandler(AudioSourceHelper source, AudioClip clip);

        /// <summary>
        /// didComplete is true when the watcher saw playback end by itself, and false when a new
        /// Play, Stop or disabling the component cut an ongoing play short.
        /// </summary>
        public delegate void PlayFinishedHandler(AudioSourceHelper source, bool didComplete);

        /// <summary>
        /// Selects which scale ApplyCurveCoroutine writes and which coroutine handle tracks it.
        /// </summary>
        private enum ApplyCurveType
        {
            VolumeScale,
            PitchScale
        }

        #endregion

        #region Public Properties

        public event AudioSourceHelper.PlayStartedHandler OnPlayStarted;

        /// <summary>
        /// A public delegate field rather than an event, so callers can assign or clear it
        /// outright; it must be non-null when Play runs for a completion watcher to start, so a
        /// handler added mid-play hears only interruptions.
        /// </summary>
        public AudioSourceHelper.PlayFinishedHandler onPlayFinished;

        public bool IsPlaying { get { return implementation.IsPlaying; } }

        public bool Paused
        {
            get
            {
                return implementation.Paused;
            }
            set
            {
                implementation.Paused = value;
            }
        }

        /// <summary>
        /// The Range attribute limits only the Inspector slider; the Volume setter stores any value
        /// unclamped.
        /// </summary>
        [Range(0.0f, 1.0f)]
        [SerializeField]
        private float volume = 1.0f;

        public float Volume
        {
            get
            {
                return volume;
            }
            set
            {
                volume = value;
                UpdateImplementationVolume();
            }
        }

        [Range(0.0f, 3.0f)]
        [SerializeField]
        private float pitch = 1.0f;

        public float Pitch
        {
            get
            {
                return pitch;
            }
            set
            {
                pitch = value;
                UpdateImplementationPitch();
            }
        }

        /// <summary>
        /// A multiplier on volume, driven by curves and by DirectionalAudio, kept apart so the base
        /// Volume set by callers or presets survives their changes.
        /// </summary>
        [SerializeField]
        private float volumeScale = 1.0f;

        public float VolumeScale
        {
            get
            {
                return volumeScale;
            }
            set
            {
                volumeScale = value;
                UpdateImplementationVolume();
            }
        }

        [SerializeField]
        private float pitchScale = 1.0f;

        public float PitchScale
        {
            get
            {
                return pitchScale;
            }
            set
            {
                pitchScale = value;
                UpdateImplementationPitch();
            }
        }

        [HideInInspector]
        [SerializeField]
        private AudioSourceHelper preset;

        public AudioSourceHelper Preset
        {
            get
            {
                return preset;
            }
            set
            {
                preset = value;
                // While a preset drives the settings, the underlying AudioSource is marked not
                // editable in the Inspector, and clearing the preset makes it editable again.
                UnityAudioSource.hideFlags = (preset == null) ? HideFlags.None : HideFlags.NotEditable;
                ApplyPreset(preset);
            }
        }

        [SerializeField]
        [HideInInspector]
        private AudioClip clip;

        public AudioClip Clip
        {
            get
            {
                return implementation.Clip;
            }
            set
            {
                implementation.Clip = value;
            }
        }

        [SerializeField]
        private bool playOnStart;

        public bool PlayOnStart
        {
            get
            {
                return playOnStart;
            }
            set
            {
                playOnStart = value;
            }
        }

        /// <summary>
        /// Loop bypasses the implementation and writes the Unity AudioSource directly.
        /// </summary>
        public bool Loop
        {
            get
            {
                return UnityAudioSource.loop;
            }
            set
            {
                UnityAudioSource.loop = value;
            }
        }

        [Range(0.0f, 24.0f)]
        [SerializeField]
        private float gain = 1.0f;

        public float Gain
        {
            get
            {
                return gain;
            }
            set
            {
                gain = value;
            }
        }

        [SerializeField]
        private bool useInverseSquareAttenuation;

        public bool UseInverseSquareAttenuation
        {
            get
            {
                return useInverseSquareAttenuation;
            }
            set
            {
                useInverseSquareAttenuation = value;
            }
        }

        [SerializeField]
        private bool disableReflections;

        public bool DisableReflections
        {
            get
            {
                return disableReflections;
            }
            set
            {
                disableReflections = value;
            }
        }

        public float MinDistance
        {
            get
            {
                // With a custom rolloff, the minimum distance is taken as the time of the curve's
                // first key instead of the minDistance property.
                if (UnityAudioSource.rolloffMode == AudioRolloffMode.Custom)
                {
                    return UnityAudioSource.GetCustomCurve(AudioSourceCurveType.CustomRolloff).keys[0].time;
                }
                else
                {
                    return UnityAudioSource.minDistance;
                }
            }
        }

        public float MaxDistance
        {
            get
            {
                return UnityAudioSource.maxDistance;
            }
        }

        public float Time
        {
            get
            {
                return implementation.Time;
            }
        }

        public float RealTime
        {
            get
            {
                return implementation.RealTime;
            }
        }

        public AudioSource UnityAudioSource
        {
            get
            {
                return implementation.UnityAudioSource;
            }
        }

        #endregion

        #region Non-Public Fields, Properties

        /// <summary>
        /// Starts as a plain Unity implementation so the editor callbacks Reset and OnValidate have
        /// something to attach before Awake swaps in the one the AudioManager creates.
        /// </summary>
        private IAudioImplementation implementation = new UnityAudioImplementation();

        /// <summary>
        /// When true, the component turns itself off while idle and back on in Play;
        /// SetUseEnablingOptimization switches this behaviour off.
        /// </summary>
        private bool useEnablingOptimization = true;
        /// <summary>
        /// Handle of the watcher started by Play, kept so an interrupted play can stop it before it
        /// reports completion.
        /// </summary>
        private Coroutine checkPlayingCoroutine;

        private Coroutine volumeCurveCoroutine;
        private Coroutine pitchCurveCoroutine;

        #endregion

        #region MonoBehavior Functions

        private void Reset()
        {
            // Editor callback run when the component is added or reset; OnValidate below repeats
            // the attach after every Inspector edit.
            implementation.AddToHost(gameObject);
        }

        private void OnValidate()
        {
            implementation.AddToHost(gameObject);
        }

        #endregion

        #region Other Public Functions

        public void SetUseEnablingOptimization(bool use)
        {
            useEnablingOptimization = use;
        }

        #endregion

        #region MonoBehavior Events

        private void Awake()
        {
            AudioManager manager = AudioManager.Instance;
            // Replaces the editor-time default with the manager's implementation; every step below
            // relies on it being attached to this GameObject first.
            implementation = manager.CreateAudioImplementation();
            implementation.AddToHost(gameObject);

            manager.RegisterAudioSource(this);

            // The serialized volume and pitch are overwritten by the new implementation's current
            // values and then recombined with the scales; a set preset finally overrides them.
            volume = implementation.Volume;
            pitch = implementation.Pitch;
            UpdateImplementationVolume();
            UpdateImplementationPitch();

            if (preset != null)
            {
                ApplyPreset(preset);
            }
        }

        private void Start()
        {
            if (playOnStart)
            {
                Play();
            }
            else if (!IsPlaying && useEnablingOptimization)
            {
                // Nothing is playing yet, so with the optimization on the component turns itself
                // off until Play re-enables it.
                enabled = false;
            }
        }

        private void OnDestroy()
        {
            // Unregisters only when a manager exists, so teardown after the manager is gone does
            // not go through Instance.
            if (AudioManager.IsInstantiated)
            {
                AudioManager.Instance.UnregisterAudioSource(this);
            }
        }

        private void OnEnable()
        {
            implementation.Enabled = true;
        }

        private void OnDisable()
        {
            // Disabling mid-play counts as an interruption: the watcher is stopped and
            // onPlayFinished gets false before the implementation is disabled.
            CancelCheckPlayingCoroutineAndCallDelegateIfPlaying();

            implementation.Enabled = false;
        }

        #endregion

        #region Public Methods

        public void Play()
        {
            Play(null);
        }

        public void Play(AudioClip clip)
        {
            if (useEnablingOptimization)
            {
                // Enabled before playing so OnEnable has already switched the implementation on.
                enabled = true;
            }

            // A play still in progress is reported as interrupted and its watcher is stopped.
            CancelCheckPlayingCoroutineAndCallDelegateIfPlaying();

            // A null clip replays whatever clip the implementation already holds.
            if (clip == null)
            {
                implementation.Play();
            }
            else
            {
                implementation.Play(clip);
            }

            if (OnPlayStarted != null)
            {
                OnPlayStarted.Invoke(this, implementation.Clip);
            }

            if (onPlayFinished != null)
            {
                // The watcher starts only if a finish handler exists at this moment.
                checkPlayingCoroutine = StartCoroutine(CheckPlayingCoroutine());
            }
        }

        public void Stop()
        {
            if (IsPlaying)
            {
                // Called before implementation.Stop while IsPlaying is still true, so the
                // interrupted callback fires; the OnDisable triggered below runs the same check
                // again but reports only if IsPlaying still reads true.
                CancelCheckPlayingCoroutineAndCallDelegateIfPlaying();

                implementation.Stop();

                if (useEnablingOptimization)
                {
                    enabled = false;
                }
            }
        }

        public void ApplyPreset(AudioSourceHelper preset)
        {
            if (preset != null)
            {
                // Base volume and pitch go straight into the fields and are pushed once at the
                // end, combined with this helper's own scales, which are not copied from the
                // preset.
                volume = preset.Volume;
                pitch = preset.Pitch;
                PlayOnStart = preset.PlayOnStart;
                Gain = preset.Gain;
                UseInverseSquareAttenuation = preset.UseInverseSquareAttenuation;
                DisableReflections = preset.DisableReflections;

                // Implementation-specific settings are copied before the combined volume and pitch
                // are pushed, so those two final pushes override whatever volume and pitch the
                // implementation set.
                implementation.ApplyPreset(preset);

                UpdateImplementationVolume();
                UpdateImplementationPitch();
            }
        }

        /// <summary>
        /// Applies project-wide defaults to a Unity AudioSource, routing it to the default mixer
        /// group from the AudioMixerSettings resource when that resource exists.
        /// </summary>
        public static void ApplyDefaultSettings(AudioSource audioSource)
        {
            bool isSpatialized = true;

            // Some sound sources should *always* be non-spatialized.
            // Setup a non-spatialiezd mixer group and save a reference
            // to it in a global resource.  That mixer group is used first
            // if it is present.
            AudioMixerSettings mixerSettings = Resources.Load<AudioMixerSettings>("AudioMixerSettings");
            if (mixerSettings != null)
            {
                // The check must come before the group is replaced: a source first routed into the
                // non-spatialized mixer ends up on the default group with spatialize off and
                // spatialBlend 0, while any other source, or every source when the resource is
                // missing, gets full 3D.
                if (audioSource.outputAudioMixerGroup != null &&
                    audioSource.outputAudioMixerGroup.audioMixer == mixerSettings.NonSpatializedMixer)
                {
                    isSpatialized = false;
                }

                audioSource.outputAudioMixerGroup = mixerSettings.DefaultMixerGroup;
            }

            audioSource.playOnAwake = false;
            audioSource.maxDistance = 50.0f; // max distance for logarithmic rolloff
            audioSource.spatialize = isSpatialized;
            audioSource.spatialBlend = isSpatialized ? 1.0f : 0.0f;
        }

        /// <summary>
        /// Copies a custom curve that is taken to span times 0 to 1 onto the destination,
        /// stretching time by the destination's maxDistance and padding flat end keys where the
        /// source stops short of 0 or 1; an empty source curve leaves the destination unchanged.
        /// </summary>
        public static void CopyCurve(AudioSource source, AudioSource destination, AudioSourceCurveType curveType)
        {
            // We don't have access to the UnityEngine.AnimationCurve members vital for creating a deep
            // copy of a curve from one source to another, so we're going to create a copy that is a normalized
            // version of the original.  This works because the logarithmic custom rolloff curve has a range
            // of [0.0, 1.0].
            AnimationCurve originalCurve = source.GetCustomCurve(curveType);
            int originalKeyCount = originalCurve.length;
            if (originalKeyCount > 0)
            {
                bool extendStart = originalCurve[0].time > 0.0f;
                bool extendEnd = originalKeyCount > 0 && originalCurve[originalKeyCount - 1].time < 1.0f;

                // Create new slots to copy the keyframes into (exclusive on the first and/or last keyframe
                // if the AnimationCurve doesn't normalized, i.e. extend meet [0.0, 1.0] bounds)...
                int startIndex = extendStart ? 1 : 0;
                // Example: keys at 0.2 and 0.8 need both pads, so 2 keys become 4, with the copies
                // at indices 1 and 2.
                int copyKeyCount = originalKeyCount + startIndex + (extendEnd ? 1 : 0);
                Keyframe[] newKeyframes = new Keyframe[copyKeyCount];

                // Extend the curve to a normalized range, if needed.
                Keyframe keyframe = originalCurve[0];
                if (extendStart)
                {
                    newKeyframes[0] = new Keyframe(0.0f, keyframe.value, 0.0f, 0.0f); // Flat tangent at the start
                }

                // Copy the keyframes.
                float stretchX = (float)destination.maxDistance;
                // Stretching x by maxDistance divides slopes by the same factor: with maxDistance
                // 50, a key at time 0.5 lands at 25 and a tangent of 2 becomes 0.04.
                float invStretchY = 1.0f / destination.maxDistance;
                for (int i = 0; i < originalKeyCount; ++i)
                {
                    keyframe = originalCurve.keys[i];
                    // The first key's in-tangent and the last key's out-tangent are flattened to
                    // 0, and only inner tangents are rescaled.
                    newKeyframes[i + startIndex] = new Keyframe(
                        keyframe.time * stretchX,
                        keyframe.value,
                        i == 0 ? 0.0f : keyframe.inTangent * invStretchY, // Determine tangents for those on endpoints
                        i == (originalKeyCount - 1) ? 0.0f : keyframe.outTangent * invStretchY);
                }

                // Extend the curve (if needed) and assign it.
                if (extendEnd)
                {
                    // keyframe still holds the last original key after the loop, so the end pad
                    // repeats its value at maxDistance.
                    newKeyframes[copyKeyCount - 1] = new Keyframe(destination.maxDistance, keyframe.value, 0.0f, 0.0f); // Flat tangent at the end
                }

                // Assign it to the destination.
                destination.SetCustomCurve(curveType, new AnimationCurve(newKeyframes));
            }
        }

        /// <summary>
        /// Does nothing unless audio is playing, because the coroutine ends as soon as playback
        /// stops; a newDuration of 0 keeps the curve's own length.
        /// </summary>
        public void ApplyVolumeCurve(AnimationCurve curve, float newDuration = 0.0f)
        {
            if (IsPlaying)
            {
                ApplyCurve(curve, ApplyCurveType.VolumeScale, newDuration);
            }
        }

        public void StopVolumeCurve()
        {
            CancelCurveCoroutine(ApplyCurveType.VolumeScale);
        }

        public void ApplyPitchCurve(AnimationCurve curve, float newDuration = 0.0f)
        {
            if (IsPlaying)
            {
                ApplyCurve(curve, ApplyCurveType.PitchScale, newDuration);
            }
        }

        public void StopPitchCurve()
        {
            CancelCurveCoroutine(ApplyCurveType.PitchScale);
        }

        public void StopAllCurves()
        {
            StopVolumeCurve();
            StopPitchCurve();
        }

        #endregion

        #region Private Methods

        private void ApplyCurve(AnimationCurve curve, ApplyCurveType curveType, float newDuration = 0.0f)
        {
            // A running curve of the same type is stopped first, so volume and pitch curves run
            // independently but at most one of each at a time.
            CancelCurveCoroutine(curveType);

            if (curveType == ApplyCurveType.VolumeScale)
            {
                volumeCurveCoroutine = StartCoroutine(ApplyCurveCoroutine(curve, curveType, newDuration));
            }
            else if (curveType == ApplyCurveType.PitchScale)
            {
                pitchCurveCoroutine = StartCoroutine(ApplyCurveCoroutine(curve, curveType, newDuration));
            }
        }

        /// <summary>
        /// Handles one curve type per call, which is why StopAllCurves goes through both Stop
        /// methods.
        /// </summary>
        private void CancelCurveCoroutine(ApplyCurveType curveType)
        {
            if (curveType == ApplyCurveType.VolumeScale && volumeCurveCoroutine != null)
            {
                StopCoroutine(volumeCurveCoroutine);
                volumeCurveCoroutine = null;
            }
            else if (curveType == ApplyCurveType.PitchScale && pitchCurveCoroutine != null)
            {
                StopCoroutine(pitchCurveCoroutine);
                pitchCurveCoroutine = null;
            }
        }

        private void CancelCheckPlayingCoroutineAndCallDelegateIfPlaying()
        {
            // Reports an interruption only while something is playing; the watcher is stopped
            // first so it cannot also report completion for the same play.
            if (IsPlaying)
            {
                if (checkPlayingCoroutine != null)
                {
                    StopCoroutine(checkPlayingCoroutine);
                    checkPlayingCoroutine = null;
                }

                if (onPlayFinished != null)
                {
                    onPlayFinished(this, false /* not complete */);
                }
            }
        }

        private void UpdateImplementationVolume()
        {
            // Example: Volume 0.8 with VolumeScale 0.5 sets the implementation volume to 0.4.
            implementation.Volume = volume * volumeScale;
        }

        private void UpdateImplementationPitch()
        {
            implementation.Pitch = pitch * pitchScale;
        }

        #endregion

        #region Coroutines

        private System.Collections.IEnumerator CheckPlayingCoroutine()
        {
            // Polls once per frame; disabling the component does not stop a Unity coroutine, so
            // OnDisable stops this one explicitly through the cancel method while playing.
            while (IsPlaying)
            {
                yield return null;
            }

            if (onPlayFinished != null)
            {
                onPlayFinished(this, true /* complete */);
            }

            // A natural end of playback turns the component off again under the optimization.
            if (useEnablingOptimization)
            {
                enabled = false;
            }
        }

        private System.Collections.IEnumerator ApplyCurveCoroutine(AnimationCurve curve, ApplyCurveType curveType, float newDuration = 0.0f)
        {
            float time = 0.0f;
            // The last key's time is taken as the curve's native length.
            float originalDuration = curve[curve.length - 1].time;
            float duration = (newDuration == 0.0f) ? originalDuration : newDuration;

            while (IsPlaying && time < duration)
            {
                if (!Paused)
                {
                    // Elapsed time is remapped onto the curve: a 2-second curve stretched to 4
                    // seconds is sampled at 0.5 after 1 second.
                    float evalTime = (time / duration) * originalDuration;
                    switch (curveType)
                    {
                    case ApplyCurveType.VolumeScale:
                        VolumeScale = curve.Evaluate(evalTime);
                        break;
                    case ApplyCurveType.PitchScale:
                        PitchScale = curve.Evaluate(evalTime);
                        break;
                    default:
                        break;
                    }
                    // Time advances only while unpaused, by the scaled frame delta, so a pause
                    // holds the current scale and Time.timeScale changes the pace; once time
                    // reaches duration the scale keeps the last value set.
                    time += UnityEngine.Time.deltaTime;
                }

                yield return null;
            }

            // Clears its own handle on a natural finish so a later cancel does not try to stop a
            // finished coroutine.
            if (curveType == ApplyCurveType.VolumeScale)
            {
                volumeCurveCoroutine = null;
            }

            if (curveType == ApplyCurveType.PitchScale)
            {
                pitchCurveCoroutine = null;
            }
        }

        #endregion
    }
}
