/*
 * Builds a washer, a dryer, socks, a spawner and a laundry basket from bare GameObjects, and fills
 * their serialized fields by name through Set and SetAll. It then drives them with the simulated
 * right hand and the engine loop, and checks event strings, laundry states and component flags.
 * Each builder wires a still-inactive object and activates it only at the end, so the components
 * start with their fields already in place. The events list keeps arrival order: tests compare
 * exact sequences or count one string with Count. The washer stands at x=5 and the dryer at x=-5,
 * 10 m apart, so their 1 m drum triggers cannot catch each other's items.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.JobScene;
using static Game.Tests.Parts;
using Lock = LanlaLin.LimitedIndirectGrabbableController.LockingPosition;

namespace Game.Tests
{
    // J40: the garage's washer and dryer, the laundry, its spawner and Rick's basket.
    public class J40_LaundryTests : GameTest
    {
        /// <summary>
        /// Built from the rig that FirstScene.Create returns. Every hand action runs engine frames,
        /// so each call also moves the scene forward.
        /// </summary>
        readonly PlayerHand hand;
        /// <summary>
        /// Gets one string per game event, such as "Washer ACTIVATED", in the order the events
        /// happen. Tests read it by index range or through Count.
        /// </summary>
        readonly List<string> events;
        /// <summary>
        /// The three stages a sock passes through. Sock starts every sock as dirty and hands it all
        /// three, so the sock can change its own data as it is washed and dried.
        /// </summary>
        readonly WorldItemData dirty = Asset<WorldItemData>("DirtySock"), wet = Asset<WorldItemData>("WetSock"), clean = Asset<WorldItemData>("CleanSock");
        readonly WorldItemData omega = Asset<WorldItemData>("OmegaDetergent");
        /// <summary>
        /// Kept as a field so that IsPlaying checks the same clip the washer was given. Its 1 s
        /// length matches the 1 s cycle the first test waits out.
        /// </summary>
        readonly AudioClip washClip = Clip("Wash", 1f);
        /// <summary>
        /// Set only by BuildWasher and BuildDryer and null until then, so a test may touch only the
        /// machines it built.
        /// </summary>
        WashingMachineController washer;
        PushableButton washerButton, dryerButton;
        GrabbableHinge washerDoor;
        ParticleCollectionZone washerFluid;
        DryerController dryer;
        AttachablePoint cartridgeSlot;

        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets a fresh scene, hand and
        /// event list.
        /// </summary>
        public J40_LaundryTests()
        {
            hand = new PlayerHand(FirstScene.Create());
            events = Events();
        }

        /// <summary>
        /// A trigger box at the parent's origin, with the default 1 m size. Its enter and exit
        /// events feed an ItemCollectionZone. The machines use it as their drum and the basket test
        /// uses it as the basket's zone.
        /// </summary>
        static ItemCollectionZone Drum(GameObject machine)
        {
            GameObject go = Part(machine, "Drum", Vector3.zero);
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<RigidbodyEnterExitTriggerEvents>();
            return go.AddComponent<ItemCollectionZone>();
        }

        /// <summary>
        /// The data asset is looked up by the machine's own name, and the event strings in the
        /// tests begin with that same name.
        /// </summary>
        static WorldItem Item(GameObject go, string name)
        {
            WorldItem item = go.AddComponent<WorldItem>();
            Set(item, "data", Asset<WorldItemData>(name));
            return item;
        }

        // The washer: its drum takes laundry and detergent; the door (shut at its upper end) is 2 m in front, the button on top.
        void BuildWasher(params WorldItemData[] introItems)
        {
            GameObject go = Inactive("Washer");
            go.transform.position = new Vector3(5f, 0f, 0f);
            WorldItem item = Item(go, "Washer");
            ItemCollectionZone drum = Drum(go);
            // The same zone goes to the FluidContainerController and to the washer, so the
            // detergent that a test pours straight into it reaches both.
            washerFluid = drum.gameObject.AddComponent<ParticleCollectionZone>();
            FluidContainerController fluid = drum.gameObject.AddComponent<FluidContainerController>();
            Set(fluid, "particleCollectionZone", washerFluid);
            // Upper is the shut end. Turn with down=true opens the door; the door test shows that
            // opening it stops the button from starting a cycle.
            washerDoor = Hinge(go, "Door", new Vector3(0f, 0f, -2f), Lock.Upper);
            washerButton = Button(go, "Button", new Vector3(0f, 2f, 0f));
            PoofController poof = Part(go, "Poof", Vector3.zero).AddComponent<PoofController>();
            Set(poof, "poofPrefab", Prefab("PoofPrefab").AddComponent<ParticleSystem>());
            // Starts inactive. The detergent test asserts that it turns active once the special
            // detergent reaches the drum.
            GameObject effect = Part(go, "OmegaEffect", Vector3.zero);
            effect.SetActive(false);
            washer = go.AddComponent<WashingMachineController>();
            // Fields are given as name/value pairs. An empty introItems list gives a 1 s cycle,
            // while listing DirtySock makes washing a dirty sock take 5 s, as the Theory below
            // checks.
            SetAll(washer, "worldItem", item, "itemCollectionZone", drum, "fluidCollectionZone", washerFluid, "fluidContainer", fluid,
                "buttons", new[] { washerButton }, "omegaDetergent", omega, "omegaContainerEffect", effect.AddComponent<ParticleSystem>(),
                "poofControl", poof, "worldItemsRequiredToCompleteIntro", new List<WorldItemData>(introItems), "doorHinge", washerDoor,
                "stopPushingLaundryThrough", Part(go, "Blocker", Vector3.zero).AddComponent<BoxCollider>(), "doShake", true,
                "shakeTransform", Part(go, "Shake", Vector3.zero).transform, "lorvevelAudioSource", go.AddComponent<AudioSourceHelper>(),
                "washClip", washClip, "washEndClip", Clip("WashEnd", 1f));
            go.SetActive(true);
        }

        // The dryer: door (shut at its lower end) in front, lint trap to the side, the cartridge slot behind.
        void BuildDryer()
        {
            GameObject go = Inactive("Dryer");
            go.transform.position = new Vector3(-5f, 0f, 0f);
            dryerButton = Button(go, "Button", new Vector3(0f, 2f, 0f));
            // A trigger 3 m behind the dryer. The cartridge test shows it enabled only while the
            // lint trap is open.
            GameObject slot = Part(go, "CartridgeSlot", new Vector3(0f, 0f, 3f));
            slot.AddComponent<BoxCollider>().isTrigger = true;
            cartridgeSlot = slot.AddComponent<AttachablePoint>();
            dryer = go.AddComponent<DryerController>();
            // The door and the lint trap both start at Lower, which is shut for the dryer: Turn
            // with down=false logs "Dryer OPENED" and down=true logs "Dryer CLOSED".
            SetAll(dryer, "itemCollectionZone", Drum(go), "worldItem", Item(go, "Dryer"), "shakeTransform", Part(go, "Shake", Vector3.zero).transform,
                "shakeDuration", 1f, "doShake", true, "doorHinge", Hinge(go, "Door", new Vector3(0f, 0f, -2f), Lock.Lower),
                "lintTrapHinge", Hinge(go, "LintTrap", new Vector3(2f, 0f, 0f), Lock.Lower), "lorvevelAudioSource", go.AddComponent<AudioSourceHelper>(),
                "dryClip", Clip("Dry", 1f), "dryEndClip", Clip("DryEnd", 1f), "buttons", new[] { dryerButton }, "cartridgeSlot", cartridgeSlot,
                "dryerPortal", Part(go, "Portal", Vector3.zero), "InnerCollidersToDisable", new[] { Part(go, "Inner", Vector3.zero) });
            go.SetActive(true);
        }

        /// <summary>
        /// Pickup gives the sock the dirty data and no gravity, so it floats where it is put. Each
        /// state gets its own child object, which the sock shows or hides as it changes.
        /// </summary>
        LaundryItem Sock(Vector3 at)
        {
            GameObject go = Pickup("Sock", at, dirty);
            LaundryItem laundry = go.AddComponent<LaundryItem>();
            SetAll(laundry, "cleanObjects", new[] { Part(go, "Clean", Vector3.zero) }, "dirtyObjects", new[] { Part(go, "Dirty", Vector3.zero) },
                "wetObjects", new[] { Part(go, "Wet", Vector3.zero) }, "worldItem", go.GetComponent<WorldItem>(), "dirtyData", dirty, "wetData", wet, "cleanData", clean);
            go.SetActive(true);
            return laundry;
        }

        /// <summary>
        /// The machine is already active, so Awake runs inside AddComponent before SetAll; the
        /// fields are in place only from Start on.
        /// </summary>
        T Module<T>(MonoBehaviour machine, params object[] fields) where T : LanlaLin.Brain.BrainControlledModule
        {
            T module = machine.gameObject.AddComponent<T>();
            SetAll(module, fields);
            return module;
        }

        /// <summary>
        /// Counts exact matches only, and gives 0 when the event never happened.
        /// </summary>
        int Count(string e)
        {
            return events.FindAll(x => x == e).Count;
        }

        [Fact]
        public void DirtyLaundryComesOutOfTheWasherWetAndOutOfTheDryerClean()
        {
            BuildWasher();
            BuildDryer();
            LaundryItem sock = Sock(new Vector3(0f, 1f, 0f));
            // Dropping the sock at the washer's origin puts it inside the drum trigger.
            hand.Carry(sock.transform.position, washer.transform.position);
            hand.Press(washerButton);
            Assert.Equal(new[] { "DirtySock ADDED_TO Washer", "Washer ACTIVATED", "DirtySock WASHED", "DirtySock HEATED_TO_DEGREES" }, events);
            Assert.Equal(LaundryState.Wet, sock.state);
            Assert.Equal(wet, sock.GetComponent<WorldItem>().Data);
            Assert.True(IsPlaying(washClip));
            // The shake child moves while the cycle runs and the door cannot be grabbed.
            Assert.NotEqual(0f, washer.transform.Find("Shake").localPosition.x);
            Assert.False(washerDoor.Grabbable.enabled);

            // With no intro items the cycle lasts 1 s. After it the door is grabbable again, the
            // clip has stopped and the shake offset is back to zero.
            EngineLoop.RunSeconds(1f);
            Assert.True(washerDoor.Grabbable.enabled);
            Assert.False(IsPlaying(washClip));
            Assert.Equal(0f, washer.transform.Find("Shake").localPosition.x);

            // The door has to be opened before the wet sock can be taken out.
            hand.Turn(washerDoor, true);
            hand.Carry(sock.transform.position, dryer.transform.position);
            hand.Press(dryerButton);
            // GetRange(4, 4) skips the four washer events that were checked at the start.
            Assert.Equal(new[] { "WetSock REMOVED_FROM Washer", "WetSock ADDED_TO Dryer", "Dryer ACTIVATED", "WetSock HEATED_TO_DEGREES" }, events.GetRange(4, 4));
            Assert.Equal(LaundryState.Clean, sock.state);
            Assert.Equal(clean, sock.GetComponent<WorldItem>().Data);
        }

        [Fact]
        public void TheWasherRunsOnlyWithItsDoorShutAndIgnoresPressesDuringACycle()
        {
            BuildWasher();
            // Opening the door first: the press is ignored.
            hand.Turn(washerDoor, true);
            hand.Press(washerButton);
            Assert.Equal(0, Count("Washer ACTIVATED"));
            // Shut again, the first press starts a cycle and the second lands inside that cycle,
            // so only one activation is counted.
            hand.Turn(washerDoor, false);
            hand.Press(washerButton);
            hand.Press(washerButton);
            Assert.Equal(1, Count("Washer ACTIVATED"));
        }

        [Fact]
        public void OmegaDetergentCleansTheLaundryInsideAndAddedLaterAndKeepsItDry()
        {
            BuildWasher();
            // Placed right in the drum; the two frames let the trigger register it before the
            // detergent arrives.
            LaundryItem first = Sock(washer.transform.position);
            EngineLoop.RunFrames(2);
            washerFluid.ApplyParticleQuantity(omega, 10f, 20f);
            // The detergent's event carries no item name. It cleans the sock already inside at
            // once, skipping the wet stage.
            Assert.Equal(new[] { "DirtySock ADDED_TO Washer", "OmegaDetergent ADDED_TO Washer", "OMEGA_WASHED" }, events);
            Assert.Equal(LaundryState.Clean, first.state);
            Assert.Same(clean, first.GetComponent<WorldItem>().Data);
            Assert.True(first.transform.Find("Clean").gameObject.activeSelf);
            Assert.False(first.transform.Find("Dirty").gameObject.activeSelf);
            Assert.True(washer.transform.Find("OmegaEffect").gameObject.activeSelf);

            // Still inside the 1 m drum at 0.2 m off-centre. Added after the detergent, it comes
            // out clean, not wet, when the button is pressed.
            LaundryItem second = Sock(washer.transform.position + Vector3.right * 0.2f);
            EngineLoop.RunFrames(2);
            hand.Press(washerButton);
            Assert.Equal(LaundryState.Clean, second.state);
            Assert.Same(clean, second.GetComponent<WorldItem>().Data);
            Assert.Equal(2, Count("OMEGA_WASHED"));
        }

        [Theory]
        [InlineData(false, 5f)]
        [InlineData(true, 1f)]
        public void WashingTheLastIntroItemLengthensTheCycleUnlessTheBrainCompletedTheIntro(bool completeIntroFirst, float cycleSeconds)
        {
            // The dirty sock is the last intro item. Traced for cycleSeconds=5: after 4.5 s the
            // door is still locked and after 0.5 s more it is free; with the intro completed first
            // the same check uses 1 s.
            BuildWasher(dirty);
            Sock(washer.transform.position);
            if (completeIntroFirst)
            {
                // RunEffectNow returns whether the brain effect ran, so every call is asserted
                // true.
                Assert.True(RunEffectNow(Module<BrainControlledModule_Washer>(washer, "washer", washer), "CompleteIntro"));
            }
            hand.Press(washerButton);
            EngineLoop.RunSeconds(cycleSeconds - 0.5f);
            Assert.False(washerDoor.Grabbable.enabled);
            EngineLoop.RunSeconds(0.5f);
            Assert.True(washerDoor.Grabbable.enabled);
        }

        [Fact]
        public void BrainCloseAndDeleteContentsStopsTheCycleShutsTheDoorAndEmptiesTheDrum()
        {
            // Collects logged exceptions; the emptiness check at the end covers both effect calls.
            List<string> errors = Logs(LogType.Exception);
            BuildWasher();
            BrainControlledModule_Washer module = Module<BrainControlledModule_Washer>(washer, "washer", washer);
            LaundryItem sock = Sock(washer.transform.position);
            EngineLoop.RunFrames(2);
            hand.Press(washerButton);
            // Called during a running cycle. Afterwards the sock is destroyed, which Unity's
            // object truth test reports as false, and the cycle has ended.
            Assert.True(RunEffectNow(module, "CloseAndDeleteContents"));
            Assert.False(sock);
            Assert.True(washerDoor.Grabbable.enabled);
            Assert.False(IsPlaying(washClip));

            // Second round: with the door open and fluid in the drum, the same effect shuts the
            // door back to Upper.
            hand.Turn(washerDoor, true);
            washerFluid.ApplyParticleQuantity(wet, 100f, 20f);
            Assert.True(RunEffectNow(module, "CloseAndDeleteContents"));
            Assert.True(washerDoor.IsUpperLocked);
            Assert.True(RunEffectNow(module, "EmptyFluid"));
            Assert.Equal(0f, washer.GetComponentInChildren<FluidContainerController>().FluidFullPercent);
            hand.Press(washerButton);
            // One activation from the first press and one from this press after the reset.
            Assert.Equal(2, Count("Washer ACTIVATED"));
            Assert.Empty(errors);
        }

        [Fact]
        public void TheDryerRunsNoCycleWithItsDoorOpenAndCleansOnlyWetLaundry()
        {
            BuildDryer();
            // The flap hinge goes into the module's field named cartridgeSlot. The flap is a child
            // of the dryer, so Find on the module's transform reaches it.
            BrainControlledModule_Dryer module = Module<BrainControlledModule_Dryer>(dryer, "cartridgeSlot", Hinge(dryer.gameObject, "Flap", new Vector3(0f, 3f, 3f), Lock.Lower),
                "dryerController", dryer);
            Set(module, "cartridgeFlapGrabbable", module.transform.Find("Flap").GetComponent<GrabbableItem>());
            LaundryItem sock = Sock(dryer.transform.position);
            EngineLoop.RunFrames(2);

            // The portal effect swings the door fully open within 0.6 s, shows the portal and
            // hides the inner colliders.
            Assert.True(RunEffectNow(module, "SetDryportalActive", true));
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(1f, dryer.DoorHinge.NormalizedAxisValue);
            Assert.True(dryer.transform.Find("Portal").gameObject.activeSelf);
            Assert.False(dryer.transform.Find("Inner").gameObject.activeSelf);
            // The open door still lets the dryer activate, but it does not heat the sock.
            hand.Press(dryerButton);
            Assert.Equal(1, Count("Dryer ACTIVATED"));
            Assert.Equal(0, Count("DirtySock HEATED_TO_DEGREES"));

            Assert.True(RunEffectNow(module, "SetDryportalActive", false));
            Assert.False(dryer.transform.Find("Portal").gameObject.activeSelf);
            // Shutting the door after the portal is gone lets the next press heat the sock. A
            // dirty sock stays dirty because only wet laundry is cleaned.
            hand.Turn(dryer.DoorHinge, true);
            hand.Press(dryerButton);
            Assert.Equal(new[] { "Dryer CLOSED", "Dryer ACTIVATED", "DirtySock HEATED_TO_DEGREES" }, events.GetRange(events.Count - 3, 3));
            Assert.Equal(LaundryState.Dirty, sock.state);
        }

        [Fact]
        public void AnEggInTheDryerIsFlaggedWhileTheDoorIsShut()
        {
            BuildDryer();
            // No gravity, so the egg floats where the hand lets it go.
            GameObject go = Pickup("Egg", new Vector3(0f, 1f, 0f));
            SpacePetEggController egg = go.AddComponent<SpacePetEggController>();
            SetAll(egg, "pickupable", go.GetComponent<PickupableItem>(), "attachable", go.AddComponent<AttachableItem>(), "hurtTarget", go.AddComponent<HurtTarget>());
            go.SetActive(true);

            // The egg counts as in the dryer only while the door is shut on it; reopening clears
            // the flag.
            hand.Turn(dryer.DoorHinge, false);
            hand.Carry(go.transform.position, dryer.transform.position);
            hand.Turn(dryer.DoorHinge, true);
            Assert.True(egg.IsInDryer);
            hand.Turn(dryer.DoorHinge, false);
            Assert.False(egg.IsInDryer);
            Assert.Equal(new[] { "Dryer OPENED", "Dryer CLOSED", "Dryer OPENED" }, events);
        }

        [Fact]
        public void ButtmouthOpensTheCartridgeFlapAndACartridgeInTheLintTrapSlotAllowsTheTroySwap()
        {
            BuildDryer();
            GrabbableHinge flap = Hinge(dryer.gameObject, "Flap", new Vector3(0f, 3f, 3f), Lock.Lower);
            BrainControlledModule_Dryer module = Module<BrainControlledModule_Dryer>(dryer, "cartridgeSlot", flap, "cartridgeFlapGrabbable", flap.Grabbable);
            // One frame lets the module lock the flap; the effect then opens it to 1 within 0.5 s
            // and makes it grabbable.
            EngineLoop.RunFrames(1);
            Assert.False(flap.Grabbable.enabled);
            Assert.True(RunEffectNow(module, "ButtmouthOpensCartridgeSlot"));
            EngineLoop.RunSeconds(0.5f);
            Assert.True(flap.Grabbable.enabled);
            Assert.Equal(1f, flap.NormalizedAxisValue);

            // Troy's switch, found through its unique data, is told it may swap the machines.
            UniqueObjectData troyData = Asset<UniqueObjectData>("TroySwitch");
            // The dryer gets the same data that registers the switch object below, so it can find
            // that switch at run time.
            Set(dryer, "troySwitchUniqueData", troyData);
            GameObject troy = Inactive("TroySwitch");
            Unique(troy, troyData);
            TroyActivationSwitchController swap = troy.AddComponent<TroyActivationSwitchController>();
            SetAll(swap, "troySwitch", Hinge(troy, "Lever", Vector3.zero, Lock.None), "troyText", Child<TextMeshPro>(troy, "TroyText"),
                "errorText", Child<TextMeshPro>(troy, "ErrorText"));
            // Hidden so that its later activation shows that the switch was told.
            troy.transform.Find("TroyText").gameObject.SetActive(false);
            troy.SetActive(true);
            GameObject cartridge = Pickup("Cartridge", new Vector3(0f, 1f, 0f));
            cartridge.AddComponent<AttachableItem>();
            cartridge.SetActive(true);

            // Opening and shutting the lint trap turns the slot off, and opening it again turns
            // the slot back on.
            hand.Turn(dryer.LintTrapHinge, false);
            hand.Turn(dryer.LintTrapHinge, true);
            Assert.False(cartridgeSlot.enabled);
            hand.Turn(dryer.LintTrapHinge, false);
            Assert.True(cartridgeSlot.enabled);
            // Letting the cartridge go at the slot fills it. The switch then shows its text and
            // keeps the error text hidden.
            hand.Carry(cartridge.transform.position, cartridgeSlot.transform.position);
            Assert.True(cartridgeSlot.IsOccupied);
            Assert.True(troy.transform.Find("TroyText").gameObject.activeSelf);
            Assert.False(troy.transform.Find("ErrorText").gameObject.activeSelf);
        }

        [Fact]
        public void TheSpawnerLetsItsLaundryInOneByOne()
        {
            GameObject go = Inactive("LaundrySpawner");
            // The template sock sits at x=50, far from everything. AboveDryer is created while the
            // arguments are read, so it becomes child 0 and the three copies are children 1 to 3.
            SetAll(go.AddComponent<LaundrySpawner>(), "toSpawn", new[] { Sock(new Vector3(50f, 0f, 0f)).gameObject }, "laundryAmount", 3,
                "aboveDryerLocation", Part(go, "AboveDryer", Vector3.up).transform);
            go.SetActive(true);
            EngineLoop.RunFrames(1);
            // One frame in there are 3 copies plus the marker, and all of them are still hidden.
            Assert.Equal(4, go.transform.childCount);
            Assert.False(go.transform.GetChild(1).gameObject.activeSelf);
            // The first copy appears by 0.45 s and the third only after about 1 s more, when it
            // also stops being kinematic.
            EngineLoop.RunSeconds(0.45f);
            Assert.True(go.transform.GetChild(1).gameObject.activeSelf);
            Assert.False(go.transform.GetChild(3).gameObject.activeSelf);
            EngineLoop.RunSeconds(1f);
            Assert.True(go.transform.GetChild(3).gameObject.activeSelf);
            Assert.False(go.transform.GetChild(3).GetComponent<Rigidbody>().isKinematic);
        }

        [Fact]
        public void RickDumpingTheBasketDropsTheLaundryInItOnTheNextLateUpdate()
        {
            UniqueObjectData basketData = Asset<UniqueObjectData>("LaundryBasket");
            GameObject basket = Inactive("Basket");
            Unique(basket, basketData);
            // The rigidbodies list starts empty.
            SetAll(basket.AddComponent<LaundryBasketController>(), "zone", Drum(basket), "rigidbodies", new List<Rigidbody>());
            basket.SetActive(true);
            LaundryItem sock = Sock(Vector3.zero);
            GameObject hat = Pickup("Hat", Vector3.zero);
            hat.SetActive(true);
            // Both items become kinematic children of the basket. Only the sock has a LaundryItem.
            foreach (Transform item in new[] { sock.transform, hat.transform })
            {
                item.SetParent(basket.transform, true);
                item.GetComponent<Rigidbody>().isKinematic = true;
            }

            GameObject go = Inactive("Rick");
            AimSystem look = go.AddComponent<AimSystem>();
            // Two aim entries, both on the character's own transform.
            Set(look, "aimComponents", new[] { new AimSystem.AimComponent { Transform = go.transform }, new AimSystem.AimComponent { Transform = go.transform } });
            RickAnimationEventController rick = go.AddComponent<RickAnimationEventController>();
            SetAll(rick, "laundryBasket", basketData, "lookSystem", look, "animator", go.AddComponent<Animator>(), "holdingLaundry", true);
            go.SetActive(true);
            EngineLoop.RunFrames(2);

            // The holding flag drops at once, but the sock leaves the basket only on the next
            // frame, turning dynamic with gravity. The hat, which has no LaundryItem, stays
            // parented.
            rick.DumpBasket();
            Assert.False(rick.HoldingLaundry);
            EngineLoop.RunFrames(1);
            Assert.NotSame(basket.transform, sock.transform.parent);
            Assert.False(sock.GetComponent<Rigidbody>().isKinematic);
            Assert.True(sock.GetComponent<Rigidbody>().useGravity);
            Assert.Same(basket.transform, hat.transform.parent);
        }

        [Fact]
        public void ThePrefabIniterGivesTheSpawnedLaundryItsUniqueData()
        {
            // The template is kept far off at x=50. The spawned copy, not the template, is the one
            // registered under the unique data.
            LaundryItem template = Sock(new Vector3(50f, 0f, 0f));
            UniqueObjectData data = Asset<UniqueObjectData>("RicksShirt");
            GameObject go = Inactive("ShirtSpawner");
            SetAll(go.AddComponent<LaundryItemPrefabIniter>(), "prefab", template, "uniqueItemData", data);
            go.SetActive(true);
            EngineLoop.RunFrames(1);

            LaundryItem shirt = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<LaundryItem>(data);
            Assert.NotSame(template, shirt);
            // The test expects a MonoBehaviourPrefabSpawner on the same object to report the copy
            // as its last spawn.
            Assert.Same(shirt.gameObject, go.GetComponent<MonoBehaviourPrefabSpawner>().LastSpawnedPrefabGO);
        }
    }
}
