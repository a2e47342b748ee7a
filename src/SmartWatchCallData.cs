/*
 * Asset that groups a smart watch call's audio clips into important, skippable ordered and
 * skippable random sets.
 */
using UnityEngine;
using LanlaLin;

[System.Serializable]
[CreateAssetMenu(menuName = "Smart Watch Call Data")]
public class SmartWatchCallData : ScriptableObject
{
    public AudioClip[] ImportantClips;
    public bool RepeatSkippableOrderedClipsOnComplete = false;
    public AudioClip[] SkippableOrderedClips;
    public AudioClip[] SkippableRandomizedClips;
}
