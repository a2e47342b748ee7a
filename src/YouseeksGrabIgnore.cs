/*
 * Makes a hand let go of certain items. When the interaction hand grabs an item whose world data
 * is in the ignore list, the hand releases it straight away and the hand renderer is switched back
 * on.
 */
using UnityEngine;
using LanlaLin;

public class YouseeksGrabIgnore : MonoBehaviour
{
    [SerializeField]
    InteractionHandController interactionHandController;

    [SerializeField]
    WorldItemData[] itemsToIgnore;
    [SerializeField]
    SkinnedMeshRenderer handRenderer;

    #region
    private void OnEnable()
    {
        interactionHandController.OnGrabSuccess += InteractionHandController_OnGrabSuccess;
    }

    private void OnDisable()
    {
        interactionHandController.OnGrabSuccess -= InteractionHandController_OnGrabSuccess;
    }

    private void InteractionHandController_OnGrabSuccess(InteractionHandController hand, GrabbableItem item)
    {
        if (hand != null && item != null)
        {
            for (int i = 0; i < itemsToIgnore.Length; ++i)
            {
                // Every entry is checked with no early exit, so an item listed more than once
                // triggers a release call for each match.
                if (item.InteractableItem.WorldItemData == itemsToIgnore[i])
                {
                    hand.TryRelease(true, true);
                    handRenderer.enabled = true;
                }
            }
        }
    } 
    #endregion
}
