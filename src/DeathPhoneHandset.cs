/*
 * Drives a handset's scripted audio across player deaths. Lifting it off its attach point plays an
 * intro once, then the clip from purgatoryClips picked by clipCounter; hanging it up stops the
 * audio and remembers the playback position. When a clip plays to its end, waitForPlaybackEnd
 * plays the hang-up sound, has DeathController respawn the player, then loops the dead-line tone.
 * OnRespawn moves clipCounter on only if a clip was started, saves it through GlobalStorage,
 * resets playback state and, after half a second, puts a lifted handset back on its stored point.
 * Start restores the saved counter once progression is past the first index.
 */
using System.Collections;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class DeathPhoneHandset : MonoBehaviour {

    [SerializeField]
    private AudioSourceHelper lorvevelAudioSource;
    [SerializeField]
    private AttachableItem AttachableItem;
    [SerializeField]
    private PickupableItem pickupableItem;
    [SerializeField]
    private AudioClip PurgatoryIntroClip;
    [SerializeField]
    private AudioClip hangUpClip;
    [SerializeField]
    private AudioClip deadLine;
    [SerializeField]
    private AudioClip[] purgatoryClips;
    [SerializeField]
    private int clipToReturnTo = 1;

    /// <summary>
    /// Index into purgatoryClips of the clip to play next. It is saved as the last played clip and
    /// wraps to clipToReturnTo once it runs past the end of the array.
    /// </summary>
    private int clipCounter;
    private float volume;
    /// <summary>
    /// Starts true, so the handset is taken to begin on its attach point; OnDetach and OnAttach
    /// keep it current after that.
    /// </summary>
    private bool isAttached = true;
    private bool isIntroductionDone;
    private bool clipStarted;
    private AttachablePoint attachPointPhone;
    /// <summary>
    /// Playback position saved on hang-up, so that ContinueClip or a resumed intro picks up where
    /// the player stopped listening.
    /// </summary>
    private float audioTimeCount;
    private Coroutine waitForAudio;
    /// <summary>
    /// Set once a clip has played to its end. Until the next respawn resets it, lifting the handset
    /// only plays the dead-line tone.
    /// </summary>
    private bool clipFinishedPlaying;
    private Coroutine respawnCoroutine;

    private void Awake()
    {
        // Keeps the configured volume, because hanging up sets the source volume to 0 and each
        // play path restores this value.
        volume = lorvevelAudioSource.Volume;
        AttachableItem.OnDetach += OnDetach;
        AttachableItem.OnAttach += OnAttach;
    }

    private void Start()
    {
        DeathController.Instance.OnRespawn += OnRespawn;
        // A saved counter above 0 means the intro was heard earlier, so it is skipped. With a
        // counter of 0 the intro plays again.
        if(ProgressionManager.Instance.CurrentProgressionIndex > 0)
        {
            clipCounter = GlobalStorage.Instance.GameStateData.LastPlayedDeathPhoneClip;
            if(clipCounter > 0)
            {
                isIntroductionDone = true;
            }
        }      
    }

    private void OnRespawn()
    {
        // Only a clip that was actually started moves the counter on, so dying before lifting the
        // handset replays the same clip next time.
        if (clipStarted)
        {
            clipCounter++;
        }
        GlobalStorage.Instance.GameStateData.SetLastPlayedDeathPhoneClip(clipCounter);
        GameStateController.SaveState();
        audioTimeCount = 0;
        clipFinishedPlaying = false;
        clipStarted = false;
        isIntroductionDone = true;
        // Restarts the delayed return, so two respawns close together run only one return
        // coroutine.
        if(respawnCoroutine != null)
        {
            StopCoroutine(respawnCoroutine);
        }
        respawnCoroutine = StartCoroutine(RespawnCoroutine());
        
    }

    private IEnumerator RespawnCoroutine()
    {
        yield return new WaitForSeconds(0.5f);

        if (!isAttached)
        {
            if (attachPointPhone != null)
            {
                // A handset still held is released from the hand before it is attached back to the
                // point it was lifted from.
                if (pickupableItem.IsCurrInHand)
                {
                    pickupableItem.CurrInteractableHand.TryRelease();
                }
                AttachableItem.AttachTo(attachPointPhone);
            }
            else
            {
                UnityEngine.Debug.Log("Attach point was not recognize. Unable to bring deathphone Handset back to proper location.");
            }
        }
    }


    private void OnDetach(AttachableItem attachObj, AttachablePoint attachPoint)
    {
        isAttached = false;
        attachPointPhone = attachPoint;
        // Wraps the counter and saves the result at once. For example, with 4 clips and
        // clipToReturnTo at 1, a counter of 4 becomes 1, so the cycle restarts at the second clip
        // rather than at index 0.
        if (clipCounter >= purgatoryClips.Length)
        {
            clipCounter = clipToReturnTo;    
            GlobalStorage.Instance.GameStateData.SetLastPlayedDeathPhoneClip(clipCounter);
            GameStateController.SaveState();
        }
        // The order of the checks matters: a finished clip wins first, then the one-time intro,
        // then resuming a clip cut off by a hang-up, and only otherwise a fresh start of the
        // current clip.
        if (clipFinishedPlaying)
        {
            PlayDeadLine();
        }
        else if (!isIntroductionDone)
        {
            StartCoroutine(FirstPurgatorySequence());
        }
        else if (clipStarted)
        {
            ContinueClip();
        }
        else
        {
            SetClipAndPlay(purgatoryClips[clipCounter]);
        }
    }


    private void OnAttach(AttachableItem attachObj, AttachablePoint attachPoint)
    {
        isAttached = true;
        attachPointPhone = attachPoint;
        if (clipStarted)
        {
            // Hanging up mid-clip keeps the current playback time. If nothing had started, the
            // next pickup begins from 0.
            audioTimeCount = lorvevelAudioSource.UnityAudioSource.time;
        }
        else
        {
            audioTimeCount = 0;
        }
        lorvevelAudioSource.Stop();
        lorvevelAudioSource.Volume = 0;
        // Stops waitForPlaybackEnd and FirstPurgatorySequence on this object, so an interrupted
        // clip triggers neither the hang-up nor the follow-up clip.
        StopAllCoroutines();
    }


    private void SetClipAndPlay(AudioClip audioClip)
    {
            lorvevelAudioSource.Loop = false;
            lorvevelAudioSource.Volume = volume;
            // Resets to the start, since the source may still hold a position from an earlier
            // clip.
            lorvevelAudioSource.UnityAudioSource.time = 0f;
            lorvevelAudioSource.Play(audioClip);
            clipStarted = true;
            waitForAudio = StartCoroutine(waitForPlaybackEnd());
    }

    private void ContinueClip()
    {
            lorvevelAudioSource.Loop = false;
            lorvevelAudioSource.Volume = volume;
            lorvevelAudioSource.UnityAudioSource.time = audioTimeCount;
            lorvevelAudioSource.Play();
            clipStarted = true;
            waitForAudio = StartCoroutine(waitForPlaybackEnd());
    }


    private IEnumerator SpawnOnClipEndCoroutine(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        DeathController.Instance.PlayerRespawn();
    }


    private IEnumerator FirstPurgatorySequence()
    {
        // Resumes an intro that was hung up partway through, and shortens the wait by the time
        // already heard. For example, a 20 s intro hung up at 8 s waits 12 s.
        if (!isIntroductionDone)
        {
            float waitTime = PurgatoryIntroClip.length;
            if (clipStarted)
            {
                lorvevelAudioSource.Loop = false;
                lorvevelAudioSource.Volume = volume;
                lorvevelAudioSource.UnityAudioSource.time = audioTimeCount;
                lorvevelAudioSource.Play();
                clipStarted = true;
                waitTime -= audioTimeCount;
            }
            else
            {
                lorvevelAudioSource.Loop = false;
                lorvevelAudioSource.Volume = volume;
                lorvevelAudioSource.Play(PurgatoryIntroClip);
                clipStarted = true;
            }
            yield return new WaitForSeconds(waitTime);
        }
        isIntroductionDone = true;
        clipStarted = false;
        // Pauses three seconds between the intro and the first purgatory clip. Hanging up during
        // the pause cancels the sequence, and because isIntroductionDone is already true, the next
        // pickup goes straight to SetClipAndPlay.
        yield return new WaitForSeconds(3f);
        SetClipAndPlay(purgatoryClips[clipCounter]);
    }


    private IEnumerator waitForPlaybackEnd()
    {
        // Polls once per frame until the clip ends. Hanging up stops this coroutine, so the code
        // below runs only when a clip plays through.
        while (lorvevelAudioSource.IsPlaying)
        {
            yield return new WaitForEndOfFrame();
        }

        clipFinishedPlaying = true;
        lorvevelAudioSource.UnityAudioSource.time = 0f;
        lorvevelAudioSource.Play(hangUpClip);
        // The call is over: the player respawns once the hang-up has played. Run by the
        // DeathController, so putting the handset back now does not stop it.
        DeathController.Instance.StartCoroutine(SpawnOnClipEndCoroutine(hangUpClip.length));

        while (lorvevelAudioSource.IsPlaying)
        {
            yield return new WaitForEndOfFrame();
        }

        // Once the hang-up sound has finished, the dead-line tone loops until the handset is put
        // down.
        lorvevelAudioSource.Loop = true;
        lorvevelAudioSource.Play(deadLine);
    }

    private void PlayDeadLine()
    {
        // Runs on a pickup made after a clip finished and before the respawn resets
        // clipFinishedPlaying.
        lorvevelAudioSource.Loop = true;
        lorvevelAudioSource.Volume = volume;
        lorvevelAudioSource.Play(deadLine);
    }
}
