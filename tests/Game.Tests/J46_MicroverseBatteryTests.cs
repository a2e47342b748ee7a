/*
 * Exercises the microverse machine round. A battery docked on the machine opens the doors and
 * raises modules, a pull cord starts a round, lit module controls must be worked before their
 * timers end, and the charge, planet, progress bar, strike counters and logged events are checked
 * afterwards. Build assembles the machine, the planet maker, the cord and the slots from parts,
 * setting serialized fields by name through Add, then activates the root. Battery, Dock, PullCord
 * and PressNextLitButton move the debug hands a frame at a time so triggers and grabs register.
 * Ruleset pins every timer to a constant, so the seconds run by EngineLoop land on known outcomes.
 * The later tests drive single slots with dial, lever, slider and plug modules, and the battery
 * dispenser's effects, on their own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.Parts;

namespace Game.Tests
{
    public class J46_MicroverseBatteryTests : GameTest
    {
        readonly MasterHMDAndInputController rig;
        /// <summary>
        /// Collected from the constructor on. Tests compare the whole list, in order, against the
        /// events they expect.
        /// </summary>
        readonly List<string> events;
        readonly WorldItemData batteryData = JobScene.Asset<WorldItemData>("Battery");
        /// <summary>
        /// Two separate material instances. A lamp counts as lit only when its sharedMaterial is
        /// the on reference.
        /// </summary>
        readonly Material on = JobScene.Mat(), off = JobScene.Mat();
        readonly AudioClip success = JobScene.Clip("Success", 1f), failure = JobScene.Clip("Failure", 1f);
        /// <summary>
        /// Set by Build and usable only after it has run.
        /// </summary>
        AttachablePoint dock;
        UVScroll barScroll;
        GameObject planet, lava, civilization, cordMount, cordHandle;
        MicroverseMachineModuleSlot[] slots;
        GameObject[] strikes;
        AudioSourceHelper gameAudio;

        public J46_MicroverseBatteryTests()
        {
            rig = FirstScene.Create();
            events = JobScene.Events();
        }

        /// <summary>
        /// Reuses the component if the object already has one, otherwise adds it. fields must come
        /// in name, value pairs: i steps by two, with the name at i and the value at i + 1.
        /// </summary>
        static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            T c = go.GetComponent<T>() ?? go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                JobScene.Set(c, (string)fields[i], fields[i + 1]);
            }
            return c;
        }

        /// <summary>
        /// Every lamp starts on the off material, so LitButton and Lit only find lamps a module has
        /// switched on.
        /// </summary>
        MeshRenderer Lamp(GameObject parent, string name, Vector3 at)
        {
            MeshRenderer lamp = Part(parent, name, at).AddComponent<MeshRenderer>();
            lamp.sharedMaterial = off;
            return lamp;
        }

        // A buttons module as its prefab holds it: two buttons 0.3 m apart, each its own lamp.
        GameObject ButtonsModule()
        {
            // Buttons sit at x = 0 and x = 0.3 m. Each cap carries a lamp as its child, and that
            // lamp is handed to the module as the button's mesh.
            GameObject module = JobScene.Prefab("ButtonsModule");
            PushableButton[] buttons = new PushableButton[2];
            for (int i = 0; i < 2; i++)
            {
                GameObject cap = Part(module, "Button" + i, new Vector3(i * 0.3f, 0f, 0f));
                cap.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.02f, 0.05f);
                buttons[i] = cap.AddComponent<PushableButton>();
                Lamp(cap, "Lamp", Vector3.zero);
            }
            // GetComponentInChildren with true also finds lamps on inactive objects.
            Add<MicroverseModule_Buttons>(module, "buttons", buttons, "buttonMeshes", buttons.Select(b => b.GetComponentInChildren<MeshRenderer>(true)).ToArray(),
                "lightOnMaterial", on, "lightOffMaterial", off);
            return module;
        }

        /// <summary>
        /// Builds the layout for one battery kind, with a fresh buttons module for every slot. Both
        /// curves are flat at 1 and each min equals its max, so every module timer is 3 s and every
        /// gap between actions is 0.5 s. One module is active at a time, and two successful actions
        /// fill the battery, so each one adds half.
        /// </summary>
        MicroverseMachineRuleset Ruleset(WorldItemData battery, int slotCount)
        {
            MicroverseMachineRuleset rules = JobScene.Asset<MicroverseMachineRuleset>("Rules");
            rules.batteryItemData = battery;
            rules.modules = Enumerable.Range(0, slotCount).Select(i => ButtonsModule().GetComponent<MicroverseMachineModuleController>()).ToArray();
            rules.moduleTimerLengthCurve = rules.timeBetweenActionsCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
            rules.minModuleTimerLength = rules.maxModuleTimerLength = 3f;
            rules.minTimeBetweenActions = rules.maxTimeBetweenActions = 0.5f;
            rules.maxModulesActive = 1;
            rules.numActionsToFullCharge = 2;
            return rules;
        }

        // The machine, its planet maker and a battery dock in reach of the right hand, as the scene holds them.
        void Build(int slotCount, params MicroverseMachineRuleset[] rulesets)
        {
            UniqueObjectData planetData = JobScene.Asset<UniqueObjectData>("PlanetMaker");
            GameObject maker = JobScene.Inactive("PlanetMaker");
            maker.transform.position = new Vector3(0f, 1.5f, 3f);
            // Registered as a unique object with planetData; the machine finds it through
            // planetMakerUniqueObjectData.
            JobScene.Unique(maker, planetData);
            planet = Part(maker, "Planet", Vector3.up);
            lava = Part(planet, "Lava", Vector3.zero);
            civilization = Part(planet, "Civilization", Vector3.zero);
            // Shoot and grow durations of 0.1 s keep the planet's appearance short enough for the
            // waits used below.
            Add<MicroversePlanetMakerController>(maker, "planet", planet.transform, "lava", lava.AddComponent<MeshRenderer>(),
                "water", Part(planet, "Water", Vector3.zero).AddComponent<MeshRenderer>(), "terrain", Part(planet, "Terrain", Vector3.zero).AddComponent<MeshRenderer>(),
                "atmosphere", Part(planet, "Atmosphere", Vector3.zero).AddComponent<MeshRenderer>(), "civilization", civilization.transform,
                "waterStream", Part(maker, "Stream", Vector3.zero).AddComponent<ParticleSystem>(), "radiationRings", Part(maker, "Rings", Vector3.zero).AddComponent<ParticleSystem>(),
                "fanSpinner", Part(maker, "Fan", Vector3.zero).AddComponent<RotateAtSpeed>(), "waterStreamAudio", Part(maker, "A1", Vector3.zero).AddComponent<AudioSourceHelper>(),
                "radiationAudio", Part(maker, "A2", Vector3.zero).AddComponent<AudioSourceHelper>(), "fanAudio", Part(maker, "A3", Vector3.zero).AddComponent<AudioSourceHelper>(),
                "planetSpawnPoint", Part(maker, "Spawn", Vector3.zero).transform, "opaqueWaterMaterial", JobScene.Mat(), "planetShootDuration", 0.1f, "planetGrowDuration", 0.1f);
            // Every renderer under the maker gets its own material instance.
            foreach (MeshRenderer r in maker.GetComponentsInChildren<MeshRenderer>(true))
            {
                r.sharedMaterial = JobScene.Mat();
            }
            maker.SetActive(true);

            GameObject root = JobScene.Inactive("MicroverseMachine");
            root.transform.position = new Vector3(0f, 1f, 1f);
            // The dock's trigger sphere is where the battery is carried and released.
            dock = Add<AttachablePoint>(Part(root, "Dock", new Vector3(0.5f, 0.2f, -0.3f)), "data", JobScene.Asset<AttachablePointData>("BatteryDock"));
            dock.gameObject.AddComponent<SphereCollider>().isTrigger = true;
            GameObject bar = Part(root, "Bar", Vector3.up);
            bar.AddComponent<MeshRenderer>().sharedMaterial = JobScene.Mat();
            barScroll = bar.AddComponent<UVScroll>();

            // The tests expect this mount hidden until a battery that can still be charged is
            // docked.
            cordMount = Part(root, "CordMount", new Vector3(-0.5f, 0.5f, -0.3f));
            GameObject cord = Part(cordMount, "Cord", Vector3.zero);
            cordHandle = Part(cord, "Handle", Vector3.down * 0.05f);
            cordHandle.AddComponent<BoxCollider>().size = Vector3.one * 0.04f;
            cordHandle.AddComponent<Rigidbody>().isKinematic = true;
            // The cord fires once pulled past 0.3 m; PullCord drags it 0.4 m.
            Add<PullCordController>(cord, "pullCordColliders", new Collider[0], "pullCordGrabbable", cordHandle.AddComponent<GrabbableItem>(), "stringRenderer", cord.AddComponent<LineRenderer>(),
                "stringBaseTransform", cord.transform, "stringHandleTransform", cordHandle.transform, "lockedPositionTransform", Part(cord, "Rest", Vector3.down * 0.05f).transform,
                "activationPullThreshold", 0.3f);

            slots = new MicroverseMachineModuleSlot[slotCount];
            for (int i = 0; i < slotCount; i++)
            {
                // Slots are 0.8 m apart and centred: with two slots, x = -0.4 and x = 0.4.
                GameObject slot = Part(root, "Slot" + i, new Vector3(i * 0.8f - 0.4f, 0f, 0f));
                slots[i] = Add<MicroverseMachineModuleSlot>(slot, "moduleLocation", slot.transform, "moduleLight", Lamp(slot, "Light", Vector3.back * 0.2f),
                    "moduleAudioSource", Part(slot, "Audio", Vector3.zero).AddComponent<AudioSourceHelper>(), "failParticle", Part(slot, "Fail", Vector3.zero).AddComponent<ParticleSystem>(),
                    "emptyModuleObject", Part(slot, "Empty", Vector3.zero));
            }
            // Three strike counters; the third turning on ends the round.
            strikes = Enumerable.Range(0, 3).Select(i => Part(root, "Strike" + i, Vector3.zero)).ToArray();
            Animation anim = root.AddComponent<Animation>();
            // Each name matches a controller field. The loop below creates a 0.1 s clip per name,
            // adds it to the Animation and assigns it to that field.
            string[] clips = { "openDoors", "closeDoors", "openRipCord", "closeRipCord", "lockBattery", "unlockBatteryAnimationClip", "raiseModules", "lowerModules" };
            gameAudio = Part(root, "GameAudio", Vector3.zero).AddComponent<AudioSourceHelper>();
            Add<MicroverseMachineController>(root, "myWorldItem", JobScene.Item(root, JobScene.Asset<WorldItemData>("MicroverseMachine")), "batteryAttachPoint", dock,
                "progressBar", Add<MicroverseMachineProgressBar>(bar, "progressMesh", bar.GetComponent<MeshRenderer>(), "capMesh", Lamp(bar, "Cap", Vector3.zero), "uvScroll", barScroll),
                "planetMakerUniqueObjectData", planetData, "pullCord", cord.GetComponent<PullCordController>(), "pullCordInteractableCollider", cordHandle.GetComponent<Collider>(),
                "moduleSlots", slots, "strikeCounters", strikes, "rulesets", rulesets, "lightOffMaterial", off, "lightOnMaterial", on, "machineAnimation", anim,
                "gameAudioSourceHelper", gameAudio, "gameEndSuccessClip", success, "gameEndFailClip", failure, "moduleStartClip", new AudioClip[slotCount],
                "delayBeforeGameStart", 0.2f);
            foreach (string clip in clips)
            {
                AnimationClip c = JobScene.Anim(clip, 0.1f);
                anim.AddClip(c, clip);
                JobScene.Set(root.GetComponent<MicroverseMachineController>(), clip, c);
            }
            root.SetActive(true);
            // Two frames let the machine run its start-up before a test acts.
            EngineLoop.RunFrames(2);
        }

        // A battery of the given kind lying in the right hand's reach.
        MicroverseBatteryController Battery(WorldItemData data, float charge, bool infinite = false)
        {
            // Placed at the right hand so the grab in Dock picks it up.
            GameObject go = JobScene.Inactive("Battery");
            go.transform.position = rig.Hands[1].transform.position;
            go.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            go.AddComponent<Rigidbody>().isKinematic = true;
            go.AddComponent<AttachableItem>();
            JobScene.Item(go, data);
            MeshRenderer body = go.AddComponent<MeshRenderer>();
            body.sharedMaterials = new[] { JobScene.Mat(), JobScene.Mat() };
            MeshRenderer gauge = Lamp(go, "Gauge", Vector3.zero);
            // initialCharge is a fraction from 0 to 1. isInfiniteBattery switches the battery to
            // score counting on the text mesh.
            MicroverseBatteryController battery = Add<MicroverseBatteryController>(go, "gaugeTransform", gauge.transform, "gaugeMesh", gauge, "batteryMesh", body,
                "loopChargedAudioSourceHelper", Part(go, "Loop", Vector3.zero).AddComponent<AudioSourceHelper>(), "initialCharge", charge, "isInfiniteBattery", infinite,
                "infiniteBatteryScoreTextMesh", Part(go, "Score", Vector3.zero).AddComponent<TextMeshPro>());
            go.SetActive(true);
            return battery;
        }

        void SetGrabbing(int hand, bool grabbing)
        {
            rig.Hands[hand].GetDebugTrackedController().isGrabbing = grabbing;
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// Moves the hand in six equal steps, one frame each, so triggers see a path rather than a
        /// jump: step 3 is halfway. Two extra frames let the last contact settle.
        /// </summary>
        void HandTo(int hand, Vector3 to)
        {
            Vector3 from = rig.Hands[hand].transform.position;
            for (int i = 1; i <= 6; i++)
            {
                rig.Hands[hand].transform.position = Vector3.Lerp(from, to, i / 6f);
                EngineLoop.RunFrames(1);
            }
            EngineLoop.RunFrames(2);
        }

        // The right hand picks the battery up, brings it onto the dock and lets go; the doors open and the modules rise.
        void Dock(MicroverseBatteryController battery)
        {
            // The two frames let a just-built battery finish its start-up before the grab.
            EngineLoop.RunFrames(2);
            SetGrabbing(1, true);
            HandTo(1, dock.transform.position);
            SetGrabbing(1, false);
            // Moving the hand 0.5 m back clears the dock. The 0.5 s wait covers the 0.1 s lock,
            // door and raise animations.
            HandTo(1, dock.transform.position + Vector3.back * 0.5f);
            EngineLoop.RunSeconds(0.5f);
        }

        // The left hand grabs the cord's handle and pulls it down 0.4 m.
        void PullCord()
        {
            // The hand is taken off to a fixed spot so it does not touch the cord or the modules
            // afterwards.
            HandTo(0, cordHandle.transform.position);
            SetGrabbing(0, true);
            HandTo(0, cordHandle.transform.position + Vector3.down * 0.4f);
            SetGrabbing(0, false);
            HandTo(0, new Vector3(-0.25f, 1.2f, 0.3f));
        }

        /// <summary>
        /// Returns the first button whose lamp holds the on material, scanning slots in order, or
        /// null when none is lit.
        /// </summary>
        PushableButton LitButton()
        {
            foreach (MicroverseMachineModuleSlot slot in slots)
            {
                foreach (PushableButton button in slot.GetComponentsInChildren<PushableButton>())
                {
                    if (button.GetComponentInChildren<MeshRenderer>().sharedMaterial == on)
                    {
                        return button;
                    }
                }
            }
            return null;
        }

        // Waits for a lit button and pushes it with the right hand.
        void PressNextLitButton()
        {
            // Waits at most 120 frames for a module to light a button.
            for (int i = 0; i < 120 && LitButton() == null; i++)
            {
                EngineLoop.RunFrames(1);
            }
            PushableButton button = LitButton();
            Assert.NotNull(button);
            // The press is a touch: the hand moves onto the button, then 0.5 m back.
            HandTo(1, button.transform.position);
            HandTo(1, button.transform.position + Vector3.back * 0.5f);
        }

        [Fact]
        public void ChargingABatteryFillsTheBarTerraformsThePlanetAndRaisesActivated()
        {
            Build(2, Ruleset(batteryData, 2));
            MicroverseBatteryController battery = Battery(batteryData, 0f);
            // The cord stays hidden until a battery is docked.
            Assert.False(cordMount.activeSelf);

            Dock(battery);
            Assert.Same(dock, battery.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.True(slots.All(s => s.CurrentModule != null && s.CurrentModule.gameObject.activeSelf));
            Assert.True(cordMount.activeSelf);

            PullCord();
            EngineLoop.RunSeconds(0.5f);
            Assert.True(planet.activeSelf);
            // The docked battery cannot be picked up while a round runs.
            Assert.False(battery.GetComponent<PickupableItem>().enabled);
            PressNextLitButton();
            EngineLoop.RunSeconds(0.9f);
            // One of the two needed actions is done, so the bar reads about 0.5, checked to one
            // decimal.
            Assert.Equal(0.5f, barScroll.manualX, 1);
            PressNextLitButton();
            EngineLoop.RunSeconds(1.1f);

            Assert.Equal(1f, battery.CurrentChargePercentage);
            Assert.True(civilization.activeSelf);
            Assert.False(lava.activeSelf);
            // Once full, the bar is expected back near zero.
            Assert.True(barScroll.manualX < 0.05f);
            Assert.Same(success, gameAudio.Clip);
            // USED comes before ACTIVATED, and each is raised once.
            Assert.Equal(new[] { "MicroverseMachine USED", "MicroverseMachine ACTIVATED" }, events);

            // The planet goes, the battery is unlocked, and the cord stays away for a full battery.
            EngineLoop.RunSeconds(2.5f);
            Assert.False(planet.activeSelf);
            Assert.True(battery.GetComponent<PickupableItem>().enabled);
            Assert.False(cordMount.activeSelf);
        }

        [Fact]
        public void AModuleLoadedAsTheMachineIsSwitchedBackOnReportsOneCompletionOnce()
        {
            WorldItemData otherData = JobScene.Asset<WorldItemData>("OtherBattery");
            // Two rulesets, one per battery kind, each with one slot.
            Build(1, Ruleset(batteryData, 1), Ruleset(otherData, 1));
            MicroverseBatteryController first = Battery(batteryData, 0f);
            Dock(first);
            // Another kind is docked while the doors are still closing, then the machine is switched off and on.
            first.GetComponent<AttachableItem>().Detach();
            EngineLoop.RunFrames(2);
            Battery(otherData, 0f).GetComponent<AttachableItem>().AttachTo(dock);
            GameObject machine = dock.transform.parent.gameObject;
            machine.SetActive(false);
            machine.SetActive(true);
            int completions = 0;
            // Hooked up after the re-enable. One press must raise exactly one completion even
            // though modules were loaded for two kinds and the machine went off and on again.
            slots[0].OnModuleComplete += s => completions++;

            PullCord();
            PressNextLitButton();
            EngineLoop.RunFrames(2);
            Assert.Equal(1, completions);
        }

        [Theory]
        [InlineData(0f, "MICROVERSE_FAILED_A")]
        [InlineData(0.3f, "MICROVERSE_FAILED_B")]
        [InlineData(0.6f, "MICROVERSE_FAILED_C")]
        public void ThreeMissedModulesEndTheRoundWithTheFailureBandOfTheChargeWhichIsKept(float charge, string failed)
        {
            MicroverseMachineRuleset rules = Ruleset(batteryData, 1);
            // Timer 0.3 s and gap 0.1 s, so one miss costs about 0.4 s. By 0.6 s the first strike
            // shows but not the third; 1.5 s later all three are on.
            rules.minModuleTimerLength = rules.maxModuleTimerLength = 0.3f;
            rules.minTimeBetweenActions = rules.maxTimeBetweenActions = 0.1f;
            Build(1, rules);
            MicroverseBatteryController battery = Battery(batteryData, charge);
            Dock(battery);
            PullCord();
            EngineLoop.RunSeconds(0.6f);
            Assert.True(strikes[0].activeSelf);
            Assert.False(strikes[2].activeSelf);

            EngineLoop.RunSeconds(1.5f);
            Assert.True(strikes.All(s => s.activeSelf));
            // The failure event depends on the starting charge: 0 gives A, 0.3 gives B and 0.6
            // gives C. It is logged before USED.
            Assert.Equal(new[] { "MicroverseMachine " + failed + " Battery", "MicroverseMachine USED" }, events);
            // A lost round keeps the charge exactly where it was.
            Assert.Equal(charge, battery.CurrentChargePercentage);
            Assert.Same(failure, gameAudio.Clip);
            // Since the battery is not full, the cord comes out again 3.5 s later for another
            // round.
            EngineLoop.RunSeconds(3.5f);
            Assert.True(cordMount.activeSelf);
        }

        [Fact]
        public void ANonBatteryOnTheDockIsIgnoredAndTheCordStartsNothingWithoutARulesetOrForAFullBattery()
        {
            // Collects error logs from here on, to find the missing-layout message.
            List<string> errors = JobScene.Logs(LogType.Error);
            Build(1, Ruleset(batteryData, 1));
            GameObject can = JobScene.Inactive("Can");
            can.AddComponent<BoxCollider>();
            can.AddComponent<AttachableItem>();
            can.SetActive(true);
            // The can has no world item data, so it is not treated as a battery: no module loads
            // and the cord stays hidden.
            can.GetComponent<AttachableItem>().AttachTo(dock);
            EngineLoop.RunSeconds(1f);
            Assert.Null(slots[0].CurrentModule);
            Assert.False(cordMount.activeSelf);
            can.GetComponent<AttachableItem>().Detach();

            // A battery no ruleset knows: the doors open on empty slots, and the cord starts no round.
            MicroverseBatteryController stranger = Battery(JobScene.Asset<WorldItemData>("StrangeBattery"), 0f);
            Dock(stranger);
            // The unknown kind logs an error, yet the cord still comes out.
            Assert.Contains(errors, e => e.Contains("no layout was found"));
            Assert.True(cordMount.activeSelf);
            PullCord();
            EngineLoop.RunSeconds(2f);
            // With no layout nothing lights, the handle's collider stays enabled, and no event is
            // logged.
            Assert.Null(LitButton());
            Assert.True(cordHandle.GetComponent<Collider>().enabled);
            Assert.Empty(events);

            // A full battery: the cord does not come out.
            stranger.GetComponent<AttachableItem>().Detach();
            EngineLoop.RunSeconds(1f);
            // A charge of 1 means full: the module loads, but the cord stays hidden and the
            // battery can still be picked up.
            MicroverseBatteryController full = Battery(batteryData, 1f);
            EngineLoop.RunFrames(2);
            full.GetComponent<AttachableItem>().AttachTo(dock);
            EngineLoop.RunSeconds(1f);
            Assert.NotNull(slots[0].CurrentModule);
            Assert.False(cordMount.activeSelf);
            Assert.True(full.GetComponent<PickupableItem>().enabled);
        }

        [Fact]
        public void AnInfiniteBatteryCountsItsScoreKeepsTheHighScoreAndEarnsTheAchievementAt900()
        {
            // Collects plain log lines, to find the achievement message.
            List<string> logs = JobScene.Logs(LogType.Log);
            MicroverseMachineRuleset rules = Ruleset(batteryData, 2);
            // 1 s module timers leave enough time for the two presses.
            rules.minModuleTimerLength = rules.maxModuleTimerLength = 1f;
            Build(2, rules);
            // An infinite battery counts successful actions as a score instead of finishing the
            // round when full.
            MicroverseBatteryController battery = Battery(batteryData, 0f, true);
            Dock(battery);
            PullCord();
            PressNextLitButton();
            PressNextLitButton();
            TextMeshPro score = battery.GetComponentInChildren<TextMeshPro>();
            // The score is shown zero-padded to four digits: 2 actions give "0002". The stored
            // high score follows it.
            Assert.Equal("0002", score.text);
            Assert.Equal(2, PlayerPrefs.GetInt("RickAndMortySimSave-MicroverseBatteryHighScore"));

            // Full charge rebuilds the planet and the round goes on until three modules are missed.
            EngineLoop.RunSeconds(1f);
            Assert.True(planet.activeSelf);
            Assert.False(strikes[2].activeSelf);
            EngineLoop.RunSeconds(5f);
            Assert.True(strikes[2].activeSelf);
            // The round ends after three misses with the charge back at 0 and the success clip,
            // and ACTIVATED is never raised.
            Assert.Equal(0f, battery.CurrentChargePercentage);
            Assert.Same(success, gameAudio.Clip);
            Assert.DoesNotContain("MicroverseMachine ACTIVATED", events);

            battery.ResetInfiniteBatteryCounter();
            // With the high score at 898, 899 increments still unlock nothing; the 900th shows
            // "0900" and logs the FullyCharged achievement.
            GlobalStorage.Instance.GameStateData.SetMicroverseBatteryHighScore(898);
            for (int i = 0; i < 899; i++)
            {
                battery.AddToInifinteBatteryCounter();
            }
            Assert.DoesNotContain(logs, l => l.StartsWith("Achievement unlocked"));
            battery.AddToInifinteBatteryCounter();
            Assert.Equal("0900", score.text);
            Assert.Contains(logs, l => l.StartsWith("Achievement unlocked: FullyCharged"));
        }

        // One slot with the given module loaded, in reach of the right hand, as the machine holds it.
        MicroverseMachineModuleSlot Slot(GameObject module, out List<string> outcomes)
        {
            // A single slot outside any machine, loaded for batteryData.
            GameObject go = JobScene.Inactive("Slot");
            go.transform.position = new Vector3(0.5f, 1.2f, 0.5f);
            MicroverseMachineModuleSlot slot = Add<MicroverseMachineModuleSlot>(go, "moduleLocation", go.transform, "moduleLight", Lamp(go, "Light", Vector3.down),
                "moduleAudioSource", Part(go, "Audio", Vector3.zero).AddComponent<AudioSourceHelper>(), "failParticle", Part(go, "Fail", Vector3.zero).AddComponent<ParticleSystem>(),
                "emptyModuleObject", Part(go, "Empty", Vector3.zero));
            go.SetActive(true);
            slot.SetLightMaterials(off, on);
            slot.AddModule(batteryData, module.GetComponent<MicroverseMachineModuleController>());
            slot.TryLoadModule(batteryData);
            // Outcomes are added to a local copy because a lambda cannot capture an out parameter.
            // Each entry is "complete" or "fail", in the order raised.
            List<string> log = outcomes = new List<string>();
            slot.OnModuleComplete += s => log.Add("complete");
            slot.OnModuleFail += s => log.Add("fail");
            EngineLoop.RunFrames(2);
            return slot;
        }

        /// <summary>
        /// Index of the first lamp holding the on material, or -1 when none is lit.
        /// </summary>
        static int Lit(MeshRenderer[] lamps, Material on)
        {
            return Array.FindIndex(lamps, l => l.sharedMaterial == on);
        }

        // A dial or lever turning about Y, grabbed by a knob 0.1 m out along X.
        static GameObject Hinge(GameObject module, params object[] fields)
        {
            GameObject hinge = Part(module, "Hinge", Vector3.zero);
            Part(hinge, "Knob", new Vector3(0.1f, 0f, 0f)).AddComponent<BoxCollider>().size = Vector3.one * 0.03f;
            hinge.AddComponent<Rigidbody>();
            hinge.AddComponent<GrabbableItem>();
            Add<GrabbableHinge>(hinge, fields);
            return hinge;
        }

        // The right hand takes the knob and turns it about the slot to the given angle, then lets go.
        void Turn(MicroverseMachineModuleSlot slot, float from, float to)
        {
            // Keeps the hand on a 0.1 m circle around the slot, matching the knob's arm, and lerps
            // the angle over ten frames: from 0 to 60 moves 6 degrees per frame.
            Vector3 pivot = slot.transform.position, arm = new Vector3(0.1f, 0f, 0f);
            HandTo(1, pivot + Quaternion.AngleAxis(from, Vector3.up) * arm);
            SetGrabbing(1, true);
            for (int i = 1; i <= 10; i++)
            {
                rig.Hands[1].transform.position = pivot + Quaternion.AngleAxis(Mathf.Lerp(from, to, i / 10f), Vector3.up) * arm;
                EngineLoop.RunFrames(1);
            }
            SetGrabbing(1, false);
            HandTo(1, pivot + Vector3.back * 0.5f);
        }

        [Fact]
        public void TheDialAndTheLeverCompleteOnlyAtTheLitPosition()
        {
            GameObject dialModule = JobScene.Inactive("DialModule");
            MeshRenderer[] lamps = Enumerable.Range(0, 4).Select(i => Lamp(dialModule, "Lamp" + i, Vector3.down)).ToArray();
            // upperAngle 90 with four snap points gives notches at 0, 30, 60 and 90 degrees. The
            // knob starts at 0, so the lit notch is never 0.
            Add<MicroverseModule_Dial>(dialModule, "dial", Hinge(dialModule, "axis", IndirectGrabbableController.AxisTypes.Y, "upperAngle", 90f, "numSnapPoints", 4).GetComponent<GrabbableHinge>(),
                "lights", lamps, "lightOnMaterial", on, "lightOffMaterial", off);
            List<string> outcomes;
            MicroverseMachineModuleSlot slot = Slot(dialModule, out outcomes);

            slot.StartModule(5f);
            int lit = Lit(lamps, on);
            Assert.True(lit > 0);
            // Turned to another notch first: nothing; then to the lit one, 30 degrees a notch.
            int other = lit == 1 ? 2 : 1;
            Turn(slot, 0f, other * 30f);
            Assert.Empty(outcomes);
            Turn(slot, other * 30f, lit * 30f);
            Assert.Equal(new[] { "complete" }, outcomes);
            // Completion switches off every dial lamp and the slot's own light.
            Assert.Equal(-1, Lit(lamps, on));
            Assert.Same(off, slot.GetComponentsInChildren<MeshRenderer>()[0].sharedMaterial);

            GameObject leverModule = JobScene.Inactive("LeverModule");
            MeshRenderer upper = Lamp(leverModule, "Upper", Vector3.down), lower = Lamp(leverModule, "Lower", Vector3.down);
            // The lever starts locked low, so the first round lights the upper lamp; turning to 95
            // degrees, past the 90 degree limit, reaches the upper lock.
            Add<MicroverseModule_Lever>(leverModule, "lever", Hinge(leverModule, "axis", IndirectGrabbableController.AxisTypes.Y, "upperAngle", 90f,
                "initialLock", LimitedIndirectGrabbableController.LockingPosition.Lower).GetComponent<GrabbableHinge>(), "upperLight", upper, "lowerLight", lower,
                "lightOnMaterial", on, "lightOffMaterial", off);
            slot = Slot(leverModule, out outcomes);
            slot.StartModule(5f);
            Assert.Same(on, upper.sharedMaterial);
            Turn(slot, 0f, 95f);
            Assert.Equal(new[] { "complete" }, outcomes);
            // Resting up, the next round asks for the lower lock.
            slot.StartModule(5f);
            Assert.Same(on, lower.sharedMaterial);
        }

        [Fact]
        public void TheSliderCompletesAtTheLitNotchAndAStrayPlugGoesBackToItsPoint()
        {
            GameObject sliderModule = JobScene.Inactive("SliderModule");
            MeshRenderer[] lamps = Enumerable.Range(0, 3).Select(i => Lamp(sliderModule, "Lamp" + i, Vector3.down)).ToArray();
            GameObject knob = Part(sliderModule, "Knob", Vector3.zero);
            knob.AddComponent<BoxCollider>().size = Vector3.one * 0.03f;
            knob.AddComponent<Rigidbody>();
            // upperPosition 0.3 m with three snap points gives notches at 0, 0.15 and 0.3 m. The
            // hand moves 0.15 m per notch: a lit index of 2 means 0.3 m.
            Add<MicroverseModule_Slider>(sliderModule, "slider", Add<GrabbableSlider>(knob, "axis", IndirectGrabbableController.AxisTypes.X, "upperPosition", 0.3f, "numSnapPoints", 3),
                "sliderGrabbable", knob.GetComponent<GrabbableItem>(), "lights", lamps, "lightOnMaterial", on, "lightOffMaterial", off);
            List<string> outcomes;
            MicroverseMachineModuleSlot slot = Slot(sliderModule, out outcomes);
            slot.StartModule(5f);
            int lit = Lit(lamps, on);
            HandTo(1, knob.transform.position);
            SetGrabbing(1, true);
            HandTo(1, knob.transform.position + Vector3.right * 0.15f * lit);
            SetGrabbing(1, false);
            Assert.Equal(new[] { "complete" }, outcomes);

            // The plug starts on point 0 and must go to the lit point; carried off and dropped, it comes back.
            WorldItemData plugData = JobScene.Asset<WorldItemData>("Plug");
            GameObject plug = JobScene.Prefab("Plug");
            plug.AddComponent<BoxCollider>().size = Vector3.one * 0.04f;
            plug.AddComponent<Rigidbody>().isKinematic = true;
            plug.AddComponent<AttachableItem>();
            JobScene.Item(plug, plugData);
            GameObject plugModule = JobScene.Inactive("PlugModule");
            BoxCollider area = plugModule.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = Vector3.one * 1.5f;
            // Three points 0.3 m apart. Only point 0 is populated, with the plug prefab.
            AttachablePoint[] points = Enumerable.Range(0, 3).Select(i => Add<AttachablePoint>(Part(plugModule, "Point" + i, new Vector3(0.3f * i, 0f, 0f)),
                "prefabsToPopulateWith", i == 0 ? new[] { plug } : new GameObject[0])).ToArray();
            foreach (AttachablePoint point in points)
            {
                SphereCollider trigger = point.gameObject.AddComponent<SphereCollider>();
                trigger.isTrigger = true;
                trigger.radius = 0.05f;
            }
            lamps = points.Select(p => Lamp(p.gameObject, "Lamp", Vector3.down)).ToArray();
            // The module's 1.5 m trigger box reports bodies entering and leaving its area.
            Add<MicroverseModule_Attachables>(plugModule, "attachablePoints", points, "lights", lamps, "lightOnMaterial", on, "lightOffMaterial", off,
                "rbEvents", plugModule.AddComponent<RigidbodyEnterExitTriggerEvents>(), "plugData", plugData);
            slot = Slot(plugModule, out outcomes);
            AttachableItem placed = points[0].GetAttachedObject(0);
            Assert.NotNull(placed);

            HandTo(1, placed.transform.position);
            SetGrabbing(1, true);
            // The plug is carried 2 m back and dropped, then found on point 0 again.
            HandTo(1, placed.transform.position + Vector3.back * 2f);
            SetGrabbing(1, false);
            Assert.Same(points[0], placed.CurrentlyAttachedTo);

            slot.StartModule(5f);
            lit = Lit(lamps, on);
            // The lit point is never point 0, where the plug already sits.
            Assert.True(lit > 0);
            HandTo(1, placed.transform.position);
            SetGrabbing(1, true);
            HandTo(1, points[lit].transform.position);
            SetGrabbing(1, false);
            EngineLoop.RunFrames(2);
            Assert.Same(points[lit], placed.CurrentlyAttachedTo);
            Assert.Equal(new[] { "complete" }, outcomes);
        }

        [Fact]
        public void TheDispenserLocksAndUnlocksBatteriesByDifficulty()
        {
            GameObject easy = new GameObject("Easy"), medium = new GameObject("Medium"), hard = new GameObject("Hard");
            GameObject mediumCover = new GameObject("MediumCover"), hardCover = new GameObject("HardCover");
            GameObject go = JobScene.Inactive("Dispenser");
            go.AddComponent<BrainControlledObjectInstance>();
            BrainControlledModule_BatteryDispenser dispenser = go.AddComponent<BrainControlledModule_BatteryDispenser>();
            // The match type is private and nested, so it is found by reflection and built from an
            // object and its difficulty.
            Type match = typeof(BrainControlledModule_BatteryDispenser).GetNestedType("BatteryDifficultyMatch", System.Reflection.BindingFlags.NonPublic);
            Array batteries = Array.CreateInstance(match, 3);
            batteries.SetValue(Activator.CreateInstance(match, easy, BatteryDifficulty.Easy), 0);
            batteries.SetValue(Activator.CreateInstance(match, medium, BatteryDifficulty.Medium), 1);
            batteries.SetValue(Activator.CreateInstance(match, hard, BatteryDifficulty.Hard), 2);
            Add<BrainControlledModule_BatteryDispenser>(go, "batteries", batteries, "mediumBatteryCover", mediumCover, "hardBatteryCover", hardCover);
            go.SetActive(true);
            EngineLoop.RunFrames(2);
            // Before any effect, every battery and the medium cover are active.
            Assert.True(easy.activeSelf && medium.activeSelf && hard.activeSelf && mediumCover.activeSelf);

            // Unlocking Medium leaves easy and medium out, hides hard and the medium cover, and
            // shows the hard cover.
            JobScene.EffectRun unlock = JobScene.RunEffect(dispenser, "UnlockBattery", BatteryDifficulty.Medium);
            EngineLoop.RunFrames(2);
            Assert.True(unlock.Completed);
            Assert.True(easy.activeSelf && medium.activeSelf && hardCover.activeSelf);
            Assert.False(hard.activeSelf || mediumCover.activeSelf);

            // Locking Medium hides medium and hard and shows the medium cover again.
            JobScene.EffectRun lockEffect = JobScene.RunEffect(dispenser, "LockBattery", BatteryDifficulty.Medium);
            EngineLoop.RunFrames(2);
            Assert.True(lockEffect.Completed);
            Assert.True(easy.activeSelf && mediumCover.activeSelf);
            Assert.False(medium.activeSelf || hard.activeSelf);
        }
    }
}
