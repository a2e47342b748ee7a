/*
 * Plays the linked audio source helper each time this object is enabled.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class PlaySoundOnEnable : MonoBehaviour
{
    [SerializeField]
    private AudioSourceHelper lorvevelAudioSource;

    private void OnEnable()
    {
        lorvevelAudioSource.Play();
    }
}
