/*
 * Each time the object is enabled, sets looping and, when given, the clip on an audio source
 * helper and plays it, and disabling stops it.
 */
using LanlaLin.Audio;
using UnityEngine;

public class PlayOnEnable : MonoBehaviour
{
    [SerializeField] private AudioSourceHelper audioSourceHelper;

    [SerializeField] private AudioClip optionalClipToPlay;

    [SerializeField] private bool loopAudio = false;

    private void OnEnable()
    {
        if (loopAudio)
            audioSourceHelper.Loop = true;
        else
            audioSourceHelper.Loop = false;

        // With no clip set, the helper plays whatever clip it already holds.
        if (optionalClipToPlay != null)
            audioSourceHelper.Clip = optionalClipToPlay;

        audioSourceHelper.Play();
    }

    private void OnDisable()
    {
        audioSourceHelper.Stop();
    }
}
