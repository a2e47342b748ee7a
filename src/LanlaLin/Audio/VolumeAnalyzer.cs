using UnityEngine;

namespace LanlaLin.Audio
{
    // Measures the level of the AudioSource on this object, e.g. to open a mouth as a voice plays.
    public class VolumeAnalyzer : MonoBehaviour
    {
        [SerializeField]
        private int sampleCount = 1024;

        private AudioSource audioSource;
        private float[] samples;

        private void Start()
        {
            audioSource = GetComponent<AudioSource>();
            samples = new float[sampleCount];
        }

        // The root mean square of the last samples played; 0 while silent.
        public float GetRMSVolume()
        {
            audioSource.GetOutputData(samples, 0);
            float sum = 0f;
            for (int i = 0; i < samples.Length; i++)
            {
                sum += samples[i] * samples[i];
            }
            return Mathf.Sqrt(sum / samples.Length);
        }
    }
}
