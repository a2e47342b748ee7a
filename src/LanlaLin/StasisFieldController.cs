/*
 * Puts items into stasis as they enter an item collection zone and releases them as they leave,
 * while fading a hover sound in and out. An added item gets a StasisFieldItem component if it
 * lacks one, then has stasis activated with the configured drag and angular drag. Removed items
 * are deactivated. The sound starts and fades in when the zone holds one item, and fades out when
 * the count reaches zero. SetCanAddNewItems blocks only additions: items leaving are still
 * released.
 */
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    public class StasisFieldController : MonoBehaviour
    {
        [SerializeField]
        private ItemCollectionZone itemCollectionZone = null;
        [SerializeField]
        private AudioSourceHelper hoverLorvevelAudioSource = null;

        [SerializeField]
        private float drag = 10;
        [SerializeField]
        private float angularDrag = 0.5f;

        private bool canAddNewItems = true;

        public void SetCanAddNewItems(bool can)
        {
            this.canAddNewItems = can;
        }

        private void OnEnable()
        {
            itemCollectionZone.OnItemsInCollectionAdded += ItemAdded;
            itemCollectionZone.OnItemsInCollectionRemoved += ItemRemoved;
        }

        private void OnDisable()
        {
            itemCollectionZone.OnItemsInCollectionAdded -= ItemAdded;
            itemCollectionZone.OnItemsInCollectionRemoved -= ItemRemoved;
        }

        private void Start()
        {
            // Stopped at start so the loop stays silent until the first item arrives.
            if (hoverLorvevelAudioSource != null)
                hoverLorvevelAudioSource.Stop();
        }

        private void ItemAdded(ItemCollectionZone zone, PickupableItem item)
        {
            // While blocked, an entering item gets no stasis and does not start the sound.
            if (!canAddNewItems) return;

            StasisFieldItem stasisItem = item.GetComponent<StasisFieldItem>();
            if (stasisItem == null)
                stasisItem = item.gameObject.AddComponent<StasisFieldItem>();
            if (stasisItem != null)
                stasisItem.ActivateStasis(drag, angularDrag);

            // Plays and fades in only when the zone holds exactly one item. The curve raises
            // volume from 0 at time 0 to 1 at 0.25.
            if (zone.ItemsInCollection.Count == 1 && hoverLorvevelAudioSource != null)
            {
                hoverLorvevelAudioSource.Play();
                hoverLorvevelAudioSource.ApplyVolumeCurve(AnimationCurve.Linear(0, 0, 0.25f, 1), 0);
            }
        }

        private void ItemRemoved(ItemCollectionZone zone, PickupableItem item)
        {
            StasisFieldItem stasisItem = item.GetComponent<StasisFieldItem>();
            if (stasisItem != null)
                stasisItem.DeactivateStasis(false);

            if (zone.ItemsInCollection.Count == 0 && hoverLorvevelAudioSource != null)
            {
                // This only fades the volume to 0 over the same span and does not stop the source,
                // so a later first item calls Play again.
                hoverLorvevelAudioSource.ApplyVolumeCurve(AnimationCurve.Linear(0, 1, 0.25f, 0), 0);
            }
        }
    }
}
