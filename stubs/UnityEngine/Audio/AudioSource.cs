// Stand-in for the engine's AudioSource: keeps its settings and plays a clip on the engine clock (Time.time); no sound.
using System;

namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public enum AudioSourceCurveType
    {
        CustomRolloff,
        SpatialBlend,
        ReverbZoneMix,
        Spread
    }

    public enum FFTWindow
    {
        Rectangular,
        Triangle,
        Hamming,
        Hanning,
        Blackman,
        BlackmanHarris
    }

    public class AudioSource : Behaviour
    {
        AudioClip playClip;
        float pitchValue = 1f;
        AnimationCurve[] curves = { AnimationCurve.Linear(0f, 1f, 1f, 0f), null, null, null };

        // Playback: the clip position at clock anchorClock, and when the last one-shot ends.
        [NonSerialized] bool playing;
        [NonSerialized] bool paused;
        [NonSerialized] float anchorPosition;
        [NonSerialized] float anchorClock;
        [NonSerialized] float oneShotEnd = float.MinValue;

        public AudioClip clip
        {
            get { return playClip; }
            set
            {
                if (playClip != value)
                {
                    playing = false;
                    anchorPosition = 0f;
                }
                playClip = value;
            }
        }

        public float volume { get; set; } = 1f;

        public float pitch
        {
            get { return pitchValue; }
            set
            {
                Anchor();
                pitchValue = value;
            }
        }

        public bool loop { get; set; }

        public bool mute { get; set; }

        public bool playOnAwake { get; set; } = true;

        public bool spatialize { get; set; }

        public float spatialBlend { get; set; }

        public float spread { get; set; }

        public float dopplerLevel { get; set; } = 1f;

        public float minDistance { get; set; } = 1f;

        public float maxDistance { get; set; } = 500f;

        public AudioRolloffMode rolloffMode { get; set; }

        public int priority { get; set; } = 128;

        public float panStereo { get; set; }

        public float reverbZoneMix { get; set; } = 1f;

        public bool bypassEffects { get; set; }

        public bool bypassListenerEffects { get; set; }

        public bool bypassReverbZones { get; set; }

        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>
        /// Unity plays a negative pitch backwards; this stub uses only its size, so the position
        /// always moves forward.
        /// </summary>
        float Rate
        {
            get { return Mathf.Abs(pitchValue); }
        }

        // Where the clip is now; a clip that has run out stops playing.
        float Position
        {
            get
            {
                if (!playing || playClip == null)
                {
                    return anchorPosition;
                }
                float position = anchorPosition + (paused ? 0f : Mathf.Max(0f, Time.time - anchorClock) * Rate);
                float length = playClip.length;
                if (loop && length > 0f)
                {
                    return position % length;
                }
                if (position >= length)
                {
                    playing = false;
                    anchorPosition = 0f;
                    return 0f;
                }
                return position;
            }
        }

        void Anchor()
        {
            if (anchorClock < Time.time)
            {
                anchorPosition = Position;
                anchorClock = Time.time;
            }
        }

        public float time
        {
            get { return Position; }
            set
            {
                anchorPosition = value;
                anchorClock = Time.time;
            }
        }

        public int timeSamples
        {
            get { return playClip == null ? 0 : (int)(Position * playClip.frequency); }
            set { time = playClip == null ? 0f : (float)value / playClip.frequency; }
        }

        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled || paused)
                {
                    return false;
                }
                _ = Position;
                return playing || Time.time < oneShotEnd;
            }
        }

        public void Play()
        {
            PlayDelayed(0f);
        }

        public void PlayDelayed(float delay)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            // A stopped source starts where its time was set; a playing one restarts.
            float position = Position;
            anchorPosition = playing ? 0f : position;
            paused = false;
            playing = playClip != null;
            anchorClock = Time.time + delay;
        }

        public void PlayScheduled(double time)
        {
            PlayDelayed((float)(time - AudioSettings.dspTime));
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            // Only the end time of the one-shot is kept, to count in isPlaying; volumeScale is
            // ignored and the clip is not mixed into GetOutputData, unlike Unity.
            if (clip != null && isActiveAndEnabled && Rate > 0f)
            {
                oneShotEnd = Mathf.Max(oneShotEnd, Time.time + clip.length / Rate);
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
            anchorPosition = 0f;
            oneShotEnd = float.MinValue;
        }

        public void Pause()
        {
            if (!paused)
            {
                Anchor();
                paused = true;
            }
        }

        public void UnPause()
        {
            if (paused)
            {
                paused = false;
                anchorClock = Time.time;
            }
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            PlayClipAtPoint(clip, position, 1f);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            GameObject go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }

        public AnimationCurve GetCustomCurve(AudioSourceCurveType type)
        {
            AnimationCurve curve = curves[(int)type];
            if (curve != null)
            {
                return new AnimationCurve(curve.keys);
            }
            float value = type == AudioSourceCurveType.SpatialBlend ? spatialBlend : type == AudioSourceCurveType.Spread ? spread : reverbZoneMix;
            return new AnimationCurve(new Keyframe(0f, value));
        }

        public void SetCustomCurve(AudioSourceCurveType type, AnimationCurve curve)
        {
            curves[(int)type] = new AnimationCurve(curve.keys);
        }

        // The samples being played now: the clip's data at the play position, scaled by the volume.
        public void GetOutputData(float[] samples, int channel)
        {
            Array.Clear(samples, 0, samples.Length);
            if (!isPlaying || !playing || mute)
            {
                return;
            }
            // Pitch, pan, spatial settings, mixer effects and one-shots do not shape these samples
            // here, unlike Unity's output.
            int end = timeSamples;
            int channels = playClip.channels;
            float[] data = playClip.data;
            for (int i = 0; i < samples.Length; i++)
            {
                int frame = end - samples.Length + i;
                if (loop && frame < 0)
                {
                    frame += playClip.samples;
                }
                if (frame >= 0 && frame < playClip.samples)
                {
                    samples[i] = data[frame * channels + Math.Min(channel, channels - 1)] * volume;
                }
            }
        }

        // The magnitudes of the windowed output's spectrum, samples.Length bands up to half the sample rate.
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            // Unity requires a power-of-two length from 64 to 8192 and reports an error otherwise;
            // this stub does not check the length.
            int n = samples.Length * 2;
            float[] output = new float[n];
            GetOutputData(output, channel);
            float[] re = new float[n], im = new float[n];
            for (int i = 0; i < n; i++)
            {
                double x = 2 * Math.PI * i / (n - 1);
                double w = window == FFTWindow.Rectangular ? 1
                    : window == FFTWindow.Triangle ? 1 - Math.Abs(2.0 * i / (n - 1) - 1)
                    : window == FFTWindow.Hamming ? 0.54 - 0.46 * Math.Cos(x)
                    : window == FFTWindow.Hanning ? 0.5 - 0.5 * Math.Cos(x)
                    : window == FFTWindow.Blackman ? 0.42 - 0.5 * Math.Cos(x) + 0.08 * Math.Cos(2 * x)
                    : 0.35875 - 0.48829 * Math.Cos(x) + 0.14128 * Math.Cos(2 * x) - 0.01168 * Math.Cos(3 * x);
                re[i] = output[i] * (float)w;
            }
            Fft(re, im);
            for (int k = 0; k < samples.Length; k++)
            {
                samples[k] = (float)Math.Sqrt(re[k] * re[k] + im[k] * im[k]) / samples.Length;
            }
        }

        // In-place radix-2 FFT; the length is a power of two.
        static void Fft(float[] re, float[] im)
        {
            int n = re.Length;
            for (int i = 1, j = 0; i < n; i++)
            {
                int bit = n >> 1;
                for (; (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j |= bit;
                if (i < j)
                {
                    (re[i], re[j]) = (re[j], re[i]);
                    (im[i], im[j]) = (im[j], im[i]);
                }
            }
            for (int len = 2; len <= n; len <<= 1)
            {
                double angle = -2 * Math.PI / len;
                for (int i = 0; i < n; i += len)
                {
                    for (int k = 0; k < len / 2; k++)
                    {
                        float cos = (float)Math.Cos(angle * k), sin = (float)Math.Sin(angle * k);
                        int a = i + k, b = a + len / 2;
                        float tr = re[b] * cos - im[b] * sin, ti = re[b] * sin + im[b] * cos;
                        re[b] = re[a] - tr;
                        im[b] = im[a] - ti;
                        re[a] += tr;
                        im[a] += ti;
                    }
                }
            }
        }
    }
}
