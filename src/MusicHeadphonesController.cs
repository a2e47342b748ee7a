/*
 * Plays a shuffled playlist through paired left and right audio sources. The sound is
 * band-filtered while the headphones are held and unfiltered once they sit on the hat attach
 * point. Grab, release, attach and detach events switch the mixer filter and start or pause a
 * self-restarting coroutine that waits out each song. Songs are drawn without repeats from two
 * parallel lists, so left and right clips pair up by index.
 */
using System.Collections;
using System.Collections.Generic;
using LanlaLin;
using UnityEngine;
using UnityEngine.Audio;

public class MusicHeadphonesController : MonoBehaviour
{
    [SerializeField] private AttachablePointData hatAttachPoint;

    [SerializeField] private PickupableItem pickupable;

    [SerializeField] private AttachableItem attachable;

    [SerializeField] private AudioSourceHelperLegacy leftMusicAudioSrc;

    [SerializeField] private AudioSourceHelperLegacy rightMusicAudioSrc;

    [SerializeField] private AudioMixer spatializedMixer;

    [SerializeField] private AudioClip[] leftSongClips;

    [SerializeField] private AudioClip[] rightSongClips;
    
    private List<AudioClip> leftRemainingClips;

    private List<AudioClip> rightRemainingClips;

    private bool isMusicPaused = false;

    private bool isFilterTurnedOn = false;

    private int currSongCounter = 0;

    private float currSongPauseTime;

    /// <summary>
    /// Sorting both arrays by name keeps left and right clips paired by index, which
    /// GetNextRandomClip assumes when it uses one index for both lists.
    /// </summary>
    [ContextMenu("Sort Songs by Name")]
    private void DoSortFrames()
    {
        System.Array.Sort(leftSongClips, (AudioClip a, AudioClip b) => a.name.CompareTo(b.name));
        System.Array.Sort(rightSongClips, (AudioClip a, AudioClip b) => a.name.CompareTo(b.name));
        Debug.Log(gameObject.name + " Left and Right Song Clips have been sorted alphabetically.");
    }

    // Use this for initialization
    void Start()
    {
        FilterHeadsetSound();
        RecreateRemainingClipsList();
    }

    private void OnEnable()
    {
        pickupable.OnGrabbed += Grabbed;
        pickupable.OnReleased += Released;

        attachable.OnAttach += Attach;
        attachable.OnDetach += Detach;
    }

    private void OnDisable()
    {
        pickupable.OnGrabbed -= Grabbed;
        pickupable.OnReleased -= Released;

        attachable.OnAttach -= Attach;
        attachable.OnDetach -= Detach;
    }

    private void Grabbed(GrabbableItem obj)
    {
        if (isFilterTurnedOn == false)
            FilterHeadsetSound();

        // Playback only begins when the left source is silent, and stopping coroutines first keeps
        // a single PickSongAndPlay loop running.
        if (leftMusicAudioSrc.IsPlaying == false)
        {
            StopAllCoroutines();
            StartCoroutine(PickSongAndPlay());
        }
    }

    private void Released(GrabbableItem grabbableItem)
    {
        // Stopping the loop before pausing keeps it from starting a new song once the remaining
        // time runs out.
        StopAllCoroutines();
        PauseHeadphoneMusic();
    }

    private void Attach(AttachableItem attachableItem, AttachablePoint attachablePoint)
    {
        if (hatAttachPoint == attachablePoint.Data)
        {
            if (isFilterTurnedOn)
                UnFilterHeadsetSound();

            StopAllCoroutines();
            StartCoroutine(PickSongAndPlay());
        }
    }

    private void Detach(AttachableItem attachableItem, AttachablePoint attachablePoint)
    {
        if (isFilterTurnedOn == false)
            FilterHeadsetSound();
    }

    IEnumerator PickSongAndPlay()
    {
        var currSongWaitTime = leftSongClips[currSongCounter].length; 
        // If paused, the clip resumes and the wait covers only its remaining time: a 180 second
        // clip paused at 60 waits 120. Otherwise a new clip is picked and played in full, and
        // after the wait a fresh coroutine repeats the cycle.
        if (isMusicPaused == false)
        {
            GetNextRandomClip();
            leftMusicAudioSrc.Play();
            rightMusicAudioSrc.Play();
            currSongWaitTime = leftMusicAudioSrc.GetClip().length;
        }
        else
        {
            UnpauseHeadphoneMusic();
            currSongWaitTime = leftMusicAudioSrc.GetClip().length - currSongPauseTime;
        }
        yield return new WaitForSeconds(currSongWaitTime);

        StartCoroutine(PickSongAndPlay());
    }

    /// <summary>
    /// Narrows the headset band to 1500 to 3600 Hz through exposed mixer parameters, and
    /// UnFilterHeadsetSound widens it back to 10 to 22000 Hz.
    /// </summary>
    private void FilterHeadsetSound()
    {
        spatializedMixer.SetFloat("Headset_Highpass", 1500.0f);
        spatializedMixer.SetFloat("Headset_Lowpass", 3600.0f);
        isFilterTurnedOn = true;
    }

    private void UnFilterHeadsetSound()
    {
        spatializedMixer.SetFloat("Headset_Highpass", 10.0f);
        spatializedMixer.SetFloat("Headset_Lowpass", 22000.0f);
        isFilterTurnedOn = false;
    }

    public void PauseHeadphoneMusic()
    {
        isMusicPaused = true;
        // The position is stored so PickSongAndPlay can wait only for the unplayed remainder.
        currSongPauseTime = leftMusicAudioSrc.GetTime();
        leftMusicAudioSrc.Pause();
        rightMusicAudioSrc.Pause();

    }

    private void UnpauseHeadphoneMusic()
    {
        leftMusicAudioSrc.UnPause();
        rightMusicAudioSrc.UnPause();
        isMusicPaused = false;
    }

    private void RecreateRemainingClipsList()
    {
        leftRemainingClips = new List<AudioClip>(leftSongClips);
        rightRemainingClips = new List<AudioClip>(rightSongClips);
    }
    
    private void GetNextRandomClip()
    {
        // Clips are drawn without replacement, and once every clip has been used both lists refill
        // from the full arrays.
        var remainingClips = leftRemainingClips.Count;
        if (remainingClips <= 0)
        {
            RecreateRemainingClipsList();
            remainingClips = leftRemainingClips.Count;
        }

        currSongCounter = UnityEngine.Random.Range(0, remainingClips);

        // The clip just played has already been removed, so this redraw matters right after a
        // refill: with A, B and C, after C ends the list refills to A, B, C and index 2 is drawn
        // again. With one clip left, the check is skipped so the loop cannot run forever.
        while (remainingClips > 1 && leftRemainingClips[currSongCounter] == leftMusicAudioSrc.GetClip())
        {
            currSongCounter = UnityEngine.Random.Range(0, remainingClips);
        }

        leftMusicAudioSrc.SetClip(leftRemainingClips[currSongCounter]);
        rightMusicAudioSrc.SetClip(rightRemainingClips[currSongCounter]);

        leftRemainingClips.RemoveAt(currSongCounter);
        rightRemainingClips.RemoveAt(currSongCounter);
    }
}
