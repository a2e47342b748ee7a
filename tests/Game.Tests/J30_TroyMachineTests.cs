/*
 * Builds a Troy game scene in code and drives it with a simulated right hand. The scene holds the
 * prize machine with its spinner, delivery pad and brain variables, and a washer, dryer and swap
 * switch that share the machine's wall. Each test first calls Build, which fills the fields that
 * Turn, Pull and the assertions use. Every bool brain variable the machine reads is registered
 * through SetVariable before the machine is enabled. Event and log lists are captured just before
 * the step under test, so they hold only what that step produces.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.JobScene;

namespace Game.Tests
{
    public class J30_TroyMachineTests : GameTest
    {
        /// <summary>
        /// The same asset instances are passed to Unique and to the references other components
        /// hold, so switchData marks the switch object and is also what the dryer gets as
        /// troySwitchUniqueData.
        /// </summary>
        private UniqueObjectData troyData = Asset<UniqueObjectData>("TroyGame"), machineData = Asset<UniqueObjectData>("TroyMachine"),
            washerData = Asset<UniqueObjectData>("Washer"), dryerData = Asset<UniqueObjectData>("Dryer"), switchData = Asset<UniqueObjectData>("TroySwitch");
        private MasterHMDAndInputController rig;
        private TroyMachineController machine;
        private TroyActivationSwitchController swap;
        private GrabbableHinge swapLever;
        private BrainControlledModule_TroySwitch switchBrain;
        private TextMeshPro message;
        private TextMeshPro[] rows;
        private GameObject firstPrize;
        private WashingMachineController washer;
        private DryerController dryer;
        /// <summary>
        /// The tests keep these clips in fields because IsPlaying compares against these exact
        /// instances.
        /// </summary>
        private AudioClip error = Clip("Error", 0.5f), fail = Clip("Fail", 0.5f), success = Clip("Success", 3f);

        // A lever turning about X, its handle 0.3 above the pivot; the hand pulls it from +Y towards +Z.
        private static GrabbableHinge Lever(string name, Vector3 at, LimitedIndirectGrabbableController.LockingPosition rest)
        {
            // The object stays inactive until its collider, item and hinge lock are set, so they
            // are in place when SetActive(true) enables it.
            GameObject go = Inactive(name);
            go.transform.position = at;
            go.AddComponent<Rigidbody>();
            BoxCollider handle = go.AddComponent<BoxCollider>();
            // The 0.6-tall box is shifted up by 0.3, so it spans from the pivot to 0.6 above it,
            // and the 0.3 point that Turn grabs is its middle.
            handle.size = new Vector3(0.1f, 0.6f, 0.1f);
            handle.center = new Vector3(0f, 0.3f, 0f);
            go.AddComponent<GrabbableItem>();
            Item(go, Asset<WorldItemData>(name));
            GrabbableHinge hinge = go.AddComponent<GrabbableHinge>();
            // The resting lock is set before activation, which is how the laundry doors get
            // different starting positions: the washer door uses Lower, and the dryer door and
            // lint trap use Upper.
            Set(hinge, "initialLock", rest);
            go.SetActive(true);
            return hinge;
        }

        /// <summary>
        /// Registers a bool variable in the brain manager's status table the first time a name is
        /// seen, then sets its value. Calling it again with the same name only changes the value.
        /// </summary>
        private static void SetVariable(string name, bool value)
        {
            Dictionary<string, BrainVariableStatusController> variables = BrainManager.Instance.VariableListStatus.VariableStatuses;
            if (!variables.ContainsKey(name))
            {
                // A variable the designer listed in BrainVariableList, as its asset holds it.
                BrainVariable variable = new BrainVariable(name, BrainVariable.BrainVariableDataTypes.Bool);
                // Every variable built here gets a new, empty cause group of its own.
                Set(variable, "causeGroup", new BrainCauseGroup());
                variables[name] = new BrainVariableStatusController(variable);
            }
            BrainManager.Instance.VariableListStatus.SetVariable(name, value);
        }

        /// <summary>
        /// Builds one variable-and-label pair for the machine data and registers the variable as
        /// false, so every role starts unset until a test turns it on.
        /// </summary>
        private static TroyMachineController.TroyVariableData Role(string variable, string label)
        {
            TroyMachineController.TroyVariableData role = new TroyMachineController.TroyVariableData();
            SetAll(role, "brainVariableName", variable, "customName", label);
            SetVariable(variable, false);
            return role;
        }

        /// <summary>
        /// Order matters: the rig, the Troy manager, the spinner and the delivery pad exist before
        /// the machine that references them. The laundry is built last and then three frames run so
        /// every component has started.
        /// </summary>
        private void Build()
        {
            rig = FirstScene.Create();
            GameObject troy = Inactive("TroyGame");
            Unique(troy, troyData);
            SetAll(troy.AddComponent<BrainControlledModule_TroyManager>(), "intersceneLabel", Child<TextMeshPro>(troy, "AgeLabel"), "scalablePersistentObjectsRoot", troyData);
            troy.SetActive(true);

            GameObject spinnerGo = Inactive("Spinner");
            SpinnerSelector spinner = spinnerGo.AddComponent<SpinnerSelector>();
            Transform wheel = Child<Transform>(spinnerGo, "Wheel");
            // Eight faces round the wheel's X axis, the pointer above it.
            Transform[] faces = Enumerable.Range(0, 8).Select(i => Child<Transform>(wheel.gameObject, "Face" + i)).ToArray();
            for (int i = 0; i < 8; i++)
            {
                faces[i].localPosition = Quaternion.AngleAxis(45f * i, Vector3.right) * new Vector3(0f, 0.5f, 0f);
            }
            Transform pointer = Child<Transform>(spinnerGo, "Pointer");
            pointer.localPosition = new Vector3(0f, 0.6f, 0f);
            MeshRenderer lights = Child<MeshRenderer>(spinnerGo, "Lights");
            lights.material = Mat();
            // A spin lasts between 1 and 1.5 seconds, which the 16-second waits in the tests
            // easily cover.
            SetAll(spinner, "spinner", wheel, "faces", faces, "selectionPoint", pointer, "lightsUVScroll", lights.gameObject.AddComponent<UVScroll>(),
                "spinnerClickSounds", new[] { Clip("Click", 0.05f) }, "spinDurationMin", 1f, "spinDurationMax", 1.5f);
            spinnerGo.SetActive(true);

            GameObject delivery = Inactive("DeliveryPad");
            PackageDeliveryTeleportSystem pad = delivery.AddComponent<PackageDeliveryTeleportSystem>();
            SetAll(pad, "deliveryLocation", Child<Transform>(delivery, "DeliveryLocation"), "wireframeMaterial", Mat());
            delivery.SetActive(true);

            GameObject go = Inactive("TroyMachine");
            Unique(go, machineData);
            machine = go.AddComponent<TroyMachineController>();
            // Fields are written straight onto the machine's own Data, JobData and ChildData
            // objects, not onto copies.
            TroyMachineController.TroyGameData data = machine.Data;
            // The life summary reads these brain variables.
            SetAll(data, "schoolRoles", new List<TroyMachineController.TroyVariableData> { Role("Nerd", "Nerd"), Role("Jock", "Jock") },
                "popularityBrainVariable", Role("Popular", "Popular"));
            // Janitor and Cop fill the first-job row and Mayor the second-job row. Jailed is only
            // named here, so it is registered separately below.
            SetAll(data.JobData, "firstJobs", new List<TroyMachineController.TroyVariableData> { Role("Janitor", "Janitor"), Role("Cop", "Cop") },
                "secondJobs", new List<TroyMachineController.TroyVariableData> { Role("Mayor", "Mayor") }, "jailedBecauseOfFirstJobVariableName", "Jailed");
            SetAll(data.ChildData, "hadChildBrainVariableName", "HadChild", "droppedChildBrainVariableName", "DroppedChild");
            // These three variables are passed by name rather than through Role, so they have to
            // be registered to false by hand.
            SetVariable("Jailed", false);
            SetVariable("HadChild", false);
            SetVariable("DroppedChild", false);
            MeshRenderer tickets = Child<MeshRenderer>(go, "Tickets");
            tickets.material = Mat();
            // Five text rows take the summary lines. Unused rows are left as empty strings.
            rows = Enumerable.Range(0, 5).Select(i => Child<TextMeshPro>(go, "Row" + i)).ToArray();
            // The first test expects a "FirstPrize(Clone)" after its first spin, and later spins
            // use the eight Prize prefabs.
            firstPrize = Prefab("FirstPrize");
            // The message formats work as string formats: "Spins: {0}" with one spin left shows
            // "Spins: 1". The prize lever sits at (1, 1, 1.5) and rests Lower.
            SetAll(machine, "troyUniqueObjectData", troyData, "displayScreen", Child<Transform>(go, "Screen").gameObject,
                "startInstructions", Child<Transform>(go, "Instructions").gameObject, "ageDisplay", Child<TextMeshPro>(go, "Age"),
                "statusDisplays", rows, "spinner", spinner, "spinnerLever", Lever("PrizeLever", new Vector3(1f, 1f, 1.5f), LimitedIndirectGrabbableController.LockingPosition.Lower),
                "messageScreen", message = Child<TextMeshPro>(go, "Message"), "pullHandleText", Child<Transform>(go, "PullHandle").gameObject,
                "defaultMessage", "Play Troy!", "playCountMessage", "Spins: {0}", "errorMessage", "No spins!", "ticketUVScroll", tickets.gameObject.AddComponent<UVScroll>(),
                "deliverSystem", pad, "prizes", Enumerable.Range(0, 8).Select(i => Prefab("Prize" + i)).ToArray(), "guaranteedFirstPrize", firstPrize,
                "gameMachineSoundPosition", go.transform, "prizeMachineSoundPosition", go.transform, "errorSound", error, "gameCompleteSound", Clip("Ding", 0.2f),
                "ticketFeedAudio", go.AddComponent<AudioSourceHelper>(), "wonPrizeSound", Clip("Won", 0.5f));
            // The machine is enabled only after every reference above is assigned.
            go.SetActive(true);
            BuildLaundry();
            EngineLoop.RunFrames(3);
        }

        // The washer and dryer the swap lever hides, their doors open.
        private void BuildLaundry()
        {
            GameObject w = Inactive("Washer");
            Unique(w, washerData);
            washer = w.AddComponent<WashingMachineController>();
            Transform drum = Child<Transform>(w, "Drum");
            // Each drum is a trigger collider with enter/exit events, which the item and particle
            // collection zones on the same object use.
            drum.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            drum.gameObject.AddComponent<RigidbodyEnterExitTriggerEvents>();
            PushableButton washerButton = Child<PushableButton>(w, "Button");
            SetAll(washer, "worldItem", Item(w, Asset<WorldItemData>("Washer")), "itemCollectionZone", drum.gameObject.AddComponent<ItemCollectionZone>(),
                "fluidCollectionZone", drum.gameObject.AddComponent<ParticleCollectionZone>(), "buttons", new[] { washerButton },
                "doorHinge", Lever("WasherDoor", new Vector3(5f, 1f, 0f), LimitedIndirectGrabbableController.LockingPosition.Lower),
                "stopPushingLaundryThrough", Child<BoxCollider>(w, "Blocker"), "lorvevelAudioSource", w.AddComponent<AudioSourceHelper>());
            w.SetActive(true);

            GameObject d = Inactive("Dryer");
            Unique(d, dryerData);
            dryer = d.AddComponent<DryerController>();
            Transform dryerDrum = Child<Transform>(d, "Drum");
            dryerDrum.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            dryerDrum.gameObject.AddComponent<RigidbodyEnterExitTriggerEvents>();
            SetAll(dryer, "itemCollectionZone", dryerDrum.gameObject.AddComponent<ItemCollectionZone>(), "worldItem", Item(d, Asset<WorldItemData>("Dryer")),
                "doorHinge", Lever("DryerDoor", new Vector3(-5f, 1f, 0f), LimitedIndirectGrabbableController.LockingPosition.Upper),
                "lintTrapHinge", Lever("LintTrap", new Vector3(-6f, 1f, 0f), LimitedIndirectGrabbableController.LockingPosition.Upper),
                "buttons", new[] { Child<PushableButton>(d, "Button") }, "cartridgeSlot", Child<AttachablePoint>(d, "CartridgeSlot"),
                "troySwitchUniqueData", switchData, "dryerPortal", Child<Transform>(d, "Portal").gameObject, "lorvevelAudioSource", d.AddComponent<AudioSourceHelper>());
            d.SetActive(true);

            // The switch finds the washer, dryer and machine through the same UniqueObjectData
            // assets that were registered with Unique above.
            GameObject s = Inactive("TroySwitch");
            Unique(s, switchData);
            swap = s.AddComponent<TroyActivationSwitchController>();
            // The swap lever rests Upper at (-1, 1, 1.5). The tests flip it with Turn from 90 down
            // to 0.
            SetAll(swap, "troySwitch", swapLever = Lever("SwapLever", new Vector3(-1f, 1f, 1.5f), LimitedIndirectGrabbableController.LockingPosition.Upper),
                "washerUniqueObjectData", washerData, "dryerUniqueObjectData", dryerData, "troyMachineUniqueObjectData", machineData,
                "anim", s.AddComponent<Animator>(), "washerAndDryerSwapAnimClip", Anim("Swap", 2f), "troyText", Child<TextMeshPro>(s, "TroyText"),
                "errorText", Child<TextMeshPro>(s, "ErrorText"), "successClip", success, "failClip", fail);
            // The brain module wraps the switch controller, and the tests call its "AllowTroy" and
            // "Select" effects through RunEffectNow.
            switchBrain = s.AddComponent<BrainControlledModule_TroySwitch>();
            Set(switchBrain, "troyActivationSwitchController", swap);
            s.SetActive(true);
        }

        // The right hand takes the lever's handle and turns it from one angle to another (0: handle up, 90: towards +Z).
        private void Turn(GrabbableHinge lever, float from, float to)
        {
            // Hands[1] is the hand these tests treat as the right one.
            HandController hand = rig.Hands[1];
            // Rotating (0, 0.3, 0) about X by the angle gives the handle point: 0 gives (0, 0.3,
            // 0) above the pivot and 90 gives (0, 0, 0.3).
            Vector3 Handle(float angle) => lever.transform.position + Quaternion.AngleAxis(angle, Vector3.right) * new Vector3(0f, 0.3f, 0f);
            // The hand reaches the handle and waits two frames before gripping, so the grab starts
            // while it overlaps the collider.
            hand.transform.position = Handle(from);
            EngineLoop.RunFrames(2);
            hand.GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            // Ten equal steps, one frame each. For 0 to 90 that is 9 degrees per step, ending
            // exactly on the target angle when i is 10.
            for (int i = 1; i <= 10; i++)
            {
                hand.transform.position = Handle(Mathf.Lerp(from, to, i / 10f));
                EngineLoop.RunFrames(1);
            }
            // The hand lets go and two frames run, so the hinge settles before the next call.
            hand.GetDebugTrackedController().isGrabbing = false;
            EngineLoop.RunFrames(2);
        }

        // A pull of the prize lever: down to its far end and back up.
        private void Pull()
        {
            // One pull is a full stroke and back, which is what spends one spin.
            Turn(machine.SpinnerLever, 0f, 90f);
            Turn(machine.SpinnerLever, 90f, 0f);
        }

        [Fact]
        public void AFinishedGameEarnsASpinThatDeliversThePrizeAndTheLeverSwapsInTheMachine()
        {
            Build();
            // With these four variables set, the summary should read Jock, cool, Cop, then Mayor,
            // and no kids, since HadChild stays false.
            SetVariable("Jock", true);
            SetVariable("Popular", true);
            SetVariable("Cop", true);
            SetVariable("Mayor", true);
            List<string> events = Events();
            List<string> errors = Logs(LogType.Error, LogType.Exception);

            // One ready call earns one spin and also redraws the summary rows and the spin
            // counter.
            machine.SetSpinnerReadyToDispense();
            Assert.Equal(new[] { "Student Type: Jock", "Was Cool: Yes", "1st Job: Cop", "2nd Job: Mayor", "# of Kids: 0" }, rows.Select(r => r.text));
            Assert.Equal("Spins: 1", message.text);

            // The pull spends the only spin and starts dispensing. The 16-second run covers the
            // spin and the delivery that follows.
            Pull();
            Assert.Equal(0, machine.NumberOfSpins);
            Assert.Contains("PrizeLever ACTIVATED", events);
            Assert.True(machine.IsDispensingPrize);
            EngineLoop.RunSeconds(16f);
            Assert.False(machine.IsDispensingPrize);
            Assert.NotNull(GameObject.Find("FirstPrize(Clone)"));

            // The swap has to be allowed before the lever flip counts. The last test shows what
            // happens without this.
            Assert.True(RunEffectNow(switchBrain, "AllowTroy"));
            Turn(swapLever, 90f, 0f);
            EngineLoop.RunSeconds(1f);
            // After the swap, the dryer door is expected at 0 and the washer door at 1.
            Assert.Equal(0f, dryer.DoorHinge.NormalizedAxisValue);
            Assert.Equal(1f, washer.DoorHinge.NormalizedAxisValue);
            Assert.True(BrainManager.Instance.VariableListStatus.VariableStatuses["TroyMachineSwitchActivated"].GetBoolValue());
            Assert.Contains("SwapLever ACTIVATED", events);
            Assert.True(swap.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ToTroy"));
            Assert.True(IsPlaying(success));
            // The prize lever is expected to stay disabled while the 2-second "Swap" clip plays.
            // The extra 2.5 seconds outlasts it, after which the lever is enabled again.
            Assert.False(machine.SpinnerLever.Grabbable.enabled);
            EngineLoop.RunSeconds(2.5f);
            Assert.True(machine.SpinnerLever.Grabbable.enabled);
            Assert.True(dryer.DoorHinge.GetComponent<Rigidbody>().isKinematic);
            Assert.Empty(errors);
        }

        [Fact]
        public void LaterSpinsGiveThePrizeOfTheFaceTheSpinnerStopsOnAndAPullWithNoneLeftErrs()
        {
            Build();
            // Two ready calls store two spins, so after the first pull the counter still shows
            // one.
            machine.SetSpinnerReadyToDispense();
            machine.SetSpinnerReadyToDispense();
            Pull();
            Assert.Equal("Spins: 1", message.text);
            EngineLoop.RunSeconds(16f);
            Pull();
            EngineLoop.RunSeconds(16f);
            // The second prize is the Prize prefab whose index is the face the spinner stopped on.
            Assert.NotNull(GameObject.Find("Prize" + Object.FindObjectOfType<SpinnerSelector>().SelectedFace + "(Clone)"));

            // Events are captured again here, so the list holds only what the empty-handed pull
            // produces, and the test expects that to be nothing.
            List<string> events = Events();
            Pull();
            Assert.True(IsPlaying(error));
            Assert.Equal("No spins!", message.text);
            Assert.False(machine.IsDispensingPrize);
            Assert.Empty(events);
            // The error message is expected to change color within half a second, then fall back
            // to the default text within the next five seconds.
            Color blink = message.color;
            EngineLoop.RunSeconds(0.5f);
            Assert.NotEqual(blink, message.color);
            EngineLoop.RunSeconds(5f);
            Assert.Equal("Play Troy!", message.text);
        }

        [Fact]
        public void TheSummaryFollowsTheBrainVariablesAndSpinsStopAtTen()
        {
            Build();
            // With every role false, the summary shows "None", "Was dumb", a speedrun achievement
            // and two blank rows.
            machine.UpdateGameScreenData();
            Assert.Equal(new[] { "Student Type: None", "Was dumb: Yes", "ACHIEVEMENT: Speedrun!", "", "" }, rows.Select(r => r.text));

            SetVariable("Nerd", true);
            SetVariable("Janitor", true);
            SetVariable("Mayor", true);
            SetVariable("DroppedChild", true);
            // Nerd, Janitor, Mayor and DroppedChild together give the rows asserted next: no
            // second-job row, and "ACHIEVEMENT: Jail Bird" in the last row.
            machine.UpdateGameScreenData();
            Assert.Equal(new[] { "Student Type: Loser", "Was Cool: No", "1st Job: Janitor", "# of Kids: 0", "ACHIEVEMENT: Jail Bird" }, rows.Select(r => r.text));

            // Jailed with a second job fills all five rows before the achievement.
            SetVariable("DroppedChild", false);
            SetVariable("Jailed", true);
            machine.UpdateGameScreenData();
            Assert.Equal(new[] { "Student Type: Loser", "Was Cool: No", "1st Job: Janitor", "2nd Job: Mayor", "# of Kids: 0" }, rows.Select(r => r.text));

            // Twelve ready calls leave the count at 10, so spins are capped there.
            for (int i = 0; i < 12; i++)
            {
                machine.SetSpinnerReadyToDispense();
            }
            Assert.Equal(10, machine.NumberOfSpins);
        }

        [Fact]
        public void FlippingTheSwapLeverBeforeItIsAllowedShowsTheErrorUntilACartridgeGoesInTheDryer()
        {
            Build();
            TextMeshPro errorText = swap.transform.Find("ErrorText").GetComponent<TextMeshPro>();
            // Flipping without AllowTroy is expected to show the error text, play the fail clip
            // and leave the switch variable false and the dryer door at 1.
            Turn(swapLever, 90f, 0f);
            Assert.True(errorText.gameObject.activeSelf);
            Assert.False(swap.transform.Find("TroyText").gameObject.activeSelf);
            Assert.True(IsPlaying(fail));
            Assert.False(BrainManager.Instance.VariableListStatus.VariableStatuses["TroyMachineSwitchActivated"].GetBoolValue());
            Assert.Equal(1f, dryer.DoorHinge.NormalizedAxisValue);

            GameObject cartridge = Inactive("Cartridge");
            cartridge.AddComponent<Rigidbody>();
            cartridge.AddComponent<AttachableItem>();
            cartridge.SetActive(true);
            // Attaching any item to the dryer's cartridge slot is enough here. Within a second the
            // error hides, the variable turns true and the dryer door closes to 0.
            cartridge.GetComponent<AttachableItem>().AttachTo(dryer.transform.Find("CartridgeSlot").GetComponent<AttachablePoint>());
            EngineLoop.RunSeconds(1f);
            Assert.False(errorText.gameObject.activeSelf);
            Assert.True(BrainManager.Instance.VariableListStatus.VariableStatuses["TroyMachineSwitchActivated"].GetBoolValue());
            Assert.Equal(0f, dryer.DoorHinge.NormalizedAxisValue);
        }

        [Fact]
        public void TheBrainCanShowEitherWallAndTheMachinesComeBackUnlocked()
        {
            Build();
            List<string> events = Events();
            // AllowTroy comes first. After that, Select moves the lever and the wall without any
            // hand.
            RunEffectNow(switchBrain, "AllowTroy");
            Assert.True(RunEffectNow(switchBrain, "Select", BrainControlledModule_TroySwitch.WasherWallState.Troy));
            EngineLoop.RunSeconds(1f);
            // Showing the Troy wall puts the lever at 0 and turns the washer button off.
            Assert.Equal(0f, swapLever.NormalizedAxisValue);
            Assert.False(washer.transform.Find("Button").GetComponent<PushableButton>().enabled);

            // Going back to the washer and dryer is expected to raise the lever to 1 and clear the
            // variable right away. The animation reaches "ToDryer" within 1.5 seconds, and the
            // buttons work again after a further 2.1 seconds.
            Assert.True(RunEffectNow(switchBrain, "Select", BrainControlledModule_TroySwitch.WasherWallState.WasherDryer));
            Assert.Equal(1f, swapLever.NormalizedAxisValue);
            Assert.Contains("SwapLever DEACTIVATED", events);
            Assert.False(BrainManager.Instance.VariableListStatus.VariableStatuses["TroyMachineSwitchActivated"].GetBoolValue());
            EngineLoop.RunSeconds(1.5f);
            Assert.True(swap.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ToDryer"));
            EngineLoop.RunSeconds(2.1f);
            Assert.True(washer.transform.Find("Button").GetComponent<PushableButton>().enabled);
            Assert.True(dryer.transform.Find("Button").GetComponent<PushableButton>().enabled);
        }
    }
}
