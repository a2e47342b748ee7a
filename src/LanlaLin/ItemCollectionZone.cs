using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // A trigger volume that keeps the pickups inside it, each once however many colliders it has, from the rigidbody
    // events of its RigidbodyEnterExitTriggerEvents (the one on this object unless one is set). The pickup of a
    // rigidbody is the PickupableItem on the rigidbody's object. Events come after the list has changed.
    public class ItemCollectionZone : MonoBehaviour
    {
        [SerializeField]
        private RigidbodyEnterExitTriggerEvents rigidbodyTriggerEvents;

        private readonly List<PickupableItem> itemsInCollection = new List<PickupableItem>();
        // The rigidbody each item is inside with, by reference, so an item still leaves once its rigidbody is destroyed.
        private readonly Dictionary<Rigidbody, PickupableItem> bodyItems = new Dictionary<Rigidbody, PickupableItem>(ReferenceEqualityComparer.Instance);

        public event Action<ItemCollectionZone, PickupableItem> OnItemsInCollectionAdded;
        public event Action<ItemCollectionZone, PickupableItem> OnItemsInCollectionRemoved;

        public List<PickupableItem> ItemsInCollection { get { return itemsInCollection; } }

        public RigidbodyEnterExitTriggerEvents RigidbodyTriggerEvents
        {
            get
            {
                if (rigidbodyTriggerEvents == null)
                {
                    rigidbodyTriggerEvents = GetComponent<RigidbodyEnterExitTriggerEvents>();
                }
                return rigidbodyTriggerEvents;
            }
        }

        public bool DoesItemCollectionZoneContainAtLeastOneUnitOf(WorldItemData data)
        {
            for (int i = 0; i < itemsInCollection.Count; i++)
            {
                WorldItem worldItem = itemsInCollection[i] != null ? itemsInCollection[i].GetComponent<WorldItem>() : null;
                if (worldItem != null && worldItem.Data == data)
                {
                    return true;
                }
            }
            return false;
        }

        // Makes the collection match the rigidbodies the trigger holds now (after its state was reset, or after this
        // zone was disabled), raising removed and added events for the differences.
        public void HACK_SyncCollectionToRigidbodyEnterExitTrigger()
        {
            List<RigidbodyEnterExitTriggerEvents.RigidbodyTriggerInfo> active = RigidbodyTriggerEvents.ActiveRigidbodiesTriggerInfo;
            foreach (Rigidbody body in new List<Rigidbody>(bodyItems.Keys))
            {
                if (!active.Exists(info => ReferenceEquals(info.Rigidbody, body)))
                {
                    RigidbodyExited(body);
                }
            }
            foreach (RigidbodyEnterExitTriggerEvents.RigidbodyTriggerInfo info in active.ToArray())
            {
                if (info.Rigidbody != null)
                {
                    RigidbodyEntered(info.Rigidbody);
                }
            }
        }

        private void OnEnable()
        {
            RigidbodyTriggerEvents.OnRigidbodyEnterTrigger += RigidbodyEntered;
            RigidbodyTriggerEvents.OnRigidbodyExitTrigger += RigidbodyExited;
            HACK_SyncCollectionToRigidbodyEnterExitTrigger();
        }

        // The items stay listed while disabled; enabling catches up with what came and went.
        private void OnDisable()
        {
            rigidbodyTriggerEvents.OnRigidbodyEnterTrigger -= RigidbodyEntered;
            rigidbodyTriggerEvents.OnRigidbodyExitTrigger -= RigidbodyExited;
        }

        private void RigidbodyEntered(Rigidbody body)
        {
            PickupableItem item = body.GetComponent<PickupableItem>();
            if (item == null || bodyItems.ContainsKey(body))
            {
                return;
            }
            bodyItems[body] = item;
            if (IndexOf(item) < 0)
            {
                itemsInCollection.Add(item);
                if (OnItemsInCollectionAdded != null)
                {
                    OnItemsInCollectionAdded(this, item);
                }
            }
        }

        private void RigidbodyExited(Rigidbody body)
        {
            PickupableItem item;
            if (!bodyItems.TryGetValue(body, out item))
            {
                return;
            }
            bodyItems.Remove(body);
            foreach (PickupableItem other in bodyItems.Values)
            {
                if (ReferenceEquals(other, item))
                {
                    return;
                }
            }
            itemsInCollection.RemoveAt(IndexOf(item));
            if (OnItemsInCollectionRemoved != null)
            {
                OnItemsInCollectionRemoved(this, item);
            }
        }

        private int IndexOf(PickupableItem item)
        {
            return itemsInCollection.FindIndex(x => ReferenceEquals(x, item));
        }
    }
}
