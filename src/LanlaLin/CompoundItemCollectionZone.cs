/*
 * Subscribes to every child zone while enabled and keeps one list of items with no reference
 * duplicates. An add passes through only when the item is new, and a removal is held back while
 * any child zone still lists the item. On enabling, the list is resynchronized in two steps. It
 * first drops the items no zone holds, then adds every item the zones hold now, raising events for
 * whatever changed while it was disabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Presents several item zones as one: an item is added when it enters the first of them and removed when it has
    // left them all. Events come after the list has changed.
    public class CompoundItemCollectionZone : MonoBehaviour
    {
        [SerializeField]
        private ItemCollectionZone[] itemsCollectionZones = new ItemCollectionZone[0];

        private readonly List<PickupableItem> itemsInCollection = new List<PickupableItem>();

        public event Action<CompoundItemCollectionZone, PickupableItem> OnItemsInCollectionAdded;
        public event Action<CompoundItemCollectionZone, PickupableItem> OnItemsInCollectionRemoved;

        public ItemCollectionZone[] ItemsCollectionZones { get { return itemsCollectionZones; } }

        public List<PickupableItem> ItemsInCollection { get { return itemsInCollection; } }

        private void OnEnable()
        {
            for (int i = 0; i < itemsCollectionZones.Length; i++)
            {
                itemsCollectionZones[i].OnItemsInCollectionAdded += ZoneItemAdded;
                itemsCollectionZones[i].OnItemsInCollectionRemoved += ZoneItemRemoved;
            }
            // Catches up with what came and went while disabled.
            foreach (PickupableItem item in itemsInCollection.ToArray())
            {
                // Passing null as the zone is harmless because ZoneItemRemoved only reads the
                // item.
                ZoneItemRemoved(null, item);
            }
            for (int i = 0; i < itemsCollectionZones.Length; i++)
            {
                // The zone's list is copied first, since a handler of the added event runs inside
                // this loop and a List throws if it changes during enumeration.
                foreach (PickupableItem item in itemsCollectionZones[i].ItemsInCollection.ToArray())
                {
                    ZoneItemAdded(itemsCollectionZones[i], item);
                }
            }
        }

        private void OnDisable()
        {
            for (int i = 0; i < itemsCollectionZones.Length; i++)
            {
                itemsCollectionZones[i].OnItemsInCollectionAdded -= ZoneItemAdded;
                itemsCollectionZones[i].OnItemsInCollectionRemoved -= ZoneItemRemoved;
            }
        }

        private void ZoneItemAdded(ItemCollectionZone zone, PickupableItem item)
        {
            if (IndexOf(itemsInCollection, item) < 0)
            {
                itemsInCollection.Add(item);
                if (OnItemsInCollectionAdded != null)
                {
                    OnItemsInCollectionAdded(this, item);
                }
            }
        }

        private void ZoneItemRemoved(ItemCollectionZone zone, PickupableItem item)
        {
            int index = IndexOf(itemsInCollection, item);
            if (index < 0)
            {
                return;
            }
            // For example, an item in zones A and B that leaves A stays listed; only after it
            // leaves B as well is it removed.
            for (int i = 0; i < itemsCollectionZones.Length; i++)
            {
                if (IndexOf(itemsCollectionZones[i].ItemsInCollection, item) >= 0)
                {
                    return;
                }
            }
            // The index found before the loop is still valid, because the loop does not change the
            // list.
            itemsInCollection.RemoveAt(index);
            if (OnItemsInCollectionRemoved != null)
            {
                OnItemsInCollectionRemoved(this, item);
            }
        }

        /// <summary>
        /// Reference comparison keeps destroyed items distinct from each other, since Unity's ==
        /// treats them as null.
        /// </summary>
        private static int IndexOf(List<PickupableItem> items, PickupableItem item)
        {
            return items.FindIndex(x => ReferenceEquals(x, item));
        }
    }
}
