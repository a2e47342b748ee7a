/*
 * When the linked item is grabbed, plays a randomly chosen clip through AudioManager at this
 * object's transform, or only on the first grab if playOneTimeOnly is set.
 */
using UnityEngine;
using LanlaLin;

public class PlaySoundOnPickup : MonoBehaviour
{
    [SerializeField]
    private PickupableItem pickupableItem;
    [SerializeField]
    private AudioClip[] audioClips;
    [SerializeField]
    private bool playOneTimeOnly;

    private bool wasPlayedOnce = false;


    /// <summary>
    /// The grab handler is attached in OnEnable, so a value set here changes the subscription only
    /// from the next enable.
    /// </summary>
    public PickupableItem Pickupable
    {
        get { return pickupableItem; }
        set { pickupableItem = value; }
    }

    public void OnEnable()
    {
        if (pickupableItem != null)
        {
            pickupableItem.OnGrabbed += OnGrabbed;
        }
    }

    private void OnDisable()
    {
        if (pickupableItem != null)
        {
            pickupableItem.OnGrabbed -= OnGrabbed;
        }
    }

    private void OnGrabbed(GrabbableItem obj)
    {
        if (playOneTimeOnly)
        {
            if (wasPlayedOnce == false)
            {
                // Random.Range with integers excludes the maximum, so any index of the array can
                // be chosen.
                LanlaLin.Audio.AudioManager.Instance.Play(audioClips[Random.Range(0, audioClips.Length)], transform, 1, 1);
                wasPlayedOnce = true;
            }
            else
            {
                return;
            }
        }
        else
        {
            LanlaLin.Audio.AudioManager.Instance.Play(audioClips[Random.Range(0, audioClips.Length)], transform, 1, 1);
        }
    }
}
