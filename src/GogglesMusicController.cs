using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using UnityEngine.Audio;

// Token: 0x020003E7 RID: 999
public class GogglesMusicController : MonoBehaviour
{
    // Token: 0x06001EB3 RID: 7859 RVA: 0x00006504 File Offset: 0x00004704
    private void OnEnable()
    {
        // Requires PickupableItem and AttachableItem on the same object. Both are fetched again on
        // every enable.
        this.pickupable = base.GetComponent<PickupableItem>();
        this.pickupable.OnGrabbed += this.Grabbed;
        this.pickupable.OnReleased += this.Released;
        this.attachable = base.GetComponent<AttachableItem>();
        this.attachable.OnAttach += this.Attach;
        this.attachable.OnDetach += this.Detach;
    }

    // Token: 0x06001EB4 RID: 7860 RVA: 0x00006541 File Offset: 0x00004741
    private void OnDisable()
    {
        this.pickupable.OnGrabbed -= this.Grabbed;
        this.pickupable.OnReleased -= this.Released;
        this.attachable.OnAttach -= this.Attach;
        this.attachable.OnDetach -= this.Detach;
    }

    // Token: 0x06001EB5 RID: 7861 RVA: 0x00002050 File Offset: 0x00000250
    private void Update()
    {
    }

    // Token: 0x06001EB6 RID: 7862 RVA: 0x0000657E File Offset: 0x0000477E
    private void Grabbed(GrabbableItem item)
    {
        // isFilteredForWorld starts false, so the first grab always applies the world filter.
        if (!this.isFilteredForWorld)
        {
            this.isFilteredForWorld = true;
            this.FilterForWorld();
        }
        // The first grab starts the music from the beginning. Later grabs only unpause it.
        if (!this.hasBeenPickedUp)
        {
            this.hasBeenPickedUp = true;
            this.goggleLorvevelAudioSource.Play(this.pickupableMusic);
            return;
        }
        this.goggleLorvevelAudioSource.Paused = false;
    }

    // Token: 0x06001EB7 RID: 7863 RVA: 0x00004F47 File Offset: 0x00003147
    private void Released(GrabbableItem item)
    {
        // Releasing pauses the music. Attaching resumes it. Detaching changes only the filter,
        // never the paused state.
        this.goggleLorvevelAudioSource.Paused = true;
    }

    // Token: 0x06001EB8 RID: 7864 RVA: 0x000065BD File Offset: 0x000047BD
    private void Attach(AttachableItem o, AttachablePoint p)
    {
        this.goggleLorvevelAudioSource.Paused = false;
        if (this.isFilteredForWorld)
        {
            this.isFilteredForWorld = false;
            this.FilterForHeadset();
        }
    }

    // Token: 0x06001EB9 RID: 7865 RVA: 0x00006541 File Offset: 0x00004741
    private void Detach(AttachableItem o, AttachablePoint p)
    {
        if (!this.isFilteredForWorld)
        {
            this.isFilteredForWorld = true;
            this.FilterForWorld();
        }
    }

    // Token: 0x06001EBA RID: 7866 RVA: 0x000065DF File Offset: 0x000047DF
    private void FilterForWorld()
    {
        // World mode keeps the music spatialized and narrows it to the 1500–3600 Hz band. The
        // mixer must expose "Headset_Highpass" and "Headset_Lowpass". SetFloat returns false for a
        // parameter that is not exposed.
        this.goggleLorvevelAudioSource.UnityAudioSource.spatialize = true;
        this.spatializedMixer.SetFloat("Headset_Highpass", 1500f);
        this.spatializedMixer.SetFloat("Headset_Lowpass", 3600f);
    }

    // Token: 0x06001EBB RID: 7867 RVA: 0x00006619 File Offset: 0x00004819
    private void FilterForHeadset()
    {
        // Headset mode plays the music unspatialized with a 10–22000 Hz band, so almost nothing is
        // filtered out.
        this.goggleLorvevelAudioSource.UnityAudioSource.spatialize = false;
        this.spatializedMixer.SetFloat("Headset_Highpass", 10f);
        this.spatializedMixer.SetFloat("Headset_Lowpass", 22000f);
    }

    // Token: 0x04001A28 RID: 6696
    private PickupableItem pickupable;

    // Token: 0x04001A29 RID: 6697
    private AttachableItem attachable;

    // Token: 0x04001A2A RID: 6698
    [SerializeField]
    private AudioSourceHelper goggleLorvevelAudioSource;

    // Token: 0x04001A2B RID: 6699
    [SerializeField]
    private AudioClip pickupableMusic;

    // Token: 0x04001A2C RID: 6700
    [SerializeField]
    private AudioMixer spatializedMixer;

    // Token: 0x04001A2D RID: 6701
    private bool hasBeenPickedUp;

    // Token: 0x04001A2E RID: 6702
    private bool isFilteredForWorld;
}
