/*
 * Cycles through a clip array at a fixed interval after an initial delay, wrapping back to the
 * first clip after the last.
 */
using UnityEngine;
using System.Collections;
using LanlaLin;
using LanlaLin.Audio;

public class PlayClipsInConstantIntervals : MonoBehaviour
{
    [SerializeField] private AudioSourceHelper lorvevelAudioSource;

    [SerializeField] private AudioClip[] audioClips;
    
    private int clipCounter;

    [SerializeField] private int startDelayTime = 3;
    [SerializeField] private int delayTime = 3;
    
    private bool isFirstTime = true;

    
    // Use this for initialization
    void Start()
    {
        // An empty array only logs a warning, and the loop never starts.
        if (audioClips.Length == 0)
        {
            Debug.LogWarning("No AudioClips have been added to Clip Looper");
        }
        else
        {
            StartCoroutine(LoopThroughClipPlayback(audioClips));
        }
    }

    public IEnumerator LoopThroughClipPlayback(AudioClip[] audioClipsToLoop)
    {
        // The one-time start delay also sets the counter to -1, so the increment below lands on
        // index 0.
        if (isFirstTime)
        {
            yield return new WaitForSeconds(startDelayTime);
            isFirstTime = false;
            clipCounter = -1;
        }

        clipCounter++;

        if(clipCounter >= audioClipsToLoop.Length)
        {
            clipCounter = 0;
        }

        lorvevelAudioSource.UnityAudioSource.loop = false;
        lorvevelAudioSource.Play(audioClipsToLoop[clipCounter]);
        // The next clip starts delayTime seconds after this one began, whatever the clip's length,
        // and each cycle runs as a new coroutine.
        yield return new WaitForSeconds(delayTime);
        StartCoroutine(LoopThroughClipPlayback(audioClipsToLoop));
    }
}
