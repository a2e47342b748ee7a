/*
 * Keeps a scene's pickupable items in check by tracking items that settle in cleanup zones,
 * handing the oldest settled item to a RecycleHandler, and respawning items so each watched
 * WorldItemData keeps its minimum quantity. Awake builds the per-item lookup from
 * SceneRecyclingData and sets trigger filters, OnEnable subscribes to zone and destruction events,
 * and Start launches a coroutine that waits one frame and snapshots the cleanup-zone contents.
 * Only after that snapshot does Update run, every half second of real time, first adding newly
 * still items to tracking and then ageing and evaluating them. The allItemsBeingTracked set and
 * trackedItems list are kept in step by BeginTrackingItem and StopTrackingItem. A separate limit
 * zone caps how many items outside the recycling data may sit in it, evicting the earliest
 * entrant.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanlaLin;

namespace LanlaLin
{
    public class ItemRecyclingManager : MonoBehaviour
    {
        /// <summary>
        /// Selects which zone events start and stop tracking; the zone event handlers and
        /// CheckForItemsThatNeedToBeTracked branch on this value.
        /// </summary>
        public enum TrackingType
        {
            /// <summary>
            /// An item becomes a tracking candidate while it is in a cleanup zone, unless it is
            /// also in a safe zone.
            /// </summary>
            TrackWhenEnteredCleanupZone,
            /// <summary>
            /// Tracking is driven by leaving safe zones; items in cleanup zones are tracked even
            /// when a safe zone also holds them.
            /// </summary>
            TrackWhenLeftSafeZone
        }
        /// <summary>
        /// When set, Awake registers this instance with GlobalStorage as the main recycler.
        /// </summary>
        [SerializeField]
        private bool isMainRecyclerManager = false;

        /// <summary>
        /// Must be assigned: Awake, BuildLookupDictionary and SetupRecycledItemBasedOnSpawnLocation
        /// read it without a null check.
        /// </summary>
        [Header("Recycling Important Items")]
        [SerializeField]
        protected SceneRecyclingData recyclingData;

        /// <summary>
        /// Receives both the items chosen for destruction and the items this manager respawns.
        /// </summary>
        [SerializeField]
        private RecycleHandler recycleHandler;

        [SerializeField]
        private TrackingType itemTrackingType;

        /// <summary>
        /// When false, a settled item whose PickupableItem reports IsCurrInHand is not evaluated
        /// until it leaves the hand.
        /// </summary>
        [SerializeField]
        private bool allowTrackedItemsToBeCleanedUpWhileInHand;

        /// <summary>
        /// When false, only tracked items whose GameObject is active in the hierarchy are
        /// evaluated.
        /// </summary>
        [SerializeField]
        private bool allowInactiveObjectsToBeRecycled = true;

        /// <summary>
        /// When false, GetValidSpawnLocation skips spawn points whose UniqueObject or its
        /// GameObject is inactive.
        /// </summary>
        [SerializeField]
        private bool allowRespawningIntoInactiveLocations = true;
        /// <summary>
        /// Controls where a respawned item is parented in SetupRecycledItemBasedOnSpawnLocation.
        /// </summary>
        private enum RespawnParentingMode
        {
            /// <summary>
            /// Parents the item under the transient scene root of the spawn point, keeping its
            /// world pose.
            /// </summary>
            UseTransientRoot,
            /// <summary>
            /// Parents the item under the spawn point's own parent.
            /// </summary>
            BecomeSiblingOfSpawnLocation
        }

        [SerializeField]
        private RespawnParentingMode respawnParentingMode;


        /// <summary>
        /// When false, WaitAndListInitialItems records counts of items present at load, which
        /// GetCountOfSpecificItemThatExistedInitially returns.
        /// </summary>
        [SerializeField]
        private bool destroyItemsThatExistByDefault;

        [SerializeField]
        private CompoundItemCollectionZone cleanupZone;

        [SerializeField]
        private CompoundItemCollectionZone safeZone;

        /// <summary>
        /// Items of the recycling data and of extraWorldItemsToNotLimit are filtered out of this
        /// zone in Awake, so it counts only other items.
        /// </summary>
        [SerializeField]
        [Header("Max Item Limiting")]
        private CompoundItemCollectionZone limitMaxItemsZone;
        /// <summary>
        /// Maximum number of items the limit zone holds before ItemAddedToLimiter evicts the
        /// earliest one; TrackedItemReadyToBeEvaluated also branches on this being zero.
        /// </summary>
        private int MAX_ITEMS_OUTSIDE_PLAYSPACE = 15;

        [SerializeField]
        private RecycleHandler itemLimitHandler;

        [SerializeField]
        private WorldItemData[] extraWorldItemsToNotLimit;

        /// <summary>
        /// Ordered by entry into the limit zone: index 0 is the earliest entrant still listed, and
        /// it is the one evicted.
        /// </summary>
        private List<PickupableItem> itemsBeingTrackedByLimiter = new List<PickupableItem>();
        private List<RemoteSceneRecyclingVolume> remoteVolumes = new List<RemoteSceneRecyclingVolume>();

        /// <summary>
        /// Snapshot taken one frame after Start of the items inside every cleanup collection.
        /// </summary>
        private List<PickupableItem> itemsThatExistedOnSceneLoad = new List<PickupableItem>();
        /// <summary>
        /// Per-WorldItemData counts of that snapshot, filled once by WaitAndListInitialItems.
        /// </summary>
        private Dictionary<WorldItemData, int> itemDataCountsThatExistedOnSceneLoad = new Dictionary<WorldItemData, int>();

        /// <summary>
        /// Holds the same keys as recycleInfoLookup; used for quick membership tests.
        /// </summary>
        private HashSet<WorldItemData> allWorldItemsBeingWatched;
        /// <summary>
        /// One controller per monitored WorldItemData, so a RecycleInfo listing two items gets two
        /// separate controllers and overrides applied to one do not reach the other.
        /// </summary>
        private Dictionary<WorldItemData, RecycleInfoStatusController> recycleInfoLookup;
        /// <summary>
        /// Gates Update until WaitAndListInitialItems has finished its snapshot.
        /// </summary>
        private bool hasInitializedItemList = false;
        /// <summary>
        /// Real-time stamp of the last check; starting at zero makes the first check run on the
        /// first Update after initialization.
        /// </summary>
        private float lastCheckTime;

        /// <summary>
        /// Membership set mirroring trackedItems, used to avoid tracking the same PickupableItem
        /// twice.
        /// </summary>
        private HashSet<PickupableItem> allItemsBeingTracked = new HashSet<PickupableItem>();
        /// <summary>
        /// Items under the stillness timer or already past it, in the order they began tracking.
        /// </summary>
        private List<TrackedRecyclableItem> trackedItems = new List<TrackedRecyclableItem>();
        /// <summary>
        /// Cleared and refilled with every cleanup-collection item at the start of each check.
        /// </summary>
        private List<PickupableItem> itemsToEnsureAreBeingTracked = new List<PickupableItem>();
        private float secondsToWaitBetweenChecks = .5f;

        /// <summary>
        /// Seconds an item must stay tracked before its timer finishes and it can be evaluated.
        /// </summary>
        private float minimumSecondsOfStillnessBeforeDestroying = 1.5f;
        /// <summary>
        /// Speed in units per second at or below which an awake rigidbody still counts as settled.
        /// </summary>
        private float velocityThresholdForStillness = .25f;

        /// <summary>
        /// Distinct WorldItemData listed by the recycling data, built by BuildLookupDictionary and
        /// used as the zone filter list.
        /// </summary>
        private WorldItemData[] allWorldItemDatasReferencedByRecycleData;

        /// <summary>
        /// Built in Awake from the fallback location, with the second argument true; it remains
        /// null when no fallback is configured, and GetValidSpawnLocation returns it when no listed
        /// location qualifies.
        /// </summary>
        private RecycleSpawnLocation defaultSpawnLocation;

        public TrackingType ItemTrackingType { get { return this.itemTrackingType; } }

        public List<RemoteSceneRecyclingVolume> RemoteVolumes{ get{return this.remoteVolumes;}}

        public Dictionary<WorldItemData, RecycleInfoStatusController> RecycleInfoLookupInternalReference { get { return recycleInfoLookup; } }


        /// <summary>
        /// Returns the minimum quantity for an item, or -1 meaning no minimum applies: null data,
        /// data not in the recycling data, or an entry that is currently disabled. A return of 0 is
        /// a real minimum and is treated differently from -1 by callers.
        /// </summary>
        public int NumberOfItemThatNeedsToExistRightNow(WorldItemData item)
        {
            if (item == null)
            {
                return -1;
            }

            if (allWorldItemsBeingWatched.Contains(item))
            {
                RecycleInfoStatusController statusController = recycleInfoLookup[item];
                if (statusController.Enabled)
                {
                    return statusController.MinimumQuantityToMaintainInScene;
                }
            }

            return -1;
        }

        /// <summary>
        /// Runs before OnEnable and Start, so the lookup and trigger filters exist before any zone
        /// event or check arrives.
        /// </summary>
        private void Awake()
        {
            if (isMainRecyclerManager)
            {
                GlobalStorage.Instance.SetMainItemRecyclerManager(this);
            }


            // Must come before the filter setup below, which reads the array this call fills.
            BuildLookupDictionary();

            


            if (recyclingData.FallbackRespawnLocationUniqueObjectData != null)
            {
                defaultSpawnLocation = new RecycleSpawnLocation(recyclingData.FallbackRespawnLocationUniqueObjectData, true);
            }
            else
            {
                Debug.LogError("No fallback spawn position specified in " + recyclingData.name + "!", recyclingData);
            }


            if (cleanupZone != null)
            {
                SetFilterOnCompoundItemZone(cleanupZone);
            }

            if (safeZone != null)
            {
                SetFilterOnCompoundItemZone(safeZone);
            }

            // The limit zone uses the opposite filter mode to the cleanup and safe zones: it
            // ignores recycling-data items and the extra list, so recycled items never count
            // toward the cap.
            if (limitMaxItemsZone != null)
            {
                // Setup filters for limit item zone
                List<WorldItemData> allItemsToLimit = new List<WorldItemData>();
                allItemsToLimit.AddRange(allWorldItemDatasReferencedByRecycleData);
                allItemsToLimit.AddRange(extraWorldItemsToNotLimit);

                // Only triggers of type FilteredRigidbodyEnterExitTriggerEvents receive a filter;
                // other trigger types in the compound zone are left unfiltered.
                for (int i = 0; i < limitMaxItemsZone.ItemsCollectionZones.Length; i++)
                {
                    var trigger = limitMaxItemsZone.ItemsCollectionZones[i].RigidbodyTriggerEvents;
                    if (trigger is FilteredRigidbodyEnterExitTriggerEvents)
                    {
                        (trigger as FilteredRigidbodyEnterExitTriggerEvents).SetupFilter(allItemsToLimit.ToArray(), FilteredRigidbodyEnterExitTriggerEvents.FilterType.IgnoreSpecifiedItems);
                    }
                }
            }
        }

        /// <summary>
        /// Restricts every filterable trigger in the zone to the WorldItemData the recycling data
        /// monitors, so the zone's collection and events only involve those items.
        /// </summary>
        private void SetFilterOnCompoundItemZone(CompoundItemCollectionZone zone)
        {
            for (int i = 0; i < zone.ItemsCollectionZones.Length; i++)
            {
                var trigger = zone.ItemsCollectionZones[i].RigidbodyTriggerEvents;
                if (trigger is FilteredRigidbodyEnterExitTriggerEvents)
                {
                    (trigger as FilteredRigidbodyEnterExitTriggerEvents).SetupFilter(allWorldItemDatasReferencedByRecycleData, FilteredRigidbodyEnterExitTriggerEvents.FilterType.OnlyTrackSpecifiedItems);
                }
            }
        }

        /// <summary>
        /// Reverses SetFilterOnCompoundItemZone; used when a remote volume is unregistered.
        /// </summary>
        private void ClearFilterOnCompoundItemZone(CompoundItemCollectionZone zone)
        {
            for (int i = 0; i < zone.ItemsCollectionZones.Length; i++)
            {
                var trigger = zone.ItemsCollectionZones[i].RigidbodyTriggerEvents;
                if (trigger is FilteredRigidbodyEnterExitTriggerEvents)
                {
                    (trigger as FilteredRigidbodyEnterExitTriggerEvents).ClearFilter();
                }
            }
        }

        /// <summary>
        /// Deferred to a coroutine so the initial snapshot is taken a frame after Start rather than
        /// during it.
        /// </summary>
        private void Start()
        {
            StartCoroutine(WaitAndListInitialItems());
        }

        #region SceneSetup

        /// <summary>
        /// Disables the entry for this item; a disabled entry makes
        /// NumberOfItemThatNeedsToExistRightNow return -1 and skips respawn checks. Unknown items
        /// only log an error.
        /// </summary>
        public void StopTrackingEntryContainingWorldItem(WorldItemData item)
        {
            if (recycleInfoLookup.ContainsKey(item))
            {
                recycleInfoLookup[item].SetEnabledState(false);
            }
            else
            {
                Debug.LogError("RecycleInfo lookup does not contain any entry for " + item.ItemFullName);
            }
        }

        /// <summary>
        /// Re-enables the entry; with immediatelyCheckQuantity the quantity check runs one frame
        /// later through WaitForSwitchAndThenCheck, which also re-reads Enabled at that point.
        /// </summary>
        public void StartTrackingEntryContainingWorldItem(WorldItemData item, bool immediatelyCheckQuantity)
        {
            if (recycleInfoLookup.ContainsKey(item))
            {
                recycleInfoLookup[item].SetEnabledState(true);
                if (immediatelyCheckQuantity)
                {
                    StartCoroutine(WaitForSwitchAndThenCheck(item));
                }
            }
            else
            {
                Debug.LogError("RecycleInfo lookup does not contain any entry for " + item.ItemFullName);
            }
        }

        public void StopTrackingAllEntries()
        {
            foreach (WorldItemData item in recycleInfoLookup.Keys)
            {
                recycleInfoLookup[item].SetEnabledState(false);
            }
        }

        /// <summary>
        /// Starts one deferred check per key, so a RecycleInfo monitoring several items is checked
        /// once per item, each check counting across all of that info's items.
        /// </summary>
        public void StartTrackingAllEntries(bool immediatelyCheckQuantity)
        {
            foreach (WorldItemData item in recycleInfoLookup.Keys)
            {
                recycleInfoLookup[item].SetEnabledState(true);
                if (immediatelyCheckQuantity)
                {
                    StartCoroutine(WaitForSwitchAndThenCheck(item));
                }
            }
        }

        /// <summary>
        /// Forwards a replacement minimum to the entry's controller; the minimum takes effect on
        /// the next check or, with checkImmediately, one frame later.
        /// </summary>
        public void SetOverrideMinimumNumberForEntry(WorldItemData item, int newNum, bool checkImmediately)
        {
            if (recycleInfoLookup.ContainsKey(item))
            {
                recycleInfoLookup[item].SetOverrideMinimumNumber(newNum);
                if (checkImmediately)
                {
                    StartCoroutine(WaitForSwitchAndThenCheck(item));
                }
            }
            else
            {
                Debug.LogError("RecycleInfo lookup does not contain any entry for " + item.ItemFullName);
            }
        }

        /// <summary>
        /// Removes the minimum override from the entry; an optional check follows one frame later.
        /// </summary>
        public void ClearMinimumNumberOverrideForEntry(WorldItemData item, bool checkImmediately)
        {
            if (recycleInfoLookup.ContainsKey(item))
            {
                recycleInfoLookup[item].ClearMinimumNumberOverride();
                if (checkImmediately)
                {
                    StartCoroutine(WaitForSwitchAndThenCheck(item));
                }
            }
            else
            {
                Debug.LogError("RecycleInfo lookup does not contain any entry for " + item.ItemFullName);
            }
        }

        /// <summary>
        /// Replaces the spawn locations that GetPrioritizedListOfSpawnLocations will use for this
        /// entry.
        /// </summary>
        public void SetOverrideSpawnLocationsForEntry(WorldItemData item, UniqueObjectData[] spawnLocations)
        {
            if (recycleInfoLookup.ContainsKey(item))
            {
                recycleInfoLookup[item].SetOverrideSpawnLocations(spawnLocations);
            }
            else
            {
                Debug.LogError("RecycleInfo lookup does not contain any entry for " + item.ItemFullName);
            }
        }

        /// <summary>
        /// Removes the spawn-location override from the entry.
        /// </summary>
        public void ClearSpawnLocationsOverrideForEntry(WorldItemData item)
        {
            if (recycleInfoLookup.ContainsKey(item))
            {
                recycleInfoLookup[item].ClearSpawnLocationsOverride();
            }
            else
            {
                Debug.LogError("RecycleInfo lookup does not contain any entry for " + item.ItemFullName);
            }
        }

        /// <summary>
        /// Replaces the prefabs from which GetNextPrefabToSpawn picks for this entry.
        /// </summary>
        public void SetOverrideSpawnPrefabsForEntry(WorldItemData item, GameObject[] spawnPrefabs)
        {
            if (recycleInfoLookup.ContainsKey(item))
            {
                recycleInfoLookup[item].SetOverrideSpawnPrefabs(spawnPrefabs);
            }
            else
            {
                Debug.LogError("RecycleInfo lookup does not contain any entry for " + item.ItemFullName);
            }
        }

        /// <summary>
        /// Removes the spawn-prefab override from the entry.
        /// </summary>
        public void ClearSpawnPrefabsOverrideForEntry(WorldItemData item)
        {
            if (recycleInfoLookup.ContainsKey(item))
            {
                recycleInfoLookup[item].ClearSpawnPrefabsOverride();
            }
            else
            {
                Debug.LogError("RecycleInfo lookup does not contain any entry for " + item.ItemFullName);
            }
        }

        /// <summary>
        /// Removes every override from this entry in one call; other entries are untouched.
        /// </summary>
        public void ClearAllOverridesForEntry(WorldItemData item)
        {
            if (recycleInfoLookup.ContainsKey(item))
            {
                recycleInfoLookup[item].ClearAllOverrides();
            }
            else
            {
                Debug.LogError("RecycleInfo lookup does not contain any entry for " + item.ItemFullName);
            }
        }

        #endregion

        /// <summary>
        /// Uses WorldItemTrackingManager.Instance, so destruction notifications for watched items
        /// trigger respawn checks from the moment the component is enabled.
        /// </summary>
        private void OnEnable()
        {
            WorldItemTrackingManager.Instance.OnItemDestroyed += ItemWasDestroyed;

            if (cleanupZone != null)
            {
                cleanupZone.OnItemsInCollectionRemoved += ItemRemovedFromCleanupZone;
            }

            if (safeZone != null)
            {
                safeZone.OnItemsInCollectionRemoved += ItemRemovedFromSafeZone;
                safeZone.OnItemsInCollectionAdded += ItemAddedToSafeZone;
            }

            if (limitMaxItemsZone != null)
            {
                limitMaxItemsZone.OnItemsInCollectionAdded += ItemAddedToLimiter;
                limitMaxItemsZone.OnItemsInCollectionRemoved += ItemRemovedFromLimiter;
            }
        }

        /// <summary>
        /// Each subscription made in OnEnable is removed here; the tracking manager is read through
        /// InstanceNoCreate and skipped when that is null.
        /// </summary>
        private void OnDisable()
        {
            if (WorldItemTrackingManager.InstanceNoCreate != null)
            {
                WorldItemTrackingManager.InstanceNoCreate.OnItemDestroyed -= ItemWasDestroyed;
            }

            if (cleanupZone != null)
            {
                cleanupZone.OnItemsInCollectionRemoved -= ItemRemovedFromCleanupZone;
            }

            if (safeZone != null)
            {
                safeZone.OnItemsInCollectionRemoved -= ItemRemovedFromSafeZone;
                safeZone.OnItemsInCollectionAdded -= ItemAddedToSafeZone;
            }

            if (limitMaxItemsZone != null)
            {
                limitMaxItemsZone.OnItemsInCollectionAdded -= ItemAddedToLimiter;
                limitMaxItemsZone.OnItemsInCollectionRemoved -= ItemRemovedFromLimiter;
            }
        }

        /// <summary>
        /// A volume already in the list is ignored, preventing double subscription. Its trigger
        /// gets the recycling filter whatever its type, and only cleanup and safe volumes get event
        /// handlers.
        /// </summary>
        public void RegisterRemoteVolume(RemoteSceneRecyclingVolume volume)
        {
            if (!remoteVolumes.Contains(volume))
            {
                SetFilterOnCompoundItemZone(volume.TriggerVolume);
                if (volume.VolumeType == RemoteSceneRecyclingVolume.RecyclingVolumeTypes.CleanupZone)
                {
                    volume.TriggerVolume.OnItemsInCollectionRemoved += ItemRemovedFromCleanupZone;
                }
                else if (volume.VolumeType == RemoteSceneRecyclingVolume.RecyclingVolumeTypes.SafeZone)
                {
                    volume.TriggerVolume.OnItemsInCollectionRemoved += ItemRemovedFromSafeZone;
                    volume.TriggerVolume.OnItemsInCollectionAdded += ItemAddedToSafeZone;
                }
                remoteVolumes.Add(volume);
            }
        }

        /// <summary>
        /// Unsubscribes using the volume's current type, then clears its filter and drops it from
        /// the list; volumes never registered are ignored.
        /// </summary>
        public void UnregisterRemoteVolume(RemoteSceneRecyclingVolume volume)
        {
            if (remoteVolumes.Contains(volume))
            {
                if (volume.VolumeType == RemoteSceneRecyclingVolume.RecyclingVolumeTypes.CleanupZone)
                {
                    volume.TriggerVolume.OnItemsInCollectionRemoved -= ItemRemovedFromCleanupZone;
                }
                else if (volume.VolumeType == RemoteSceneRecyclingVolume.RecyclingVolumeTypes.SafeZone)
                {
                    volume.TriggerVolume.OnItemsInCollectionRemoved -= ItemRemovedFromSafeZone;
                    volume.TriggerVolume.OnItemsInCollectionAdded -= ItemAddedToSafeZone;
                }

                ClearFilterOnCompoundItemZone(volume.TriggerVolume);
                remoteVolumes.Remove(volume);
            }
        }

        /// <summary>
        /// Does nothing until the initial snapshot exists; afterwards it runs at most one check
        /// pass per half second of real time, unaffected by Time.timeScale.
        /// </summary>
        private void Update()
        {
            if (!hasInitializedItemList)
            {
                return;
            }

            if (Time.realtimeSinceStartup - lastCheckTime > secondsToWaitBetweenChecks)
            {
                // Adding candidates first lets an item that settled since the last pass begin its
                // timer in this same pass.
                CheckForItemsThatNeedToBeTracked();                
                UpdateTrackedItems();

                lastCheckTime = Time.realtimeSinceStartup;
            }
        }

        #region SetupAndTracking
        /// <summary>
        /// Stops every coroutine on this component, including a pending snapshot or deferred
        /// checks, then rebuilds the lookup from scratch. Each monitored WorldItemData gets its own
        /// controller with the info's default enabled state; a data listed twice keeps its first
        /// entry and logs an error.
        /// </summary>
        protected void BuildLookupDictionary()
        {
            this.StopAllCoroutines();

            allWorldItemsBeingWatched = new HashSet<WorldItemData>();
            recycleInfoLookup = new Dictionary<WorldItemData, RecycleInfoStatusController>();

            List<WorldItemData> dataReferencedByRecycleData = new List<WorldItemData>();

            for (int i = 0; i < recyclingData.RecycleInfos.Count; i++)
            {
                RecycleInfo info = recyclingData.RecycleInfos[i];
                for (int j = 0; j < info.WorldItemsToMonitor.Count; j++)
                {
                    if (!allWorldItemsBeingWatched.Contains(info.WorldItemsToMonitor[j]))
                    {
                        allWorldItemsBeingWatched.Add(info.WorldItemsToMonitor[j]);
                        recycleInfoLookup[info.WorldItemsToMonitor[j]] = new RecycleInfoStatusController(info);
                        recycleInfoLookup[info.WorldItemsToMonitor[j]].SetEnabledState(info.EnabledByDefault);
                    }
                    else
                    {
                        Debug.LogError("WorldItemData " + info.WorldItemsToMonitor[j].ItemName + " is used in " + recyclingData.name + " more than once!");
                    }

                    // The referenced-data list stays free of duplicates, so the filter arrays list
                    // each WorldItemData once.
                    if (!dataReferencedByRecycleData.Contains(info.WorldItemsToMonitor[j]))
                    {
                        dataReferencedByRecycleData.Add(info.WorldItemsToMonitor[j]);
                    }
                }
            }

            this.allWorldItemDatasReferencedByRecycleData = dataReferencedByRecycleData.ToArray();
        }

        /// <summary>
        /// Counts items by WorldItemData across the local and remote cleanup collections; an item
        /// present in more than one collection is added once per collection. Example: two items of
        /// data A and one of B give {A: 2, B: 1}. Items without WorldItemData are skipped.
        /// </summary>
        private IEnumerator WaitAndListInitialItems()
        {
            // Waits one frame so the snapshot reads the zone collections after Start rather than
            // during it.
            yield return null;

            if (cleanupZone != null)
            {
                itemsThatExistedOnSceneLoad.AddRange(cleanupZone.ItemsInCollection);
            }

            for (int i = 0; i < remoteVolumes.Count; i++)
            {
                if (remoteVolumes[i].VolumeType == RemoteSceneRecyclingVolume.RecyclingVolumeTypes.CleanupZone)
                {
                    itemsThatExistedOnSceneLoad.AddRange(remoteVolumes[i].TriggerVolume.ItemsInCollection);
                }
            }

            for (int i = 0; i < itemsThatExistedOnSceneLoad.Count; i++)
            {
                WorldItemData data = itemsThatExistedOnSceneLoad[i].InteractableItem.WorldItemData;
                if (data != null)
                {
                    if (itemDataCountsThatExistedOnSceneLoad.ContainsKey(data))
                    {
                        itemDataCountsThatExistedOnSceneLoad[data]++;
                    }
                    else
                    {
                        itemDataCountsThatExistedOnSceneLoad[data] = 1;
                    }
                }
            }

            if (!destroyItemsThatExistByDefault)
            {
                List<Rigidbody> rigidbodiesToIgnore = new List<Rigidbody>();
                for (int i = 0; i < itemsThatExistedOnSceneLoad.Count; i++)
                {
                    if (itemsThatExistedOnSceneLoad[i].Rigidbody != null)
                    {
                        rigidbodiesToIgnore.Add(itemsThatExistedOnSceneLoad[i].Rigidbody);
                    }
                } 
            }

            // Opens the Update gate; from here on GetCountOfSpecificItemThatExistedInitially can
            // return snapshot counts.
            hasInitializedItemList = true;
        }

        /// <summary>
        /// Works in two phases per item. While its timer is unfinished, it is only checked for age:
        /// tracked at t=10.0 with a 1.5 second minimum, the timer finishes on the first pass at or
        /// after t=11.5. On later passes, an item with a finished timer is evaluated if the in-hand
        /// and active-in-hierarchy settings allow and it has a rigidbody.
        /// </summary>
        private void UpdateTrackedItems()
        {
            // Purging destroyed pickupables first keeps the loop from dereferencing them.
            CheckForNullPickupables();
            for (int i = 0; i < trackedItems.Count; i++)
            {
                if (trackedItems[i].HasTimerFinished == false)
                {
                    if (Time.realtimeSinceStartup - trackedItems[i].TimeBeganTracking >= minimumSecondsOfStillnessBeforeDestroying)
                    {
                        trackedItems[i].FinishTimer();
                    }
                }
                else if (allowTrackedItemsToBeCleanedUpWhileInHand || (!allowTrackedItemsToBeCleanedUpWhileInHand && !trackedItems[i].PickupableItem.IsCurrInHand) )
                {
                    if (trackedItems[i].PickupableItem.Rigidbody != null)
                    {
                        if (allowInactiveObjectsToBeRecycled || (!allowInactiveObjectsToBeRecycled && trackedItems[i].PickupableItem.gameObject.activeInHierarchy))
                        {
                            TrackedItemReadyToBeEvaluated(trackedItems[i]);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Decides whether a settled item triggers a destruction. Items whose data has no minimum
        /// (-1) cause nothing here. For data with a minimum, the effective count subtracts settled
        /// tracked items: minimum 3, world count 5 and three settled items give 2, which is below
        /// 3, so the oldest tracked item of that data is handed on as important. A minimum of 0
        /// always hands one on.
        /// </summary>
        private void TrackedItemReadyToBeEvaluated(TrackedRecyclableItem item)
        {
            if (item.PickupableItem == null )
            {
                Debug.LogWarning("Item pickupable became null before its cleanup timer finished");
                return;
            }

            // With a cap of zero the oldest tracked item of any type is handed on without type
            // filtering.
            if (MAX_ITEMS_OUTSIDE_PLAYSPACE == 0)
            {
                DestroyOldestObject(null, false);
            }
            else
            {
                int minimumNeededForItem = NumberOfItemThatNeedsToExistRightNow(item.PickupableItem.InteractableItem.WorldItemData);

                if (minimumNeededForItem > -1) // AKA this type of object needs a minimum number
                {
                    // Safe to index: a result above -1 means the data is a key of
                    // recycleInfoLookup.
                    int currentCountOfItemInWorld = GetCountOfItemsInWorldForRecycleInfo(recycleInfoLookup[item.PickupableItem.InteractableItem.WorldItemData]);
                    if (currentCountOfItemInWorld < minimumNeededForItem || minimumNeededForItem == 0)
                    {
                        DestroyOldestObject(item.PickupableItem.InteractableItem.WorldItemData, true);
                    }
                }
            } 
        }

        /// <summary>
        /// Rebuilds the candidate list from every cleanup collection and starts tracking untracked
        /// items that have settled. An item qualifies only with a non-kinematic rigidbody that is
        /// sleeping or moving at 0.25 units per second or less; moving items are reconsidered on
        /// each pass until they settle. Already-tracked items are not rechecked for stillness.
        /// </summary>
        private void CheckForItemsThatNeedToBeTracked()
        {
            this.itemsToEnsureAreBeingTracked.Clear();

            if (cleanupZone != null)
            {
                itemsToEnsureAreBeingTracked.AddRange(cleanupZone.ItemsInCollection);
            }

            for (int i = 0; i < remoteVolumes.Count; i++)
            {
                if (remoteVolumes[i].VolumeType == RemoteSceneRecyclingVolume.RecyclingVolumeTypes.CleanupZone)
                {
                    itemsToEnsureAreBeingTracked.AddRange(remoteVolumes[i].TriggerVolume.ItemsInCollection);
                }
            }

            for (int i = 0; i < itemsToEnsureAreBeingTracked.Count; i++)
            {
                PickupableItem item = itemsToEnsureAreBeingTracked[i];

                if (!allItemsBeingTracked.Contains(item))
                {
                    bool qualifiesToBeTracked = false;
                    if (item.Rigidbody != null && item.Rigidbody.isKinematic == false)
                    {
                        if (item.Rigidbody.IsSleeping())
                        {
                            qualifiesToBeTracked = true;
                        }
                        else if (item.Rigidbody.velocity.magnitude <= velocityThresholdForStillness)
                        {
                            qualifiesToBeTracked = true;
                        }
                    }

                    if (qualifiesToBeTracked)
                    {
                        // In enter-cleanup mode a safe zone shields the item; in left-safe mode
                        // presence in a cleanup zone is enough here.
                        if (itemTrackingType == TrackingType.TrackWhenEnteredCleanupZone)
                        {
                            if (!ItemIsInAnySafeZone(item))
                            {
                                BeginTrackingItem(item);
                            }
                        }
                        else if (itemTrackingType == TrackingType.TrackWhenLeftSafeZone)
                        {
                            BeginTrackingItem(item);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// True when the local cleanup zone or any remote volume of cleanup type holds the item.
        /// </summary>
        private bool ItemIsInAnyCleanupZone(PickupableItem item)
        {
            bool isIn = false;

            if (cleanupZone != null && cleanupZone.ItemsInCollection.Contains(item))
            {
                isIn = true;
            }

            for (int i = 0; i < remoteVolumes.Count; i++)
            {
                if (remoteVolumes[i].VolumeType == RemoteSceneRecyclingVolume.RecyclingVolumeTypes.CleanupZone &&
                    remoteVolumes[i].TriggerVolume.ItemsInCollection.Contains(item))
                {
                    isIn = true;
                }
            }

            return isIn;
        }

        /// <summary>
        /// True when the local safe zone or any remote volume of safe type holds the item, so
        /// overlapping safe zones are handled together.
        /// </summary>
        private bool ItemIsInAnySafeZone(PickupableItem item)
        {
            bool isIn = false;

            if (safeZone != null && safeZone.ItemsInCollection.Contains(item))
            {
                isIn = true;
            }

            for (int i = 0; i < remoteVolumes.Count; i++)
            {
                if (remoteVolumes[i].VolumeType == RemoteSceneRecyclingVolume.RecyclingVolumeTypes.SafeZone &&
                    remoteVolumes[i].TriggerVolume.ItemsInCollection.Contains(item))
                {
                    isIn = true;
                }
            }

            return isIn;
        }

        /// <summary>
        /// Adds the item to both the set and the list; a new TrackedRecyclableItem starts its own
        /// stillness timer, and an item already in the set is left as it is.
        /// </summary>
        private void BeginTrackingItem(PickupableItem item)
        {
            CheckForNullPickupables();
            if (!allItemsBeingTracked.Contains(item))
            {
                allItemsBeingTracked.Add(item);
                TrackedRecyclableItem recyclableItem = new TrackedRecyclableItem(item);
                trackedItems.Add(recyclableItem);
            }
        }

        /// <summary>
        /// Removes the item from both the set and the list, and tolerates items that were not
        /// tracked.
        /// </summary>
        private void StopTrackingItem(PickupableItem item)
        {
            if (allItemsBeingTracked.Contains(item))
            {
                allItemsBeingTracked.Remove(item);
            }

            TrackedRecyclableItem trackedItem = FindTrackedItem(item);
            if (trackedItem != null && trackedItems.Contains(trackedItem))
            {
                trackedItems.Remove(trackedItem);
            }

            CheckForNullPickupables();
        }

        /// <summary>
        /// Hands the oldest tracked item, optionally restricted to one WorldItemData, to
        /// recycleHandler. Tracking stops before the handoff so the same item cannot be chosen
        /// again. Importance is the flag passed in, or else whether the type has a minimum; with no
        /// type filter the handler gets no lookup entry. A non-null type must be a lookup key,
        /// since it is indexed directly.
        /// </summary>
        private void DestroyOldestObject(WorldItemData ofWorldItemType = null, bool definitelyIsImportant = false)
        {
            TrackedRecyclableItem oldestItem = FindOldestTrackedItem(ofWorldItemType);

            if (oldestItem != null)
            {
                if (oldestItem.PickupableItem != null)
                {
                    StopTrackingItem(oldestItem.PickupableItem);
                    bool isImportant = definitelyIsImportant;
                    if (!isImportant)
                    {
                        if (ofWorldItemType != null)
                        {
                            isImportant = NumberOfItemThatNeedsToExistRightNow(ofWorldItemType) > -1;
                        }
                    }
                    recycleHandler.HandleRecyclerWantsToDestroyItem(oldestItem, ofWorldItemType == null ? null : recycleInfoLookup[ofWorldItemType], this, isImportant);
                }
            }
            else
            {
                Debug.LogWarning("There was no oldest item to destroy - this should probably never happen, but it won't cause any new problems");
            }
        }

        /// <summary>
        /// Scans for the smallest TimeBeganTracking among matching items; with a strict comparison,
        /// ties keep the entry that appears earlier in the list. Example: times 4.0, 2.5, 2.5
        /// select the second entry. Returns null when nothing matches.
        /// </summary>
        private TrackedRecyclableItem FindOldestTrackedItem(WorldItemData ofWorldItemType = null)
        {
            CheckForNullPickupables();

            TrackedRecyclableItem oldestItem = null;
            for (int i = 0; i < trackedItems.Count; i++)
            {
                if (oldestItem == null)
                {
                    if (ofWorldItemType == null || ofWorldItemType == trackedItems[i].PickupableItem.InteractableItem.WorldItemData)
                    {
                        oldestItem = trackedItems[i];
                    }
                }
                else if (ofWorldItemType == null || trackedItems[i].PickupableItem.InteractableItem.WorldItemData == ofWorldItemType)
                {
                    if (trackedItems[i].TimeBeganTracking < oldestItem.TimeBeganTracking)
                    {
                        oldestItem = trackedItems[i];
                    }
                }
            }
            return oldestItem;
        }

        /// <summary>
        /// Linear search for the entry wrapping this pickupable; null when none does.
        /// </summary>
        private TrackedRecyclableItem FindTrackedItem(PickupableItem pickupableItem)
        {
            CheckForNullPickupables();
            for (int i = 0; i < trackedItems.Count; i++)
            {
                if (trackedItems[i].PickupableItem == pickupableItem)
                {
                    return trackedItems[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Relies on Unity's overloaded null check, so entries whose PickupableItem object was
        /// destroyed are dropped; stepping the index back after RemoveAt keeps the shifted next
        /// entry from being skipped.
        /// </summary>
        private void CheckForNullPickupables()
        {
            for (int i = 0; i < trackedItems.Count; i++)
            {
                if (trackedItems[i].PickupableItem == null)
                {
                    Debug.Log("CleanupItem " + i + " became null, forgetting it.");
                    trackedItems.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// In enter-cleanup mode, leaving a cleanup zone ends tracking. In left-safe mode the
        /// result depends on safe zones: still inside one stops tracking, outside all of them
        /// starts it.
        /// </summary>
        private void ItemRemovedFromCleanupZone(CompoundItemCollectionZone zone, PickupableItem item)
        {
            if (itemTrackingType == TrackingType.TrackWhenEnteredCleanupZone)
            {
                StopTrackingItem(item);
            }
            else if (itemTrackingType == TrackingType.TrackWhenLeftSafeZone)
            {
                if (ItemIsInAnySafeZone(item))
                {
                    StopTrackingItem(item);
                }
                else
                {
                    BeginTrackingItem(item);
                }
            }
        }

        /// <summary>
        /// Only acts in left-safe mode: an item entering a safe zone stops being tracked unless a
        /// cleanup zone also holds it, in which case tracking begins or continues.
        /// </summary>
        private void ItemAddedToSafeZone(CompoundItemCollectionZone zone, PickupableItem item)
        {
            if (itemTrackingType == TrackingType.TrackWhenLeftSafeZone)
            {
                if (!ItemIsInAnyCleanupZone(item))
                {
                    StopTrackingItem(item);
                }
                else
                {
                    BeginTrackingItem(item);
                }
            }
        }

        /// <summary>
        /// Starts tracking in left-safe mode only when no other safe zone still holds the item.
        /// </summary>
        private void ItemRemovedFromSafeZone(CompoundItemCollectionZone zone, PickupableItem item)
        {
            if (itemTrackingType == TrackingType.TrackWhenLeftSafeZone)
            {
                if (!ItemIsInAnySafeZone(item))
                {
                    BeginTrackingItem(item);
                }
            }
        }

        /// <summary>
        /// Appends a new entrant, purges entries whose objects were destroyed, then evicts at most
        /// one item. Example: with 15 listed, a 16th entrant makes the count 16, which exceeds 15,
        /// so index 0 is removed from the list and sent to itemLimitHandler with a finished timer,
        /// no lookup entry and not important, leaving 15.
        /// </summary>
        private void ItemAddedToLimiter(CompoundItemCollectionZone zone, PickupableItem item)
        {
            if (!itemsBeingTrackedByLimiter.Contains(item))
            {
                itemsBeingTrackedByLimiter.Add(item);

                for (int i = 0; i < itemsBeingTrackedByLimiter.Count; i++)
                {
                    if (itemsBeingTrackedByLimiter[i] == null)
                    {
                        itemsBeingTrackedByLimiter.RemoveAt(i);
                        i--;
                    }
                }

                if (itemsBeingTrackedByLimiter.Count > MAX_ITEMS_OUTSIDE_PLAYSPACE)
                {
                    TrackedRecyclableItem recyclableItem = new TrackedRecyclableItem(itemsBeingTrackedByLimiter[0]);
                    recyclableItem.FinishTimer();
                    itemsBeingTrackedByLimiter.RemoveAt(0);

                    itemLimitHandler.HandleRecyclerWantsToDestroyItem(recyclableItem, null, this, false);
                }
            }
        }

        /// <summary>
        /// An evicted item is already off the list, so its later exit from the zone changes
        /// nothing.
        /// </summary>
        private void ItemRemovedFromLimiter(CompoundItemCollectionZone zone, PickupableItem item)
        {
            if (itemsBeingTrackedByLimiter.Contains(item))
            {
                itemsBeingTrackedByLimiter.Remove(item);
            }
        }
        #endregion

        #region Respawning
        /// <summary>
        /// Reacts only to watched data; newCount is not used, and the count is re-read one frame
        /// later.
        /// </summary>
        private void ItemWasDestroyed(WorldItemData data, int newCount)
        {
            if (recycleInfoLookup.ContainsKey(data))
            {
                StartCoroutine(WaitForSwitchAndThenCheck(data));
            }
        }

        /// <summary>
        /// Purges destroyed pickupables, then waits one frame before counting so the change that
        /// triggered the check is in place. The entry's Enabled flag is read after the wait, so an
        /// entry disabled during that frame is not respawned. The data must be a lookup key, which
        /// every caller either checks or guarantees.
        /// </summary>
        private IEnumerator WaitForSwitchAndThenCheck(WorldItemData data)
        {
            for (int i = 0; i < trackedItems.Count; i++ )
            {
                if (trackedItems[i].PickupableItem == null)
                {
                    Debug.LogWarning("Tracked item's Pickupable became null unexpectedly, removing it from the list");
                    this.trackedItems.RemoveAt(i);
                    i--;
                }
            }
            yield return null;
            if (recycleInfoLookup[data].Enabled)
            {
                this.CheckRecycleInfo(recycleInfoLookup[data]);
            }
        }

        /// <summary>
        /// Spawns the shortfall one item at a time. Example: minimum 4 and a current count of 1
        /// give three calls to RespawnOneItem. A minimum of 0 or below spawns nothing.
        /// </summary>
        private void CheckRecycleInfo(RecycleInfoStatusController info)
        {
            CheckForNullPickupables();
            if (info.MinimumQuantityToMaintainInScene > 0)
            {
                int currentNumber = GetCountOfItemsInWorldForRecycleInfo(info);
                if (currentNumber < info.MinimumQuantityToMaintainInScene)
                {
                    for (int i = currentNumber; i < info.MinimumQuantityToMaintainInScene; i++)
                    {
                        RespawnOneItem(info);
                    }
                }
            }
        }

        /// <summary>
        /// Sums WorldItemTrackingManager's current count over every item the entry monitors and
        /// subtracts tracked items whose timers have finished, since those are about to be
        /// destroyed. Example: A has 3, B has 2 and one settled A is tracked, giving 4. A negative
        /// total is logged per item and clamped to 0. Callers must have purged destroyed
        /// pickupables first.
        /// </summary>
        private int GetCountOfItemsInWorldForRecycleInfo(RecycleInfoStatusController info)
        {
            int totalInMonitoredList = 0;
            for (int i = 0; i < info.WorldItemsToMonitor.Count; i++)
            {
                int currentNumberForItem = WorldItemTrackingManager.Instance.GetCurrentNumberOfItems(info.WorldItemsToMonitor[i]);
                int countOfInTrackedItems = GetCountOfTrackedItemsReadyToBeDestroyed(info.WorldItemsToMonitor[i]); 
                totalInMonitoredList += currentNumberForItem;

                totalInMonitoredList -= countOfInTrackedItems;
            }

            if (totalInMonitoredList < 0)
            {
                string str = "Count of object in scene was <0: ";
                for (int i = 0; i < info.WorldItemsToMonitor.Count; i++)
                {
                    int currentNumberForItem = WorldItemTrackingManager.Instance.GetCurrentNumberOfItems(info.WorldItemsToMonitor[i]);
                    int countOfInTrackedItems = GetCountOfTrackedItemsReadyToBeDestroyed(info.WorldItemsToMonitor[i]);

                    str += info.WorldItemsToMonitor[i].ItemName + ": ";
                    str += "currentNumber: " + currentNumberForItem + ", trackedAndReady: " + countOfInTrackedItems;
                    str += "\n";
                }
                str += " (Final count was " + totalInMonitoredList + ")";

                Debug.Log(str);

                totalInMonitoredList = 0;
            }

            return totalInMonitoredList;
        }

        /// <summary>
        /// Returns the load-time count for this data, or 0 when the snapshot is not ready, when
        /// default items are set to be destroyed, or when none of this data existed at load.
        /// </summary>
        private int GetCountOfSpecificItemThatExistedInitially(WorldItemData item)
        {
            if (hasInitializedItemList && !destroyItemsThatExistByDefault)
            {
                if (itemDataCountsThatExistedOnSceneLoad.ContainsKey(item))
                {
                    return itemDataCountsThatExistedOnSceneLoad[item];
                }
                else
                {
                    return 0;
                }
            }

            return 0;
        }

        /// <summary>
        /// Counts tracked entries with finished timers whose WorldItemData matches; every entry's
        /// PickupableItem is dereferenced.
        /// </summary>
        private int GetCountOfTrackedItemsReadyToBeDestroyed(WorldItemData worldItemData)
        {
            int trackedNum = 0;
            for (int i = 0; i < trackedItems.Count; i++)
            {
                if (trackedItems[i].HasTimerFinished && trackedItems[i].PickupableItem.InteractableItem.WorldItemData == worldItemData)
                {
                    trackedNum++;
                }
            }

            return trackedNum;
        }

        /// <summary>
        /// Walks the entry's prioritized locations and returns the first usable one. A location is
        /// skipped when its UniqueObject cannot be found or, if inactive locations are disallowed,
        /// is inactive. An attach point must carry an unoccupied AttachablePoint, a clear-drop
        /// point needs a ClearAreaChecker reporting zero colliders, and an always-drop point is
        /// taken as is. If none qualify, or info is null, the fallback location is returned.
        /// </summary>
        public RecycleSpawnLocation GetValidSpawnLocation(RecycleInfoStatusController info)
        {
            RecycleSpawnLocation validSpawnLocation = null;

            if (info != null)
            {
                List<RecycleSpawnLocation> possibleLocations = info.GetPrioritizedListOfSpawnLocations();
                for (int i = 0; i < possibleLocations.Count; i++)
                {
                    RecycleSpawnLocation potentialLocation = possibleLocations[i];
                    UniqueObject uniqueObject = LanlaLin.UniqueObjectManager.Instance.GetObjectByUniqueObjectData(potentialLocation.UniqueObjectData);
                    if (uniqueObject != null)
                    {
                        if (!allowRespawningIntoInactiveLocations && (!uniqueObject.isActiveAndEnabled || !uniqueObject.gameObject.activeInHierarchy))
                        {
                            continue;
                        }
                        else
                        {
                            if (potentialLocation.SpawnType == RecycleSpawnLocation.LocationSpawnTypes.LookForAttachpoint)
                            {
                                AttachablePoint occupyablePoint = uniqueObject.gameObject.GetComponent<AttachablePoint>();
                                if (occupyablePoint != null && !occupyablePoint.IsOccupied)
                                {
                                    validSpawnLocation = potentialLocation;
                                    break;
                                }
                            }
                            else if (potentialLocation.SpawnType == RecycleSpawnLocation.LocationSpawnTypes.DropAtPositionOnlyIfClear)
                            {
                                ClearAreaChecker clearAreaChecker = uniqueObject.gameObject.GetComponent<ClearAreaChecker>();
                                if (clearAreaChecker != null)
                                {
                                    if (clearAreaChecker.NumberOfCollidersInArea() == 0)
                                    {
                                        validSpawnLocation = potentialLocation;
                                        break;
                                    }
                                }
                                else
                                {
                                    // A clear-drop location without a checker is logged and
                                    // skipped, and the search continues with the next location.
                                    Debug.LogError("UniqueObject " + potentialLocation.UniqueObjectData + " was told to recycle based on " + RecycleSpawnLocation.LocationSpawnTypes.DropAtPositionOnlyIfClear + ", but no ClearAreaChecker is on the gameobject.");
                                }
                            }
                            else if (potentialLocation.SpawnType == RecycleSpawnLocation.LocationSpawnTypes.AlwaysDropAtPosition)
                            {
                                validSpawnLocation = potentialLocation;
                                break;
                            }
                        }
                    }
                }
            }

            if (validSpawnLocation == null)
            {
                validSpawnLocation = defaultSpawnLocation;
            }

            return validSpawnLocation;
        }

        /// <summary>
        /// Places an already-spawned object at a spawn point and sets it up; it is public so other
        /// code can finish a respawn. A missing UniqueObject is resolved from the location, or from
        /// the fallback data when there is no location. The rigidbody is made non-kinematic so the
        /// item can fall and settle.
        /// </summary>
        public void SetupRecycledItemBasedOnSpawnLocation(GameObject spawnedPrefab, RecycleSpawnLocation locationToSpawnAt, LanlaLin.UniqueObject uniqueObjectToSpawnAt)
        {
            if (uniqueObjectToSpawnAt == null)
            {
                if (locationToSpawnAt != null)
                {
                    uniqueObjectToSpawnAt = LanlaLin.UniqueObjectManager.Instance.GetObjectByUniqueObjectData(locationToSpawnAt.UniqueObjectData);
                }
                else if (recyclingData.FallbackRespawnLocationUniqueObjectData != null)
                {
                    uniqueObjectToSpawnAt = LanlaLin.UniqueObjectManager.Instance.GetObjectByUniqueObjectData(recyclingData.FallbackRespawnLocationUniqueObjectData);
                }
            }

            spawnedPrefab.transform.position = uniqueObjectToSpawnAt.transform.position;
            spawnedPrefab.transform.rotation = uniqueObjectToSpawnAt.transform.rotation;

            Rigidbody rigidbody = spawnedPrefab.GetComponent<Rigidbody>();
            if (rigidbody != null)
            {
                rigidbody.isKinematic = false;
            }

            // SetParent with true keeps the world pose just copied from the spawn point.
            if (respawnParentingMode == RespawnParentingMode.UseTransientRoot)
            {
                spawnedPrefab.transform.SetParent(uniqueObjectToSpawnAt.gameObject.GetTransientSceneRoot().transform, true);
            }
            else if (respawnParentingMode == RespawnParentingMode.BecomeSiblingOfSpawnLocation)
            {
                spawnedPrefab.transform.SetParent(uniqueObjectToSpawnAt.transform.parent);
            }

            // Attaching happens after parenting; a missing AttachableItem or AttachablePoint only
            // logs an error and leaves the item dropped at the point.
            if (locationToSpawnAt != null && locationToSpawnAt.SpawnType == RecycleSpawnLocation.LocationSpawnTypes.LookForAttachpoint)
            {
                AttachableItem attachableItem = spawnedPrefab.GetComponent<AttachableItem>();
                if (attachableItem != null)
                {
                    AttachablePoint attachablePoint = uniqueObjectToSpawnAt.gameObject.GetComponent<AttachablePoint>();
                    if (attachablePoint != null)
                    {
                        attachableItem.AttachTo(attachablePoint, -1, false, false);
                    }
                    else
                    {
                        Debug.LogError(spawnedPrefab.name + " was told to recycle on an Attachpoint, but none was found on " + locationToSpawnAt.UniqueObjectData, spawnedPrefab);
                    }
                }
                else
                {
                    Debug.LogError(spawnedPrefab.name + " was told to recycle on an Attachpoint, but it has no AttachableItem", spawnedPrefab);
                }
            }


            // If the spawn point's scene controller is not activated, the item is reparented under
            // the spawn point itself, replacing the parent chosen above; only sibling mode logs a
            // warning about it.
            var sceneController = uniqueObjectToSpawnAt.gameObject.GetSceneController();
            if (sceneController != null && sceneController.IsActivated == false)
            {
                spawnedPrefab.transform.SetParent(uniqueObjectToSpawnAt.transform);

                if (respawnParentingMode == RespawnParentingMode.BecomeSiblingOfSpawnLocation)
                {
                    Debug.LogWarning("Prefab spawned into an inactive scene, so its parent has changed.");
                }
            }
        }

        /// <summary>
        /// Spawns one item for the entry at the location from GetValidSpawnLocation. When the
        /// instantiated prefab carries a BasePrefabSpawner, the rest of the setup works on that
        /// spawner's LastSpawnedPrefabGO instead of the spawner object.
        /// </summary>
        private void RespawnOneItem(RecycleInfoStatusController info)
        {
            GameObject prefabToSpawn = info.GetNextPrefabToSpawn();
            RecycleSpawnLocation spawnLocation = GetValidSpawnLocation(info);
            UniqueObject uniqueObjectToSpawnAt = LanlaLin.UniqueObjectManager.Instance.GetObjectByUniqueObjectData(spawnLocation.UniqueObjectData);

            GameObject spawnedPrefab = GameObject.Instantiate(prefabToSpawn, uniqueObjectToSpawnAt.transform.position, uniqueObjectToSpawnAt.transform.rotation) as GameObject;
            var spawner = spawnedPrefab.GetComponent<BasePrefabSpawner>();
            if (spawner != null)
            {
                spawnedPrefab = spawner.LastSpawnedPrefabGO;
            }

            SetupRecycledItemBasedOnSpawnLocation(spawnedPrefab, spawnLocation, uniqueObjectToSpawnAt);

            // Reported to the handler so it can treat items placed into a scene whose controller
            // is not activated differently.
            bool isInactive = false;
            var sceneController = uniqueObjectToSpawnAt.gameObject.GetSceneController();
            if (sceneController != null && sceneController.IsActivated == false)
            {
                isInactive = true;
            }

            // Spawned objects with a WorldItem raise a creation event tagged as coming from the
            // recycler.
            WorldItem worldItem = spawnedPrefab.GetComponent<WorldItem>();
            if (worldItem != null)
            {
                WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, "CREATED_BY_RECYCLER");
            }

            recycleHandler.HandleItemWasSpawnedByRecycler(spawnedPrefab, isInactive);
        }
        #endregion
    }
}
