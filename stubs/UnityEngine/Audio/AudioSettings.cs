// Stand-in for the engine's AudioSettings: the audio clock is the engine clock; no output device.
namespace UnityEngine
{
    public static class AudioSettings
    {
        public static double dspTime
        {
            get { return Time.time; }
        }
    }
}
