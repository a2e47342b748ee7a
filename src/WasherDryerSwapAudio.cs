/*
 * Plays the sound steps of a washer and dryer swap through AudioManager, each step being a public
 * method that plays its clip at fixed transforms. The first two steps use the wall position, and
 * the last three play one clip at two positions at once, either washer and dryer or the machines'
 * left and right.
 */
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;

public class WasherDryerSwapAudio : MonoBehaviour {

    [SerializeField]
    [Header("Sound Locations")]
    private Transform wallPosition;

    [SerializeField]
    private Transform washerPosition;

    [SerializeField]
    private Transform dryerPosition;

    [SerializeField]
    private Transform machineLeftPosition;

    [SerializeField]
    private Transform machineRightPosition;

    [Header("Sound Files")]
    [SerializeField]
    private AudioClip doorMoveBack;

    [SerializeField]
    private AudioClip doorSlide1;

    [SerializeField]
    private AudioClip machineSlide1;

    [SerializeField]
    private AudioClip machineSlide2;

    [SerializeField]
    private AudioClip machineSlide3;



    public void PlaySwap1()
    {
        AudioManager.Instance.Play(doorMoveBack, wallPosition, 1, 1);
    }

    public void PlaySwap2()
    {
        AudioManager.Instance.Play(doorSlide1, wallPosition, 1, 1);
    }

    /// <summary>
    /// Both calls start together and place the same clip at the washer and at the dryer.
    /// </summary>
    public void PlaySwap3()
    {
        AudioManager.Instance.Play(machineSlide1, washerPosition, 1, 1);
        AudioManager.Instance.Play(machineSlide1, dryerPosition, 1, 1);
    }

    public void PlaySwap4()
    {
        AudioManager.Instance.Play(machineSlide2, washerPosition, 1, 1);
        AudioManager.Instance.Play(machineSlide2, dryerPosition, 1, 1);
    }

    public void PlaySwap5()
    {
        AudioManager.Instance.Play(machineSlide3, machineLeftPosition, 1, 1);
        AudioManager.Instance.Play(machineSlide3, machineRightPosition, 1, 1);
    }
}
