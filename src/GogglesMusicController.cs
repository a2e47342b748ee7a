/*
 * Plays music through the goggles and switches its filtering to match how they are held. The first
 * grab starts the music, a release pauses it and later grabs resume it. Grabbing or detaching
 * gives spatialized, band-limited sound. Attaching gives unspatialized, full-range sound.
 * isFilteredForWorld records the current mode, so each switch touches the mixer only when the mode
 * changes.
 */
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using UnityEngine.Audio;

public class GogglesMusicController : MonoBehaviour
{
    private void OnEnable()
    {
        // Both components are fetched and subscribed on each enable, and OnDisable removes the
        // same handlers.
        this.pickupable = base.GetComponent<PickupableItem>();
        this.pickupable.OnGrabbed += this.Grabbed;
        this.pickupable.OnReleased += this.Released;
        this.attachable = base.GetComponent<AttachableItem>();
        this.attachable.OnAttach += this.Attach;
        this.attachable.OnDetach += this.Detach;
    }

    private void OnDisable()
    {
        this.pickupable.OnGrabbed -= this.Grabbed;
        this.pickupable.OnReleased -= this.Released;
        this.attachable.OnAttach -= this.Attach;
        this.attachable.OnDetach -= this.Detach;
    }

    private void Update()
    {
    }

    private void Grabbed(GrabbableItem item)
    {
        // The flag starts false, so the first grab applies the world filter.
        if (!this.isFilteredForWorld)
        {
            this.isFilteredForWorld = true;
            this.FilterForWorld();
        }
        if (!this.hasBeenPickedUp)
        {
            this.hasBeenPickedUp = true;
            this.goggleLorvevelAudioSource.Play(this.pickupableMusic);
            return;
        }
        // Later grabs resume the paused music rather than restarting it.
        this.goggleLorvevelAudioSource.Paused = false;
    }

    private void Released(GrabbableItem item)
    {
        this.goggleLorvevelAudioSource.Paused = true;
    }

    private void Attach(AttachableItem o, AttachablePoint p)
    {
        // Attaching resumes playback even though the item was released on the way to the attach
        // point.
        this.goggleLorvevelAudioSource.Paused = false;
        if (this.isFilteredForWorld)
        {
            this.isFilteredForWorld = false;
            this.FilterForHeadset();
        }
    }

    private void Detach(AttachableItem o, AttachablePoint p)
    {
        if (!this.isFilteredForWorld)
        {
            this.isFilteredForWorld = true;
            this.FilterForWorld();
        }
    }

    private void FilterForWorld()
    {
        this.goggleLorvevelAudioSource.UnityAudioSource.spatialize = true;
        // Narrows the sound to roughly the 1500 to 3600 Hz band. The names must match exposed
        // parameters in the mixer asset.
        this.spatializedMixer.SetFloat("Headset_Highpass", 1500f);
        this.spatializedMixer.SetFloat("Headset_Lowpass", 3600f);
    }

    private void FilterForHeadset()
    {
        this.goggleLorvevelAudioSource.UnityAudioSource.spatialize = false;
        // Opens the band to 10 to 22000 Hz, which is close to the full audible range.
        this.spatializedMixer.SetFloat("Headset_Highpass", 10f);
        this.spatializedMixer.SetFloat("Headset_Lowpass", 22000f);
    }

    private PickupableItem pickupable;

    private AttachableItem attachable;

    [SerializeField]
    private AudioSourceHelper goggleLorvevelAudioSource;

    [SerializeField]
    private AudioClip pickupableMusic;

    [SerializeField]
    private AudioMixer spatializedMixer;

    private bool hasBeenPickedUp;

    private bool isFilteredForWorld;
}
