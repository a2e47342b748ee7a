/*
 * Lets an object ask the shared headphone controller to switch to this object's music category
 * when it is picked up or attached, and pauses that music when it is detached. objectMusicType
 * decides whether it listens to the pickup events or the attach events. Only that pair is
 * subscribed in OnEnable and removed in OnDisable.
 */
using LanlaLin;
using UnityEngine;

public class ObjectMusicController : MonoBehaviour
{
    [SerializeField]
    private PickupableItem pickupable;
    [SerializeField]
    private AttachableItem attachable;

    [SerializeField]
    private ObjectMusicType objectMusicType;
    [SerializeField]
    private MusicCategoryType musicCategoryType;

    private void OnEnable()
    {
        // GetComponent replaces any reference set in the Inspector, so the item component has to
        // be on this same object.
        switch (objectMusicType)
        {
            case ObjectMusicType.Pickupable:
                pickupable = GetComponent<PickupableItem>();
                pickupable.OnGrabbed += Grabbed;
                pickupable.OnReleased += Released;
                break;

            case ObjectMusicType.Attachable:
                attachable = GetComponent<AttachableItem>();
                attachable.OnAttach += Attach;
                attachable.OnDetach += Detach;
                break;
        }
    }

    private void OnDisable()
    {
        switch (objectMusicType)
        {
            case ObjectMusicType.Pickupable:
                pickupable.OnGrabbed -= Grabbed;
                pickupable.OnReleased -= Released;
                break;

            case ObjectMusicType.Attachable:
                attachable.OnAttach -= Attach;
                attachable.OnDetach -= Detach;
                break;
        }
    }

    void Update()
    {
    }

    void Grabbed(GrabbableItem item)
    {
        TransitionMusic();
    }

    /// <summary>
    /// Releasing leaves the headphone music as it is; only detaching pauses it.
    /// </summary>
    void Released(GrabbableItem item)
    {
    }

    void Attach(AttachableItem o, AttachablePoint p)
    {
        TransitionMusic();
    }

    void Detach(AttachableItem o, AttachablePoint p)
    {
        PauseMusic();
    }

    private void TransitionMusic()
    {
        // Instance is assigned in the controller's Start, so before then, or with no controller in
        // the scene, requests are silently dropped.
        if (HeadphonesMusicController.Instance != null)
        {
            HeadphonesMusicController.Instance.TransitionHeadphonesMusic(musicCategoryType);

        }
    }

    private void PauseMusic()
    {
        if (HeadphonesMusicController.Instance != null)
        {
            HeadphonesMusicController.Instance.PauseHeadphoneMusic();
        }
    }
}
