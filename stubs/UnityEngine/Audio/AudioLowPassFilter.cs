// Stand-in for the engine's AudioLowPassFilter: keeps its cutoff and resonance; nothing is filtered.
namespace UnityEngine
{
    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;

        public float lowpassResonanceQ { get; set; } = 1f;
    }
}
