using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Audio
{
    // Plays fire-and-forget clips on pooled AudioSourceHelpers, creates every helper's backend through the
    // implementation loader, keeps the registered helpers and gives access to the mixer settings.
    public class AudioManager : MonoBehaviour
    {
        // The pool starts with this many sources and grows by as many when all are in use.
        private const int POOL_STEP = 16;

        private static AudioManager instance;
        private static LorvevelAudioImplementationLoader implementationLoader;

        private AudioSourceHelperPool pool;
        private AudioSourceHelper defaultPreset;
        private AudioListener currentAudioListener;
        private readonly HashSet<AudioSourceHelper> audioSources = new HashSet<AudioSourceHelper>();
        // Pooled sources that follow the transform they were played at.
        private readonly Dictionary<AudioSourceHelper, Transform> followedTransforms = new Dictionary<AudioSourceHelper, Transform>();

        public static AudioManager Instance
        {
            get
            {
                // The cached instance, then one in the scene, then a new object; Awake registers it.
                if (instance == null)
                {
                    instance = FindObjectOfType<AudioManager>();
                    if (instance == null)
                    {
                        new GameObject("_AudioManager").AddComponent<AudioManager>();
                    }
                }
                return instance;
            }
        }

        public static bool IsInstantiated
        {
            get { return instance != null; }
        }

        public AudioMixerSettings MixerSettings { get; private set; }

        // The enabled listener the player hears from, looked up again once the last one is gone or off.
        public AudioListener CurrentAudioListener
        {
            get
            {
                if (currentAudioListener == null || !currentAudioListener.isActiveAndEnabled)
                {
                    currentAudioListener = FindObjectOfType<AudioListener>();
                }
                return currentAudioListener;
            }
        }

        // Takes effect for the sources created after it, so it is set before the manager first starts.
        public static void SetAudioImplementationLoader(LorvevelAudioImplementationLoader loader)
        {
            implementationLoader = loader;
        }

        public IAudioImplementation CreateAudioImplementation()
        {
            return implementationLoader.CreateAudioImplementation();
        }

        public void RegisterAudioSource(AudioSourceHelper source)
        {
            audioSources.Add(source);
        }

        public void UnregisterAudioSource(AudioSourceHelper source)
        {
            audioSources.Remove(source);
            followedTransforms.Remove(source);
        }

        public void Play(AudioClip clip, Vector3 position)
        {
            PlayPooled(clip, null, position, null, 1f, 1f);
        }

        public void Play(AudioClip clip, Transform parent)
        {
            PlayPooled(clip, null, parent.position, parent, 1f, 1f);
        }

        public void Play(AudioClip clip, Transform parent, float volume)
        {
            PlayPooled(clip, null, parent.position, parent, volume, 1f);
        }

        public void Play(AudioClip clip, Vector3 position, float volume, float pitch)
        {
            PlayPooled(clip, null, position, null, volume, pitch);
        }

        public void Play(AudioClip clip, Transform parent, float volume, float pitch)
        {
            PlayPooled(clip, null, parent.position, parent, volume, pitch);
        }

        public void Play(AudioClip clip, AudioSourceHelper preset, Transform parent, float volume)
        {
            PlayPooled(clip, preset, parent.position, parent, volume, 1f);
        }

        public void Play(AudioClip clip, AudioSourceHelper preset, Vector3 position, float volume, float pitch)
        {
            PlayPooled(clip, preset, position, null, volume, pitch);
        }

        public void Play(AudioClip clip, AudioSourceHelper preset, Transform parent, float volume, float pitch)
        {
            PlayPooled(clip, preset, parent.position, parent, volume, pitch);
        }

        private void Awake()
        {
            // The first manager persists across scenes; a later duplicate removes itself.
            if (instance != null && instance != this)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);

            if (implementationLoader == null)
            {
                implementationLoader = ScriptableObject.CreateInstance<LorvevelAudioImplementationLoader>();
            }
            MixerSettings = Resources.Load<AudioMixerSettings>("AudioMixerSettings");

            // A source with the default settings, applied to pooled sources played without a preset.
            defaultPreset = new GameObject("Default Audio Preset").AddComponent<AudioSourceHelper>();
            defaultPreset.transform.SetParent(transform, false);
            defaultPreset.gameObject.SetActive(false);

            pool = new AudioSourceHelperPool();
            pool.Resize(POOL_STEP);
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        private void LateUpdate()
        {
            foreach (KeyValuePair<AudioSourceHelper, Transform> followed in followedTransforms)
            {
                // A destroyed transform leaves the sound where it last was.
                if (followed.Value != null)
                {
                    followed.Key.transform.SetPositionAndRotation(followed.Value.position, followed.Value.rotation);
                }
            }
        }

        // The output volume and pitch are the preset's (or the default ones) times the given ones. The
        // source goes back to the pool when the clip ends or is cut off.
        private void PlayPooled(AudioClip clip, AudioSourceHelper preset, Vector3 position, Transform parent, float volume, float pitch)
        {
            if (pool.PooledCount == 0)
            {
                pool.Resize(pool.Capacity + POOL_STEP);
            }
            AudioSourceHelper source = pool.GetAudioSourceFromPool();
            source.transform.position = position;
            if (parent != null)
            {
                source.transform.rotation = parent.rotation;
                followedTransforms[source] = parent;
            }

            source.ApplyPreset(preset != null ? preset : defaultPreset);
            source.PlayOnStart = false;
            source.Loop = false;
            source.VolumeScale = volume;
            source.PitchScale = pitch;
            source.Clip = clip;
            source.onPlayFinished = ReturnToPool;
            source.Play();
        }

        private void ReturnToPool(AudioSourceHelper source, bool didComplete)
        {
            followedTransforms.Remove(source);
            pool.ReturnAudioSourceToPool(source);
        }
    }
}
