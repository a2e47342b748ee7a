/*
 * Tests for item recycling. An ItemRecyclingManager with a RecycleHandler watches items that enter
 * a cleanup zone or leave a safe zone. It destroys them after a delay with a particle effect and a
 * sound, spawns replacements at a unique-object spot, caps the items inside a limit zone, and
 * accepts overrides from a brain module. StartScene builds the shared scene: a shelf spot, a
 * fallback spot, an inactive cup prefab, a RecycleInfo and the scene data. It then wires the
 * manager while it is inactive and activates it. Tests add items, step time with EngineLoop, and
 * read the events list (world event name plus item name), the live cup count and the error log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J10_RecyclingTests : GameTest
    {
        readonly List<string> errors;
        /// <summary>
        /// Each world event is stored as its name followed by the item's name, so a filter such as
        /// Contains("Cup") keeps one item type in the order the events occurred.
        /// </summary>
        readonly List<string> events = new List<string>();
        /// <summary>
        /// Both assets are loaded per test instance, because xUnit creates a new instance for each
        /// test.
        /// </summary>
        readonly WorldItemData cupData = JobScene.Asset<WorldItemData>("Cup");
        readonly WorldItemData junkData = JobScene.Asset<WorldItemData>("Junk");
        /// <summary>
        /// These are null until StartScene assigns them.
        /// </summary>
        ItemRecyclingManager recycler;
        RecycleHandler handler;
        ParticleSystem poof;
        GameObject shelf;

        // Logged after the base constructor has cleared the previous test's objects.
        public J10_RecyclingTests()
        {
            errors = JobScene.Logs(LogType.Error, LogType.Exception);
        }

        /// <summary>
        /// The object is created inactive so that components added afterwards do not Awake until
        /// the caller has finished configuring them.
        /// </summary>
        static GameObject Inactive(string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.position = position;
            return go;
        }

        /// <summary>
        /// The object's unique data is written while it is still inactive, so it is already in
        /// place when the UniqueObject first wakes.
        /// </summary>
        static GameObject Located(string name, Vector3 position, UniqueObjectData data)
        {
            GameObject go = Inactive(name, position);
            JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", data);
            return go;
        }

        // A trigger box whose item zone reports only what the recycler tells it to.
        static CompoundItemCollectionZone Zone(string name, Vector3 position, float size)
        {
            GameObject go = Inactive(name, position);
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = Vector3.one * size;
            // The compound zone lists only this object's own ItemCollectionZone.
            go.AddComponent<FilteredRigidbodyEnterExitTriggerEvents>();
            go.AddComponent<ItemCollectionZone>();
            CompoundItemCollectionZone zone = go.AddComponent<CompoundItemCollectionZone>();
            JobScene.Set(zone, "itemsCollectionZones", new[] { go.GetComponent<ItemCollectionZone>() });
            go.SetActive(true);
            return zone;
        }

        static GameObject Item(WorldItemData data, Vector3 position, Transform prefabHolder = null)
        {
            GameObject go = Inactive(data.name, position);
            // A null prefabHolder leaves the item at the root. Under the inactive "Prefabs" holder
            // the item stays inactive in the hierarchy even after SetActive(true), so Count and
            // FindObjectsOfType never see the prefab.
            go.transform.SetParent(prefabHolder, true);
            Rigidbody body = go.AddComponent<Rigidbody>();
            // Without gravity, an item stays exactly where it was placed, inside or outside a
            // zone.
            body.useGravity = false;
            go.AddComponent<SphereCollider>().radius = 0.05f;
            JobScene.Set(go.AddComponent<WorldItem>(), "data", data);
            go.AddComponent<PickupableItem>();
            go.SetActive(true);
            return go;
        }

        // The scene's recycler: keep two cups, respawned on the shelf when it is clear; the limit zone keeps 15 items.
        void StartScene(ItemRecyclingManager.TrackingType tracking, CompoundItemCollectionZone cleanup, CompoundItemCollectionZone safe, int minimumCups = 2)
        {
            FirstScene.Create();
            // The handler's first and third arguments are items; only the first item's name is
            // recorded, and an empty string when it is null.
            WorldEventsManager.Instance.OnEventOccurred += (item, name, item2, amount) => events.Add(name + " " + (item != null ? item.name : ""));
            UniqueObjectData shelfData = JobScene.Asset<UniqueObjectData>("Shelf");
            shelf = Located("Shelf", new Vector3(0f, 1f, 5f), shelfData);
            shelf.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.4f);
            // The shelf's box and ClearAreaChecker back the DropAtPositionOnlyIfClear spawn: once
            // a cup sits on the shelf, it is no longer clear.
            shelf.AddComponent<ClearAreaChecker>();
            shelf.SetActive(true);
            Located("Fallback", new Vector3(0f, 0f, -5f), Resources.Load<UniqueObjectData>("Start/StartZone")).SetActive(true);
            GameObject holder = Inactive("Prefabs", Vector3.zero);
            GameObject cupPrefab = Item(cupData, Vector3.zero, holder.transform);

            RecycleInfo info = new RecycleInfo();
            info.WorldItemsToMonitor.Add(cupData);
            info.PrefabsToSpawnAsReplacement.Add(cupPrefab);
            // The shelf is the only spawn location; Ordered selection always tries it first.
            RecycleSpawnLocation spot = new RecycleSpawnLocation(shelfData, false);
            JobScene.Set(spot, "spawnType", RecycleSpawnLocation.LocationSpawnTypes.DropAtPositionOnlyIfClear);
            info.PossibleSpawnLocations.Add(spot);
            JobScene.Set(info, "minimumQuantityToMaintainInScene", minimumCups);
            JobScene.Set(info, "locationSelectionMode", RecycleInfo.RespawnLocationSelectionMode.Ordered);
            SceneRecyclingData data = JobScene.Asset<SceneRecyclingData>("GarageRecycling");
            data.EditorSetFallbackRespawnLocationUniqueObjectData(Resources.Load<UniqueObjectData>("Start/StartZone"));
            // The info is appended to the loaded GarageRecycling asset itself.
            data.RecycleInfos.Add(info);

            GameObject go = Located("GarageRecycler", Vector3.zero, JobScene.Asset<UniqueObjectData>("GarageRecycler"));
            recycler = go.AddComponent<ItemRecyclingManager>();
            handler = go.AddComponent<RecycleHandler>();
            poof = new GameObject("PoofFX").AddComponent<ParticleSystem>();
            JobScene.Set(handler, "pfxToPlayOnCleanup", poof);
            JobScene.Set(handler, "soundToPlayOnCleanup", AudioClip.Create("Poof", 44100, 1, 44100, false));
            JobScene.Set(recycler, "recyclingData", data);
            JobScene.Set(recycler, "recycleHandler", handler);
            // One handler serves as both the recycle handler and the item-limit handler, so both
            // cleanup and limit eviction play its effect and sound.
            JobScene.Set(recycler, "itemLimitHandler", handler);
            JobScene.Set(recycler, "itemTrackingType", tracking);
            JobScene.Set(recycler, "cleanupZone", cleanup);
            JobScene.Set(recycler, "safeZone", safe);
            // This limit zone is far from everything else at x = 50; items placed there count
            // toward the 15-item cap.
            JobScene.Set(recycler, "limitMaxItemsZone", Zone("Outside", new Vector3(50f, 0f, 0f), 10f));
            go.SetActive(true);
            // Two frames let the manager and its zones run Awake and Start before a test adds
            // items.
            EngineLoop.RunFrames(2);
        }

        static int Count(WorldItemData data)
        {
            // FindObjectsOfType returns only active objects, so the inactive prefab is not
            // counted.
            return UnityEngine.Object.FindObjectsOfType<WorldItem>().Count(item => item.Data == data);
        }

        [Fact]
        public void AnIdleCupOutOfBoundsIsDestroyedAndAReplacementAppearsOnTheShelf()
        {
            // The cleanup zone is a 4 m box at y = -10. One cup is placed inside it and one stays
            // safe at z = 2.
            StartScene(ItemRecyclingManager.TrackingType.TrackWhenEnteredCleanupZone, Zone("OutOfBounds", new Vector3(0f, -10f, 0f), 4f), null);
            Item(cupData, new Vector3(0f, 0f, 2f));
            GameObject lost = Item(cupData, new Vector3(0f, -10f, 0f));
            EngineLoop.RunSeconds(1.5f);
            // After 1.5 s the lost cup still exists, so the destroy delay is longer than that.
            Assert.True(lost);

            EngineLoop.RunSeconds(1.5f);

            Assert.False(lost);
            // Destruction is followed by the replacement's creation, because the minimum of 2 was
            // broken.
            Assert.Equal(new[] { "DESTROYED Cup", "CREATED_BY_RECYCLER Cup" }, events.Where(e => e.Contains("Cup")));
            Assert.True(poof.isPlaying);
            // The effect plays where the cup was destroyed.
            Assert.Equal(new Vector3(0f, -10f, 0f), poof.transform.position);
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<AudioSource>(), source => source.clip != null && source.clip.name == "Poof");
            // The count is two: the safe cup plus the replacement, which must land on the shelf
            // and fall with physics rather than being kinematic.
            Assert.Equal(2, Count(cupData));
            WorldItem replacement = UnityEngine.Object.FindObjectsOfType<WorldItem>().Single(item => item.Data == cupData && item.transform.position == shelf.transform.position);
            Assert.False(replacement.GetComponent<Rigidbody>().isKinematic);
            Assert.Empty(errors);
        }
    
        static BrainEffectInstance Effect()
        {
            return new BrainEffectInstance(new BrainEffect(), null);
        }

        [Fact]
        public void BrainOverridesRestockOnAClearShelfOrTheFallbackAndAnUnlistedItemIsLogged()
        {
            StartScene(ItemRecyclingManager.TrackingType.TrackWhenEnteredCleanupZone, null, null);
            BrainControlledModule_RecyclingSystem brain = new GameObject("Brain").AddComponent<BrainControlledModule_RecyclingSystem>();
            JobScene.Set(brain, "recyclerManager", recycler);
            int completed = 0;
            brain.OnComplete += (module, effect) => completed++;

            // With no cups in the scene and a minimum of 2, the first cup fills the shelf. The
            // shelf is then not clear, so the second goes to the fallback at (0, 0, -5).
            brain.OverrideMinimumNumberForEntry(Effect(), cupData, 2, true);
            EngineLoop.RunFrames(2);
            Assert.Equal(2, Count(cupData));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<WorldItem>(), item => item.transform.position == shelf.transform.position);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<WorldItem>(), item => item.transform.position == new Vector3(0f, 0f, -5f));

            brain.StopTrackingEntryContainingWorldItem(Effect(), cupData);
            UnityEngine.Object.Destroy(UnityEngine.Object.FindObjectsOfType<WorldItem>().First(item => item.Data == cupData).gameObject);
            EngineLoop.RunFrames(3);
            // Once tracking has stopped, destroying a cup brings no replacement within three
            // frames.
            Assert.Equal(1, Count(cupData));
            // Restarting tracking restores the minimum, so one cup is spawned back.
            brain.StartTrackingEntryContainingWorldItem(Effect(), cupData, true);
            EngineLoop.RunFrames(2);
            Assert.Equal(2, Count(cupData));

            brain.StopTrackingEntryContainingWorldItem(Effect(), junkData);
            // Junk has no RecycleInfo, so the lookup logs exactly this error. It still counts as a
            // completion.
            Assert.Equal(new[] { "RecycleInfo lookup does not contain any entry for Junk" }, errors);
            Assert.Equal(4, completed);
        }

        [Fact]
        public void AnItemOutsideEverySafeZoneIsCleanedUpUnlessItComesBackInTime()
        {
            CompoundItemCollectionZone house = Zone("House", Vector3.zero, 6f);
            // This variant tracks items that leave the house zone, a 6 m box at the origin. A
            // minimum of 0 means nothing is respawned.
            StartScene(ItemRecyclingManager.TrackingType.TrackWhenLeftSafeZone, null, house, 0);
            GameObject cup = Item(cupData, new Vector3(0f, 1f, 0f));
            EngineLoop.RunFrames(3);

            cup.transform.position = new Vector3(0f, 1f, 10f);
            EngineLoop.RunSeconds(1f);
            // Returning within 1 s cancels the pending cleanup; 3 s more without cleanup shows
            // that the timer was reset, not merely paused.
            cup.transform.position = new Vector3(0f, 1f, 0f);
            EngineLoop.RunSeconds(3f);
            Assert.True(cup);

            cup.transform.position = new Vector3(0f, 1f, 10f);
            EngineLoop.RunSeconds(3f);
            Assert.False(cup);
            // Only the destruction is reported; no CREATED event follows, because the minimum is
            // 0.
            Assert.Equal(new[] { "DESTROYED Cup" }, events.Where(e => e.Contains("Cup")));
            Assert.Empty(errors);
        }

        [Fact]
        public void ARemoteSceneVolumeCountsAsACleanupZone()
        {
            StartScene(ItemRecyclingManager.TrackingType.TrackWhenEnteredCleanupZone, null, null, 0);
            GameObject go = Inactive("BathroomDrain", new Vector3(30f, 0f, 0f));
            RemoteSceneRecyclingVolume volume = go.AddComponent<RemoteSceneRecyclingVolume>();
            JobScene.Set(volume, "triggerVolume", Zone("Drain", new Vector3(30f, 0f, 0f), 2f));
            // The volume finds its manager through the unique data of the recycler's object, not
            // by a direct reference.
            JobScene.Set(volume, "uniqueObjectOfDesiredRecyclingManager", recycler.GetComponent<UniqueObject>().UniqueObjectData);
            go.SetActive(true);

            GameObject cup = Item(cupData, new Vector3(30f, 0f, 0f));
            EngineLoop.RunSeconds(3f);

            Assert.False(cup);
            Assert.Contains("DESTROYED Cup", events);
        }

        [Fact]
        public void MoreThanFifteenItemsOutsideEvictTheFirstOne()
        {
            StartScene(ItemRecyclingManager.TrackingType.TrackWhenEnteredCleanupZone, null, null);
            List<GameObject> junk = new List<GameObject>();
            for (int i = 0; i < 16; i++)
            {
                // Sixteen junk items are placed in the limit zone 0.1 m apart, with two frames
                // between them so they enter in a known order.
                junk.Add(Item(junkData, new Vector3(50f, 0f, i * 0.1f)));
                EngineLoop.RunFrames(2);
            }
            EngineLoop.RunFrames(1);

            // The sixteenth item pushes the count past 15, and the earliest item is evicted.
            Assert.False(junk[0]);
            // Count(item => item) uses the Unity bool conversion, so it counts only live objects.
            Assert.Equal(15, junk.Count(item => item));
            Assert.Equal(new[] { "DESTROYED Junk" }, events.Where(e => e.Contains("Junk")));
        }
    }
}
