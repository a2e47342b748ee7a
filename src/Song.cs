/*
 * Describes a song as a ring of sections, each with interchangeable variation clips and an
 * optional transition clip, and plays it through a left and a right source from a coroutine.
 * StartSong begins at a random section and plays randomly chosen variations a random number of
 * times. It then moves to the next section, wrapping after the last, and plays the finished
 * section's transition in between. TransitionToSection and its timed form change the index the
 * running loop reads, so the switch takes effect at the next variation it picks.
 */
using LanlaLin;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SongSection
{
    [SerializeField]
    private AudioClip _transitionToNext;

    public AudioClip transitionToNext
    {
        get { return _transitionToNext; }
        set { }
    }

    [SerializeField]
    private AudioClip[] _sectionVariations;

    public AudioClip[] sectionVariations
    {
        get { return _sectionVariations; }
        set { }
    }
}

[System.Serializable]
public class Song
{
    /// <summary>
    /// Index of the variation now playing; it is kept on the song and overwritten on each pick.
    /// </summary>
    int currentVar;

    [SerializeField]
    private SongSection[] _songSections;

    public SongSection CurrentSection{ get { return _songSections[currentSectionIndex]; } set { } }
    public int currentSectionIndex { get; private set; }

    public SongSection[] SongSections
    {
        get { return _songSections; }
        set { }
    }

	public void TransitionToSection(int section) {
		currentSectionIndex = section;
	}

	public IEnumerator TranstitionToSectionInTime(int section, float time) {
        yield return new WaitForSeconds(time);
		currentSectionIndex = section;
	}

    /// <summary>
    /// Set after the first variation this Song instance ever plays, so only that one fades in;
    /// later StartSong calls on the same instance start without a fade-in.
    /// </summary>
    bool isNotFirstRun;
    bool keepPlayingSong = true;
    public IEnumerator StartSong(AudioSourceHelperLegacy leftSpeaker, AudioSourceHelperLegacy rightSpeaker)
    {
        currentSectionIndex = Random.Range(0, _songSections.Length);

        while (keepPlayingSong)
        {
            // Integer Random.Range excludes its maximum, so with 4 variations this is Range(2, 6)
            // and the section plays 2 to 5 variations.
            int sectionRepeatTime = Random.Range(2, 2 * (CurrentSection.sectionVariations.Length - 1));
            for (int i = 1; i <= sectionRepeatTime; i++)
            {
                currentVar = Random.Range(0, CurrentSection.sectionVariations.Length);
                SpeakerSet(CurrentSection.sectionVariations[currentVar], leftSpeaker, rightSpeaker);
                SpeakerPlay(leftSpeaker, rightSpeaker);

                if (!isNotFirstRun)
                {
                    leftSpeaker.FadeIn(3.0f);
                    rightSpeaker.FadeIn(3.0f);
                    isNotFirstRun = true;
                }

                // Waiting the clip's length lets the variation finish before the next one replaces
                // it on both speakers.
                yield return new WaitForSeconds(CurrentSection.sectionVariations[currentVar].length);
            }

            // The finished section's transitionToNext leads into the section that follows it.
            SongSection finishedSection = CurrentSection;

            // The index wraps after the last section: with 3 sections, index 2 goes back to 0.
            if (currentSectionIndex == _songSections.Length - 1)
            {
                currentSectionIndex = 0;
            }
            else
            {
                currentSectionIndex = currentSectionIndex + 1;
            }

            if (finishedSection.transitionToNext != null)
            {
                leftSpeaker.SetClip(finishedSection.transitionToNext);
                rightSpeaker.SetClip(finishedSection.transitionToNext);
                SpeakerPlay(leftSpeaker, rightSpeaker);

                yield return new WaitForSeconds(finishedSection.transitionToNext.length);
            }

        }
    }

    void SpeakerSet(AudioClip musicToPlay, AudioSourceHelperLegacy leftSpeaker, AudioSourceHelperLegacy rightSpeaker)
    {
        leftSpeaker.SetClip(musicToPlay);
        rightSpeaker.SetClip(musicToPlay);

        leftSpeaker.Play();
        rightSpeaker.Play();

    }

    void SpeakerPlay(AudioSourceHelperLegacy leftSpeaker, AudioSourceHelperLegacy rightSpeaker)
    {
        leftSpeaker.Play();
        rightSpeaker.Play();
    }

}
