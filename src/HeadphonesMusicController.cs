/*
 * Plays a sectioned song over a left and a right audio source while the object is held or
 * attached, and changes how that music sounds depending on where the object is. Grabbing or
 * attaching starts the song coroutine, and releasing or detaching stops it. While the object is
 * out of its attach point, both sources are spatialized and band-limited through a mixer, so the
 * music seems to come from the object in the scene. Other scripts reach it through the static
 * Instance to crossfade to a random clip of a music category, or to pause it.
 */
using LanlaLin;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class HeadphonesMusicController : MonoBehaviour
{
    [SerializeField]
    private Song puzzleSong;
    private Coroutine songPlaybackGrab;
    private Coroutine songPlaybackAttach;

    /// <summary>
    /// Assigned in Start, so it stays null until this component's first frame;
    /// ObjectMusicController checks for that before calling in.
    /// </summary>
    public static HeadphonesMusicController Instance;

    private MusicCategoryType musicCategoryType;

    private PickupableItem pickupable;
    private AttachableItem attachable;

    [SerializeField]
    private AudioSourceHelperLegacy leftMusicAudioSrc;
    [SerializeField]
    private AudioSourceHelperLegacy rightMusicAudioSrc;

    [SerializeField]
    private AudioClip[] actionMusicClips;
    [SerializeField]
    private AudioClip[] dramaMusicClips;
    [SerializeField]
    private AudioClip[] thoughtProvokingMusicClips;
    [SerializeField]
    private AudioClip[] genericMusicClips;
    [SerializeField]
    private AudioMixer spatializedMixer;

    private bool hasBeenPickedUp;
    /// <summary>
    /// Records which filter state the mixer and sources are in, so each switch is applied once per
    /// change rather than on every event.
    /// </summary>
    private bool isFilteredForWorld;

    private MusicCategoryType currentMusicCategoryType;


    void Start()
    {
        Instance = this;
    }

    void OnEnable()
    {
        pickupable = GetComponent<PickupableItem>();
        pickupable.OnGrabbed += Grabbed;
        pickupable.OnReleased += Released;

        attachable = GetComponent<AttachableItem>();
        attachable.OnAttach += Attach;
        attachable.OnDetach += Detach;
    }

    void OnDisable()
    {
        pickupable.OnGrabbed -= Grabbed;
        pickupable.OnReleased -= Released;

        attachable.OnAttach -= Attach;
        attachable.OnDetach -= Detach;
    }

    void Update()
    {
    }

    void Grabbed(GrabbableItem item)
    {
        if (!isFilteredForWorld)
        {
            isFilteredForWorld = true;
            FilterHeadsetSound();
        }

        if (!hasBeenPickedUp)
        {
            hasBeenPickedUp = true;
            Debug.Log("test");
            // Each grab starts a new run of the song coroutine. Only the latest handle is kept,
            // and that is the one Released stops.
            songPlaybackGrab =  StartCoroutine(puzzleSong.StartSong(leftMusicAudioSrc, rightMusicAudioSrc));
        }
        else
        {
            songPlaybackGrab = StartCoroutine(puzzleSong.StartSong(leftMusicAudioSrc, rightMusicAudioSrc));

        }
    }

    void Released(GrabbableItem item)
    {
        // Stopping the coroutine ends the section sequencing, and the pause silences the clip
        // already playing on both sources.
        StopCoroutine(songPlaybackGrab);
        PauseHeadphoneMusic();
    }

    void Attach(AttachableItem o, AttachablePoint p)
    {
        // Attached playback runs under its own coroutine handle, separate from the grab one, so
        // Detach stops only this run.
        songPlaybackAttach = StartCoroutine(puzzleSong.StartSong(leftMusicAudioSrc, rightMusicAudioSrc));
        if (isFilteredForWorld)
        {
            isFilteredForWorld = false;
            UnFilterHeadsetSound();
        }
    }

    void Detach(AttachableItem o, AttachablePoint p)
    {
        StopCoroutine(songPlaybackAttach);
        if (!isFilteredForWorld)
        {
            isFilteredForWorld = true;
            FilterHeadsetSound();
        }

    }

    void FilterHeadsetSound()
    {
        leftMusicAudioSrc.EnableSpatialization = true;
        rightMusicAudioSrc.EnableSpatialization = true;

        // Setting the exposed highpass to 1500 and the lowpass to 3600 keeps only the band between
        // them. Together with spatialization, this makes the music sound small and placed in the
        // scene.
        spatializedMixer.SetFloat("Headset_Highpass", 1500);
        spatializedMixer.SetFloat("Headset_Lowpass", 3600);
    }

    void UnFilterHeadsetSound()
    {
        leftMusicAudioSrc.EnableSpatialization = false;
        rightMusicAudioSrc.EnableSpatialization = false;

        // Highpass 10 and lowpass 22000 open the filters across nearly the whole audible range, so
        // the music plays unfiltered while worn.
        spatializedMixer.SetFloat("Headset_Highpass", 10);
        spatializedMixer.SetFloat("Headset_Lowpass", 22000);
    }

    public void PauseHeadphoneMusic()
    {
        leftMusicAudioSrc.Pause();
        rightMusicAudioSrc.Pause();

    }

    void UnpauseHeadphoneMusic()
    {
        leftMusicAudioSrc.UnPause();
        rightMusicAudioSrc.UnPause();

    }

    void SetHeadphoneMusicAndPlay(AudioClip musicToPlay)
    {
        leftMusicAudioSrc.SetClip(musicToPlay);
        leftMusicAudioSrc.Play();
        rightMusicAudioSrc.SetClip(musicToPlay);
        rightMusicAudioSrc.Play();
    }

    IEnumerator FadeAcrossMusicHeadphone(AudioClip musicToPlay)
    {
        if (leftMusicAudioSrc.IsPlaying)
        {
            leftMusicAudioSrc.FadeOut(2f);
            rightMusicAudioSrc.FadeOut(2f);

            // Waiting 2.1 seconds, a little longer than the 2-second fades, lets both fades finish
            // before the clip is swapped. If nothing was playing, the new clip starts at once.
            yield return new WaitForSeconds(2.1f);
        }

        leftMusicAudioSrc.SetClip(musicToPlay);
        leftMusicAudioSrc.Play();
        rightMusicAudioSrc.SetClip(musicToPlay);
        rightMusicAudioSrc.Play();


    }

    public void TransitionHeadphonesMusic(MusicCategoryType categoryType)
    {
        // Requests are ignored unless the object is in hand or attached. The category is not
        // recorded then, so a later request for the same category still takes effect.
        if (pickupable.IsCurrInHand || attachable.CurrentlyAttachedTo)
        {
            // A new category picks a random clip from its array. Integer Random.Range excludes its
            // maximum, so with 3 clips the index is 0, 1 or 2.
            if (currentMusicCategoryType != categoryType)
            {
                currentMusicCategoryType = categoryType;

                switch (categoryType)
                {
                    case MusicCategoryType.Action:
                        StartCoroutine(FadeAcrossMusicHeadphone(actionMusicClips[Random.Range(0, actionMusicClips.Length)]));
                        break;

                    case MusicCategoryType.Drama:
                        StartCoroutine(FadeAcrossMusicHeadphone(dramaMusicClips[Random.Range(0, dramaMusicClips.Length)]));
                        break;

                    case MusicCategoryType.Generic:
                        StartCoroutine(FadeAcrossMusicHeadphone(genericMusicClips[Random.Range(0, genericMusicClips.Length)]));
                        break;

                    // The Puzzle category draws from the thought-provoking clip array.
                    case MusicCategoryType.Puzzle:
                        StartCoroutine(FadeAcrossMusicHeadphone(thoughtProvokingMusicClips[Random.Range(0, thoughtProvokingMusicClips.Length)]));
                        break;
                }
            }
            else if (!leftMusicAudioSrc.IsPlaying)
            {
                UnpauseHeadphoneMusic();
            }

        }
    }
}
