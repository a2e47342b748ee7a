/*
 * Tests spawners, restocking shelves, holsters, variant initializers, unique-object registration
 * and object pools by driving the player rig's right hand through a simulated engine loop. Each
 * test builds its prefabs and components in code, wiring private fields through Set and reading
 * private state back through Get. A grab is simulated by flipping the debug controller's
 * isGrabbing flag between frame runs. The hand is moved in equal per-frame steps so held items are
 * dragged through each position. Unity log messages are recorded so tests can assert on warnings
 * and errors.
 */
using System;
using System.Collections.Generic;
using LanlaLin;
using UnityEngine;
using Xunit;
using static Game.Tests.JobScene;

namespace Game.Tests
{
    public class J17_SpawningTests : GameTest, IDisposable
    {
        /// <summary>
        /// Each entry is the log type and text, e.g. "Warning: ...", matched by prefix in the
        /// tests.
        /// </summary>
        readonly List<string> log = new List<string>();
        MasterHMDAndInputController rig;

        public J17_SpawningTests()
        {
            // The rig is built first so RightHand has a position before shelves, holsters and
            // spawners are placed at it.
            rig = FirstScene.Create();
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            log.Add(type + ": " + condition);
        }

        Vector3 RightHand
        {
            get { return rig.Hands[1].transform.position; }
        }

        /// <summary>
        /// Flips the debug controller's grab flag between frame runs; three frames before and two
        /// after let the hand settle and react before the caller asserts.
        /// </summary>
        void SetGrab(int hand, bool grabbing)
        {
            EngineLoop.RunFrames(3);
            rig.Hands[hand].GetDebugTrackedController().isGrabbing = grabbing;
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Splits the move into equal steps, e.g. 0.9 to the right over 5 frames moves 0.18 each
        /// frame, so a held item follows the hand gradually.
        /// </summary>
        void MoveRightHand(Vector3 by, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                rig.Hands[1].transform.position += by / frames;
                EngineLoop.RunFrames(1);
            }
        }

        // A grabbable item prefab, optionally of a kind.
        static GameObject ItemPrefab(string name, WorldItemData data = null)
        {
            GameObject prefab = Prefab(name);
            // A 0.15 box with a kinematic body keeps the item where it spawned until it is
            // grabbed.
            prefab.AddComponent<BoxCollider>().size = Vector3.one * 0.15f;
            prefab.AddComponent<Rigidbody>().isKinematic = true;
            prefab.AddComponent<PickupableItem>();
            if (data != null)
            {
                // The variant test later reads these data names back through WorldItem.Data.
                Item(prefab, data);
            }
            return prefab;
        }

        static GameObjectPrefabSpawner Spawner(GameObject parent, GameObject prefab)
        {
            GameObjectPrefabSpawner spawner = Child<GameObjectPrefabSpawner>(parent, "Spawner");
            Set(spawner, "prefab", prefab);
            // Turned off so the component that owns the spawner decides when to spawn.
            Set(spawner, "spawnOnAwake", false);
            return spawner;
        }

        // A vending shelf at the right hand, facing forward, stocking three juices.
        AutoStockingItemRespawner Shelf(bool restockOnRelease)
        {
            GameObject shelf = Inactive("Shelf");
            shelf.transform.position = RightHand;
            AutoStockingItemRespawner stock = shelf.AddComponent<AutoStockingItemRespawner>();
            Set(stock, "spawner", Spawner(shelf, ItemPrefab("Juice")));
            Set(stock, "restockOnObjectRelease", restockOnRelease);
            shelf.SetActive(true);
            EngineLoop.RunFrames(1);
            return stock;
        }

        List<PickupableItem> Queue(AutoStockingItemRespawner stock)
        {
            // Returns the shelf's own list, so tests see its later reordering without calling this
            // again.
            return (List<PickupableItem>)Get(stock, "pickupableItems");
        }

        [Fact]
        public void TakingTheFrontJuiceMovesTheQueueForwardAndRestocksTheBack()
        {
            Vector3 front = RightHand;
            AutoStockingItemRespawner stock = Shelf(false);
            List<PickupableItem> queue = Queue(stock);
            PickupableItem first = queue[0], second = queue[1];
            // Three juices start at the hand and at 0.5 and 1 unit behind; only the front one is
            // enabled, and the rest are kinematic.
            Assert.Equal(new[] { front, front + Vector3.back * 0.5f, front + Vector3.back }, queue.ConvertAll(p => p.transform.position));
            Assert.True(first.enabled && !second.enabled && second.Rigidbody.isKinematic);

            SetGrab(1, true);
            Assert.True(first.IsCurrInHand);
            // A move of 0.9 to the right is not far enough, and after waiting the front is
            // unchanged.
            MoveRightHand(Vector3.right * 0.9f, 5);
            EngineLoop.RunSeconds(0.6f);
            Assert.Same(first, queue[0]);
            // A further 0.2, making 1.1 in total, takes the juice away: the queue shifts forward
            // and a new juice fills the back at 1 unit behind.
            MoveRightHand(Vector3.right * 0.2f, 2);
            EngineLoop.RunSeconds(0.6f);

            Assert.Equal(3, queue.Count);
            Assert.Same(second, queue[0]);
            Assert.True(second.enabled && !queue[1].enabled);
            Assert.Equal(front, second.transform.position);
            Assert.Equal(front + Vector3.back, queue[2].transform.position);
            Assert.True(first.IsCurrInHand);
        }

        [Fact]
        public void ReleaseModeWaitsForTheJuiceToLeaveTheHandAndTheNextCannotBeTakenWhileTheQueueMoves()
        {
            Vector3 front = RightHand;
            AutoStockingItemRespawner stock = Shelf(true);
            List<PickupableItem> queue = Queue(stock);
            PickupableItem first = queue[0], second = queue[1];
            SetGrab(1, true);
            // In release mode, even 2 units away does not shift the queue while the juice is still
            // held.
            MoveRightHand(Vector3.right * 2f, 5);
            EngineLoop.RunSeconds(1f);
            Assert.Same(first, queue[0]);

            // Released directly rather than through SetGrab, so the hand returns to the front
            // before the queue finishes moving.
            rig.Hands[1].GetDebugTrackedController().isGrabbing = false;
            EngineLoop.RunFrames(2);
            rig.Hands[1].transform.position = front;
            // A grab attempt while the queue moves fails without any warning; once the second
            // juice is enabled, a fresh grab takes it.
            SetGrab(1, true);
            Assert.False(second.IsCurrInHand);
            EngineLoop.RunSeconds(0.6f);
            Assert.True(second.enabled);
            Assert.DoesNotContain(log, l => l.StartsWith("Warning"));
            SetGrab(1, false);
            SetGrab(1, true);
            Assert.True(second.IsCurrInHand);
        }

        [Fact]
        public void HolsteredItemSnapsBackWhenReturnedAndIsReplacedWhenDestroyed()
        {
            WorldItemData pistolData = Asset<WorldItemData>("Pistol");
            GameObject holsterGo = Inactive("Holster");
            holsterGo.transform.position = RightHand;
            BoxCollider trigger = holsterGo.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = Vector3.one * 0.3f;
            GameObjectPrefabSpawner spawner = Spawner(holsterGo, ItemPrefab("Pistol", pistolData));
            GameObject highlight = Inactive("Highlight", holsterGo.transform);
            Holster holster = holsterGo.AddComponent<Holster>();
            Set(holster, "spawner", spawner);
            Set(holster, "highlightObject", highlight);
            Set(holster, "holsteredItemsItemData", pistolData);
            holsterGo.SetActive(true);
            GameObject pistol = spawner.LastSpawnedPrefabGO;
            Assert.True(pistol.GetComponent<Rigidbody>().isKinematic);

            SetGrab(1, true);
            // Grabbing the holstered pistol switches the highlight on.
            Assert.True(highlight.activeSelf);
            // Moving out 1 unit and back 1 unit returns the pistol into the holster trigger. The
            // holster then takes it from the hand, snaps it to its position, makes it kinematic
            // again and hides the highlight.
            MoveRightHand(Vector3.right, 4);
            MoveRightHand(Vector3.left, 4);
            EngineLoop.RunFrames(3);

            Assert.False(pistol.GetComponent<PickupableItem>().IsCurrInHand);
            Assert.False(rig.Hands[1].InteractionHandController.IsGrabbableCurrInHand);
            Assert.Equal(holsterGo.transform.position, pistol.transform.position);
            Assert.True(pistol.GetComponent<Rigidbody>().isKinematic);
            Assert.False(highlight.activeSelf);

            // Destroying the holstered item makes the spawner produce a replacement within two
            // frames and log the message checked below.
            UnityEngine.Object.Destroy(pistol);
            EngineLoop.RunFrames(2);
            Assert.True(spawner.LastSpawnedPrefabGO && spawner.LastSpawnedPrefabGO != pistol);
            Assert.Contains("Log: Holster Item Was Destroyed - Creatign A New One", log);
            Assert.DoesNotContain(log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
        }

        [Fact]
        public void VariantInitersGiveTheSpawnedBottleOrCanItsLookBreakPrefabDataAndFluid()
        {
            Material amber = Mat(), tin = Mat();
            GameObject shards = Prefab("Shards");
            WorldItemData ale = Asset<WorldItemData>("Ale"), wine = Asset<WorldItemData>("Wine"), beer = Asset<WorldItemData>("BeerFluid");
            GameObject bottle = ItemPrefab("Bottle", Asset<WorldItemData>("Bottle"));
            WineBottleController wineBottle = bottle.AddComponent<WineBottleController>();
            ParticleSystem pour = Child<ParticleSystem>(bottle, "Pour");
            GravityDispensingItem tap = bottle.AddComponent<GravityDispensingItem>();
            Set(tap, "particleEffect", pour);
            WineQuipController quip = bottle.AddComponent<WineQuipController>();
            Set(quip, "pickupableItem", bottle.GetComponent<PickupableItem>());
            Set(quip, "wineWorldItemData", wine);
            Set(wineBottle, "renderers", new Renderer[] { Child<MeshRenderer>(bottle, "Glass") });
            Set(wineBottle, "shatterOnCollisions", new[] { bottle.AddComponent<ShatterOnCollision>() });
            Set(wineBottle, "worldItem", bottle.GetComponent<WorldItem>());
            Set(wineBottle, "fluidPFX", pour);
            Set(wineBottle, "gravityDispensingItem", tap);
            Set(wineBottle, "wineQuipController", quip);
            GameObject can = ItemPrefab("Can", Asset<WorldItemData>("Can"));
            BeerCanController canController = can.AddComponent<BeerCanController>();
            Set(canController, "renderers", new Renderer[] { Child<MeshRenderer>(can, "Tin") });
            Set(canController, "myWorldItem", can.GetComponent<WorldItem>());

            GameObject spawners = Inactive("Spawners");
            spawners.transform.position = RightHand;
            WineIniter wineIniter = Child<WineIniter>(spawners, "WineSpawner");
            Set(wineIniter, "prefab", wineBottle);
            Set(wineIniter, "mainMaterial", amber);
            Set(wineIniter, "shatterPrefab", shards);
            Set(wineIniter, "worldItemDataOverride", ale);
            Set(wineIniter, "fluidPFXColor", Color.red);
            Set(wineIniter, "fluidWorldItemDataOverride", beer);
            Set(wineIniter, "isQuipWine", true);
            BeerCanPrefabIniter canIniter = Child<BeerCanPrefabIniter>(spawners, "CanSpawner");
            // The can spawner sits 3 units to the right, so the grab at the hand reaches only the
            // bottle.
            canIniter.transform.localPosition = Vector3.right * 3f;
            Set(canIniter, "prefab", canController);
            Set(canIniter, "mainMaterial", tin);
            // Collects events raised from here on, so the last assertion sees only those caused by
            // the spawn and grab.
            List<string> events = Events();
            spawners.SetActive(true);

            // The copy takes the initializer's name, material, shatter prefab, item data, particle
            // colour and fluid, all checked below.
            WineBottleController spawned = (WineBottleController)wineIniter.GetComponent<MonoBehaviourPrefabSpawner>().LastSpawnedPrefab;
            Assert.Equal("Bottle", spawned.name);
            Assert.Same(amber, spawned.GetComponentInChildren<MeshRenderer>().sharedMaterial);
            Assert.Same(shards, spawned.GetComponent<ShatterOnCollision>().breakPrefab);
            Assert.Same(ale, spawned.GetComponent<WorldItem>().Data);
            Assert.Equal(Color.red, spawned.GetComponentInChildren<ParticleSystem>().startColor);
            Assert.Same(beer, spawned.GetComponent<GravityDispensingItem>().FluidToDispense);
            BeerCanController spawnedCan = (BeerCanController)canIniter.GetComponent<MonoBehaviourPrefabSpawner>().LastSpawnedPrefab;
            Assert.Same(tin, spawnedCan.GetComponentInChildren<MeshRenderer>().sharedMaterial);
            Assert.Equal("Can", spawnedCan.GetComponent<WorldItem>().Data.name);
            // The source prefab still carries its own data, so the overrides apply only to the
            // spawned copy.
            Assert.Equal("Bottle", bottle.GetComponent<WorldItem>().Data.name);

            SetGrab(1, true);
            // Grabbing the quip wine raises exactly one "Wine ACTIVATED" event.
            Assert.Equal(new[] { "Wine ACTIVATED" }, events);
        }

        [Fact]
        public void UniqueObjectOnASpawnerRegistersTheSpawnedCopyAndLeavesTheRegistryWithIt()
        {
            UniqueObjectData morty = Asset<UniqueObjectData>("Morty"), lampData = Asset<UniqueObjectData>("Lamp"), spareData = Asset<UniqueObjectData>("SpareLamp");
            GameObject spawnerGo = Inactive("MortySpawner");
            GameObjectPrefabSpawner spawner = spawnerGo.AddComponent<GameObjectPrefabSpawner>();
            Set(spawner, "prefab", Prefab("Morty"));
            // The UniqueObject on the spawner passes its data to the spawned copy, so the registry
            // returns the spawned Morty rather than the spawner.
            Set(spawnerGo.AddComponent<UniqueObject>(), "uniqueObjectData", morty);
            spawnerGo.SetActive(true);
            GameObject lamp = Inactive("Lamp");
            UniqueObject lampUnique = lamp.AddComponent<UniqueObject>();
            Set(lampUnique, "uniqueObjectData", lampData);
            lamp.SetActive(true);
            UniqueObjectManager registry = UniqueObjectManager.Instance;

            Assert.Same(spawner.LastSpawnedPrefabGO, registry.GetObjectByUniqueObjectData(morty).gameObject);
            Assert.Same(lampUnique, registry.GetObjectByUniqueObjectData(lampData));
            // Changing the data moves the registration: the old key returns null and the new key
            // resolves to the lamp.
            lampUnique.ManualChangeUniqueObjectData(spareData);
            Assert.Null(registry.GetObjectByUniqueObjectData(lampData));
            Assert.Same(lamp, registry.GetComponentByUniqueObjectData<Transform>(spareData).gameObject);

            // Destroying the spawner keeps Morty registered; only destroying the spawned copy
            // removes the entry.
            UnityEngine.Object.Destroy(spawnerGo);
            EngineLoop.RunFrames(1);
            Assert.True(registry.UniqueObjectExists(morty));
            UnityEngine.Object.Destroy(spawner.LastSpawnedPrefabGO);
            EngineLoop.RunFrames(1);
            Assert.False(registry.UniqueObjectExists(morty));
        }

        [Fact]
        public void PoolsHandOutFreeCopiesAndMakeMoreWhenEmpty()
        {
            GameObject coin = new GameObject("Coin");
            GameObject simple = Inactive("CoinPool");
            SimplePool pool = simple.AddComponent<SimplePool>();
            Set(pool, "prefab", coin);
            Set(pool, "poolContainer", simple.transform);
            Set(pool, "capacity", 2);
            simple.SetActive(true);
            // Capacity 2 puts two copies under the container, and the source coin stays active.
            Assert.Equal(2, simple.transform.childCount);
            Assert.True(coin.activeSelf);

            // Fetch does not mark a copy as taken, so it returns the same inactive copy until the
            // caller activates it.
            GameObject a = pool.Fetch();
            Assert.Same(a, pool.Fetch());
            a.SetActive(true);
            pool.Fetch().SetActive(true);
            // With both copies active, Fetch instantiates a third, inactive one, adds it to the
            // pool and logs the warning below.
            GameObject extra = pool.Fetch();
            Assert.Equal(3, pool.pool.Count);
            Assert.False(extra.activeSelf);
            Assert.Contains("Warning: SimplePool instantiated an object because there were none to fetch - if you see this message frequently the pool needs to be fixed", log);

            GameObject extended = Inactive("BulletPool");
            ObjectPoolExtended bullets = extended.AddComponent<ObjectPoolExtended>();
            Set(bullets, "pooledObject", Prefab("Bullet"));
            Set(bullets, "poolSize", 1);
            // The pool activates each object it hands out, so a second request with poolSize 1
            // gets a different object, and ReleaseObject deactivates the bullet so it can be
            // handed out again.
            Set(bullets, "setActiveOnPooling", true);
            Set(bullets, "poolContainer", extended.transform);
            extended.SetActive(true);
            GameObject bullet = bullets.GetPooledObject();
            Assert.True(bullet.activeSelf);
            Assert.NotSame(bullet, bullets.GetPooledObject());
            bullets.ReleaseObject(bullet);
            Assert.False(bullet.activeSelf);
            Assert.Same(bullet, bullets.GetPooledObject());
        }
    }
}
