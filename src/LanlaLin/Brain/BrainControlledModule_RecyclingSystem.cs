/*
 * Relays brain-effect commands to a serialized ItemRecyclingManager. Each public method forwards
 * its arguments to the matching manager method and then completes the requesting effect in the
 * same call. Entries are picked by a WorldItemData they contain. Overrides come in set and clear
 * pairs for minimum count, spawn locations and spawn prefabs, plus a clear-all. The tracking calls
 * start or stop one entry, or stop all of them.
 */
using UnityEngine;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_RecyclingSystem : BrainControlledModule
    {
        /// <summary>
        /// Assigned in the Inspector. Every method dereferences it, so if it is unassigned each
        /// command throws before completing.
        /// </summary>
        [SerializeField] private ItemRecyclingManager recyclerManager;

        public void StopTrackingEntryContainingWorldItem(BrainEffectInstance requestingEffect, WorldItemData item)
        {
            recyclerManager.StopTrackingEntryContainingWorldItem(item);
            this.Complete(requestingEffect);
        }

        /// <summary>
        /// immediatelyReplenishIfNeeded is passed straight through; the manager decides what
        /// replenishing does.
        /// </summary>
        public void StartTrackingEntryContainingWorldItem(BrainEffectInstance requestingEffect, WorldItemData item, bool immediatelyReplenishIfNeeded)
        {
            recyclerManager.StartTrackingEntryContainingWorldItem(item, immediatelyReplenishIfNeeded);
            this.Complete(requestingEffect);
        }

        public void StopTrackingAllEntries(BrainEffectInstance requestingEffect)
        {
            recyclerManager.StopTrackingAllEntries();
            this.Complete(requestingEffect);
        }

        /// <summary>
        /// Both the minimum and immediatelyReCheckQuantity go to the manager unchanged, and
        /// completion does not wait on any recheck it performs.
        /// </summary>
        public void OverrideMinimumNumberForEntry(BrainEffectInstance requestingEffect, WorldItemData entryContainingThisItem, int setMinimumNumberTo, bool immediatelyReCheckQuantity)
        {
            recyclerManager.SetOverrideMinimumNumberForEntry(entryContainingThisItem, setMinimumNumberTo, immediatelyReCheckQuantity);
            this.Complete(requestingEffect);
        }

        public void ClearMinimumNumberOverrideForEntry(BrainEffectInstance requestingEffect, WorldItemData entryContainingThisItem, bool immediatelyReCheckQuantity)
        {
            recyclerManager.ClearMinimumNumberOverrideForEntry(entryContainingThisItem, immediatelyReCheckQuantity);
            this.Complete(requestingEffect);
        }

        public void OverrideSpawnLocationsForEntry(BrainEffectInstance requestingEffect, WorldItemData entryContainingThisItem,
            UniqueObjectData[] spawnLocations)
        {
            // The array is handed over as is; the manager decides how the locations are used.
            recyclerManager.SetOverrideSpawnLocationsForEntry(entryContainingThisItem, spawnLocations);
            this.Complete(requestingEffect);
        }

        public void ClearSpawnLocationsOverrideForEntry(BrainEffectInstance requestingEffect, WorldItemData entryContainingThisItem)
        {
            recyclerManager.ClearSpawnLocationsOverrideForEntry(entryContainingThisItem);
            this.Complete(requestingEffect);
        }

        public void OverrideSpawnPrefabsForEntry(BrainEffectInstance requestingEffect, WorldItemData entryContainingThisItem,
            GameObject[] prefabs)
        {
            recyclerManager.SetOverrideSpawnPrefabsForEntry(entryContainingThisItem, prefabs);
            this.Complete(requestingEffect);
        }

        public void ClearSpawnPrefabsOverrideForEntry(BrainEffectInstance requestingEffect, WorldItemData entryContainingThisItem)
        {
            recyclerManager.ClearSpawnPrefabsOverrideForEntry(entryContainingThisItem);
            this.Complete(requestingEffect);
        }

        /// <summary>
        /// A single call that resets every override on the entry, instead of clearing the three
        /// kinds one at a time.
        /// </summary>
        public void ClearAllOverridesForEntry(BrainEffectInstance requestingEffect, WorldItemData entryContainingThisItem)
        {
            recyclerManager.ClearAllOverridesForEntry(entryContainingThisItem);
            this.Complete(requestingEffect);
        }

    }
}
