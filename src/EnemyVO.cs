/*
 * Holds one enemy voice's clip lists for each reaction type, as an asset created in the editor.
 * Each clip getter returns null for an empty list and otherwise the next item from an
 * ElementSequence built over that list. InitializeVoElements must run before any getter is read on
 * a non-empty list, since the sequences start out null; EnemyManager.Start calls it for every
 * asset. Because the asset is shared, all enemies given the same voice index draw from the same
 * sequences.
 */
using UnityEngine;
using LanlaLin;

/// <summary>
/// The attribute lets these assets be created from the editor's create menu under the given path.
/// </summary>
[CreateAssetMenu(menuName = "Tools/EggShootoutEnemyVO")]
public class EnemyVO : ScriptableObject
{

    private AudioClip tempClip;

    [SerializeField]
    private AudioClip[] death;
    private ElementSequence<AudioClip> deathSeq;
    /// <summary>
    /// These array properties return the serialized array itself, not a copy.
    /// </summary>
    public AudioClip[] Death
    {
        get { return death; }
    }
    /// <summary>
    /// Returning null on an empty list lets callers skip playback with a null check instead of
    /// reading an empty sequence.
    /// </summary>
    public AudioClip DeathClip
    {
        get {
            if (death.Length == 0) { return null; }
            return deathSeq.GetNext();
        }
    }

    [SerializeField]
    private AudioClip[] friendDied;
    private ElementSequence<AudioClip> friendDiedSeq;
    public AudioClip[] FriendDied
    {
        get { return friendDied; }
    }
    public AudioClip FriendDiedClip
    {
        get {
            if (friendDied.Length == 0) { return null; }
            return friendDiedSeq.GetNext();
        }
    }

    [SerializeField]
    private AudioClip[] legOff;
    private ElementSequence<AudioClip> legOffSeq;
    public AudioClip[] LegOff
    {
        get { return legOff; }
    }
    public AudioClip LegOffClip
    {
        get {
            if (legOff.Length == 0) { return null; }
            return legOffSeq.GetNext();
        }
    }

    [SerializeField]
    private AudioClip[] bothLegsOff;
    private ElementSequence<AudioClip> bothLegsOffSeq;
    public AudioClip[] BothLegsOff
    {
        get { return bothLegsOff; }
    }
    public AudioClip BothLegsOffClip
    {
        get {
            if (bothLegsOff.Length == 0) { return null; }
            return bothLegsOffSeq.GetNext();
        }
    }

    [SerializeField]
    private AudioClip[] armOff;
    private ElementSequence<AudioClip> armOffSeq;
    public AudioClip[] ArmOff
    {
        get { return armOff; }
    }
    public AudioClip ArmOffClip
    {
        get {
            if (armOff.Length == 0) { return null; }
            return armOffSeq.GetNext();
        }
    }

    [SerializeField]
    private AudioClip[] bothArmsOff;
    private ElementSequence<AudioClip> bothArmsOffSeq;
    public AudioClip[] BothArmsOff
    {
        get { return bothArmsOff; }
    }
    public AudioClip BothArmsOffClip
    {
        get {
            if (bothArmsOff.Length == 0) { return null; }
            return bothArmsOffSeq.GetNext();
        }
    }

    [SerializeField]
    private AudioClip[] hit;
    private ElementSequence<AudioClip> hitSeq;
    public AudioClip[] Hit
    {
        get { return hit; }
    }
    public AudioClip HitClip
    {
        get {
            if(hit.Length == 0) { return null; }
            return hitSeq.GetNext();
        }
    }
    [SerializeField]
    private AudioClip[] friendArmsHit;
    private ElementSequence<AudioClip> friendArmsHitSeq;
    public AudioClip[] FriendArmsHit
    {
        get { return friendArmsHit; }
    }
    public AudioClip FriendArmsHitClip
    {
        get {
            if (friendArmsHit.Length == 0) { return null; }
            return friendArmsHitSeq.GetNext();
        }
    }
    [SerializeField]
    private AudioClip[] friendLegsHit;
    private ElementSequence<AudioClip> friendLegsHitSeq;
    public AudioClip[] FriendLegsHit
    {
        get { return friendLegsHit; }
    }
    public AudioClip FriendLegsHitClip
    {
        get {
            if (friendLegsHit.Length == 0) { return null; }
            return friendLegsHitSeq.GetNext();
        }
    }

    [SerializeField]
    private AudioClip[] miscLines;
    private ElementSequence<AudioClip> miscLinesSeq;
    public AudioClip[] MiscLines
    {
        get { return miscLines; }
    }
    public AudioClip MiscLinesClip
    {
        get {
            if(miscLines.Length == 0) { return null; }
            return miscLinesSeq.GetNext();
        }
    }

    /// <summary>
    /// Builds all ten sequences from the serialized arrays; calling it again replaces each one with
    /// a new instance.
    /// </summary>
    public void InitializeVoElements()
    {
        deathSeq = new ElementSequence<AudioClip>(death);
        friendDiedSeq = new ElementSequence<AudioClip>(friendDied);
        legOffSeq = new ElementSequence<AudioClip>(legOff);
        bothLegsOffSeq = new ElementSequence<AudioClip>(bothLegsOff);
        armOffSeq = new ElementSequence<AudioClip>(armOff);
        bothArmsOffSeq = new ElementSequence<AudioClip>(bothArmsOff);
        hitSeq = new ElementSequence<AudioClip>(hit);
        friendArmsHitSeq = new ElementSequence<AudioClip>(friendArmsHit);
        friendLegsHitSeq = new ElementSequence<AudioClip>(friendLegsHit);
        miscLinesSeq = new ElementSequence<AudioClip>(miscLines);
    }
}
