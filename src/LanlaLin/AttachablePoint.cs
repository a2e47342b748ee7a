using System;
using System.Collections.Generic;
using LanlaLin.Audio;
using UnityEngine;

namespace LanlaLin
{
    // A socket for AttachableItems. An accepted item that a hand brings into the point's trigger is attached when
    // the hand lets go of it (the highlight shows meanwhile); a hand takes it off again by grabbing it. The point
    // can be filled from prefabs when it starts and refilled one item at a time.
    public class AttachablePoint : MonoBehaviour
    {
        public Renderer[] highlight = new Renderer[0];
        public GameObject[] prefabsToPopulateWith = new GameObject[0];
        public PickupableItem pickupableItemContainingThisPoint;
        // Attached items can then only be taken off while a hand holds pickupableItemContainingThisPoint.
        public bool onlyAllowDetachWhenPointIsBeingHeld;

        [SerializeField]
        private AttachablePointData data;
        // The kinds of item the point takes from a hand; any kind when empty.
        [SerializeField]
        private WorldItemData[] acceptedItems = new WorldItemData[0];
        [SerializeField]
        private int capacity = 1;
        [SerializeField]
        private float refillDelay = 1f;
        [SerializeField]
        private AudioClip attachSound;
        [SerializeField]
        private AudioClip detachSound;

        private readonly List<AttachableItem> attachedItems = new List<AttachableItem>();
        // Items in the trigger, with how many of their colliders are in it.
        private readonly Dictionary<AttachableItem, int> itemsInRange = new Dictionary<AttachableItem, int>();
        // Items that a hand has held inside the trigger; they attach once let go there.
        private readonly List<AttachableItem> offeredItems = new List<AttachableItem>();
        private readonly List<float> refillTimes = new List<float>();
        private bool isPopulated;
        private bool isHighlighted = true;
        private int nextPrefab;

        public event Action<AttachablePoint, AttachableItem> OnObjectWasAttached;
        public event Action<AttachablePoint, AttachableItem> OnObjectWasDetached;
        public event Action<AttachablePoint, AttachableItem> OnObjectWasRefilled;

        public AttachablePointData Data { get { return data; } }

        public List<AttachableItem> AttachedItems { get { return attachedItems; } }

        public int NumAttachedItems { get { return attachedItems.Count; } }

        // No room left.
        public bool IsOccupied { get { return attachedItems.Count >= capacity; } }

        public bool HasContents { get { return attachedItems.Count > 0; } }

        public bool IsRefilling { get { return refillTimes.Count > 0; } }

        // Null when nothing sits in that slot.
        public AttachableItem GetAttachedObject(int index)
        {
            return index < attachedItems.Count ? attachedItems[index] : null;
        }

        // Attaches one item from the prefabs after the refill delay, if there is room then.
        public void RefillOneItem()
        {
            refillTimes.Add(Time.time + refillDelay);
        }

        public void RefillOneItemImmediate()
        {
            if (prefabsToPopulateWith == null || prefabsToPopulateWith.Length == 0 || IsOccupied)
            {
                return;
            }
            AttachableItem item = SpawnItem();
            if (item != null && item.CurrentlyAttachedTo == this && OnObjectWasRefilled != null)
            {
                OnObjectWasRefilled(this, item);
            }
        }

        // Whether a hand may bring this item here; the item's kind must be accepted and there must be room.
        protected virtual bool Accepts(AttachableItem item)
        {
            if (IsOccupied)
            {
                return false;
            }
            if (acceptedItems == null || acceptedItems.Length == 0)
            {
                return true;
            }
            WorldItemData kind = item.PickupableItem.InteractableItem.WorldItemData;
            return kind != null && Array.IndexOf(acceptedItems, kind) >= 0;
        }

        internal virtual bool AllowsDetachByHand(AttachableItem item)
        {
            return !onlyAllowDetachWhenPointIsBeingHeld || (pickupableItemContainingThisPoint != null && pickupableItemContainingThisPoint.IsCurrInHand);
        }

        // Called by AttachableItem.AttachTo once the item sits on the point.
        internal void AddItem(AttachableItem item, int index, bool playSound, bool suppressEvents)
        {
            attachedItems.Insert(index < 0 || index > attachedItems.Count ? attachedItems.Count : index, item);
            offeredItems.Remove(item);
            if (playSound && attachSound != null)
            {
                AudioManager.Instance.Play(attachSound, transform);
            }
            if (!suppressEvents && OnObjectWasAttached != null)
            {
                OnObjectWasAttached(this, item);
            }
        }

        // Called by AttachableItem.Detach.
        internal void RemoveItem(AttachableItem item, bool playSound, bool suppressEvents)
        {
            attachedItems.Remove(item);
            if (playSound && detachSound != null)
            {
                AudioManager.Instance.Play(detachSound, transform);
            }
            if (!suppressEvents && OnObjectWasDetached != null)
            {
                OnObjectWasDetached(this, item);
            }
        }

        protected virtual void Awake()
        {
            SetHighlighted(false);
        }

        // Filled when first enabled with prefabs set, or at Start when they were set after that.
        private void OnEnable()
        {
            Populate();
        }

        protected virtual void Start()
        {
            Populate();
        }

        private void Populate()
        {
            if (isPopulated || prefabsToPopulateWith == null || prefabsToPopulateWith.Length == 0)
            {
                return;
            }
            isPopulated = true;
            for (int i = 0; i < prefabsToPopulateWith.Length && !IsOccupied; i++)
            {
                SpawnItem();
            }
        }

        private AttachableItem SpawnItem()
        {
            GameObject prefab = prefabsToPopulateWith[nextPrefab++ % prefabsToPopulateWith.Length];
            GameObject spawned = Instantiate(prefab, transform.position, transform.rotation);
            spawned.SetActive(true);
            // A prefab initer (a spawner) stands for the item it has spawned.
            BasePrefabSpawner spawner = spawned.GetComponent<BasePrefabSpawner>();
            if (spawner != null && spawner.LastSpawnedPrefabGO != null)
            {
                Destroy(spawned);
                spawned = spawner.LastSpawnedPrefabGO;
            }
            AttachableItem item = spawned.GetComponent<AttachableItem>();
            if (item == null)
            {
                Debug.LogError("Prefab " + prefab.name + " for attach point " + name + " has no AttachableItem", this);
                return null;
            }
            item.AttachTo(this, -1, false, false);
            return item;
        }

        private void Update()
        {
            for (int i = refillTimes.Count - 1; i >= 0; i--)
            {
                if (Time.time >= refillTimes[i])
                {
                    refillTimes.RemoveAt(i);
                    RefillOneItemImmediate();
                }
            }

            bool show = false;
            foreach (AttachableItem item in new List<AttachableItem>(itemsInRange.Keys))
            {
                if (item == null)
                {
                    itemsInRange.Remove(item);
                    offeredItems.Remove(item);
                    continue;
                }
                if (item.CurrentlyAttachedTo != null || !item.enabled || !Accepts(item))
                {
                    continue;
                }
                if (item.PickupableItem.IsCurrInHand)
                {
                    if (!offeredItems.Contains(item))
                    {
                        offeredItems.Add(item);
                    }
                    show = true;
                }
                else if (offeredItems.Contains(item))
                {
                    item.AttachTo(this, -1, true, false);
                }
            }
            SetHighlighted(show);
        }

        private void OnDisable()
        {
            SetHighlighted(false);
        }

        private void SetHighlighted(bool show)
        {
            if (show == isHighlighted)
            {
                return;
            }
            isHighlighted = show;
            for (int i = 0; i < highlight.Length; i++)
            {
                if (highlight[i] != null)
                {
                    highlight[i].enabled = show;
                }
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            AttachableItem item = ItemOf(other);
            if (item != null)
            {
                int count;
                itemsInRange.TryGetValue(item, out count);
                itemsInRange[item] = count + 1;
            }
        }

        private void OnTriggerExit(Collider other)
        {
            AttachableItem item = ItemOf(other);
            int count;
            if (item != null && itemsInRange.TryGetValue(item, out count))
            {
                if (count > 1)
                {
                    itemsInRange[item] = count - 1;
                }
                else
                {
                    itemsInRange.Remove(item);
                    offeredItems.Remove(item);
                }
            }
        }

        // The item a collider belongs to, unless it is the item carrying this point.
        private AttachableItem ItemOf(Collider other)
        {
            AttachableItem item = other.attachedRigidbody != null ? other.attachedRigidbody.GetComponent<AttachableItem>() : other.GetComponentInParent<AttachableItem>();
            return item != null && !transform.IsChildOf(item.transform) ? item : null;
        }
    }
}
