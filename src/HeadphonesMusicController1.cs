/*
 * Uses the same left/right headphone sources and mixer filtering as HeadphonesMusicController, but
 * plays category clips instead of a sectioned song. The first grab starts a random Generic clip
 * through the crossfade path, and later grabs and attaches resume paused music. Releasing pauses
 * both sources. Detaching only switches the sources and mixer back to in-world filtering and
 * leaves playback running. The filter flag keeps the two filter methods from being reapplied when
 * the state has not changed.
 */
using LanlaLin;
using System.Collections;
using UnityEngine;
using UnityEngine.Audio;

public class HeadphonesMusicController1 : MonoBehaviour
{
    [SerializeField]
    private Song songA;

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

    /// <summary>
    /// Makes only the first grab start music from scratch; every later grab just unpauses what
    /// Released paused.
    /// </summary>
    private bool hasBeenPickedUp;
    private bool isFilteredForWorld;

    private MusicCategoryType currentMusicCategoryType;


    void Start()
    {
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
            FilterForWorld();
        }

        if (!hasBeenPickedUp)
        {
            hasBeenPickedUp = true;
            // Routed through TransitionHeadphonesMusic, which starts a clip only when the object
            // is held or attached and Generic differs from the stored current category.
            TransitionHeadphonesMusic(MusicCategoryType.Generic);
        }
        else
        {
            UnpauseHeadphoneMusic();
        }
    }

    void Released(GrabbableItem item)
    {
        // Pausing keeps the clip and its position, so the next grab or attach resumes it instead
        // of starting over.
        PauseHeadphoneMusic();


    }

    void Attach(AttachableItem o, AttachablePoint p)
    {
        // Attaching resumes the paused clip, then switches to the unfiltered headset sound if the
        // world filter was on.
        UnpauseHeadphoneMusic();
        if (isFilteredForWorld)
        {
            isFilteredForWorld = false;
            FilterForHeadset();
        }
    }

    void Detach(AttachableItem o, AttachablePoint p)
    {
        // Detach leaves playback running and only restores spatialization and the narrow band
        // filter.
        if (!isFilteredForWorld)
        {
            isFilteredForWorld = true;
            FilterForWorld();
        }
    }

    void FilterForWorld()
    {
        leftMusicAudioSrc.EnableSpatialization = true;
        rightMusicAudioSrc.EnableSpatialization = true;

        // Highpass 1500 and lowpass 3600 leave only the band between them, so with spatialization
        // the music sounds like it comes from the object in the scene.
        spatializedMixer.SetFloat("Headset_Highpass", 1500);
        spatializedMixer.SetFloat("Headset_Lowpass", 3600);
    }

    void FilterForHeadset()
    {
        leftMusicAudioSrc.EnableSpatialization = false;
        rightMusicAudioSrc.EnableSpatialization = false;

        // 10 and 22000 open the filters across nearly the whole audible range for unfiltered sound
        // while worn.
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

            // The 2.1-second wait outlasts the 2-second fades, so the swap happens after both
            // fades end; with nothing playing, the new clip starts straight away.
            yield return new WaitForSeconds(2.1f);
        }

        leftMusicAudioSrc.SetClip(musicToPlay);
        leftMusicAudioSrc.Play();
        rightMusicAudioSrc.SetClip(musicToPlay);
        rightMusicAudioSrc.Play();


    }

    public void TransitionHeadphonesMusic(MusicCategoryType categoryType)
    {
        // Ignored unless held or attached, and the category is not stored in that case, so a
        // repeat request later still switches.
        if (pickupable.IsCurrInHand || attachable.CurrentlyAttachedTo)
        {
            // A new category picks a random clip from its array; with 4 clips, integer
            // Random.Range gives an index from 0 to 3.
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
