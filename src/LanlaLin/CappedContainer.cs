/*
 * Keeps the listed items disabled until the cap is detached or the container shatters, then
 * enables them. Attaching the cap enables the optional containment volume and detaching disables
 * it. With shatterOnOpen, detaching also breaks the container. Items are disabled again on every
 * OnEnable.
 */
using UnityEngine;

namespace LanlaLin
{
    public class CappedContainer : MonoBehaviour
    {
        [SerializeField]
        private GrabbableItem[] items = null;
        [SerializeField]
        private AttachablePoint capAttachPoint = null;
        [SerializeField]
        private ShatterOnCollision shatter = null;
        [SerializeField]
        private ItemContainmentVolume itemContainmentVolume;

        [SerializeField] private bool shatterOnOpen = false;

        private void OnEnable()
        {
            if (capAttachPoint == null)
            {
                Debug.LogError("AttachablePoint required");
            }

            SetEnableForAllItemsInZone(false);

            capAttachPoint.OnObjectWasAttached += OnCapAttached;
            capAttachPoint.OnObjectWasDetached += OnCapDetached;
            if (shatter != null)
            {
                shatter.OnShatter += OnShatter;
            }
        }

        private void OnDisable()
        {
            capAttachPoint.OnObjectWasAttached -= OnCapAttached;
            capAttachPoint.OnObjectWasDetached -= OnCapDetached;
            if (shatter != null)
            {
                shatter.OnShatter -= OnShatter;
            }
        }

        /// <summary>
        /// Attaching does not disable the items again. Once opened, they stay enabled until the
        /// next OnEnable.
        /// </summary>
        private void OnCapAttached(AttachablePoint attachPoint, AttachableItem attachedItem)
        {
            if(itemContainmentVolume != null)
            {
                itemContainmentVolume.enabled = true;
            }
        }

        private void OnCapDetached(AttachablePoint attachPoint, AttachableItem detachedItem)
        {
            if (shatterOnOpen && shatter != null)
            {
                shatter.Break(false);
            }

            if (itemContainmentVolume != null)
            {
                itemContainmentVolume.enabled = false;
            }

            SetEnableForAllItemsInZone(true);
        }

        private void OnShatter(ShatterOnCollision shatter)
        {
            SetEnableForAllItemsInZone(true);
        }

        /// <summary>
        /// Acts on the serialized items array, not on whatever is currently inside the volume.
        /// </summary>
        private void SetEnableForAllItemsInZone(bool enabled)
        {
            var count = items.Length;
            for (int i = 0; i < count; i++)
            {
                items[i].enabled = enabled;
            }
        }
    }
}
