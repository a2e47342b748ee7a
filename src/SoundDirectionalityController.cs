/*
 * As the listener moves away from the direction the source faces, lowers an audio source's volume
 * and, when a low-pass filter is assigned, its cutoff. The listener is the master HMD controller's
 * head when one exists, or else this object itself. The adjustments run every frame, but only
 * while the source is playing.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class SoundDirectionalityController : MonoBehaviour
{
    private Transform listenersPosition;

    [SerializeField]
    private AudioSourceHelperLegacy audioSourceHelper;

    [SerializeField]
    [Header("Low Pass Filter Controls")]
    [Tooltip("If no Low Pass Filter is set, the lowpass settings will be ignored")]
    private AudioLowPassFilter lowPassFilter;

    /// <summary>
    /// Base volume, read from the helper's starting volume in Start, which every computed level is
    /// multiplied by.
    /// </summary>
    public float volume;

    [SerializeField]
    [Header("Volume Controls")]
    [Tooltip("out of a maximum of 180")]
    private float maxVolReductionAngle = 90;

    [SerializeField]
    private float minVolume = 0.05f;

    [SerializeField]
    private float maxVolume = 1f;

    [SerializeField]
    [Tooltip("out of a maximum of 180")]
    private float maxfilteringAngle = 90;

    [SerializeField]
    private float lowPassHigh = 22000;

    [SerializeField]
    private float lowPassLow = 1500;

    // Use this for initialization
    private void Start()
    {       
        if (LanlaLinStorage.Instance.MasterHMDAndInputController != null)
            listenersPosition = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform;
        else
            listenersPosition = transform;

        volume = audioSourceHelper.DefaultStartingVolume;
    }

    // Update is called once per frame
    private void Update()
    {
        if (audioSourceHelper.IsPlaying)
        {
            // Vector3.Angle gives 0 to 180 degrees between the source's forward direction and the
            // direction toward the listener.
            var vectorFromListenersPerspective = listenersPosition.position - transform.position;

            var angleFromDefaultPosition = Vector3.Angle(vectorFromListenersPerspective, transform.forward);

            if (angleFromDefaultPosition != 0)
            {
                // Volume falls linearly from maxVolume at 0 degrees to minVolume at
                // maxVolReductionAngle and stays there beyond it: with the defaults, 45 degrees
                // gives 0.525 times volume.
                if (angleFromDefaultPosition < maxVolReductionAngle)
                {
                    float reductionAmount = Mathf.Lerp(maxVolume, minVolume, angleFromDefaultPosition / maxVolReductionAngle);
                    audioSourceHelper.SetVolume(reductionAmount * volume);
                }
                else
                {
                    audioSourceHelper.SetVolume(minVolume * volume);
                }
            }
            else
            {
                audioSourceHelper.SetVolume(maxVolume * volume);
            }

            if (lowPassFilter != null)
            {
                if (angleFromDefaultPosition != 0)
                {
                    if (angleFromDefaultPosition < maxfilteringAngle)
                    {
                        // The cutoff follows the same linear scheme: with the defaults, 45 degrees
                        // gives 11750 Hz.
                        lowPassFilter.cutoffFrequency = Mathf.Lerp(lowPassHigh, lowPassLow, angleFromDefaultPosition / maxfilteringAngle);
                    }
                    else
                    {
                        lowPassFilter.cutoffFrequency = lowPassLow;
                    }
                }
                else
                {
                    lowPassFilter.cutoffFrequency = lowPassHigh;
                }
            }
        }
    }
}
