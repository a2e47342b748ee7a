/*
 * Tests the engine-repair room. BuildEngine assembles an inactive room with the engine, its four
 * parts (battery box, find-a-part slots, tower and fluid sphere) and two part spawners, sets their
 * serialized fields by name, and then activates the room. Tests move the right hand through Grab,
 * Place and Pour, and check the world events and non-Log messages that handlers installed in
 * BuildEngine collect. Every test calls BuildEngine first, because the rig, the prefab root and
 * those handlers exist only after it has run.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J37_EngineRepairTests : GameTest
    {
        MasterHMDAndInputController rig;
        Transform prefabs;
        /// <summary>
        /// Each entry is an item's data name and the verb, such as "BatteryBox ACTIVATED".
        /// </summary>
        List<string> events = new List<string>();
        /// <summary>
        /// Collects the text of every message whose type is not Log: warnings, errors, asserts and
        /// exceptions.
        /// </summary>
        List<string> warnings = new List<string>();
        /// <summary>
        /// Runtime data told apart only by name; the event strings carry these names. part1 and
        /// part2 are both the slots' solutions and the kinds the two spawners swap to.
        /// </summary>
        WorldItemData engineData = Data("Engine"), batteryPartData = Data("BatteryBox"), slotsData = Data("FindAPart"),
            towerData = Data("Tower"), sphereData = Data("FluidSphere"), part1 = Data("Carburetor"), part2 = Data("Piston"),
            fluidData = Data("ExplosiveFluid"), canData = Data("FluidCan");

        EngineController engine;
        EnginePartController battery, slots, tower, sphere;
        AttachablePoint batteryPoint, slot1, slot2, seedPoint;
        MeshRenderer wire, glowMesh;
        /// <summary>
        /// Compared by reference in the first test, to show that the slots swapped their glow to
        /// it.
        /// </summary>
        Material completeMaterial = new Material((Shader)null);
        GrabbableSlider drawer;
        EmissivePulseController errorPulse;
        FindAPartSpawner spawner1, spawner2;

        /// <summary>
        /// A new object on each call, so two calls with the same name give different data.
        /// </summary>
        static WorldItemData Data(string name)
        {
            WorldItemData data = ScriptableObject.CreateInstance<WorldItemData>();
            data.name = name;
            return data;
        }

        // The engine room: the engine with its four parts, and the fluid impact manager that pours need.
        void BuildEngine()
        {
            rig = FirstScene.Create();
            // Any warning or error raised during a test goes to the list; the first test joins the
            // list into its failure message.
            Application.logMessageReceived += (text, stack, type) => { if (type != LogType.Log) warnings.Add(text); };
            WorldEventsManager.Instance.OnEventOccurred += (item, verb, other, amount) => events.Add(item.name + " " + verb);
            // Made before the room is activated, because the fluid sphere's pouring relies on it.
            new GameObject("FluidImpactParticleManager").AddComponent<FluidImpactParticleManager>();
            // The part prefab and the mini-explosion object sit under this inactive root, so they
            // do not run until copied.
            prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            GameObject room = new GameObject("EngineRoom");
            // The room stays inactive until every part's fields are set, so no part wakes with
            // empty references.
            room.SetActive(false);

            battery = Part<EngineBatteryController>(room.transform, batteryPartData);
            // Point sets the world position after parenting, so it is not moved by the part's own
            // transform.
            batteryPoint = Point(battery.transform, new Vector3(-0.6f, 1.2f, 1f));
            drawer = Child(battery.transform, "Drawer").AddComponent<GrabbableSlider>();
            JobScene.Set(battery, "batteryAttachPoint", batteryPoint);
            JobScene.Set(battery, "slider", drawer);
            JobScene.Set(battery, "sliderInteractableCollider", drawer.gameObject.AddComponent<BoxCollider>());
            // The collider and joint belong to the drawer object; the tests expect the drawer to
            // close, reaching a normalized value of 1.
            JobScene.Set(battery, "joint", drawer.gameObject.AddComponent<ConfigurableJoint>());

            slots = Part<EngineFindAPartSlotController>(room.transform, slotsData);
            slot1 = Point(slots.transform, new Vector3(-0.2f, 1.2f, 1f));
            slot2 = Point(slots.transform, new Vector3(0.2f, 1.2f, 1f));
            glowMesh = Child(slots.transform, "Glow").AddComponent<MeshRenderer>();
            errorPulse = Child(slots.transform, "ErrorPulse").AddComponent<EmissivePulseController>();
            errorPulse.gameObject.AddComponent<MeshRenderer>().material = new Material((Shader)null);
            // Off at the start; a wrong set of parts is expected to switch it on and 1.1 s to
            // switch it off again.
            errorPulse.enabled = false;
            // Two slots, at x = -0.2 and x = 0.2, matched to part1 and part2 as the two solutions.
            JobScene.Set(slots, "findAPartAttachPoints", new[] { slot1, slot2 });
            JobScene.Set(slots, "solution1WID", part1);
            JobScene.Set(slots, "solution2WID", part2);
            JobScene.Set(slots, "glowMesh", glowMesh);
            JobScene.Set(slots, "completeMaterial", completeMaterial);
            JobScene.Set(slots, "errorPulseController", errorPulse);

            tower = Part<EngineTowerController>(room.transform, towerData);
            seedPoint = Point(tower.transform, new Vector3(0.6f, 1.2f, 1f));
            JobScene.Set(tower, "seedAttachpoint", seedPoint);

            sphere = Part<FluidSphereController>(room.transform, sphereData);
            GameObject funnel = Child(sphere.transform, "Funnel");
            // The funnel's centre is at (0, 0.5, 2) and it is a 0.3 box, so its top is at 0.65,
            // below where Pour holds the can.
            funnel.transform.position = new Vector3(0f, 0.5f, 2f);
            funnel.AddComponent<BoxCollider>().size = Vector3.one * 0.3f;
            funnel.AddComponent<ParticleCollectionZone>();
            JobScene.Set(sphere, "particleImpactZone", funnel.AddComponent<ParticleImpactZone>());
            JobScene.Set(sphere, "requiredFluidData", fluidData);
            JobScene.Set(sphere, "requiredFluidContainerData", canData);
            // At the can's 200 per second, 100 takes half a second of flow; the first test pours
            // for 1.5 s.
            JobScene.Set(sphere, "requiredFluidAmount", 100f);
            JobScene.Set(sphere, "youseeksDispenser", ScriptableObject.CreateInstance<UniqueObjectData>());
            JobScene.Set(sphere, "animator", sphere.gameObject.AddComponent<Animator>());
            JobScene.Set(sphere, "scrubClip", new AnimationClip { name = "Fill" });
            JobScene.Set(sphere, "failParticles", Particles(sphere.transform, "FailParticles"));
            JobScene.Set(sphere, "failAudioSourceHelper", Child(sphere.transform, "FailAudio").AddComponent<AudioSourceHelper>());

            // The engine knows its four parts. Its wire starts black and is expected to turn white
            // 1.1 s after the last part completes.
            engine = Child(room.transform, "Engine").AddComponent<EngineController>();
            JobScene.Set(engine.gameObject.AddComponent<WorldItem>(), "data", engineData);
            wire = Child(engine.transform, "PowerWire").AddComponent<MeshRenderer>();
            wire.material = new Material((Shader)null);
            wire.material.color = Color.black;
            JobScene.Set(engine, "engineParts", new[] { battery, slots, tower, sphere });
            JobScene.Set(engine, "myWorldItem", engine.GetComponent<WorldItem>());
            JobScene.Set(engine, "poweredWireRenderer", wire);

            // The two spawners sit below the slots at z = 0.6, one for each solution kind, each
            // with its own serial string.
            spawner1 = PartSpawner(room.transform, new Vector3(-0.2f, 0.5f, 0.6f), part1, "C-137");
            spawner2 = PartSpawner(room.transform, new Vector3(0.2f, 0.5f, 0.6f), part2, "C-138");
            room.SetActive(true);
            // Two frames after activation let the spawners produce their parts, which the tests
            // read back through LastSpawnedPrefabGO.
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Builds a part named after its data, with one glow renderer, one pulse and one sparkle
        /// system. The controller is added last, while the room is still inactive, so its fields
        /// are set before it wakes; the first test expects all three effects to be on once the part
        /// completes.
        /// </summary>
        T Part<T>(Transform room, WorldItemData data) where T : EnginePartController
        {
            GameObject part = Child(room, data.name);
            WorldItem item = part.AddComponent<WorldItem>();
            JobScene.Set(item, "data", data);
            MeshRenderer glow = Child(part.transform, "Glow").AddComponent<MeshRenderer>();
            glow.material = new Material((Shader)null);
            EmissivePulseController pulse = Child(part.transform, "Pulse").AddComponent<EmissivePulseController>();
            pulse.gameObject.AddComponent<MeshRenderer>().material = new Material((Shader)null);
            T controller = part.AddComponent<T>();
            JobScene.Set(controller, "myWorldItem", item);
            JobScene.Set(controller, "emissionRenderers", new[] { glow });
            JobScene.Set(controller, "pulseControllers", new[] { pulse });
            JobScene.Set(controller, "particleSystems", new[] { Particles(part.transform, "Sparkles") });
            return controller;
        }

        // A find-a-part spawner whose part turns into the given kind with its serial number.
        FindAPartSpawner PartSpawner(Transform room, Vector3 position, WorldItemData data, string serial)
        {
            GameObject part = Item("FindAPart", prefabs, Vector3.zero, null);
            FindAPartController controller = part.AddComponent<FindAPartController>();
            JobScene.Set(controller, "serialNumText", Child(part.transform, "Serial").AddComponent<TMPro.TextMeshPro>());
            JobScene.Set(controller, "myWorldItem", part.GetComponent<WorldItem>());
            GameObject spawnPoint = Child(room, "FindAPartSpawner");
            spawnPoint.transform.position = position;
            FindAPartSpawner spawner = spawnPoint.AddComponent<FindAPartSpawner>();
            JobScene.Set(spawner, "prefab", controller);
            JobScene.Set(spawner, "optionalSwapWID", data);
            JobScene.Set(spawner, "serialNumber", serial);
            return spawner;
        }

        static AttachablePoint Point(Transform parent, Vector3 position)
        {
            // A 0.2 trigger box, with the AttachablePoint added after it so the point finds its
            // collider.
            GameObject point = Child(parent, "AttachPoint");
            point.transform.position = position;
            BoxCollider trigger = point.AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.size = Vector3.one * 0.2f;
            return point.AddComponent<AttachablePoint>();
        }

        // An attachable item the hand can pick up.
        static GameObject Item(string name, Transform parent, Vector3 position, WorldItemData data)
        {
            GameObject item = Child(parent, name);
            item.transform.position = position;
            item.AddComponent<Rigidbody>().isKinematic = true;
            item.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            JobScene.Set(item.AddComponent<WorldItem>(), "data", data);
            item.AddComponent<AttachableItem>();
            return item;
        }

        /// <summary>
        /// Full charge is 1; the drawer test expects a charge of 0.5 to fail and a charge of 1 to
        /// be accepted.
        /// </summary>
        GameObject Battery(float charge)
        {
            GameObject item = Item("MicroverseBattery", null, new Vector3(-0.6f, 0.5f, 0.6f), Data("Battery"));
            // Made inactive before the controller is added, so initialCharge and the meshes are
            // set before it wakes.
            item.SetActive(false);
            MicroverseBatteryController controller = item.AddComponent<MicroverseBatteryController>();
            MeshRenderer body = item.AddComponent<MeshRenderer>();
            // Two materials on the body, separate from the gauge's own material.
            body.materials = new[] { new Material((Shader)null), new Material((Shader)null) };
            JobScene.Set(controller, "gaugeTransform", Child(item.transform, "Gauge").transform);
            JobScene.Set(controller, "gaugeMesh", controller.transform.Find("Gauge").gameObject.AddComponent<MeshRenderer>());
            controller.transform.Find("Gauge").GetComponent<MeshRenderer>().material = new Material((Shader)null);
            JobScene.Set(controller, "batteryMesh", body);
            JobScene.Set(controller, "loopChargedAudioSourceHelper", Child(item.transform, "Loop").AddComponent<AudioSourceHelper>());
            JobScene.Set(controller, "initialCharge", charge);
            item.SetActive(true);
            return item;
        }

        // A can of explosive fluid that pours from its spout when turned over.
        GravityDispensingExplosiveFluid Can(Vector3 position)
        {
            GameObject can = Item("FluidCan", null, position, canData);
            can.SetActive(false);
            can.AddComponent<ExplosiveFluidUpdater>();
            Transform spout = Child(can.transform, "Spout").transform;
            spout.localPosition = new Vector3(0f, 0.1f, 0f);
            ParticleSystem stream = Particles(spout, "Stream");
            stream.gravityModifier = 1f;
            GravityDispensingExplosiveFluid fluid = can.AddComponent<GravityDispensingExplosiveFluid>();
            JobScene.Set(fluid, "fluidToDispense", fluidData);
            JobScene.Set(fluid, "dispenseQuantityMLPerSecond", 200f);
            JobScene.Set(fluid, "tipLocation", spout);
            JobScene.Set(fluid, "particleEffect", stream);
            JobScene.Set(fluid, "pourMiniExplosionPrefab", Child(prefabs, "MiniExplosion"));
            JobScene.Set(fluid, "acceptableContainersToPourInto", new[] { sphereData });
            can.SetActive(true);
            return fluid;
        }

        static ParticleSystem Particles(Transform parent, string name)
        {
            ParticleSystem ps = Child(parent, name).AddComponent<ParticleSystem>();
            // With playOnAwake off, no system plays until a controller starts it, so a system
            // found playing must have been started by that controller.
            ps.playOnAwake = false;
            return ps;
        }

        /// <summary>
        /// SetParent with false keeps local values, so callers that need a world position set it
        /// afterwards.
        /// </summary>
        static GameObject Child(Transform parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// The right hand's debug controller, looked up again on each use.
        /// </summary>
        Debug_TrackedInputController Input { get { return rig.Hands[1].GetComponent<Debug_TrackedInputController>(); } }

        // The right hand picks the item up where it lies and lets go of it at the point.
        void Place(GameObject item, AttachablePoint point)
        {
            // The hand picks the item up, waits ten frames at the point and then lets go, with
            // three more frames for the attachment.
            Grab(item);
            rig.Hands[1].transform.position = point.transform.position;
            EngineLoop.RunFrames(10);
            Input.isGrabbing = false;
            EngineLoop.RunFrames(3);
        }

        void Grab(GameObject item)
        {
            rig.Hands[1].transform.position = item.transform.position;
            EngineLoop.RunFrames(3);
            Input.isGrabbing = true;
            EngineLoop.RunFrames(3);
        }

        // The right hand turns the can over above the funnel and holds it there.
        void Pour(GravityDispensingExplosiveFluid can, float seconds)
        {
            Grab(can.gameObject);
            rig.Hands[1].transform.position = new Vector3(0f, 1f, 2f);
            rig.Hands[1].transform.rotation = Quaternion.Euler(0f, 0f, 180f);
            EngineLoop.RunSeconds(seconds);
        }

        [Fact]
        public void FinishingEveryPartPowersTheEngine()
        {
            BuildEngine();
            // Three parts are finished by placing items, and the engine must not report USED until
            // the fourth, the sphere, is filled.
            Place(Battery(1f), batteryPoint);
            Place(spawner1.GetComponent<MonoBehaviourPrefabSpawner>().LastSpawnedPrefabGO, slot1);
            Place(spawner2.GetComponent<MonoBehaviourPrefabSpawner>().LastSpawnedPrefabGO, slot2);
            Place(Item("Seed", null, new Vector3(0.6f, 0.5f, 0.6f), Data("Seed")), seedPoint);
            Assert.DoesNotContain("Engine USED", events);
            GravityDispensingExplosiveFluid can = Can(new Vector3(1f, 0.5f, 0.6f));
            Pour(can, 1.5f);

            Assert.True(battery.IsComplete && slots.IsComplete && tower.IsComplete && sphere.IsComplete);
            Assert.Contains("BatteryBox ACTIVATED", events);
            Assert.Contains("FindAPart ACTIVATED", events);
            Assert.Contains("Tower ACTIVATED", events);
            Assert.Contains("FluidSphere ACTIVATED", events);
            Assert.Contains("Engine USED", events);
            Assert.Equal(Color.white, tower.transform.Find("Glow").GetComponent<MeshRenderer>().material.GetColor("_EmissionColor"));
            Assert.True(tower.transform.Find("Pulse").GetComponent<EmissivePulseController>().enabled);
            Assert.True(tower.transform.Find("Sparkles").GetComponent<ParticleSystem>().isPlaying);
            // Placed items are expected to be locked in place, with their pickup disabled.
            Assert.False(batteryPoint.AttachedItems[0].PickupableItem.enabled);
            Assert.False(slot1.AttachedItems[0].PickupableItem.enabled);
            Assert.False(seedPoint.AttachedItems[0].PickupableItem.enabled);
            Assert.Same(completeMaterial, glowMesh.sharedMaterial);
            // A finished sphere is expected to empty the can of fluid and disable it.
            Assert.Null(can.FluidToDispense);
            Assert.False(can.enabled);
            // The wire colour and the drawer's closing are checked after a further 1.1 s.
            EngineLoop.RunSeconds(1.1f);
            Assert.Equal(Color.white, wire.material.color);
            Assert.Equal(1f, drawer.NormalizedAxisValue);
            Assert.True(warnings.Count == 0, string.Join("\n", warnings));
        }

        [Fact]
        public void CompleteEnginePartFromTheBrainCompletesThePartAndWarnsOnUnknownData()
        {
            BuildEngine();
            GameObject brainObject = new GameObject("EngineBrain");
            // The module is built inactive and activated after its three references are set.
            brainObject.SetActive(false);
            BrainControlledModule_Engine module = brainObject.AddComponent<BrainControlledModule_Engine>();
            JobScene.Set(module, "engineController", engine);
            JobScene.Set(module, "batteryBoxSlider", drawer);
            JobScene.Set(module, "fluidSphere", sphere);
            brainObject.SetActive(true);
            int completed = 0;
            // One effect instance is reused, so the counter rises by one on each call: 1, then 2,
            // then 3.
            BrainEffectInstance effect = new BrainEffectInstance(new BrainEffect(), null);
            effect.OnEffectCompleted += e => completed++;

            module.CompleteEnginePart(effect, sphereData);
            Assert.True(sphere.IsComplete);
            Assert.Contains("FluidSphere ACTIVATED", events);

            // Data with no matching part still completes the effect, but it logs the warning
            // checked below.
            module.CompleteEnginePart(effect, Data("SteeringWheel"));
            Assert.Contains("Attempted to complete engine part with data: SteeringWheel but no such part exists!", warnings);
            Assert.Equal(2, completed);

            module.ToggleBatteryDrawerAndFluidSphere(effect, false);
            Assert.False(drawer.Grabbable.enabled);
            Assert.False(sphere.enabled);
            Assert.Equal(3, completed);
        }

        [Fact]
        public void AnUnderchargedBatteryFailsAndOnlyAChargedOneClosesTheDrawer()
        {
            BuildEngine();
            GameObject flat = Battery(0.5f);
            // A battery at half charge fails and leaves the box incomplete.
            Place(flat, batteryPoint);
            Assert.Contains("BatteryBox FAILED", events);
            Assert.False(battery.IsComplete);

            Grab(flat);
            // Pulled off the point to (-0.6, 0.5, 0.3), which is expected to raise DEACTIVATED.
            rig.Hands[1].transform.position = new Vector3(-0.6f, 0.5f, 0.3f);
            EngineLoop.RunFrames(3);
            Input.isGrabbing = false;
            EngineLoop.RunFrames(3);
            Assert.Contains("BatteryBox DEACTIVATED", events);

            Place(Battery(1f), batteryPoint);
            Assert.True(battery.IsComplete);
            // Only the full battery activates the box, so ACTIVATED appears exactly once.
            Assert.Single(events, e => e == "BatteryBox ACTIVATED");
            EngineLoop.RunSeconds(1.1f);
            Assert.Equal(1f, drawer.NormalizedAxisValue);
        }

        [Fact]
        public void FillingEverySlotWithAWrongPartFailsWithAnErrorPulse()
        {
            BuildEngine();
            // The right part alone in one slot does not fail, because the second slot is still
            // empty.
            Place(spawner1.GetComponent<MonoBehaviourPrefabSpawner>().LastSpawnedPrefabGO, slot1);
            Assert.DoesNotContain("FindAPart FAILED", events);
            // A spanner in the second slot fills both slots with a wrong set, which is expected to
            // fail and pulse.
            Place(Item("Spanner", null, new Vector3(0.6f, 0.5f, 0.6f), Data("Spanner")), slot2);

            Assert.Contains("FindAPart FAILED", events);
            Assert.False(slots.IsComplete);
            Assert.True(errorPulse.enabled);
            EngineLoop.RunSeconds(1.1f);
            Assert.False(errorPulse.enabled);
        }

        [Fact]
        public void AWrongFluidFailsAtMostOnceInFiveSeconds()
        {
            BuildEngine();
            // The sphere now requires another fluid, so the can's fluid counts as wrong.
            JobScene.Set(sphere, "requiredFluidData", Data("Water"));
            EngineLoop.RunSeconds(5f);
            // The five-second wait comes first; the 3 s pour is shorter than five seconds, so
            // exactly one FAILED is expected.
            Pour(Can(new Vector3(1f, 0.5f, 0.6f)), 3f);

            Assert.Single(events.FindAll(e => e == "FluidSphere FAILED"));
            Assert.True(((ParticleSystem)JobScene.Get(sphere, "failParticles")).isPlaying);
            Assert.False(sphere.IsComplete);
        }
    }
}
