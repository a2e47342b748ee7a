/*
 * Wiggles a transform while a voice module is speaking, with angle and rate scaled by the loudness
 * read from its audio spectrum. The start and complete events toggle isSpeaking, and Update
 * advances a sine phase only while speaking. SetVoiceModule moves the subscriptions to a new
 * module at runtime.
 */
using LanlaLin.Brain;
using UnityEngine;

public class ShakeBasedOnVoiceModule : MonoBehaviour
{
    [SerializeField]
    private BrainControlledModule_Voice voiceModule;
    [SerializeField]
    private Transform speakingWiggleTransform;
    [SerializeField]
    private Vector3 wiggleAmount;
    [SerializeField]
    private float wiggleSpeed;

    /// <summary>
    /// Sine phase; it only advances while speaking, and advances faster when the voice is louder.
    /// </summary>
    private float t;

    private bool isSpeaking;

    /// <summary>
    /// GetSpectrumData needs a power-of-two length of at least 64.
    /// </summary>
    private float[] spectrumSamples = new float[64];

    private void OnEnable()
    {
        AddEvents();
    }

    private void OnDisable()
    {
        RemoveEvents();
    }

    public void SetVoiceModule(BrainControlledModule_Voice mod)
    {
        // Unsubscribes from the old module first, so its events stop toggling this wiggle.
        RemoveEvents();
        voiceModule = mod;
        AddEvents();
    }

    private void AddEvents()
    {
        if(voiceModule != null)
        {
            voiceModule.OnVoiceDidStart += VoiceStarted;
            voiceModule.OnVoiceDidComplete += VoiceCompleted;
        }
    }

    private void RemoveEvents()
    {
        if(voiceModule != null)
        {
            voiceModule.OnVoiceDidStart -= VoiceStarted;
            voiceModule.OnVoiceDidComplete -= VoiceCompleted;
        }
    }

    private void VoiceStarted(BrainControlledModule_Voice voice)
    {
        isSpeaking = true;
    }

    private void VoiceCompleted(BrainControlledModule_Voice voice)
    {
        isSpeaking = false;
        // Snaps the transform upright so it does not stay tilted at the last wiggle angle.
        speakingWiggleTransform.localEulerAngles = Vector3.zero;
    }

    private void Update()
    {
        if (isSpeaking)
        {
            float volumeFactor = CalculateTalkingVolume();

            t += Time.deltaTime * wiggleSpeed * volumeFactor;

            // Each axis swings between plus and minus wiggleAmount times the loudness factor.
            speakingWiggleTransform.localEulerAngles = wiggleAmount * volumeFactor * Mathf.Sin(t);
        }
    }

    /// <summary>
    /// Sums the channel 0 spectrum bins into one loudness figure, then scales it by 100.
    /// </summary>
    private float CalculateTalkingVolume()
    {
        voiceModule.VoiceLorvevelAudioSource.UnityAudioSource.GetSpectrumData(spectrumSamples, 0, FFTWindow.Triangle);
        float accum = 0;
        for (int i = 0; i < spectrumSamples.Length; i++)
        {
            accum += spectrumSamples[i];
        }
        float zero = 0f;
        accum = Mathf.SmoothDamp(0f, accum, ref zero, 0.02f) * 100f;

        return accum;
    }
}
