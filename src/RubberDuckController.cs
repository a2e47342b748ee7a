/*
 * Plays a random squeak clip at the duck's position whenever its pickupable item is grabbed.
 */
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;

public class RubberDuckController : MonoBehaviour {
    [SerializeField]
    private PickupableItem pickupableItem;

    /// <summary>
    /// Must hold at least one clip. The random index runs from 0 up to, but not including, the
    /// length.
    /// </summary>
    [SerializeField]
    private AudioClip[] squeakClip;

    public PickupableItem Pickupable {
        get {
            return pickupableItem;
        }
        // The grab subscription is made in OnEnable, so replacing the item while enabled leaves
        // the old item subscribed.
        set {
            pickupableItem = value;
        }
    }

    public AudioClip[] SqueakClip {
        get {
            return squeakClip;
        }

        set {
            squeakClip = value;
        }
    }

    public void OnEnable() {
        if(pickupableItem != null) {
            pickupableItem.OnGrabbed += OnGrabbed;
        }
    }

    private void OnDisable() {
        if(pickupableItem != null) {
            pickupableItem.OnGrabbed -= OnGrabbed;
        }
    }

    private void OnGrabbed(GrabbableItem obj) {
        AudioManager.Instance.Play(squeakClip[UnityEngine.Random.Range(0, squeakClip.Length)], transform,1f, 1f);
    }
}
