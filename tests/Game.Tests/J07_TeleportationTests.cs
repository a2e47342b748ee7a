/*
 * Exercises teleportation end to end: zones are built as prefabs and spawned through
 * TeleportZonePrefabIniter, StartGame creates the first scene's rig with a start zone at the
 * origin and a garage 4 m along x, and each test drives the right controller's button or calls
 * TeleportationController and Brain modules directly, then advances the engine loop by frames or
 * seconds. Checks cover the current zone, the positions of the head and hand origins and held
 * items, the order of zone events, world events and logged errors. StartGame must run before
 * aiming, grabbing or teleporting, since it sets the rig, controller and zone fields these use.
 */
using System;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Brain;
using LanlaLin.PlaySpaceCustomizer;
using LanlaLin.Teleportation;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J07_TeleportationTests : GameTest
    {
        /// <summary>
        /// Error and exception messages gathered by JobScene.Logs. Tests assert it empty, or equal
        /// to the exact messages an invalid setup should print.
        /// </summary>
        readonly List<string> errors;
        /// <summary>
        /// World events as text, filled by the handler StartGame adds: the event name, then a space
        /// and the second item's name when there is one, e.g. "TELEPORTED_TO GarageZone".
        /// </summary>
        readonly List<string> events = new List<string>();

        // Logged after the base constructor has cleared the previous test's objects.
        public J07_TeleportationTests()
        {
            errors = JobScene.Logs(LogType.Error, LogType.Exception);
        }

        /// <summary>
        /// Parenting with worldPositionStays false keeps the child at the parent's origin. Activity
        /// is set after parenting, so a child placed under an inactive root stays inactive in the
        /// hierarchy even when active is true.
        /// </summary>
        static GameObject Child(GameObject parent, string name, bool active = true)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.SetActive(active);
            return child;
        }

        // The zone prefab as the scene's prefab holds it: spot, marker, mimic, dividers, side walls, and a
        // collider on the teleport layer whose pointer names the zone. It lives under an inactive root.
        static TeleportZone BuildZonePrefab()
        {
            // While the root is inactive, the components added below get no Awake or OnEnable.
            // They only start in the copy the spawner makes.
            GameObject holder = new GameObject("Prefabs");
            holder.SetActive(false);
            GameObject go = Child(holder, "TeleportZone");
            go.layer = 8;
            BoxCollider area = go.AddComponent<BoxCollider>();
            area.isTrigger = true;
            // A flat 2 x 0.2 x 2 trigger that marks the zone's floor area.
            area.size = new Vector3(2f, 0.2f, 2f);
            TeleportZone zone = go.AddComponent<TeleportZone>();
            go.AddComponent<DirectTeleportZonePointer>().pointToTeleportZone = zone;
            JobScene.Set(zone, "worldItem", go.AddComponent<WorldItem>());
            UniqueObject unique = go.AddComponent<UniqueObject>();
            JobScene.Set(zone, "uniqueObject", unique);
            MeshRenderer spot = Child(go, "Spot").AddComponent<MeshRenderer>();
            spot.sharedMaterial = new Material((Shader)null);
            JobScene.Set(zone, "spotRenderer", spot);
            JobScene.Set(zone, "spotPFX", Child(go, "SpotPFX").AddComponent<ParticleSystem>());
            JobScene.Set(zone, "teleportMarker", Child(go, "Marker", false).transform);
            JobScene.Set(zone, "playerMimic", Child(go, "PlayerMimic", false));
            // One divider per room size. The room-width test shows the spawned zone turns on only
            // the one matching the layout.
            foreach (string size in new[] { "Small", "Medium", "Large" })
            {
                JobScene.Set(zone, "divider" + size, Child(go, "Divider" + size, false));
            }
            GameObject walls = Child(go, "Walls");
            // Six wall colliders, all inactive at spawn.
            foreach (string side in new[] { "front", "back", "left", "right", "top", "bottom" })
            {
                JobScene.Set(zone, side + "Collider", Child(walls, side, false).AddComponent<BoxCollider>());
            }
            return zone;
        }

        // A zone spawned by the scene's TeleportZonePrefabIniter, which gives it its item and unique data.
        static TeleportZone SpawnZone(string name, Vector3 position, WorldItemData item, UniqueObjectData data, UniqueObjectData sky = null, TeleportCoilController coil = null)
        {
            // The spawner is kept inactive until every initer field is set. Only SetActive(true)
            // below makes it spawn the prefab, so fields set after activation would be missed.
            GameObject spawner = new GameObject(name);
            spawner.SetActive(false);
            spawner.transform.position = position;
            TeleportZonePrefabIniter initer = spawner.AddComponent<TeleportZonePrefabIniter>();
            JobScene.Set(initer, "prefab", BuildZonePrefab());
            JobScene.Set(initer, "worldItemData", item);
            JobScene.Set(initer, "uniqueObjectData", data);
            JobScene.Set(initer, "skyData", sky);
            JobScene.Set(initer, "teleportCoil", coil);
            spawner.SetActive(true);
            // The spawned copy, not the prefab built above, is the zone the tests use.
            TeleportZone zone = (TeleportZone)spawner.GetComponent<MonoBehaviourPrefabSpawner>().LastSpawnedPrefab;
            // Renaming the copy lets zone events read "exited Start" or "entered Garage" rather
            // than the copy's default name.
            zone.name = name;
            return zone;
        }

        static BrainEffectInstance Effect()
        {
            // A fresh effect for each Brain call, so every call's completion is reported on its
            // own.
            return new BrainEffectInstance(new BrainEffect(), null);
        }

        /// <summary>
        /// These four fields stay null until StartGame fills them.
        /// </summary>
        MasterHMDAndInputController rig;
        TeleportationController teleporter;
        TeleportZone start;
        TeleportZone garage;

        // The first scene, the start zone spawned in it and a garage zone 4 m away; the right hand's controller has a trackpad.
        void StartGame()
        {
            rig = FirstScene.Create();
            // Hands[1] is the right hand; the tests press Button.One on RTouch for it.
            JobScene.UseTouchController(rig.Hands[1]);
            WorldEventsManager.Instance.OnEventOccurred += (item, name, item2, amount) => events.Add(name + (item2 != null ? " " + item2.name : ""));
            teleporter = GlobalStorage.Instance.TeleportationController;
            // The start zone has no world item data, while the garage carries "GarageZone", which
            // is why only arrival at the garage yields "TELEPORTED_TO GarageZone".
            start = SpawnZone("Start", Vector3.zero, null, Resources.Load<UniqueObjectData>("Start/StartZone"));
            garage = SpawnZone("Garage", new Vector3(4f, 0f, 0f), JobScene.Asset<WorldItemData>("GarageZone"), JobScene.Asset<UniqueObjectData>("Garage"));
            // Two frames let the spawned zones and the rig start up. After them the start zone is
            // the current zone, as the first test asserts.
            EngineLoop.RunFrames(2);
        }

        void AimRightHandAtGarage()
        {
            Transform hand = rig.Hands[1].transform;
            // Points the hand's forward axis from its own position straight at the garage's centre
            // at (4, 0, 0), so the controller's aim falls on the garage's trigger.
            hand.rotation = Quaternion.LookRotation(garage.transform.position - hand.position);
        }

        // A cup that the left hand closes on.
        GameObject GrabCup()
        {
            // The cup sits at the left hand. It is kinematic so it does not fall, and small enough
            // to be held.
            GameObject cup = new GameObject("Cup");
            cup.transform.position = rig.Hands[0].transform.position;
            cup.AddComponent<Rigidbody>().isKinematic = true;
            cup.AddComponent<SphereCollider>().radius = 0.05f;
            cup.AddComponent<PickupableItem>();
            // The first frames let the hand register the cup in reach before the grab flag turns
            // on. The last two let the grab take hold before callers check CurrGrabbedItem.
            EngineLoop.RunFrames(3);
            rig.Hands[0].GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            return cup;
        }

        [Fact]
        public void HoldingTheTrackpadOnAZoneAndReleasingTeleportsThePlayerAndWhatTheyHold()
        {
            StartGame();
            List<string> zoneEvents = new List<string>();
            start.PlayerExited += zone => zoneEvents.Add("exited " + zone.name);
            garage.PlayerEntered += zone => zoneEvents.Add("entered " + zone.name);
            // The handler receives (to, from), so it records "from>to".
            teleporter.OnWillTeleport += (to, from) => zoneEvents.Add("will " + from.name + ">" + to.name);
            GameObject cup = GrabCup();
            Assert.Same(start, teleporter.CurrentZone);
            Assert.False(teleporter.IsTeleporting);
            Assert.Same(cup.GetComponent<PickupableItem>(), rig.Hands[0].InteractionHandController.CurrGrabbedItem);
            Vector3 cupBefore = cup.transform.position;

            AimRightHandAtGarage();
            OVRInput.SetButton(OVRInput.Button.One, OVRInput.Controller.RTouch, true);
            // Half a second held on the garage is enough to select it.
            EngineLoop.RunSeconds(0.5f);
            Assert.True(garage.IsSelected);
            OVRInput.SetButton(OVRInput.Button.One, OVRInput.Controller.RTouch, false);
            // Releasing a held selection teleports, and 0.3 s lets the move finish.
            EngineLoop.RunSeconds(0.3f);

            Assert.Same(garage, teleporter.CurrentZone);
            Assert.False(teleporter.IsTeleporting);
            // Both origins shift by the zone gap: start at 0 and garage at (4, 0, 0) give an
            // offset of (4, 0, 0).
            Assert.Equal(new Vector3(4f, 0f, 0f), rig.HeadOrigin.position);
            Assert.Equal(new Vector3(4f, 0f, 0f), rig.Hands[1].Origin.position);
            // The held cup moves by the same 4 m as the player.
            Assert.Equal(cupBefore + new Vector3(4f, 0f, 0f), cup.transform.position);
            // The will-teleport notice comes before the start zone's exit, and the exit comes
            // before the garage's entry.
            Assert.Equal(new[] { "will Start>Garage", "exited Start", "entered Garage" }, zoneEvents);
            Assert.Contains("TELEPORTED", events);
            Assert.Contains("TELEPORTED_TO GarageZone", events);
            Assert.Empty(errors);
        }

        [Fact]
        public void AfterTheZoneUnderThePlayerIsGoneATeleportStillTakesThemAndWhatTheyHold()
        {
            StartGame();
            GameObject cup = GrabCup();
            Vector3 cupBefore = cup.transform.position;
            // The start zone's scene is unloaded under the player.
            UnityEngine.Object.Destroy(start.gameObject);
            EngineLoop.RunFrames(1);
            Assert.Null(teleporter.CurrentZone);

            // A direct call with no button input; with no current zone, the cup must still travel
            // the 4 m.
            teleporter.Teleport(garage);
            EngineLoop.RunSeconds(0.3f);
            Assert.Same(garage, teleporter.CurrentZone);
            Assert.False(teleporter.IsTeleporting);
            Assert.Equal(cupBefore + new Vector3(4f, 0f, 0f), cup.transform.position);
            Assert.Contains("TELEPORTED_TO GarageZone", events);
            Assert.Empty(errors);
        }

        [Fact]
        public void AShortTapOrTeleportingSwitchedOffOnlyClearsTheSelection()
        {
            StartGame();
            AimRightHandAtGarage();

            OVRInput.SetButton(OVRInput.Button.One, OVRInput.Controller.RTouch, true);
            // A 0.2 s hold already selects, but unlike the 0.5 s hold in the first test, releasing
            // it only clears the selection.
            EngineLoop.RunSeconds(0.2f);
            Assert.True(garage.IsSelected);
            OVRInput.SetButton(OVRInput.Button.One, OVRInput.Controller.RTouch, false);
            EngineLoop.RunSeconds(0.3f);
            Assert.False(garage.IsSelected);
            Assert.Same(start, teleporter.CurrentZone);

            BrainControlledModule_TeleportSystem brain = new GameObject("Brain").AddComponent<BrainControlledModule_TeleportSystem>();
            // With teleporting switched off, holding no longer selects, and a direct Teleport
            // returns null.
            brain.SetPlayerCanTeleport(Effect(), false);
            OVRInput.SetButton(OVRInput.Button.One, OVRInput.Controller.RTouch, true);
            EngineLoop.RunSeconds(0.5f);
            Assert.False(garage.IsSelected);
            Assert.Null(teleporter.Teleport(garage));
            OVRInput.SetButton(OVRInput.Button.One, OVRInput.Controller.RTouch, false);
            EngineLoop.RunSeconds(0.3f);
            Assert.Same(start, teleporter.CurrentZone);
            // Neither the short tap nor the switched-off attempt raised a teleport event.
            Assert.DoesNotContain("TELEPORTED", events);
        }

        [Fact]
        public void BrainForcedTeleportsGoWithOrWithoutTheFadeAndAnUnknownPlaceIsLogged()
        {
            StartGame();
            BrainControlledModule_TeleportSystem brain = new GameObject("Brain").AddComponent<BrainControlledModule_TeleportSystem>();
            int completed = 0;
            brain.OnComplete += (module, effect) => completed++;

            // The ninja variant moves the player at once, with no fade: the zone changes within
            // the call and the fader is idle.
            brain.ForceTeleportPlayerToNinjaMode(Effect(), garage.UniqueObjectData);
            Assert.Same(garage, teleporter.CurrentZone);
            Assert.False(teleporter.IsTeleporting);
            Assert.False(rig.ScreenFader.IsFading);

            // The faded variant starts the fade and leaves the player in the garage until it ends.
            // After 0.15 s the player is at start, and the head origin is back at zero.
            brain.ForceTeleportPlayerTo(Effect(), start.UniqueObjectData);
            Assert.True(teleporter.IsTeleporting);
            Assert.True(rig.ScreenFader.IsFading);
            Assert.Same(garage, teleporter.CurrentZone);
            EngineLoop.RunSeconds(0.15f);
            Assert.Same(start, teleporter.CurrentZone);
            Assert.Equal(Vector3.zero, rig.HeadOrigin.position);

            // An unknown place logs exactly this one error.
            brain.ForceTeleportPlayerTo(Effect(), JobScene.Asset<UniqueObjectData>("Nowhere"));
            Assert.Equal(new[] { "Object 'Nowhere' couldn't be found, so it can't be teleported to" }, errors);
            // All three calls complete the module's effect, including the failed one.
            Assert.Equal(3, completed);
        }

        [Fact]
        public void ArrivingSwitchesTheSkySparksTheCoilAndWakesBodiesOfThatZone()
        {
            StartGame();
            UniqueObjectData skyData = JobScene.Asset<UniqueObjectData>("RooftopSky");
            GameObject skyGo = new GameObject("RooftopSky");
            // The sky stays inactive until its UniqueObject has its data, so it starts up already
            // knowing which sky it is.
            skyGo.SetActive(false);
            RenderSliceView sky = skyGo.AddComponent<RenderSliceView>();
            JobScene.Set(skyGo.AddComponent<UniqueObject>(), "uniqueObjectData", skyData);
            skyGo.SetActive(true);
            // The coil needs a cone renderer and a spark effect with an animation and a smoke
            // particle system, which the zone uses on arrival.
            TeleportCoilController coil = new GameObject("Coil").AddComponent<TeleportCoilController>();
            MeshRenderer cone = coil.gameObject.AddComponent<MeshRenderer>();
            cone.sharedMaterial = new Material((Shader)null);
            JobScene.Set(coil, "coneRenderer", cone);
            TeleportSparkFX spark = new GameObject("Spark").AddComponent<TeleportSparkFX>();
            ParticleSystem smoke = spark.gameObject.AddComponent<ParticleSystem>();
            JobScene.Set(spark, "anim", spark.gameObject.AddComponent<Animation>());
            JobScene.Set(spark, "particleSystemTeleportSmoke", smoke);
            JobScene.Set(coil, "teleportSparkFX", spark);
            UniqueObjectData rooftopData = JobScene.Asset<UniqueObjectData>("Rooftop");
            // The rooftop is 8 m along z and is given the sky data and the coil through its
            // spawner.
            TeleportZone rooftop = SpawnZone("Rooftop", new Vector3(0f, 0f, 8f), null, rooftopData, skyData, coil);
            GameObject car = new GameObject("Car");
            car.SetActive(false);
            // The car's body should be kinematic unless the player is in one of the listed zones,
            // here only the rooftop.
            SetRigidbodyKinematicIfPlayerNotInZones waker = car.AddComponent<SetRigidbodyKinematicIfPlayerNotInZones>();
            JobScene.Set(waker, "body", car.AddComponent<Rigidbody>());
            JobScene.Set(waker, "teleportZoneDatas", new[] { rooftopData });
            car.SetActive(true);
            EngineLoop.RunFrames(2);
            // Teleporting to the garage and checking with no frames run shows that the body stays
            // kinematic while the player is outside the rooftop.
            teleporter.Teleport(garage, true);
            Assert.True(car.GetComponent<Rigidbody>().isKinematic);

            teleporter.Teleport(rooftop);
            EngineLoop.RunSeconds(0.2f);

            // Arrival puts the rooftop's sky on the background slice and enables that slice.
            Assert.Same(sky, GlobalStorage.Instance.RenderSliceManager.GetSliceView(RenderSlice.Background));
            Assert.True(GlobalStorage.Instance.RenderSliceManager.IsSliceEnabled(RenderSlice.Background));
            Assert.False(car.GetComponent<Rigidbody>().isKinematic);
            // The smoke is checked only a second later, at about 1.2 s after the teleport started.
            EngineLoop.RunSeconds(1f);
            Assert.True(smoke.isPlaying);
            Assert.Empty(errors);
        }

        [Fact]
        public void ChangingThePlayspaceReSnapsTheOriginsToTheirZones()
        {
            StartGame();
            teleporter.Teleport(garage, true);

            // The offset and scale combine: the z offset of 1 scaled by 1.25 gives 1.25, added to
            // the garage's (4, 0, 0), which gives (4, 0, 1.25).
            LanlaLinStorage.Instance.SetPlayspacePositionalOffset(new Vector3(0f, 0f, 1f));
            LanlaLinStorage.Instance.SetPlayspaceScalar(1.25f);

            Assert.Equal(new Vector3(4f, 0f, 1.25f), rig.HeadOrigin.position);
            Assert.Equal(new Vector3(4f, 0f, 1.25f), rig.Hands[0].Origin.position);
            // The head origin takes the playspace scale as its local scale.
            Assert.Equal(Vector3.one * 1.25f, rig.HeadOrigin.localScale);
        }

        [Fact]
        public void AZoneInAnUnknownRoomWidthLogsAndAKnownWidthShowsItsDivider()
        {
            LayoutConfiguration layout = JobScene.Asset<LayoutConfiguration>("Room");
            // Room.activeRoom is static and outlives the test, so the finally block sets the
            // config back to null even when an assert throws.
            Room.activeRoom.activeLayout.config = layout;
            try
            {
                // A 2.7 x 2 room matches no known size, so spawning logs one error.
                layout.sizeInMeters = new Vector2(2.7f, 2f);
                SpawnZone("Odd", Vector3.zero, null, null);
                Assert.Equal(new[] { "Playspace size was not recognized!!" }, errors);

                // A 2 x 2 room is recognised: it turns on the small divider, keeps the large one
                // off and adds no error.
                layout.sizeInMeters = new Vector2(2f, 2f);
                TeleportZone small = SpawnZone("Small", Vector3.zero, null, null);
                Assert.True(small.transform.Find("DividerSmall").gameObject.activeSelf);
                Assert.False(small.transform.Find("DividerLarge").gameObject.activeSelf);
                Assert.Single(errors);
            }
            finally
            {
                Room.activeRoom.activeLayout.config = null;
            }
        }
    }
}
