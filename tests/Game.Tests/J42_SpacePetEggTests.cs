/*
 * Builds a small scene around the space pet egg and follows it from the holder to hatching. The
 * constructor creates the main recycler before the first scene. Each builder assembles an inactive
 * object, wires its private fields through SetAll and only then activates it. BuildHolder's egg
 * point populates with the spawner from EggSpawnerPrefab, and BuildWarmer places the plate the egg
 * is carried to. Tests move things with a PlayerHand, advance time with EngineLoop, call the egg's
 * brain effects through Run, and read game events from events and logged errors and exceptions
 * from errors.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;
using static Game.Tests.JobScene;
using static Game.Tests.Parts;

namespace Game.Tests
{
    // J42: the egg holder with its globe pull-tab, the egg, its warming zone under the dispenser, and hatching.
    public class J42_SpacePetEggTests : GameTest
    {
        /// <summary>
        /// Simulated player hand in the first scene; every grab, carry and release in these tests
        /// goes through it.
        /// </summary>
        readonly PlayerHand hand;
        /// <summary>
        /// Event strings raised during a test, in order; assertions read the whole list, its last
        /// entry or whether it is empty.
        /// </summary>
        readonly List<string> events;
        readonly List<string> errors;
        /// <summary>
        /// One asset shared by the recycler's monitor list, the warming zone and the egg's initer,
        /// so the recycler's lookup is keyed by the same object the egg reports.
        /// </summary>
        readonly WorldItemData eggData = Asset<WorldItemData>("SpacePetEgg");
        EggHolderController holder;
        AttachablePoint holderPoint;
        GrabbableItem globe;
        GravityDispensingItem tap;
        ItemRecyclingManager recycler;

        public J42_SpacePetEggTests()
        {
            // The garage's recycler is the game's main one, so it is there before the first scene's.
            BuildRecycler();
            hand = new PlayerHand(FirstScene.Create());
            events = Events();
            errors = Logs(LogType.Error, LogType.Exception);
        }

        static Animation Animated(GameObject go, AnimationClip clip)
        {
            Animation animation = go.AddComponent<Animation>();
            animation.AddClip(clip, clip.name);
            return animation;
        }

        // The egg as the scene's SpacePetEggPrefabIniter spawns it: its shell breaks into pieces and a pet comes out.
        GameObject EggSpawnerPrefab()
        {
            GameObject egg = Prefab("SpacePetEgg");
            // With gravity off, the egg stays where the hand or a point puts it instead of falling
            // between steps.
            egg.AddComponent<Rigidbody>().useGravity = false;
            egg.AddComponent<SphereCollider>().radius = 0.05f;
            PickupableItem pickupable = egg.AddComponent<PickupableItem>();
            egg.AddComponent<WorldItem>();
            GameObject pet = Prefab("BabySpacePet");
            GameObject shell = Prefab("ShellPiece");
            shell.AddComponent<Rigidbody>().useGravity = false;
            // The shell spawner sits 0.03 m along +x from the egg, and the first test expects the
            // shell piece to fly off in exactly that direction.
            GameObjectPrefabSpawner petSpawner = Part(egg, "PetSpawner", Vector3.zero).AddComponent<GameObjectPrefabSpawner>();
            GameObjectPrefabSpawner shellSpawner = Part(egg, "ShellSpawner", new Vector3(0.03f, 0f, 0f)).AddComponent<GameObjectPrefabSpawner>();
            foreach (GameObjectPrefabSpawner part in new[] { petSpawner, shellSpawner })
            {
                // With spawning on awake turned off, neither the pet nor the shell appears when
                // the egg is created; both come only from hatching.
                Set(part, "spawnOnAwake", false);
            }
            Set(petSpawner, "prefab", pet);
            Set(shellSpawner, "prefab", shell);
            SpacePetEggController controller = egg.AddComponent<SpacePetEggController>();
            // The egg gets its own AttachableItem, so points can hold it, and a HurtTarget, which
            // the heat test hits.
            SetAll(controller, "petSpawner", petSpawner, "brokenShellSpawners", new[] { shellSpawner }, "shellRoot", Part(egg, "Shell", Vector3.zero).transform,
                "hatchSound", Clip("Crack", 0.5f), "pickupable", pickupable, "attachable", egg.AddComponent<AttachableItem>(), "hurtTarget", egg.AddComponent<HurtTarget>());

            // The returned object is the spawner, not the egg. Tests that instantiate it
            // themselves take the egg from MonoBehaviourPrefabSpawner.LastSpawnedPrefab.
            GameObject spawner = Prefab("SpacePetEggSpawner");
            SpacePetEggPrefabIniter initer = spawner.AddComponent<SpacePetEggPrefabIniter>();
            SetAll(initer, "prefab", controller, "worldItemData", eggData);
            return spawner;
        }

        // The holder: a globe on a goo tube 0.275 m long, pulled out to release the egg held in its point.
        void BuildHolder()
        {
            GameObject go = Inactive("EggHolder");
            go.transform.position = new Vector3(0f, 1f, 1f);
            GameObject root = Part(go, "GlobeRoot", Vector3.zero);
            GameObject globeObject = Part(root, "Globe", Vector3.zero);
            Rigidbody globeBody = globeObject.AddComponent<Rigidbody>();
            // The globe body is kinematic, so it goes only where the hand or the holder moves it;
            // after release the first test expects it back at the holder's origin.
            globeBody.isKinematic = true;
            globeObject.AddComponent<SphereCollider>().radius = 0.04f;
            globe = globeObject.AddComponent<GrabbableItem>();
            GameObject point = Part(go, "EggPoint", new Vector3(0f, -0.3f, 0f));
            point.AddComponent<SphereCollider>().isTrigger = true;
            holderPoint = point.AddComponent<AttachablePoint>();
            holderPoint.prefabsToPopulateWith = new[] { EggSpawnerPrefab() };
            AnimationClip scrub = Anim("GlobeScrub", 1f), release = Anim("EggRelease", 1f);

            holder = go.AddComponent<EggHolderController>();
            // GlobeEnd lies 0.275 m back along -z, the end of a full pull. PullGlobe(0.28) passes
            // it and PullGlobe(0.2) stops short, which is the difference the second test checks.
            SetAll(holder, "globeGrabbable", globe, "globeGrabbableRigidbody", globeBody, "globeRoot", root.transform,
                "globeAnimation", Animated(root, scrub), "globeScrubClip", scrub, "globeEndPosition", Part(go, "GlobeEnd", new Vector3(0f, 0f, -0.275f)).transform,
                "eggHolderAnimation", Animated(point, release), "eggReleaseClip", release, "eggAttachablePoint", holderPoint,
                "audioSourceHelper", go.AddComponent<AudioSourceHelper>(), "gooMovementClip", Clip("Goo", 1f), "audioManipulationCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            go.SetActive(true);
        }

        // The warming plate 2 m to the side, under a tap that pours warm goo; the plate is live only while it pours.
        void BuildWarmer()
        {
            GameObject go = Inactive("Warmer");
            go.transform.position = new Vector3(2f, 1f, 0f);
            GameObject zone = Part(go, "WarmingZone", Vector3.zero);
            zone.AddComponent<BoxCollider>().isTrigger = true;
            SpacePetEggWarmingZone warming = zone.AddComponent<SpacePetEggWarmingZone>();
            // At 10 degrees per second, one second on the live plate gives about 10 degrees
            // (asserted between 9 and 11), and half a second gives about 5 (asserted between 4 and
            // 8).
            SetAll(warming, "triggerEvents", zone.AddComponent<RigidbodyEnterExitTriggerEvents>(), "eggData", eggData, "degreesPerSecond", 10f);
            GameObject tapObject = Part(go, "Tap", new Vector3(0f, 1f, 0f));
            tap = tapObject.AddComponent<GravityDispensingItem>();
            SetAll(tap, "fluidToDispense", Asset<WorldItemData>("WarmGoo"), "particleEffect", tapObject.AddComponent<ParticleSystem>(), "pourAngle", 0f);
            // The tap starts off and the tests switch it on; while it is off, the plate leaves the
            // egg's temperature at 0.
            tap.enabled = false;
            EnableEggWarmingZoneFluidDispenser dispenser = go.AddComponent<EnableEggWarmingZoneFluidDispenser>();
            SetAll(dispenser, "eggWarmingZoneGameObject", zone, "fluidDispensingItem", tap);
            go.SetActive(true);
        }

        // The garage's recycler, which tracks the egg.
        void BuildRecycler()
        {
            RecycleInfo info = new RecycleInfo();
            info.WorldItemsToMonitor.Add(eggData);
            SceneRecyclingData data = Asset<SceneRecyclingData>("GarageRecycling");
            data.EditorSetFallbackRespawnLocationUniqueObjectData(Resources.Load<UniqueObjectData>("Start/StartZone"));
            data.RecycleInfos.Add(info);
            GameObject go = Inactive("GarageRecycler");
            recycler = go.AddComponent<ItemRecyclingManager>();
            SetAll(recycler, "isMainRecyclerManager", true, "recyclingData", data);
            go.SetActive(true);
        }

        /// <summary>
        /// Finds the egg's brain module and runs the named effect at once. The last test gets true
        /// from Hatch even when no hatch follows, so true does not mean the egg hatched.
        /// </summary>
        static bool Run(SpacePetEggController egg, string function, params object[] args)
        {
            return RunEffectNow(egg.GetComponent<BrainControlledModule_SpacePetEgg>(), function, args);
        }

        /// <summary>
        /// Grabs the globe, drags it back along -z by the given distance, lets go, and runs half a
        /// second so the globe and the release can settle.
        /// </summary>
        void PullGlobe(float distance)
        {
            hand.Grab(globe.transform.position);
            hand.MoveTo(globe.transform.position + new Vector3(0f, 0f, -distance));
            hand.Release();
            EngineLoop.RunSeconds(0.5f);
        }

        [Fact]
        public void PullingTheGlobeReleasesTheEggWhichWarmsUnderTheTapAndHatchesAPet()
        {
            BuildHolder();
            BuildWarmer();
            EngineLoop.RunFrames(2);
            SpacePetEggController egg = holderPoint.AttachedItems[0].GetComponent<SpacePetEggController>();
            Assert.Same(holderPoint, egg.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            // Carrying the egg before the pull leaves it attached, so the holder keeps it locked
            // until the globe is pulled.
            hand.Carry(egg.transform.position, new Vector3(2f, 1f, 0f));
            Assert.Same(holderPoint, egg.GetComponent<AttachableItem>().CurrentlyAttachedTo);

            // The player pulls the globe out to the end of its tube; the hand lets go and the globe springs back.
            PullGlobe(0.28f);
            Assert.False(globe.IsCurrInHand);
            Assert.Equal(holder.transform.position, globe.transform.position);

            // Takes the egg to the warming plate, where the tap is turned on.
            hand.Carry(egg.transform.position, new Vector3(2f, 1f, 0f));
            // After a full pull the egg comes away attached to nothing, and moving it has raised
            // no event.
            Assert.Null(egg.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.Empty(events);
            tap.enabled = true;
            EngineLoop.RunSeconds(1f);
            Assert.InRange(egg.temperature, 9f, 11f);
            Assert.Equal("SpacePetEgg HEATED_TO_DEGREES", events[events.Count - 1]);

            // Permission comes first; without ToggleHatching(true), Hatch does nothing, as the
            // last test shows.
            Assert.True(Run(egg, "ToggleHatching", true));
            Assert.True(Run(egg, "Hatch"));
            // After 3.2 seconds the egg is destroyed, which Unity's bool conversion reads as
            // false, and a pet and a shell piece exist.
            EngineLoop.RunSeconds(3.2f);
            Assert.False(egg);
            Assert.NotNull(GameObject.Find("BabySpacePet"));
            GameObject shell = GameObject.Find("ShellPiece");
            Assert.Equal(Vector3.right, shell.GetComponent<Rigidbody>().velocity.normalized);
            // Reads the recycler's private lookup by reflection; the egg's status entry is
            // disabled once it has hatched.
            Assert.False(((Dictionary<WorldItemData, RecycleInfoStatusController>)Get(recycler, "recycleInfoLookup"))[eggData].Enabled);
            Assert.Empty(errors);
        }

        [Fact]
        public void OnlyAFullPullReleasesTheEggAndItsOwnPointTakesItBackQuietly()
        {
            BuildHolder();
            EngineLoop.RunFrames(2);
            AttachableItem egg = holderPoint.AttachedItems[0];
            // A 0.2 m pull falls short of the 0.275 m tube, so the egg's PickupableItem stays
            // disabled; only the 0.28 m pull enables it.
            PullGlobe(0.2f);
            Assert.False(egg.GetComponent<PickupableItem>().enabled);
            PullGlobe(0.28f);
            Assert.True(egg.GetComponent<PickupableItem>().enabled);

            // Carried off and brought back, the egg reattaches to its own point, which stays
            // enabled.
            hand.Carry(egg.transform.position, new Vector3(1f, 1f, 0f));
            hand.Carry(egg.transform.position, holderPoint.transform.position);
            Assert.Same(holderPoint, egg.CurrentlyAttachedTo);
            Assert.True(holderPoint.enabled);

            GameObject incubator = Inactive("Incubator");
            incubator.transform.position = new Vector3(-1f, 1f, 0f);
            incubator.AddComponent<SphereCollider>().isTrigger = true;
            AttachablePoint incubatorPoint = incubator.AddComponent<AttachablePoint>();
            incubator.SetActive(true);
            hand.Carry(egg.transform.position, incubatorPoint.transform.position);
            Assert.Same(incubatorPoint, egg.CurrentlyAttachedTo);
            // Once another point holds the egg, the holder's point is disabled.
            Assert.False(holderPoint.enabled);
            Assert.Empty(errors);
        }

        [Fact]
        public void TheEggReportsHeatWhenHitAndOnlyWhileOnTheLiveWarmingPlate()
        {
            BuildWarmer();
            SpacePetEggController egg = (SpacePetEggController)Object.Instantiate(EggSpawnerPrefab()).GetComponent<MonoBehaviourPrefabSpawner>().LastSpawnedPrefab;
            EngineLoop.RunFrames(2);
            // With the tap off, a second on the plate does not warm the egg.
            hand.Carry(egg.transform.position, new Vector3(2f, 1f, 0f));
            EngineLoop.RunSeconds(1f);
            Assert.Equal(0f, egg.temperature);

            // A hit of 1 raises the heat event on its own, with the temperature still at 0.
            egg.GetComponent<HurtTarget>().Hit(1f, egg.transform.position);
            Assert.Equal(new[] { "SpacePetEgg HEATED_TO_DEGREES" }, events);

            // Half a second on the live plate warms the egg to about 5 degrees. Carried 1 m off
            // the plate, it keeps that temperature for a further second.
            tap.enabled = true;
            EngineLoop.RunSeconds(0.5f);
            hand.Carry(egg.transform.position, new Vector3(1f, 1f, 0f));
            float warmed = egg.temperature;
            Assert.InRange(warmed, 4f, 8f);
            EngineLoop.RunSeconds(1f);
            Assert.Equal(warmed, egg.temperature);
        }

        [Fact]
        public void HatchingNeedsPermissionRunsOnceAndWaitsForTheDryerDoor()
        {
            SpacePetEggController egg = (SpacePetEggController)Object.Instantiate(EggSpawnerPrefab()).GetComponent<MonoBehaviourPrefabSpawner>().LastSpawnedPrefab;
            EngineLoop.RunFrames(1);
            // Without permission, Hatch still returns true, yet the egg is still there after four
            // seconds.
            Assert.True(Run(egg, "Hatch"));
            EngineLoop.RunSeconds(4f);
            Assert.True(egg);

            Assert.True(Run(egg, "ToggleHatching", true));
            // Even with permission, a set IsInDryer holds the hatch back.
            egg.IsInDryer = true;
            Assert.True(Run(egg, "Hatch"));
            EngineLoop.RunSeconds(4f);
            Assert.True(egg);
            // Once IsInDryer clears, one more Hatch finishes within 3.2 seconds, and exactly one
            // active pet exists, so hatching ran once.
            egg.IsInDryer = false;
            EngineLoop.RunFrames(1);
            Run(egg, "Hatch");
            EngineLoop.RunSeconds(3.2f);
            Assert.False(egg);
            Assert.Single(Object.FindObjectsOfType<Transform>(), t => t.name == "BabySpacePet" && t.gameObject.activeInHierarchy);
        }
    }
}
