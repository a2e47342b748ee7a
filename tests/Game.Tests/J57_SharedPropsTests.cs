/*
 * Tests a set of shared prop components. Each is built by hand on an inactive object, wired, and
 * then switched on. The props are driven by attaching items, moving items into trigger zones,
 * grabbing with the rig's right hand, or tweening sliders and hinges while the engine loop runs.
 * They include lamps, item shrinkers, containers, props that react to a grab, trigger-zone
 * devices, a bomb and hinged items. The helpers build attachable items, shrinkers and zones that
 * list the pickups inside them. The tests check active state, materials, parents, drag, animator
 * values, haptics, and logged events or messages.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J57_SharedPropsTests : GameTest
    {
        public J57_SharedPropsTests()
        {
            FirstScene.Create();
        }

        static GameObject Attachable(string name, Vector3 at)
        {
            // Builds a scene item with no world item data and adds an AttachableItem, so the item
            // can be put on and taken off attachment points.
            return J18SceneData.Item(name, at, null, go => go.AddComponent<AttachableItem>());
        }

        [Fact]
        public void ALampLightsOnlyWhenPoweredWithABulbInIt()
        {
            GameObject lamp = JobScene.Inactive("DeskLamp");
            AttachablePoint socket = JobScene.Child<AttachablePoint>(lamp, "Socket");
            Light light = JobScene.Child<Light>(lamp, "Light");
            LampController controller = lamp.AddComponent<LampController>();
            JobScene.Set(controller, "attachPoint", socket);
            JobScene.Set(controller, "lightSource", light);
            lamp.SetActive(true);
            Material on = JobScene.Mat(), off = JobScene.Mat();
            GameObject bulb = Attachable("Bulb", new Vector3(0f, 0f, 1f));
            LightBulbController bulbController = bulb.AddComponent<LightBulbController>();
            // One renderer serves as both the bulb renderer and the base renderer, so its shared
            // material shows the bulb's lit state directly.
            JobScene.Set(bulbController, "bulbRenderer", bulb.GetComponent<MeshRenderer>());
            JobScene.Set(bulbController, "baseRenderer", bulb.GetComponent<MeshRenderer>());
            JobScene.Set(bulbController, "onMaterial", on);
            JobScene.Set(bulbController, "offMaterial", off);
            EngineLoop.RunFrames(1);
            // Power alone is not enough: the light stays off while the socket is empty.
            controller.SetPowered(true);
            Assert.False(light.gameObject.activeSelf);

            // Attaching the bulb turns the light on, switches the bulb to the on material and
            // moves it to layer 10. Detaching it reverses the light and the material.
            bulb.GetComponent<AttachableItem>().AttachTo(socket);
            Assert.True(light.gameObject.activeSelf);
            Assert.Equal(on, bulb.GetComponent<MeshRenderer>().sharedMaterial);
            Assert.Equal(10, bulb.layer);
            bulb.GetComponent<AttachableItem>().Detach();
            Assert.False(light.gameObject.activeSelf);
            Assert.Equal(off, bulb.GetComponent<MeshRenderer>().sharedMaterial);

            // An attached item that has no bulb controller leaves the powered lamp dark.
            GameObject rock = Attachable("Rock", new Vector3(0f, 0f, 1f));
            rock.GetComponent<AttachableItem>().AttachTo(socket);
            Assert.False(light.gameObject.activeSelf);
        }

        ItemShrinkerController Shrinker(string name, Vector3 at)
        {
            // Builds a shrinker with a trigger box that reports rigidbodies to a collection zone,
            // a spawn point 2 m above it and an audio helper. It is activated only after its
            // fields are set.
            GameObject go = JobScene.Inactive(name);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().isTrigger = true;
            go.AddComponent<RigidbodyEnterExitTriggerEvents>();
            Transform spawn = new GameObject("Spawn").transform;
            spawn.SetParent(go.transform, false);
            spawn.localPosition = Vector3.up * 2f;
            ItemShrinkerController shrinker = go.AddComponent<ItemShrinkerController>();
            JobScene.Set(shrinker, "itemCollectionZone", go.AddComponent<ItemCollectionZone>());
            JobScene.Set(shrinker, "itemSpawnPoint", spawn);
            JobScene.Set(shrinker, "lorvevelAudioSource", JobScene.Child<AudioSourceHelper>(go, "Audio"));
            JobScene.Set(shrinker, "audioClip", JobScene.Clip("Shrink", 1f));
            go.SetActive(true);
            return shrinker;
        }

        [Fact]
        public void AnItemDroppedInOneShrinkerRegrowsAtItsPartnerAndAThirdShrinkerIsRefused()
        {
            // The pairing is a static that outlives the previous test's objects.
            ItemShrinkerController.garageItemShrinker = null;
            // The two shrinkers pair up within a frame, and each becomes the other's destination.
            ItemShrinkerController garage = Shrinker("GarageShrinker", new Vector3(5f, 0f, 0f));
            ItemShrinkerController lab = Shrinker("LabShrinker", new Vector3(-5f, 0f, 0f));
            List<string> warnings = JobScene.Logs(LogType.Warning);
            EngineLoop.RunFrames(1);
            Assert.Same(lab, garage.Destination);
            Assert.Same(garage, lab.Destination);
            // A third shrinker only produces a warning. The cup test below uses the existing pair.
            Shrinker("ThirdShrinker", new Vector3(0f, 0f, 5f));
            EngineLoop.RunFrames(1);
            Assert.Contains("Too many ItemShrinkerControllers exist.  Only 2 are supported", warnings);

            // The cup starts 3 m above the garage shrinker and is moved into it a frame later, so
            // it enters the trigger instead of starting inside it.
            GameObject cup = J18SceneData.Item("Cup", new Vector3(5f, 3f, 0f));
            EngineLoop.RunFrames(1);
            cup.transform.position = garage.transform.position;
            EngineLoop.RunFrames(2);
            Assert.True(garage.TransportInProgress);
            // A ShrinkDummy object is in the scene while the transport runs.
            Assert.NotNull(GameObject.Find("ShrinkDummy"));
            EngineLoop.RunSeconds(1.5f);
            // After 1.5 s the cup is at the lab's spawn point, which is (-5, 0, 0) plus 2 m up. It
            // is active and back to nearly full scale, and the dummy is gone.
            Assert.Equal(new Vector3(-5f, 2f, 0f), cup.transform.position);
            Assert.True(cup.activeSelf);
            Assert.InRange(cup.transform.localScale.x, 0.98f, 1f);
            Assert.False(garage.TransportInProgress);
            Assert.Null(GameObject.Find("ShrinkDummy"));
        }

        [Fact]
        public void ACappedJarKeepsItsContentsUntilTheCapComesOff()
        {
            GameObject jar = JobScene.Inactive("Jar");
            AttachablePoint capPoint = JobScene.Child<AttachablePoint>(jar, "CapPoint");
            GameObject pickle = J18SceneData.Item("Pickle", Vector3.zero);
            CappedContainer container = jar.AddComponent<CappedContainer>();
            // The pickle is the only item this jar controls.
            JobScene.Set(container, "items", new GrabbableItem[] { pickle.GetComponent<PickupableItem>() });
            JobScene.Set(container, "capAttachPoint", capPoint);
            jar.SetActive(true);
            GameObject cap = Attachable("Cap", Vector3.zero);
            // With the cap on, the pickle's pickup is disabled. Taking the cap off enables it
            // again within the same call.
            cap.GetComponent<AttachableItem>().AttachTo(capPoint);
            EngineLoop.RunFrames(1);
            Assert.False(pickle.GetComponent<PickupableItem>().enabled);
            cap.GetComponent<AttachableItem>().Detach();
            Assert.True(pickle.GetComponent<PickupableItem>().enabled);

            // A jar with no cap point set logs an error once it wakes.
            List<string> errors = JobScene.Logs(LogType.Error);
            GameObject broken = JobScene.Inactive("CaplessJar");
            JobScene.Set(broken.AddComponent<CappedContainer>(), "items", new GrabbableItem[0]);
            broken.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.Contains("AttachablePoint required", errors);
        }

        [Fact]
        public void AGrabbedVaseShakesWithAHapticThatStopsOnReleaseAndThenBreaks()
        {
            MasterHMDAndInputController rig = LanlaLinStorage.Instance.MasterHMDAndInputController;
            List<string> events = JobScene.Events();
            BreakOnGrab breaker = null;
            // The vase spawns at the right hand, with a Pieces child that holds a kinematic shard.
            // The breaker is given flat curves that stay at 1 for both distance and speed.
            GameObject vase = J18SceneData.Item("Vase", rig.Hands[1].transform.position, JobScene.Asset<WorldItemData>("Vase"), go =>
            {
                GameObject pieces = new GameObject("Pieces");
                pieces.transform.SetParent(go.transform, false);
                JobScene.Child<Rigidbody>(pieces, "Shard").isKinematic = true;
                breaker = go.AddComponent<BreakOnGrab>();
                JobScene.SetAll(breaker, "grabbable", go.GetComponent<PickupableItem>(), "worldItem", go.GetComponent<WorldItem>(),
                    "turnOffOnGrab", JobScene.Child<MeshFilter>(go, "Visual").gameObject, "piecesRoot", pieces.transform,
                    "breakSoundLocation", go.transform, "distanceCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f),
                    "speedCurve", AnimationCurve.Linear(0f, 1f, 1f, 1f), "shakeClip", JobScene.Clip("Shake", 1f));
            });
            Transform shard = vase.transform.Find("Pieces/Shard");
            // The breaker's haptic object is read so the test can look for it in the hand's
            // haptics list.
            HapticInfoObject haptic = (HapticInfoObject)JobScene.Get(breaker, "hapticObject");
            HapticsController haptics = rig.Hands[1].InteractionHandController.HapticsController;
            EngineLoop.RunFrames(2);
            J18SceneData.SetGrabbing(rig.Hands[1], true);
            // 0.3 s after the grab, the haptic is on the hand and the visual has been shifted from
            // its origin.
            EngineLoop.RunSeconds(0.3f);
            Assert.True(haptics.ContainHaptic(haptic));
            Assert.NotEqual(Vector3.zero, vase.transform.Find("Visual").localPosition);

            // Releasing takes the haptic off the hand, and 0.3 s later the vase still exists.
            J18SceneData.SetGrabbing(rig.Hands[1], false);
            EngineLoop.RunSeconds(0.3f);
            Assert.False(haptics.ContainHaptic(haptic));
            Assert.True(vase != null);

            EngineLoop.RunSeconds(1.2f);
            // Unity's == reports the destroyed vase as null, yet the shard can still be read and
            // is active, so by now it is no longer under the vase.
            Assert.True(vase == null);
            Assert.True(shard.gameObject.activeInHierarchy);
            Assert.Contains("Vase ACTIVATED", events);
        }

        /// <summary>
        /// The tests below grab with the right hand of this rig.
        /// </summary>
        static MasterHMDAndInputController Rig => LanlaLinStorage.Instance.MasterHMDAndInputController;

        // A trigger zone that lists the pickups inside it.
        static ItemCollectionZone Zone(string name, Vector3 at, float size = 1f)
        {
            GameObject go = JobScene.Inactive(name);
            go.transform.position = at;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = Vector3.one * size;
            go.AddComponent<RigidbodyEnterExitTriggerEvents>();
            ItemCollectionZone zone = go.AddComponent<ItemCollectionZone>();
            go.SetActive(true);
            return zone;
        }

        [Fact]
        public void TheBlackLightRevealsWritingOnlyWhileHeldAndPointedAtIt()
        {
            List<string> events = JobScene.Events();
            Vector3 hand = Rig.Hands[1].transform.position;
            GameObject writing = new GameObject("Equation");
            // The writing sits 0.5 m ahead of the hand, and its ink starts hidden.
            writing.transform.position = hand + new Vector3(0f, 0f, 0.5f);
            writing.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            MeshRenderer ink = writing.AddComponent<MeshRenderer>();
            ink.enabled = false;
            JobScene.Set(writing.AddComponent<BlackLightEquationController>(), "rendererOfState", ink);
            GameObject glow = new GameObject("Glow");
            GameObject lamp = J18SceneData.Item("BlackLight", hand, JobScene.Asset<WorldItemData>("BlackLight"), go =>
            {
                BoxCollider beam = JobScene.Child<BoxCollider>(go, "Beam");
                // The beam trigger is 0.5 m ahead of the lamp and starts disabled, so while the
                // lamp is at the hand it lines up with the writing.
                beam.transform.localPosition = new Vector3(0f, 0f, 0.5f);
                beam.isTrigger = true;
                beam.enabled = false;
                JobScene.SetAll(go.AddComponent<BlackLight>(), "pickupable", go.GetComponent<PickupableItem>(), "trigger", beam,
                    "worldItem", go.GetComponent<WorldItem>(), "lightEffect", glow);
            });
            EngineLoop.RunFrames(2);
            Assert.False(ink.enabled);

            // Grabbing turns on the glow, and the beam reveals the ink.
            J18SceneData.SetGrabbing(Rig.Hands[1], true);
            EngineLoop.RunFrames(3);
            Assert.True(glow.activeSelf);
            Assert.True(ink.enabled);
            Assert.Contains("BlackLight ACTIVATED", events);
            // Moving the hand 1 m up takes the beam off the writing, which hides the ink again
            // even though the lamp is still held.
            Rig.Hands[1].transform.position += Vector3.up;
            EngineLoop.RunFrames(3);
            Assert.False(ink.enabled);
            // Releasing turns off the glow and the beam collider.
            J18SceneData.SetGrabbing(Rig.Hands[1], false);
            EngineLoop.RunFrames(2);
            Assert.False(glow.activeSelf);
            Assert.False(lamp.transform.Find("Beam").GetComponent<Collider>().enabled);
        }

        [Fact]
        public void AFanBlowsOnItemsInItsStreamForASecondThenRestsASecond()
        {
            GameObject fan = JobScene.Inactive("Fan");
            fan.transform.position = new Vector3(0f, 0f, 4f);
            fan.AddComponent<BoxCollider>().isTrigger = true;
            // The blow controller learns about items in the fan's trigger through the
            // blowable-item trigger events.
            JobScene.Set(fan.AddComponent<BlowController>(), "trigger", fan.AddComponent<BlowableItemRigidbodyEnterExitTriggerEvents>());
            fan.SetActive(true);
            // The paper starts 3 m above the fan, outside its trigger, so neither counter moves
            // until it is put inside.
            BlowableItem paper = J18SceneData.Item("Paper", new Vector3(0f, 3f, 4f), null, go => go.AddComponent<BlowableItem>()).GetComponent<BlowableItem>();
            int blows = 0;
            paper.OnBeginBlowing += p => blows++;
            int ends = 0;
            paper.OnEndBlowing += p => ends++;
            EngineLoop.RunFrames(2);
            Assert.Equal(0, blows);
            Assert.Equal(0, ends);

            // Once the paper is in the stream, one blow starts within 1 s. From 1.2 s to 1.9 s the
            // count holds and one end has fired, and by 2.4 s a new blow has started: about a
            // second of blowing, then a second of rest.
            paper.transform.position = fan.transform.position;
            EngineLoop.RunSeconds(1f);
            Assert.Equal(1, blows);
            EngineLoop.RunSeconds(0.2f);
            int atRest = blows;
            EngineLoop.RunSeconds(0.7f);
            Assert.Equal(atRest, blows);
            Assert.Equal(1, ends);
            EngineLoop.RunSeconds(0.5f);
            Assert.True(blows > atRest);
        }

        [Fact]
        public void TheRazorBuzzesWhileHeldAndStopsWithItsHapticOnRelease()
        {
            GameObject razor = J18SceneData.Item("Razor", Rig.Hands[1].transform.position, null, go =>
            {
                ElectricRazorController controller = go.AddComponent<ElectricRazorController>();
                // The razor's own audio helper becomes its buzz source. Its clip is set after the
                // item is created.
                controller.AudioHelper = go.GetComponent<AudioSourceHelper>();
            });
            AudioSourceHelper buzz = razor.GetComponent<AudioSourceHelper>();
            buzz.Clip = JobScene.Clip("Buzz", 1f);
            HapticsController haptics = Rig.Hands[1].InteractionHandController.HapticsController;
            EngineLoop.RunFrames(2);
            J18SceneData.SetGrabbing(Rig.Hands[1], true);
            EngineLoop.RunSeconds(1.5f);
            HapticInfoObject haptic = (HapticInfoObject)JobScene.Get(razor.GetComponent<ElectricRazorController>(), "hapticInfoObject");
            // After 1.5 s held, the buzz plays on loop and the haptic is on the hand. Letting go
            // stops both within two frames.
            Assert.True(buzz.IsPlaying && buzz.Loop);
            Assert.True(haptics.ContainHaptic(haptic));

            J18SceneData.SetGrabbing(Rig.Hands[1], false);
            EngineLoop.RunFrames(2);
            Assert.False(buzz.IsPlaying);
            Assert.False(haptics.ContainHaptic(haptic));
        }

        [Fact]
        public void ClosingTheRepairKitStoresOnlyItsOwnToolsAndOpeningItGivesThemBack()
        {
            WorldItemData wrenchData = JobScene.Asset<WorldItemData>("Wrench");
            GameObject kit = JobScene.Inactive("RepairKit");
            GrabbableSlider slider = JobScene.Child<GrabbableSlider>(kit, "Lid");
            slider.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            // The tray zone, 4 m behind the origin, lists what lies inside it. The lid slider
            // opens and closes the kit.
            ItemCollectionZone tray = Zone("Tray", new Vector3(0f, 0f, -4f));
            CarRepairKitController controller = kit.AddComponent<CarRepairKitController>();
            // Only the wrench's data counts as one of the kit's tools.
            JobScene.SetAll(controller, "slider", slider, "collectionZone", tray, "validItemDatas", new List<WorldItemData> { wrenchData });
            kit.SetActive(true);
            GameObject wrench = J18SceneData.Item("Wrench", tray.transform.position, wrenchData);
            GameObject sock = J18SceneData.Item("Sock", tray.transform.position, JobScene.Asset<WorldItemData>("Sock"));
            EngineLoop.RunFrames(3);
            // The lid is opened first, so the next close is a full move from open to closed.
            slider.TweenToNormalizedAxisValue(1f, 0.1f, 0f);
            EngineLoop.RunSeconds(0.2f);

            // Closing deactivates the wrench and parents it to the kit. The sock, which is not a
            // kit tool, stays active.
            slider.TweenToNormalizedAxisValue(0f, 0.1f, 0f);
            EngineLoop.RunSeconds(0.2f);
            Assert.False(wrench.activeSelf);
            Assert.Same(kit.transform, wrench.transform.parent);
            Assert.True(sock.activeSelf);

            // Reopening reactivates the wrench and puts it back under its transient scene root.
            slider.TweenToNormalizedAxisValue(1f, 0.1f, 0f);
            EngineLoop.RunSeconds(0.2f);
            Assert.True(wrench.activeSelf);
            Assert.Same(wrench.GetTransientSceneRoot(), wrench.transform.parent);
        }

        [Fact]
        public void TheStasisFieldSlowsItemsAndHumsWhileItHoldsThemUnlessClosedToNewOnes()
        {
            ItemCollectionZone zone = Zone("StasisField", new Vector3(0f, 0f, -6f));
            // Switched off again so that the field's references are set before it wakes.
            zone.gameObject.SetActive(false);
            AudioSourceHelper hum = JobScene.Child<AudioSourceHelper>(zone.gameObject, "Hum");
            StasisFieldController field = zone.gameObject.AddComponent<StasisFieldController>();
            JobScene.SetAll(field, "itemCollectionZone", zone, "hoverLorvevelAudioSource", hum);
            zone.gameObject.SetActive(true);
            hum.Clip = JobScene.Clip("Hum", 1f);
            hum.Loop = true;
            GameObject can = J18SceneData.Item("Can", new Vector3(0f, 3f, -6f));
            Rigidbody body = can.GetComponent<Rigidbody>();
            EngineLoop.RunFrames(2);

            // Inside the field the can's drag is 10 and the hum plays. Taken back out, its drag
            // returns to 0 within 1 s.
            can.transform.position = zone.transform.position;
            EngineLoop.RunFrames(3);
            Assert.Equal(10f, body.drag);
            Assert.True(hum.IsPlaying);
            can.transform.position = new Vector3(0f, 3f, -6f);
            EngineLoop.RunSeconds(1f);
            Assert.Equal(0f, body.drag);

            // With new items refused, the can enters again and its drag stays 0.
            field.SetCanAddNewItems(false);
            can.transform.position = zone.transform.position;
            EngineLoop.RunFrames(3);
            Assert.Equal(0f, body.drag);
        }

        [Fact]
        public void TheParcelBombFlapOpensOnceEveryPointIsEmptiedAndItsButtonArmsTheIconClock()
        {
            AttachablePoint[] points = new AttachablePoint[2];
            AttachableItem[] tapes = new AttachableItem[2];
            // Each of the two points starts with a tape attached.
            for (int i = 0; i < 2; i++)
            {
                points[i] = new GameObject("TapePoint" + i).AddComponent<AttachablePoint>();
                tapes[i] = Attachable("Tape" + i, Vector3.zero).GetComponent<AttachableItem>();
                tapes[i].AttachTo(points[i]);
            }
            GameObject bomb = JobScene.Inactive("ParcelBomb");
            bomb.transform.position = new Vector3(3f, 0f, 3f);
            bomb.AddComponent<BoxCollider>();
            // The arm button is a child 1 m above the bomb, with a thin box collider for pressing.
            GameObject cap = JobScene.Inactive("ArmButton", bomb.transform);
            cap.transform.localPosition = new Vector3(0f, 1f, 0f);
            cap.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.02f, 0.05f);
            PushableButton button = cap.AddComponent<PushableButton>();
            cap.SetActive(true);
            Animator flap = bomb.AddComponent<Animator>();
            TMPro.TextMeshPro display = JobScene.Child<TMPro.TextMeshPro>(bomb, "Display");
            TMPro.TMP_FontAsset icons = JobScene.Asset<TMPro.TMP_FontAsset>("Icons");
            // The icon text is a single # character. After arming, the display shows four of them.
            JobScene.SetAll(bomb.AddComponent<PackageBombController>(), "flapAnimator", flap, "attachPoints", points, "armButton", button,
                "textMesh", display, "iconText", new TextAsset("#"), "wordFont", JobScene.Asset<TMPro.TMP_FontAsset>("Words"),
                "iconFont", icons, "bombLorvevelAudioSource", JobScene.Child<AudioSourceHelper>(bomb, "Audio"));
            bomb.SetActive(true);
            EngineLoop.RunFrames(1);

            // The first point is emptied, refilled and emptied again. The flap stays shut while
            // the second point still holds its tape, and it opens once that tape comes off.
            tapes[0].Detach();
            tapes[0].AttachTo(points[0]);
            tapes[0].Detach();
            Assert.False(flap.GetBool("Open"));
            tapes[1].Detach();
            Assert.True(flap.GetBool("Open"));

            // Pressing the button switches the display to the icon font, and 1 s later it shows
            // four icon characters.
            J25Scene.Press(Rig, button);
            Assert.Same(icons, display.font);
            EngineLoop.RunSeconds(1f);
            Assert.Equal("####", display.text);
        }

        [Fact]
        public void ThePetriBoxDialWorksOnlyWhileTheBoxIsHeldAndUnlocksItOnce()
        {
            List<string> events = JobScene.Events();
            GameObject dialGo = JobScene.Inactive("Dial");
            dialGo.transform.position = new Vector3(-3f, 0f, 3f);
            dialGo.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            dialGo.AddComponent<Rigidbody>().isKinematic = true;
            GrabbableHinge dial = dialGo.AddComponent<GrabbableHinge>();
            dialGo.SetActive(true);
            // The dial's grabbable is enabled only while the box is held. The asserts below check
            // this on grab and on release.
            GrabbableItem dialGrab = dial.Grabbable;
            AttachablePoint dishPoint = new GameObject("DishPoint").AddComponent<AttachablePoint>();
            GameObject locked = new GameObject("Red"), unlocked = new GameObject("Green");
            Animator lid = null;
            GameObject box = J18SceneData.Item("PetriBox", Rig.Hands[1].transform.position, JobScene.Asset<WorldItemData>("PetriBox"), go =>
            {
                lid = go.AddComponent<Animator>();
                JobScene.SetAll(go.AddComponent<PetriBoxController>(), "myWorldItem", go.GetComponent<WorldItem>(), "myGrabbable", go.GetComponent<PickupableItem>(),
                    "dialHinge", dial, "hingeGrabbable", dialGrab, "unlockedLight", unlocked, "lockedLight", locked, "dishAttachPoint", dishPoint,
                    "animator", lid, "openAnimName", "Open", "closeAnimName", "Close");
            });
            EngineLoop.RunFrames(2);
            Assert.False(dialGrab.enabled);
            J18SceneData.SetGrabbing(Rig.Hands[1], true);
            EngineLoop.RunFrames(2);
            Assert.True(dialGrab.enabled);
            J18SceneData.SetGrabbing(Rig.Hands[1], false);
            EngineLoop.RunFrames(2);
            Assert.False(dialGrab.enabled);

            // Turning the dial to 1, back to 0 and to 1 again raises only one activation event.
            dial.TweenToNormalizedAxisValue(1f, 0.1f, 0f);
            EngineLoop.RunSeconds(0.2f);
            dial.TweenToNormalizedAxisValue(0f, 0.1f, 0f);
            EngineLoop.RunSeconds(0.2f);
            dial.TweenToNormalizedAxisValue(1f, 0.1f, 0f);
            EngineLoop.RunSeconds(0.2f);
            Assert.Single(events, "PetriBox ACTIVATED");
            // Unlocking swaps the lights, plays the Open state, refills the dish point and
            // disables the dial again.
            Assert.True(unlocked.activeSelf && !locked.activeSelf);
            Assert.True(lid.GetCurrentAnimatorStateInfo(0).IsName("Open"));
            Assert.True(dishPoint.IsRefilling);
            Assert.False(dialGrab.enabled);
        }

        [Fact]
        public void TheBookCoverOpensOnlyWhileTheBookIsHeldAndShutsWhenItIsLetGo()
        {
            List<string> events = JobScene.Events();
            GrabbableHinge cover = null;
            GameObject book = J18SceneData.Item("Book", Rig.Hands[1].transform.position, JobScene.Asset<WorldItemData>("Book"), go =>
            {
                GameObject coverGo = new GameObject("Cover");
                coverGo.transform.SetParent(go.transform, false);
                // The cover hinge is a child 2 m along local z with its own small kinematic
                // collider.
                coverGo.transform.localPosition = new Vector3(0f, 0f, 2f);
                coverGo.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
                coverGo.AddComponent<Rigidbody>().isKinematic = true;
                cover = coverGo.AddComponent<GrabbableHinge>();
                JobScene.SetAll(go.AddComponent<BookController>(), "worldItem", go.GetComponent<WorldItem>(), "pickupable", go.GetComponent<PickupableItem>(),
                    "mainGrabbableCollider", go.GetComponent<BoxCollider>(), "hinge", cover, "hingeGrabbableCollider", coverGo.GetComponent<BoxCollider>(),
                    "bonusInteractable", JobScene.Child<BoxCollider>(go, "Bonus"));
            });
            Collider coverCollider = cover.GetComponent<BoxCollider>();
            EngineLoop.RunFrames(2);
            // The cover's collider stays off until the book is held.
            Assert.False(coverCollider.enabled);
            J18SceneData.SetGrabbing(Rig.Hands[1], true);
            EngineLoop.RunFrames(2);
            Assert.True(coverCollider.enabled);
            // Opening the cover fully raises the Book activation event.
            cover.TweenToNormalizedAxisValue(1f, 0.1f, 0f);
            EngineLoop.RunSeconds(0.2f);
            Assert.Contains("Book ACTIVATED", events);

            // After release the cover's collider turns off, and within 0.4 s the hinge is back at
            // 0.
            J18SceneData.SetGrabbing(Rig.Hands[1], false);
            EngineLoop.RunSeconds(0.4f);
            Assert.False(coverCollider.enabled);
            Assert.Equal(0f, cover.NormalizedAxisValue);
        }
    }
}
