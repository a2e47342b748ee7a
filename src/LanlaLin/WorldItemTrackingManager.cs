/*
 * Keeps one counter table that WorldItem instances feed: ItemCreated from Awake, ItemDestroyed
 * from OnDestroy, and ItemDataChanged when a kind is reassigned, all going through Change. The
 * manager is a singleton that is found or created on first use and survives scene loads; a
 * duplicate destroys itself in Awake.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Counts the live WorldItems of each kind and reports each destroyed one with the kind's new count.
    public class WorldItemTrackingManager : MonoBehaviour
    {
        public event Action<WorldItemData, int> OnItemDestroyed;

        private readonly Dictionary<WorldItemData, int> counts = new Dictionary<WorldItemData, int>();

        private static WorldItemTrackingManager instance;

        public static WorldItemTrackingManager InstanceNoCreate { get { return instance; } }

        public static WorldItemTrackingManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<WorldItemTrackingManager>();
                    if (instance == null)
                    {
                        // Awake registers the new object and keeps it across scene loads.
                        new GameObject("_WorldItemTrackingManager").AddComponent<WorldItemTrackingManager>();
                    }
                }
                return instance;
            }
        }

        private void Awake()
        {
            if (instance == null || instance == this)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }

        public int GetCurrentNumberOfItems(WorldItemData data)
        {
            int count;
            // Kinds never counted, and a null kind, read as zero.
            return data != null && counts.TryGetValue(data, out count) ? count : 0;
        }

        internal void ItemCreated(WorldItemData data)
        {
            Change(data, 1);
        }

        internal void ItemDestroyed(WorldItemData data)
        {
            // A null kind is neither counted nor reported.
            if (data != null)
            {
                int newCount = Change(data, -1);
                if (OnItemDestroyed != null)
                {
                    OnItemDestroyed(data, newCount);
                }
            }
        }

        internal void ItemDataChanged(WorldItemData oldData, WorldItemData newData)
        {
            // A reassignment moves one count, e.g. an item going from a kind with 2 to a kind with
            // 0 leaves 1 and 1; no destroy event fires, and a null side is skipped by Change.
            Change(oldData, -1);
            Change(newData, 1);
        }

        private int Change(WorldItemData data, int amount)
        {
            if (data == null)
            {
                return 0;
            }
            // Clamped at zero, so a destroy with no matching create (count 0, amount -1) stores 0
            // rather than -1; a zero count stays in the table.
            int count = Mathf.Max(0, GetCurrentNumberOfItems(data) + amount);
            counts[data] = count;
            return count;
        }
    }
}
