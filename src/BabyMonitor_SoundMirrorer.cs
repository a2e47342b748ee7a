/*
 * Replays each clip a baby monitor module starts playing through a local audio source helper, so
 * the monitor's sound is heard here as well. Awake finds the monitor's object through
 * UniqueObjectManager and caches its module component, and OnEnable and OnDisable attach and
 * detach the handler.
 */
using UnityEngine;
using LanlaLin;

public class BabyMonitor_SoundMirrorer : MonoBehaviour
{
    [SerializeField] private UniqueObjectData uniqueObjectOfBabyMonitor;
    [SerializeField] private LanlaLin.Audio.AudioSourceHelper lorvevelAudioSourceToPlayThrough;

    private BrainControlledModule_BabyMonitor cachedRefToBabyMonitorModule;

    private void Awake()
    {
        var module = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(uniqueObjectOfBabyMonitor);

        if(module != null)
        {
            cachedRefToBabyMonitorModule = module.GetComponent<BrainControlledModule_BabyMonitor>();
        }
    }

    private void OnEnable()
    {
        // This relies on Awake having run first, which Unity guarantees for the same component.
        cachedRefToBabyMonitorModule.OnMonitorStartedPlayingAudioClip += MonitorPlayedSound;
    }

    private void OnDisable()
    {
        cachedRefToBabyMonitorModule.OnMonitorStartedPlayingAudioClip -= MonitorPlayedSound;
    }

    private void MonitorPlayedSound(AudioClip clip)
    {
        // Any clip still playing is stopped first, so only the newest mirrored clip is heard.
        if(lorvevelAudioSourceToPlayThrough.IsPlaying)
        {
            lorvevelAudioSourceToPlayThrough.Stop();
        }

        lorvevelAudioSourceToPlayThrough.Play(clip);
    }
}
