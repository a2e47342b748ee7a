/*
 * Reacts to a portal entrance, found through its unique object data, changing whether its other
 * side can be seen. It toggles a render slice when the player is in the portal's zone and shows or
 * hides two sets of objects. Awake applies the serialized initial state and resolves the portal
 * before OnEnable subscribes, so the lookup must succeed by then.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using LanlaLin;

public class HideSliceWhenPortalOpen : MonoBehaviour {

	[SerializeField]
    private UniqueObjectData portalData;
    [SerializeField]
    private RenderSlice sliceToControl = RenderSlice.Background;
    [SerializeField]
    private bool waitFrameForRender = true;
    [SerializeField]
    private bool initialObjectState = true;

    [SerializeField]
    private GameObject[] additionalObjectsToShowWhenPortalOpen = null;
    [SerializeField]
    private GameObject[] additionalObjectsToHideWhenPortalOpen = null;

    private SwirlyPortalEntranceController swirly;

    private void Awake()
    {
        // Runs before the portal lookup, so the configured objects take their starting state even
        // before any event arrives.
        SetObjectState(initialObjectState);

        swirly = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(this.portalData);
    }

    private void OnEnable()
    {
        swirly.OnCanSeeOtherSideStateChanged += Swirly_OnCanSeeOtherSideStateChanged;
    }

    private void OnDisable()
    {
        swirly.OnCanSeeOtherSideStateChanged -= Swirly_OnCanSeeOtherSideStateChanged;
    }

    private void Swirly_OnCanSeeOtherSideStateChanged(SwirlyPortalEntranceController entrance, bool isOpen)
    {
        //Slices need to either be renable or disabled depedning on which side of the portal is shown
        if (GlobalStorage.Instance.TeleportationController.CurrentZone == swirly.TeleportZone)
        {
            // Opening turns the slice off and closing turns it back on; e.g. isOpen true with
            // Background disables the Background slice.
            GlobalStorage.Instance.RenderSliceManager.SetSliceEnabled(sliceToControl, !isOpen);
        }
        //This is needed to maintain the RemoteBackground if coming from the other side to this side
        else if (sliceToControl == RenderSlice.Background)
        {
            // Only reached when the player is in another zone; RemoteBackground is switched off
            // whatever isOpen is.
            GlobalStorage.Instance.RenderSliceManager.SetSliceEnabled(RenderSlice.RemoteBackground, false);
        }

        //Handles object being shown/hidden
        if(isOpen)
        {
            // Opening applies at once; only closing may be deferred a frame.
            SetObjectState(isOpen);
        }
        else if(waitFrameForRender)
        {
            StartCoroutine(WaitOneFrameThenSetObjectState(isOpen));
        }
        else
        {
            SetObjectState(isOpen);
        }
    }

    private IEnumerator WaitOneFrameThenSetObjectState(bool isOpen)
    {
        // Yields one frame before changing the objects.
        yield return null;
        SetObjectState(isOpen);
    }

    private void SetObjectState(bool isOpen)
    {
        // Both arrays must be assigned in the inspector; each show-object gets isOpen and each
        // hide-object gets its inverse.
        for (int i = 0; i < additionalObjectsToShowWhenPortalOpen.Length; i++)
        {
            additionalObjectsToShowWhenPortalOpen[i].SetActive(isOpen);
        }
        for (int i = 0; i < additionalObjectsToHideWhenPortalOpen.Length; i++)
        {
            additionalObjectsToHideWhenPortalOpen[i].SetActive(!isOpen);
        }
    }
}
