/*
 * Holds the car's sound positions and clips and plays two of them. The fly-in clip plays on the
 * car root's own source with looping off, and the hood-open clip plays through AudioManager at the
 * engine door transform.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class RicksCarSoundController : MonoBehaviour
{
    [Header("Locations")]
    [SerializeField]
    private Transform carRoot;
    [SerializeField]
    private Transform carEngineDoor;
    [SerializeField]
    private Transform carEngineHingeLeft;
    [SerializeField]
    private Transform carEngineHingeRight;

    [SerializeField, Space]
    private AudioSourceHelper carRootAudioSourceHelper;

    [Header("Audio Clips")]
    [SerializeField]
    private AudioClip car_FlyIn;
    [SerializeField]
    private AudioClip car_FlyOut;
    [SerializeField]
    private AudioClip hoodOpen;
    [SerializeField]
    private AudioClip hoodClose;
    [SerializeField]
    private AudioClip engineHingeOpen;
    [SerializeField]
    private AudioClip engingeHingeClose;

    private void RicksCar_FlyInSound()
    {
        // Looping is turned off before each play so the fly-in clip plays once.
        carRootAudioSourceHelper.Loop = false;
        carRootAudioSourceHelper.Play(car_FlyIn);
    }

    private void RicksCar_HoodOpenSound()
    {
        AudioManager.Instance.Play(hoodOpen, carEngineDoor, 1, 1);
    }
}
