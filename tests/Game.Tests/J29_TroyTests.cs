/*
 * Drives the Troy scene through the player's hands and through brain effects started by name, then
 * checks the world events, logs, lights, label text, save data and attachments that result. Each
 * test starts from the constructor's rig and start zone, with the event list already recording.
 * The tests that use the manager call BuildManager before starting any effect, and the machine and
 * characters reach the manager through the same managerData. JobScene.RunEffect returns a run
 * whose Completed flag is read only after frames or seconds have been run, so each wait sets how
 * much of an effect's timeline has played.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.J25Scene;

namespace Game.Tests
{
    public class J29_TroyTests : GameTest
    {
        /// <summary>
        /// The player rig: tests move Hands[1], the right hand, and read Head for the hat, glasses
        /// and raised-hand positions.
        /// </summary>
        readonly MasterHMDAndInputController rig;
        /// <summary>
        /// Filled with "item verb" strings such as "TroyHelmet PUT_ON"; the assertions below match
        /// against that form.
        /// </summary>
        readonly List<string> events;
        /// <summary>
        /// managerData is handed to the prize machine and to each character, so it links them to
        /// the manager. roomA and roomB go to the room prefabs built in BuildManager and are also
        /// the arguments of LoadRoom, so the same objects must be used in both places.
        /// </summary>
        readonly UniqueObjectData managerData = JobScene.Asset<UniqueObjectData>("TroyManager"), roomA = JobScene.Asset<UniqueObjectData>("Nursery"),
            roomB = JobScene.Asset<UniqueObjectData>("School"), machineData = JobScene.Asset<UniqueObjectData>("TroyMachine");
        /// <summary>
        /// The helmet controller is given both point kinds, the hat on the head and its rest, and
        /// the tests expect different outcomes on each.
        /// </summary>
        readonly AttachablePointData hatData = Resources.Load<AttachablePointData>("Start/HatPoint"), restData = JobScene.Asset<AttachablePointData>("HelmetRest");
        /// <summary>
        /// Set only by BuildManager; stays null in tests that never call it, such as
        /// OnlyTheHatPointStartsTroy.
        /// </summary>
        BrainControlledModule_TroyManager manager;
        Light light;
        TextMeshPro label;

        public J29_TroyTests()
        {
            rig = FirstScene.Create();
            // A start zone at the origin, made for every test whether or not it builds the
            // manager.
            Zone(Resources.Load<UniqueObjectData>("Start/StartZone"), Vector3.zero);
            events = JobScene.Events();
        }

        // The Troy scene: the manager with its lights, age label and recycler, the room spawners and the
        // objects that shrink with the rooms, and the prize machine it reports to.
        void BuildManager()
        {
            // The manager is given this UniqueObjectData rather than the object, so the object is
            // matched through the UniqueObject added next, which is set while the object is still
            // inactive.
            UniqueObjectData persistentData = JobScene.Asset<UniqueObjectData>("TroyPersistent");
            GameObject persistent = Child(null, "Persistent", Vector3.zero, false);
            Add<UniqueObject>(persistent, "uniqueObjectData", persistentData);
            Child(persistent, "Couch", Vector3.zero).AddComponent<MeshRenderer>();
            persistent.SetActive(true);
            // Room prefabs sit under this inactive root, so they neither run nor count as live
            // rooms until a spawner copies them.
            GameObject prefabs = JobScene.Inactive("Prefabs");
            GameObject spawners = JobScene.Inactive("RoomSpawners");
            // One prefab and one spawner per room. With spawnOnAwake false no room exists until a
            // LoadRoom effect asks for one.
            foreach (UniqueObjectData room in new[] { roomA, roomB })
            {
                GameObject prefab = Child(prefabs, room.name, Vector3.zero);
                Add<UniqueObject>(prefab, "uniqueObjectData", room);
                Child(prefab, "Walls", Vector3.zero).AddComponent<MeshRenderer>();
                Add<GameObjectPrefabSpawner>(Child(spawners, room.name + "Spawner", Vector3.zero), "prefab", prefab, "spawnOnAwake", false);
            }
            // The spawners are switched on only after both have their prefab set, so neither wakes
            // without one.
            spawners.SetActive(true);

            // Built inactive so that every serialized field is set before its components wake when
            // it is activated.
            GameObject go = JobScene.Inactive("TroyManager");
            Add<UniqueObject>(go, "uniqueObjectData", managerData);
            light = Child(go, "Light", Vector3.zero).AddComponent<Light>();
            // The level the first test expects to return once a room has loaded; Initialize takes
            // it down to 0.
            light.intensity = 2f;
            label = Child(go, "AgeLabel", Vector3.up).AddComponent<TextMeshPro>();
            // Rooms spawned by the manager go under a separate, active "Rooms" object, not under
            // the inactive spawners.
            manager = Add<BrainControlledModule_TroyManager>(go, "roomSpawnersRoot", spawners.transform, "roomInstancesRoot", Child(null, "Rooms", Vector3.zero).transform,
                "sceneLights", new[] { light }, "intersceneLabel", label, "scalablePersistentObjectsRoot", persistentData,
                "transitionSound", JobScene.Clip("Whoosh", 0.5f), "intersceneTickSound", JobScene.Clip("Tick", 0.1f),
                "troyRecyclingManager", Add<ItemRecyclingManager>(Child(go, "Recycler", Vector3.zero, false), "recyclingData", Resources.Load<SceneRecyclingData>("Start/SceneRecyclingData")));
            // The recycler was made inactive so its recyclingData is set first. It is switched on
            // here while the manager is still inactive, so it wakes together with the manager.
            manager.transform.Find("Recycler").gameObject.SetActive(true);
            go.SetActive(true);

            // The prize machine reports to the manager through managerData; the final
            // SetTroyMachineCompleted effect is given this machine's data.
            GameObject machine = JobScene.Inactive("TroyMachine");
            Add<UniqueObject>(machine, "uniqueObjectData", machineData);
            // A lever with its own Rigidbody and GrabbableItem, onto which the GrabbableHinge is
            // added.
            GameObject handle = Child(machine, "Lever", Vector3.zero);
            handle.AddComponent<Rigidbody>();
            handle.AddComponent<GrabbableItem>();
            Add<TroyMachineController>(machine, "troyUniqueObjectData", managerData, "spinnerLever", handle.AddComponent<GrabbableHinge>(),
                "displayScreen", Child(machine, "Screen", Vector3.zero, false), "startInstructions", Child(machine, "Instructions", Vector3.zero),
                "ageDisplay", Child(machine, "Age", Vector3.zero).AddComponent<TextMeshPro>(),
                "statusDisplays", Enumerable.Range(0, 3).Select(i => Child(machine, "Status" + i, Vector3.zero).AddComponent<TextMeshPro>()).ToArray(),
                "messageScreen", Child(machine, "Message", Vector3.zero).AddComponent<TextMeshPro>(), "ticketUVScroll", Tickets(machine),
                "ticketFeedAudio", machine.AddComponent<AudioSourceHelper>(), "gameMachineSoundPosition", machine.transform, "gameCompleteSound", JobScene.Clip("Ding", 0.5f));
            // Two frames let the newly active objects run their first updates before a test acts
            // on them.
            machine.SetActive(true);
            EngineLoop.RunFrames(2);
        }

        /// <summary>
        /// The ticket strip that scrolls its texture.
        /// </summary>
        static UVScroll Tickets(GameObject machine)
        {
            GameObject tickets = Child(machine, "Tickets", Vector3.zero, false);
            tickets.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            UVScroll scroll = tickets.AddComponent<UVScroll>();
            // Disabled before the strip is activated, so it starts off and does not scroll by
            // itself.
            scroll.enabled = false;
            tickets.SetActive(true);
            return scroll;
        }

        // The helmet on its rest point; the player's head holds the hat point.
        TroyHelmetController BuildHelmet(out AttachablePoint hat, out AttachablePoint rest)
        {
            // The hat point already on the rig's head, read from its HeadDecoManager.
            hat = rig.Head.GetComponent<HeadDecoManager>().HatAttachPoint;
            // The rest point stands apart at (1, 1, 1) with no parent.
            rest = Point(null, "HelmetRest", new Vector3(1f, 1f, 1f), restData);
            // Item leaves the helmet inactive, so the controller's fields below are set before it
            // wakes.
            GameObject helmet = Item("TroyHelmet", rest.transform.position);
            // eventWorldItemData is the helmet's own item data, which is why the event reads
            // "TroyHelmet PUT_ON".
            TroyHelmetController controller = Add<TroyHelmetController>(helmet, "attachableItem", helmet.AddComponent<AttachableItem>(), "pickupableItem", helmet.GetComponent<PickupableItem>(),
                "eventWorldItemData", helmet.GetComponent<WorldItem>().Data, "eventEventData", JobScene.Asset<WorldEventData>("PUT_ON"),
                "hatAttachPointData", hatData, "helmetRestAttachPointData", restData);
            helmet.SetActive(true);
            // Attached only after activation, so the AttachableItem has woken; the two frames let
            // the attachment settle before the test grabs it.
            helmet.GetComponent<AttachableItem>().AttachTo(rest);
            EngineLoop.RunFrames(2);
            return controller;
        }

        [Fact]
        public void TheHelmetStartsTroyAndTheRoomsPlayOutAYearsTotalThatIsSaved()
        {
            // Exception logging is captured before the scene is built, so an exception during
            // set-up also fails the final Assert.Empty.
            List<string> exceptions = JobScene.Logs(LogType.Exception);
            BuildManager();
            TroyHelmetController helmet = BuildHelmet(out AttachablePoint hat, out AttachablePoint rest);
            Grab(rig, helmet.gameObject);
            MoveHand(rig, hat.transform.position);
            // Held still there, so that it is not thrown off when let go.
            EngineLoop.RunFrames(5);
            Release(rig);
            // Putting the helmet on the head is expected to occupy the hat point, raise PUT_ON and
            // block teleporting.
            Assert.True(hat.IsOccupied);
            Assert.Contains("TroyHelmet PUT_ON", events);
            Assert.False(GlobalStorage.Instance.TeleportationController.CanTeleport);

            // Initialize is expected to finish within two frames and drop the light from 2 to 0.
            JobScene.EffectRun init = JobScene.RunEffect(manager, "Initialize");
            EngineLoop.RunFrames(2);
            Assert.True(init.Completed);
            Assert.Equal(0f, light.intensity);
            // A rattle held in the hand while a room loads; the test expects the load to take it
            // from the hand.
            GameObject toy = Item("Rattle", new Vector3(1f, 1f, 0f));
            toy.SetActive(true);
            Grab(rig, toy);
            // The years and months after the room reach the label: 2 and 3 give "2 years, 3 months
            // old".
            JobScene.EffectRun first = JobScene.RunEffect(manager, "LoadRoom", roomA, 2, 3);
            // The waits trace a timeline: the label is checked at 1.5 s, the load must have
            // finished by 3.5 s, and the light is back to 2 by 5 s.
            EngineLoop.RunSeconds(1.5f);
            Assert.Equal("2 years, 3 months old", label.text);
            Assert.False(toy.GetComponent<PickupableItem>().IsCurrInHand);
            EngineLoop.RunSeconds(2f);
            Assert.True(first.Completed);
            Assert.Same(roomA, manager.CurrentRoom.UniqueObjectData);
            Assert.True(manager.CurrentRoom.gameObject.activeSelf);
            EngineLoop.RunSeconds(1.5f);
            Assert.Equal(2f, light.intensity);

            GameObject nursery = manager.CurrentRoom.gameObject;
            // 15 years and 1 month give the singular "1 month".
            JobScene.EffectRun second = JobScene.RunEffect(manager, "LoadRoom", roomB, 15, 1);
            // 4.5 s is enough for this whole transition, after which the nursery is switched off
            // and the school is current.
            EngineLoop.RunSeconds(4.5f);
            Assert.True(second.Completed);
            Assert.False(nursery.activeSelf);
            Assert.Same(roomB, manager.CurrentRoom.UniqueObjectData);
            Assert.Equal("15 years, 1 month old", label.text);

            // The saved total is 15, not 2 + 15 = 17, so only the last room's years are counted;
            // the same value is expected in memory and in the save.
            JobScene.EffectRun done = JobScene.RunEffect(manager, "SetTroyMachineCompleted", machineData);
            EngineLoop.RunFrames(2);
            Assert.True(done.Completed);
            Assert.Equal(15, GlobalStorage.Instance.GameStateData.YearsInTroy);
            Assert.Equal(15, SaveLoad.Load().YearsInTroy);
            Assert.Equal(1, Object.FindObjectOfType<TroyMachineController>().NumberOfSpins);

            // Teleporting was blocked by the helmet, so it is allowed again by hand before the
            // player is sent to the exit zone at (5, 0, 0).
            GlobalStorage.Instance.TeleportationController.CanTeleport = true;
            GlobalStorage.Instance.TeleportationController.Teleport(Zone(JobScene.Asset<UniqueObjectData>("TroyExit"), new Vector3(5f, 0f, 0f)));
            EngineLoop.RunSeconds(0.5f);
            // Leaving is expected to take the helmet off the head and put it back on its rest
            // within half a second.
            Assert.False(hat.IsOccupied);
            Assert.Same(rest, helmet.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.Empty(exceptions);
        }
    
        /// <summary>
        /// Without the manager, the glasses point also accepts the helmet, but it must neither
        /// raise PUT_ON nor block teleporting.
        /// </summary>
        [Fact]
        public void OnlyTheHatPointStartsTroy()
        {
            TroyHelmetController helmet = BuildHelmet(out AttachablePoint hat, out AttachablePoint rest);
            AttachablePoint glasses = rig.Head.GetComponent<HeadDecoManager>().GlassesAttachPoint;
            Grab(rig, helmet.gameObject);
            MoveHand(rig, glasses.transform.position);
            Release(rig);

            Assert.Same(glasses, helmet.GetComponent<AttachableItem>().CurrentlyAttachedTo);
            Assert.DoesNotContain("TroyHelmet PUT_ON", events);
            Assert.True(GlobalStorage.Instance.TeleportationController.CanTeleport);
        }

        [Fact]
        public void AThousandYearsInTroyInAllGrantsTheAchievement()
        {
            BuildManager();
            // The stored total starts at 990, so adding 15 years gives 1005 and passes 1000.
            GlobalStorage.Instance.GameStateData.SetYearsInTroy(990);
            // Ordinary logs are captured from here on, which covers the achievement message.
            List<string> logs = JobScene.Logs(LogType.Log);
            JobScene.RunEffect(manager, "Initialize");
            JobScene.RunEffect(manager, "LoadRoom", roomA, 15, 0);
            // Five seconds covers both Initialize and the whole room load before the machine
            // reports completion.
            EngineLoop.RunSeconds(5f);

            JobScene.RunEffect(manager, "SetTroyMachineCompleted", machineData);
            EngineLoop.RunFrames(2);

            Assert.Equal(1005, SaveLoad.Load().YearsInTroy);
            Assert.Contains(logs, l => l.StartsWith("Achievement unlocked: OneThousandYearsTroyAndMorty"));
        }

        [Fact]
        public void WaitUntilHandIsRaisedCompletesOnceAHandIsAtHeadHeight()
        {
            BuildManager();
            JobScene.EffectRun wait = JobScene.RunEffect(manager, "WaitUntilHandIsRaised");
            EngineLoop.RunFrames(5);
            Assert.False(wait.Completed);

            // The hand ends 0.1 above the head and 0.2 to its side; MoveHand runs five frames
            // before the check.
            MoveHand(rig, rig.Head.transform.position + new Vector3(0.2f, 0.1f, 0f));

            Assert.True(wait.Completed);
        }

        // A cut-out character the player hands items to, in a room of the Troy scene; a voiced one can talk.
        BrainControlledModule_TroyCharacter Character(bool voiced = false)
        {
            // The character stands at (-2, 1, 0). Its trigger sphere has a radius of 0.3, so a
            // hand within 0.3 of that point is inside it.
            GameObject go = Child(null, "Teacher", new Vector3(-2f, 1f, 0f), false);
            SphereCollider sphere = go.AddComponent<SphereCollider>();
            sphere.isTrigger = true;
            sphere.radius = 0.3f;
            BrainControlledModule_TroyCharacter character = Add<BrainControlledModule_TroyCharacter>(go, "uniqueObject", go.AddComponent<UniqueObject>(),
                "worldItem", JobScene.Item(go, JobScene.Asset<WorldItemData>("Teacher")), "itemHandOverTrigger", go.AddComponent<RigidbodyEnterExitTriggerEvents>(),
                "handOverSphere", sphere, "itemHandOverPoint", Child(go, "HandOver", Vector3.up).transform, "graphicSpot", Child(go, "Graphic", Vector3.zero).transform,
                "troyManagerUniqueData", managerData);
            if (voiced)
            {
                // Only a voiced character gets a voice module, added and set after the character's
                // own fields.
                JobScene.Set(character, "voiceModule", Add<BrainControlledModule_Voice>(go, "voiceLorvevelAudioSource", go.AddComponent<AudioSourceHelper>()));
            }
            go.SetActive(true);
            return character;
        }

        [Fact]
        public void ACutOutTakesTheItemItLooksForHoldsOneAtATimeAndGivesItBack()
        {
            BuildManager();
            BrainControlledModule_TroyCharacter teacher = Character();
            GameObject apple = Item("Apple", new Vector3(-1f, 1f, 1f)), note = Item("Note", new Vector3(-1.5f, 1f, 1f));
            apple.SetActive(true);
            note.SetActive(true);
            List<string> logs = JobScene.Logs(LogType.Log);
            // Two searches are started, for the apple and for the note; the test expects only one
            // item to be held at a time.
            JobScene.RunEffect(teacher, "BeginLookingForItem", apple.GetComponent<WorldItem>().Data);
            JobScene.RunEffect(teacher, "BeginLookingForItem", note.GetComponent<WorldItem>().Data);
            EngineLoop.RunFrames(2);

            Grab(rig, apple);
            // The hand carrying the apple moves into the sphere, and the character is expected to
            // take it from the hand and make its body kinematic.
            MoveHand(rig, teacher.transform.position);
            Assert.Contains("Apple ADDED_TO Teacher", events);
            Assert.False(apple.GetComponent<PickupableItem>().IsCurrInHand);
            Assert.True(apple.GetComponent<Rigidbody>().isKinematic);
            Release(rig);
            // After 1.2 s the apple is expected to sit exactly at the HandOver point.
            EngineLoop.RunSeconds(1.2f);
            Assert.Equal(teacher.transform.Find("HandOver").position, apple.transform.position);

            Grab(rig, note);
            // The note is taken 0.2 below the centre, still inside the 0.3 radius, yet it is
            // refused because the apple is already held.
            MoveHand(rig, teacher.transform.position + Vector3.down * 0.2f);
            Release(rig);
            Assert.DoesNotContain("Note ADDED_TO Teacher", events);
            Assert.Contains(logs, l => l.Contains("but was already holding Apple. Ignoring."));

            // Grabbing the apple again, at the HandOver point, takes it back and raises
            // REMOVED_FROM.
            Grab(rig, apple);
            Assert.Contains("Apple REMOVED_FROM Teacher", events);
            Assert.True(apple.GetComponent<PickupableItem>().IsCurrInHand);
        }

        [Fact]
        public void ACutOutThatWalkedInIsSilencedWhenTheRoomChanges()
        {
            BuildManager();
            JobScene.RunEffect(manager, "Initialize");
            BrainControlledModule_TroyCharacter teacher = Character(true);
            AudioSourceHelper mouth = teacher.GetComponent<BrainControlledModule_Voice>().VoiceLorvevelAudioSource;
            // Spawned by its initer, the character walks in from 1 m to the side.
            teacher.Setup(JobScene.Asset<UniqueObjectData>("Teacher"), null, true, Vector3.right, Child(null, "TeacherArt", Vector3.zero, false), 0f);
            EngineLoop.RunSeconds(3.5f);
            // After 3.5 s the character is expected to stand back at its own position.
            Assert.Equal(new Vector3(-2f, 1f, 0f), teacher.transform.position);

            // A 5 s clip is still playing when the room changes, so the silence checked two frames
            // later comes from the room change.
            mouth.Play(JobScene.Clip("Lecture", 5f));
            JobScene.RunEffect(manager, "LoadRoomInstantly", roomA);
            EngineLoop.RunFrames(2);
            Assert.False(mouth.IsPlaying);
        }

        [Fact]
        public void ToastingARaisedDrinkMakesTheOthersDrinkToo()
        {
            BuildManager();
            WorldItemData beer = JobScene.Asset<WorldItemData>("Beer");
            AnimationClip raise = new AnimationClip { name = "Raise" }, cheers = new AnimationClip { name = "Cheers" }, sip = new AnimationClip { name = "Sip" };
            // The curve gives the Raise clip a length of one second.
            raise.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, 0f, 1f, 1f));
            Animation[] anims = new Animation[2];
            for (int i = 0; i < 2; i++)
            {
                // Two partiers, at x = -3 and x = -4, each with its own trigger zone and both
                // expecting the beer kind.
                GameObject go = Child(null, "Partier" + i, new Vector3(-3f - i, 1f, 0f), false);
                go.AddComponent<BoxCollider>().isTrigger = true;
                Add<TroyPartyCharacterRigController>(go, "mainAnimation", anims[i] = go.AddComponent<Animation>(), "raiseBeerClip", raise, "drinkAfterCheersClip", cheers,
                    "drinkNoCheersClip", sip, "myWorldItem", JobScene.Item(go, JobScene.Asset<WorldItemData>("Partier" + i)),
                    "cheersZone", go.AddComponent<RigidbodyEnterExitTriggerEvents>(), "cheersItemExpected", beer, "troyManagerRef", managerData);
                go.SetActive(true);
            }
            // The bottle carries the beer data itself, so it counts as the drink the partiers
            // expect.
            GameObject bottle = Item("Bottle", new Vector3(-3f, 2f, 1f), beer);
            bottle.SetActive(true);
            Grab(rig, bottle);

            JobScene.RunEffect(manager, "PartyCharsRaiseDrinks");
            // After 0.7 s both partiers are expected to be playing the raise clip.
            EngineLoop.RunSeconds(0.7f);
            Assert.All(anims, a => Assert.Same(raise, a.clip));
            // Carrying the bottle into the first partier's zone is expected to make that one cheer
            // and the other only sip.
            MoveHand(rig, anims[0].transform.position);

            Assert.Contains("Partier0 ACTIVATED", events);
            Assert.Same(cheers, anims[0].clip);
            Assert.Same(sip, anims[1].clip);
        }

        [Fact]
        public void APunchActivatesTheBullyAndAMarkedPaperItsTest()
        {
            GameObject bully = Child(null, "Bully", new Vector3(2f, 1.2f, 0.3f), false);
            bully.AddComponent<BoxCollider>().isTrigger = true;
            WorldItemData bullyData = JobScene.Asset<WorldItemData>("Bully"), pencil = JobScene.Asset<WorldItemData>("Pencil");
            Add<TroyBullyController>(bully, "partDetector", bully.AddComponent<BodyPartDetectionZone>(), "animationOnPunch", bully.AddComponent<Animation>(), "worldItemForBullyEvents", bullyData);
            bully.SetActive(true);
            // The hand sweeps from x = 0.25 (its home) to 0.25 + 10 × 0.175 = 2.0, the bully's x,
            // at 0.175 a frame, fast enough to count as a punch.
            for (int i = 0; i <= 10; i++)
            {
                rig.Hands[1].transform.position = new Vector3(0.25f + 0.175f * i, 1.2f, 0.3f);
                EngineLoop.RunFrames(1);
            }
            Assert.Contains("Bully ACTIVATED", events);

            GameObject paper = Child(null, "TestPaper", new Vector3(0f, 1f, 3f), false);
            TroyPaperMarkZone[] zones = new TroyPaperMarkZone[2];
            for (int i = 0; i < 2; i++)
            {
                // Answer boxes at local x = 0 and x = 0.5, each a 0.2 trigger, so they do not
                // overlap.
                GameObject box = Child(paper, "Answer" + i, new Vector3(0.5f * i, 0f, 0f));
                box.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
                box.GetComponent<BoxCollider>().isTrigger = true;
                // The mark zone is a plain object set through JobScene.Set, not a component.
                zones[i] = new TroyPaperMarkZone();
                JobScene.Set(zones[i], "trigger", box.AddComponent<RigidbodyEnterExitTriggerEvents>());
                JobScene.Set(zones[i], "pencilWorldItem", pencil);
                JobScene.Set(zones[i], "enableWhenMarked", Child(box, "Tick", Vector3.zero));
            }
            // Two marks are allowed, which matches the two zones; the paper's event is expected
            // only once both are marked.
            Add<TroyTestPaperController>(paper, "numberOfMarksToAllow", 2, "worldItemToActivateWhenAllMarked", JobScene.Item(paper, JobScene.Asset<WorldItemData>("TestPaper")), "markZones", zones);
            paper.SetActive(true);
            GameObject pen = Item("Pen", new Vector3(-1f, 1f, 3f), pencil);
            pen.SetActive(true);
            Grab(rig, pen);
            MoveHand(rig, paper.transform.position);
            // The first box is marked, and with one mark of two the paper is not yet activated.
            Assert.True(paper.transform.Find("Answer0/Tick").gameObject.activeSelf);
            Assert.DoesNotContain("TestPaper ACTIVATED", events);
            MoveHand(rig, paper.transform.position + new Vector3(0.5f, 0f, 0f));
            Assert.Contains("TestPaper ACTIVATED", events);
        }
    }
}
