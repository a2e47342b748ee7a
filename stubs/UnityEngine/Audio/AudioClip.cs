// Stand-in for the engine's AudioClip: sample data kept in a float buffer (interleaved channels); nothing is decoded or played.
using System;

namespace UnityEngine
{
    public enum AudioDataLoadState
    {
        Unloaded,
        Loading,
        Loaded,
        Failed
    }

    public sealed class AudioClip : Object
    {
        internal float[] data = new float[0];
        int channelCount = 1;
        int sampleRate = 44100;

        public float length
        {
            get { return (float)samples / sampleRate; }
        }

        public int samples
        {
            get { return data.Length / channelCount; }
        }

        public int channels
        {
            get { return channelCount; }
        }

        public int frequency
        {
            get { return sampleRate; }
        }

        /// <summary>
        /// Always Loaded here, and LoadAudioData does nothing, while Unity reports Unloaded for a
        /// clip whose sample data has not been loaded.
        /// </summary>
        public AudioDataLoadState loadState
        {
            get { return AudioDataLoadState.Loaded; }
        }

        public bool LoadAudioData()
        {
            return true;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.channelCount = channels;
            clip.sampleRate = frequency;
            clip.data = new float[lengthSamples * channels];
            return clip;
        }

        // Reads interleaved samples starting at a sample frame, wrapping around the clip's end.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (this.data.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = this.data[(offsetSamples * channelCount + i) % this.data.Length];
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (this.data.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < data.Length; i++)
            {
                this.data[(offsetSamples * channelCount + i) % this.data.Length] = data[i];
            }
            return true;
        }
    }
}
