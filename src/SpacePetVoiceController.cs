/*
 * Drives a pet's voice through one AudioSourceHelper: a background loop for each voice state,
 * interrupted by one-shot trigger clips. Each background loop is a coroutine that plays a clip,
 * waits for its length plus a random gap, then starts a new copy of itself. ChangeVoiceState and
 * both trigger methods call StopAllCoroutines first, so only one chain runs at a time. After a
 * trigger, PlayStateAfterWaitingClipEnd waits out the clip and resumes the current state, with the
 * start delay applied again. Sleeping is the exception: it waits for the current sound to finish,
 * then loops a single clip.
 */
using LanlaLin.Audio;
using System.Collections;
using UnityEngine;

public class SpacePetVoiceController : MonoBehaviour
{
    public SpacePetVoiceState VoiceState { get { return currentState; } }
    public bool IsPlayingTrigger { get { return isPlayingTrigger; } }


    [SerializeField]
    [Header("Audio and Time Settings")]
    private AudioSourceHelper audioSourceHelper;

    [Header("Buttmouths initial state")]
    [SerializeField]
    private SpacePetVoiceState currentState = SpacePetVoiceState.Normal;

    [SerializeField]
    private int startDelayTime = 3;
    /// <summary>
    /// These gaps are whole seconds from the integer Random.Range, which excludes its upper bound
    /// and returns min when min equals max; with the defaults of 3 and 3, every gap is exactly 3.
    /// </summary>
    [SerializeField]
    private int minDelayTime = 3;
    [SerializeField]
    private int maxDelayTime = 3;


    [Header("States Audio Clips")]
    [SerializeField]
    private AudioClip[] normalClips;
    [SerializeField]
    private AudioClip[] fetchClips;
    [SerializeField]
    private AudioClip[] angryClips;
    [SerializeField]
    private DrunkAudioSequence drunkClips;
    [SerializeField]
    private AudioClip sleepingClip;


    [Header("Single Trigger Audio Clips")]
    [SerializeField]
    private AudioClip suckerEngagedClip;
    [SerializeField]
    private AudioClip suckerDisengagedClip;
    [SerializeField]
    private AudioClip[] hitClips;
    [SerializeField]
    private AudioClip[] eatClips;
    [SerializeField]
    private AudioClip[] drinkClips;
    [SerializeField]
    private AudioClip[] poopClips;
    [SerializeField]
    private AudioClip[] hyperModeClips;
    [SerializeField]
    private AudioClip[] pettedClips;
    [SerializeField]
    private AudioClip cheerClip;
    [SerializeField]
    private AudioClip deathClip;
    [SerializeField]
    private AudioClip[] strainClips;

    private bool isPlayingTrigger;

    /// <summary>
    /// clipCounter is shared by all the array-based states, so switching states continues from the
    /// same counter, wrapped to the new array's length.
    /// </summary>
    private int clipCounter = 0;

    /// <summary>
    /// Set again on every state change and trigger, so the next background loop waits
    /// startDelayTime before its first clip.
    /// </summary>
    private bool isFirstTime = true;

    #region Unity Methods

    private void Start()
    {
        StartPlayingProperState();
    }

    /// <summary>
    /// Nothing restarts the chain when the component is re-enabled; the voice stays silent until
    /// ChangeVoiceState or a trigger is called.
    /// </summary>
    private void OnDisable()
    {
        StopAllCoroutines();
    }

    #endregion


    #region Public Methods


    public void ChangeVoiceState(SpacePetVoiceState newState)
    {
        StopAllCoroutines();

        currentState = newState;

        isFirstTime = true;

        StartPlayingProperState();
    }

    public void PlayVoiceTrigger(SpacePetVoiceTrigger newTrigger)
    {
        StopAllCoroutines();


        // Stopping the sound and clearing Loop matters because the sleeping state leaves the
        // helper looping.
        if(audioSourceHelper.IsPlaying)
        {
            audioSourceHelper.Stop();
        }

        audioSourceHelper.Loop = false;


        // Array-based triggers pick an index with Random.Range(0, n), giving 0 to n-1; a trigger
        // not listed here starts no new clip, so the wait below uses whatever Clip the helper
        // already holds.
        if(newTrigger == SpacePetVoiceTrigger.SuckerEngaged)
        {
            audioSourceHelper.Play(suckerEngagedClip);
        }
        else if(newTrigger == SpacePetVoiceTrigger.SuckerDisengaged)
        {
            audioSourceHelper.Play(suckerDisengagedClip);
        }
        else if(newTrigger == SpacePetVoiceTrigger.Eat)
        {
            audioSourceHelper.Play(eatClips[Random.Range(0, eatClips.Length)]);
        }
        else if(newTrigger == SpacePetVoiceTrigger.Drink)
        {
            audioSourceHelper.Play(drinkClips[Random.Range(0, drinkClips.Length)]);
        }
        else if(newTrigger == SpacePetVoiceTrigger.Hit)
        {
            audioSourceHelper.Play(hitClips[Random.Range(0, hitClips.Length)]);
        }
        else if(newTrigger == SpacePetVoiceTrigger.Poop)
        {
            audioSourceHelper.Play(poopClips[Random.Range(0, poopClips.Length)]);
        }
        else if(newTrigger == SpacePetVoiceTrigger.HyperMode)
        {
            audioSourceHelper.Play(hyperModeClips[Random.Range(0, hyperModeClips.Length)]);
        }
        else if(newTrigger == SpacePetVoiceTrigger.Petted)
        {
            audioSourceHelper.Play(pettedClips[Random.Range(0, pettedClips.Length)]);
        }
        else if(newTrigger == SpacePetVoiceTrigger.Cheer)
        {
            audioSourceHelper.Play(cheerClip);
        }
        else if(newTrigger == SpacePetVoiceTrigger.Death)
        {
            audioSourceHelper.Play(deathClip);
        }
        else if(newTrigger == SpacePetVoiceTrigger.Strain)
        {
            audioSourceHelper.Play(strainClips[Random.Range(0, strainClips.Length)]);
        }
        else if(newTrigger == SpacePetVoiceTrigger.DrunkCheer)
        {
            audioSourceHelper.Play(drunkClips.LaughingClips[Random.Range(0, drunkClips.LaughingClips.Length)]);
        }


        isPlayingTrigger = true;

        StartCoroutine(PlayStateAfterWaitingClipEnd());
    }

    public void PlayVoiceAudioClip(AudioClip audioClip)
    {
        StopAllCoroutines();


        if(audioSourceHelper.IsPlaying)
        {
            audioSourceHelper.Stop();
        }

        audioSourceHelper.Loop = false;

        audioSourceHelper.Play(audioClip);


        isPlayingTrigger = true;


        StartCoroutine(PlayStateAfterWaitingClipEnd());
    }


    #endregion


    #region Voice Sequence

    private IEnumerator PlayStateAfterWaitingClipEnd()
    {
        isFirstTime = true;

        // Waits the whole clip length measured from now.
        yield return new WaitForSeconds(audioSourceHelper.Clip.length);

        StartPlayingProperState();
    }


    #region Play logic

    private void StartPlayingProperState()
    {
        isPlayingTrigger = false;


        if(currentState == SpacePetVoiceState.Normal)
        {
            StartCoroutine(PlayClipsWithIntervals(normalClips, currentState));
        }
        else if(currentState == SpacePetVoiceState.Fetch)
        {
            StartCoroutine(PlayClipsWithIntervals(fetchClips, currentState));
        }
        else if(currentState == SpacePetVoiceState.Angry)
        {
            StartCoroutine(PlayClipsWithIntervals(angryClips, currentState));
        }
        else if(currentState == SpacePetVoiceState.Drunk)
        {
            StartCoroutine(PlayDrunkSequnce(currentState));
        }
        else if(currentState == SpacePetVoiceState.Sleeping)
        {
            StartCoroutine(PlaySleepingSequence());
        }
    }

    private IEnumerator PlayClipsWithIntervals(AudioClip[] audioClipsToLoop, SpacePetVoiceState loopingState)
    {
        if(audioClipsToLoop.Length == 0)
        {
            Debug.LogWarning("No AudioClips have been added to Buttmouths " + currentState + " state");

            yield break;
        }


        if(isFirstTime)
        {
            yield return new WaitForSeconds(startDelayTime);

            isFirstTime = false;
        }


        // The counter advances before playing, so with three clips and a counter of 0 the next
        // clip is index 1; reaching the array length wraps it to 0.
        clipCounter++;

        if(clipCounter >= audioClipsToLoop.Length)
        {
            clipCounter = 0;
        }


        audioSourceHelper.Loop = false;

        audioSourceHelper.Play(audioClipsToLoop[clipCounter]);


        // For example, a 2.5 s clip with min 3 and max 5 waits either 5.5 or 6.5 seconds.
        yield return new WaitForSeconds(audioClipsToLoop[clipCounter].length + Random.Range(minDelayTime, maxDelayTime));


        // Each cycle starts a fresh coroutine rather than looping in place; if the state differs
        // from the one this chain began with, ChangeVoiceState restarts the chain for the new
        // state.
        if(currentState == loopingState)
        {
            StartCoroutine(PlayClipsWithIntervals(audioClipsToLoop, currentState));
        }
        else
        {
            ChangeVoiceState(currentState);
        }
    }

    private IEnumerator PlayDrunkSequnce(SpacePetVoiceState loopingState)
    {
        if(isFirstTime)
        {
            yield return new WaitForSeconds(startDelayTime);

            isFirstTime = false;
        }


        audioSourceHelper.Loop = false;


        // The range runs to 1.1, so the odds are about 18% burps, 18% hiccups, 15% laughs, 9%
        // angry clips, and the remaining 40% (0.66 to 1.1) drunken clips.
        float randomizer = Random.Range(0.0f, 1.1f);

        AudioClip[] drunkTypeToPlay = null;

        if(randomizer < 0.2f)
            drunkTypeToPlay = drunkClips.BurpingClips;
        else if(randomizer < 0.4f)
            drunkTypeToPlay = drunkClips.HiccupClips;
        else if(randomizer < 0.56f)
            drunkTypeToPlay = drunkClips.LaughingClips;
        else if(randomizer < 0.66f)
            drunkTypeToPlay = drunkClips.AngryClips;
        else
            drunkTypeToPlay = drunkClips.DrunkenClips;


        AudioClip currentDrunkClip = drunkTypeToPlay[Random.Range(0, drunkTypeToPlay.Length)];

        audioSourceHelper.Play(currentDrunkClip);


        yield return new WaitForSeconds(currentDrunkClip.length + Random.Range(minDelayTime, maxDelayTime));


        if(currentState == loopingState)
        {
            StartCoroutine(PlayDrunkSequnce(currentState));
        }
        else
        {
            ChangeVoiceState(currentState);
        }
    }

    private IEnumerator PlaySleepingSequence()
    {
        if(audioSourceHelper.IsPlaying)
        {
            // Subtracting the playback position from the clip length waits only for the remainder,
            // so the sleeping loop starts right when the current sound ends.
            yield return new WaitForSeconds(audioSourceHelper.Clip.length - audioSourceHelper.Time);
        }


        audioSourceHelper.Loop = true;

        audioSourceHelper.Play(sleepingClip);
    }
    #endregion


    #endregion
}
