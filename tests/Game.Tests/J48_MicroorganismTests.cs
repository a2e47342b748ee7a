/*
 * Builds a petri-dish minigame from bare GameObjects and plays it through the rig's hands,
 * checking prompts, timer, audio, swarm agents and scores. Build sets every component's fields
 * while the dish root is still inactive, applies the test's own settings last, then activates the
 * root and runs two frames. TurnLever starts or stops a game with the left hand. Drop places an
 * item in the dish corner opposite the swarm spawner, and Asked reads which prompts are showing.
 * The events list from JobScene.Events collects strings such as "PetriDish ACTIVATED", and the
 * tests match on them.
 */
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using LanlaLin.Audio;
using TMPro;
using UnityEngine;
using Xunit;
using static Game.Tests.Parts;

namespace Game.Tests
{
    public class J48_MicroorganismTests : GameTest
    {
        readonly MasterHMDAndInputController rig;
        readonly List<string> events;
        /// <summary>
        /// Order matters here: Build makes one CellPartController per entry in this order, and
        /// Asked maps prompt index i back to kinds[i].
        /// </summary>
        readonly WorldItemData[] kinds = { JobScene.Asset<WorldItemData>("Nucleus"), JobScene.Asset<WorldItemData>("Mitochondrion"), JobScene.Asset<WorldItemData>("Ribosome") };
        /// <summary>
        /// The game's audio is compared with loop by identity, and mistake is the only entry of
        /// mistakeClips, so JobScene.IsPlaying(mistake) can only mean the wrong-part sound.
        /// </summary>
        readonly AudioClip mistake = JobScene.Clip("Mistake", 1f), loop = JobScene.Clip("Loop", 30f);
        /// <summary>
        /// World position of the dish root. Drop puts items at +0.2 m in X and Z from it, and the
        /// swarm spawner sits at -0.25 m, so agents start in the opposite corner from every drop.
        /// </summary>
        readonly Vector3 dishCenter = new Vector3(0.25f, 0.9f, 0.6f);
        /// <summary>
        /// Filled in by Build, so these stay null in a test until Build has run.
        /// </summary>
        MicroorganismController game;
        GrabbableHinge lever;
        TextMeshPro latest, best, megadeaths, timer;
        GameObject scoreScreen, timerScreen;
        AudioSourceHelper gameAudio;

        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own rig and its own
        /// events list.
        /// </summary>
        public J48_MicroorganismTests()
        {
            rig = FirstScene.Create();
            events = JobScene.Events();
        }

        static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            // Reuses a component the object already has, so a second Add of the same type sets
            // fields on it instead of stacking a copy.
            T c = go.GetComponent<T>() ?? go.AddComponent<T>();
            // fields alternates name and value. An odd count makes fields[i + 1] throw
            // IndexOutOfRangeException, and a name that is not a string throws
            // InvalidCastException.
            for (int i = 0; i < fields.Length; i += 2)
            {
                JobScene.Set(c, (string)fields[i], fields[i + 1]);
            }
            return c;
        }

        // The petri dish game as its scene holds it: the dish zone, a swarm of three agents spawned in one corner,
        // the start lever by the left hand, the prompts above and one score display.
        void Build(params object[] settings)
        {
            // Agent prefab: a 0.04 m trigger sphere that forwards trigger events, an animation
            // component, and the move and absorb clips handed to SwarmAgentController.
            GameObject agent = JobScene.Prefab("Agent");
            agent.AddComponent<SphereCollider>().isTrigger = true;
            agent.GetComponent<SphereCollider>().radius = 0.04f;
            agent.AddComponent<RigidbodyEnterExitTriggerEvents>();
            Animation anim = agent.AddComponent<Animation>();
            Add<SwarmAgentController>(agent, "itemCollectionZone", agent.AddComponent<ItemCollectionZone>(), "scaleContainer", Part(agent, "Body", Vector3.zero),
                "agentAnimation", anim, "moveClip", JobScene.Anim("Move", 1f), "absorbClip", JobScene.Anim("Absorb", 0.75f));
            GameObject swarm = JobScene.Prefab("Swarm");
            // With numAgents at 3, the third test finds exactly three SwarmAgentController
            // instances after Build.
            Add<MicroorganismSwarmController>(swarm, "numAgents", 3, "swarmAgentPrefab", agent.GetComponent<SwarmAgentController>());

            // The root stays inactive until every field below is set, because Unity runs no Awake
            // or OnEnable on components of an inactive object.
            GameObject root = JobScene.Inactive("PetriDish");
            root.transform.position = dishCenter;
            // The 0.6 x 0.2 x 0.6 m trigger is the collection area. Its half width of 0.3 m keeps
            // Drop's 0.2 m corner offset inside, and its half height of 0.1 m is far below the 1 m
            // lift in the third test.
            BoxCollider area = root.AddComponent<BoxCollider>();
            area.isTrigger = true;
            area.size = new Vector3(0.6f, 0.2f, 0.6f);
            root.AddComponent<RigidbodyEnterExitTriggerEvents>();
            ItemCollectionZone dish = root.AddComponent<ItemCollectionZone>();
            BoxCollider bounds = Part(root, "Bounds", Vector3.zero).AddComponent<BoxCollider>();
            bounds.size = new Vector3(0.6f, 0.1f, 0.6f);
            bounds.isTrigger = true;

            // The offset is taken from dishCenter so that the knob, a further 0.1 m along X, sits
            // where the left hand is. TurnLever uses the same 0.1 m arm.
            GameObject knob = Part(root, "Lever", rig.Hands[0].transform.position - dishCenter - new Vector3(0.1f, 0f, 0f));
            Part(knob, "Knob", new Vector3(0.1f, 0f, 0f)).AddComponent<BoxCollider>().size = Vector3.one * 0.03f;
            knob.AddComponent<Rigidbody>();
            knob.AddComponent<GrabbableItem>();
            // Turns about Y up to 90 degrees and starts locked at the lower end. The timeout test
            // expects it lower-locked again once the game is over.
            lever = Add<GrabbableHinge>(knob, "axis", IndirectGrabbableController.AxisTypes.Y, "upperAngle", 90f, "initialLock", LimitedIndirectGrabbableController.LockingPosition.Lower);

            // Both screens hang under one display. The first test expects scores showing while
            // idle and only the timer showing during a game.
            GameObject display = Part(root, "Display", new Vector3(0f, 1f, 0.5f));
            scoreScreen = Part(display, "Scores", Vector3.zero);
            timerScreen = Part(display, "Timer", Vector3.zero);
            latest = Part(scoreScreen, "Latest", Vector3.zero).AddComponent<TextMeshPro>();
            best = Part(scoreScreen, "Best", Vector3.zero).AddComponent<TextMeshPro>();
            megadeaths = Part(scoreScreen, "Megadeaths", Vector3.zero).AddComponent<TextMeshPro>();
            timer = Part(timerScreen, "Time", Vector3.zero).AddComponent<TextMeshPro>();
            MicroorganismScoreDisplayController screen = Add<MicroorganismScoreDisplayController>(display, "latestScoreText", latest, "bestScoreText", best,
                "megadeathsText", megadeaths, "timerText", timer, "scoreScreen", scoreScreen, "timerScreen", timerScreen);
            MicroorganismScoreManager scores = Add<MicroorganismScoreManager>(display, "scoreDisplays", new[] { screen });

            // One cell part per kind, each with a prompt prefab named after the kind plus
            // "Prompt". The list keeps the order of kinds.
            List<CellPartController> parts = kinds.Select(kind => Add<CellPartController>(JobScene.Prefab(kind.name), "cellPartPrompt", JobScene.Prefab(kind.name + "Prompt"),
                "cellWorldItemData", kind)).ToList();
            MeshRenderer glass = root.AddComponent<MeshRenderer>();
            glass.sharedMaterial = JobScene.Mat();
            gameAudio = Part(root, "Audio", Vector3.zero).AddComponent<AudioSourceHelper>();
            // spawnOnAwake is off, so spawning is left to the game controller; the third test
            // still finds three agents right after Build, with no lever turn.
            game = Add<MicroorganismController>(root, "cellParts", parts, "collectionZone", dish, "boundingBox", bounds,
                "swarmControllerSpawner", Add<GameObjectPrefabSpawner>(Part(root, "SwarmSpawner", new Vector3(-0.25f, 0f, -0.25f)), "prefab", swarm, "spawnOnAwake", false),
                "scoreManager", scores, "startLever", lever, "promptLocation", Part(root, "Prompts", Vector3.up).transform, "myWorldItem", JobScene.Item(root, JobScene.Asset<WorldItemData>("PetriDish")),
                "organismLorvevelAudioSource", gameAudio, "microGameLoopClip", loop, "AudioPitchCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f),
                "mistakeClips", new[] { mistake }, "successClips", new[] { JobScene.Clip("Success", 1f) }, "meshRenderer", glass);
            // Settings are applied after the defaults above, so a name that appears in both ends
            // up with the test's value.
            for (int i = 0; i < settings.Length; i += 2)
            {
                JobScene.Set(game, (string)settings[i], settings[i + 1]);
            }
            // Activating here runs Awake and OnEnable with every field already in place. The two
            // frames let Start run.
            root.SetActive(true);
            EngineLoop.RunFrames(2);
        }

        // The cell parts the prompts now ask for.
        List<WorldItemData> Asked()
        {
            // Keeps kinds[i] wherever prompt i is active, which relies on cellPartPrompts
            // following the cellParts order. For example, prompts active at 0 and 2 give Nucleus
            // and Ribosome.
            List<GameObject> prompts = (List<GameObject>)JobScene.Get(game, "cellPartPrompts");
            return Enumerable.Range(0, kinds.Length).Where(i => prompts[i].activeSelf).Select(i => kinds[i]).ToList();
        }

        // A cell part (or, without a kind, a plain pickup) let fall into the dish's far corner.
        GameObject Drop(WorldItemData kind, bool isCellPart = true)
        {
            // Built inactive so its item data and CellPartController are present before the dish
            // first sees it.
            GameObject item = JobScene.Inactive(kind.name);
            item.transform.position = dishCenter + new Vector3(0.2f, 0f, 0.2f);
            item.AddComponent<BoxCollider>().size = Vector3.one * 0.03f;
            // Kinematic, so physics does not move it out of the corner while the dish and the
            // agents react to it.
            item.AddComponent<Rigidbody>().isKinematic = true;
            item.AddComponent<PickupableItem>();
            JobScene.Item(item, kind);
            // Without isCellPart the item has world item data but no CellPartController. The tests
            // use this for the Sock.
            if (isCellPart)
            {
                Add<CellPartController>(item, "cellWorldItemData", kind);
            }
            item.SetActive(true);
            EngineLoop.RunFrames(2);
            return item;
        }

        // The left hand turns the lever up (start) or back down (stop).
        void TurnLever(bool up)
        {
            HandController hand = rig.Hands[0];
            Vector3 pivot = lever.transform.position, arm = new Vector3(0.1f, 0f, 0f);
            // Each end is overshot by 5 degrees: up sweeps 0 to 95, past the 90 degree limit, and
            // down sweeps 90 to -5, so the lever reaches its stop rather than falling short of it.
            float from = up ? 0f : 90f, to = up ? 95f : -5f;
            // The hand starts on the knob at the starting angle, then grabs, so the grab takes the
            // knob and not empty space.
            hand.transform.position = pivot + Quaternion.AngleAxis(from, Vector3.up) * arm;
            EngineLoop.RunFrames(2);
            hand.GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            // Ten steps of 9.5 degrees, one frame each. For example, step 4 of the up turn puts
            // the hand at 38 degrees about the pivot.
            for (int i = 1; i <= 10; i++)
            {
                hand.transform.position = pivot + Quaternion.AngleAxis(Mathf.Lerp(from, to, i / 10f), Vector3.up) * arm;
                EngineLoop.RunFrames(1);
            }
            hand.GetDebugTrackedController().isGrabbing = false;
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void MatchingDropsClearThePromptsRoundAfterRoundAndTheSwarmEatsThem()
        {
            // Two rounds per timer step and per prompt-count step, capped at two prompts. With
            // these settings round 1 asks for one part and rounds 2 and 3 ask for two.
            Build("roundsToCompleteTask", 2f, "roundsPerTimerLength", 2, "roundsPerNumberOfPrompts", 2, "maxNumberOfPrompts", 2);
            // While idle only the score screen shows.
            Assert.True(scoreScreen.activeSelf && !timerScreen.activeSelf);

            TurnLever(true);
            Assert.True(timerScreen.activeSelf && !scoreScreen.activeSelf);
            Assert.True(gameAudio.IsPlaying && gameAudio.Clip == loop);
            Assert.Single(Asked());
            // The timer counts down from its first length, so a few frames in it already reads
            // 9-point-something.
            Assert.StartsWith("9.", timer.text);

            Drop(Asked()[0]);
            // Round 2: shorter (9 s) and two prompts.
            Assert.Equal(2, Asked().Count);
            Assert.StartsWith("8.", timer.text);
            // Asked() is evaluated once per round, so foreach walks a snapshot even though each
            // Drop changes the prompts. Four drops here plus one before make five, and
            // currentRound goes from 2 to 4.
            for (int round = 2; round <= 3; round++)
            {
                foreach (WorldItemData kind in Asked())
                {
                    Drop(kind);
                }
            }
            Assert.Equal(4, (int)JobScene.Get(game, "currentRound"));
            // Each of the three agents catches one part.
            EngineLoop.RunSeconds(5f);
            // Counts DESTROYED events from any item. Five parts were dropped, but only three are
            // expected eaten, one per agent.
            Assert.Equal(3, events.Count(e => e.EndsWith(" DESTROYED")));

            // Stopping by lever should fire ACTIVATED, clear the prompts, bring back the score
            // screen with 150 as both latest and best, and stop the loop.
            TurnLever(false);
            Assert.Contains("PetriDish ACTIVATED", events);
            Assert.Empty(Asked());
            Assert.True(scoreScreen.activeSelf);
            Assert.Equal("150", latest.text);
            Assert.Equal("150", best.text);
            Assert.False(gameAudio.IsPlaying);
        }

        [Fact]
        public void AnUnaskedPartCostsTimeWithAMistakeClipOtherItemsCountForNothingAndTheTimerEndsTheGame()
        {
            // A 5 s timer makes the penalty and the timeout easy to see.
            Build("initialTimerLength", 5f, "roundsToCompleteTask", 2f);
            TurnLever(true);
            // Round 1 shows one prompt, so at least two kinds are unasked; the first is used.
            WorldItemData unasked = kinds.First(k => !Asked().Contains(k));
            float before = float.Parse(timer.text);
            Drop(unasked);
            // The window from before-2.6 to before-2.45 expects a penalty of about 2.5 s and
            // allows for the two frames Drop runs.
            Assert.InRange(float.Parse(timer.text), before - 2.6f, before - 2.45f);
            Assert.True(JobScene.IsPlaying(mistake));
            before = float.Parse(timer.text);
            Drop(JobScene.Asset<WorldItemData>("Sock"), false);
            // The Sock has no CellPartController, so the timer only loses the time that passed, at
            // most 0.1 s.
            Assert.InRange(float.Parse(timer.text), before - 0.1f, before);

            // About 2.5 s remain (5 minus the 2.5 s penalty minus elapsed frames), so 2.6 s runs
            // the timer out. The game should end with DEACTIVATED and a latest score of 0.
            EngineLoop.RunSeconds(2.6f);
            Assert.Contains("PetriDish DEACTIVATED", events);
            Assert.Equal("0", latest.text);
            // The lever relocks at the lower end within a further 0.6 s.
            EngineLoop.RunSeconds(0.6f);
            Assert.True(lever.IsLowerLocked);
        }

        [Fact]
        public void AgentsLeaveItemsTakenOutOfTheDishAndIgnoreInactiveOrNonCellItems()
        {
            Build();
            // Two more frames give the spawned swarm time to appear before the agents are counted.
            EngineLoop.RunFrames(2);
            SwarmAgentController[] agents = Object.FindObjectsOfType<SwarmAgentController>();
            Assert.Equal(3, agents.Length);

            // A part the player lifts out of the dish is no longer chased.
            GameObject nucleus = Drop(kinds[1]);
            PickupableItem pickup = nucleus.GetComponent<PickupableItem>();
            Assert.Contains(agents, a => a.GetTargetItem() == pickup);
            // The right hand grabs the part and lifts it to 1 m above the dish center, well out of
            // the area trigger.
            HandController hand = rig.Hands[1];
            hand.transform.position = nucleus.transform.position;
            EngineLoop.RunFrames(2);
            hand.GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            hand.transform.position = dishCenter + Vector3.up;
            EngineLoop.RunFrames(3);
            Assert.True(pickup.IsCurrInHand);
            Assert.DoesNotContain(agents, a => a.GetTargetItem() == pickup);

            // A non-cell Sock, plus a cell part whose pickup is disabled right after dropping.
            GameObject sock = Drop(JobScene.Asset<WorldItemData>("Sock"), false);
            GameObject stale = Drop(kinds[0]);
            stale.GetComponent<PickupableItem>().enabled = false;
            // Some agent still picks the Sock as its target, yet after five seconds all three
            // items are still active and nothing was destroyed.
            Assert.Contains(agents, a => a.GetTargetItem() == sock.GetComponent<PickupableItem>());
            EngineLoop.RunSeconds(5f);
            Assert.True(sock.activeSelf && stale.activeSelf && nucleus.activeSelf);
            Assert.DoesNotContain(events, e => e.EndsWith(" DESTROYED"));
        }

        [Fact]
        public void TheBestScoreOnlyRisesAndTenRoundsSetTheMegadeathCounterRunning()
        {
            Build();
            MicroorganismScoreManager scores = Object.FindObjectOfType<MicroorganismScoreManager>();
            // StopGame is called directly, with no lever. The arguments 25 and 10f give a latest
            // score of 3125.
            scores.StopGame(25, 10f);
            Assert.Equal("3125", latest.text);
            // A lower result replaces the latest score but leaves best at 3125.
            scores.StopGame(2, 60f);
            Assert.Equal("100", latest.text);
            Assert.Equal("3125", best.text);
            // The megadeath counter is read as it stands, then expected 33 higher after ten
            // frames.
            int start = int.Parse(megadeaths.text);
            EngineLoop.RunFrames(10);
            Assert.Equal(start + 33, int.Parse(megadeaths.text));
        }
    }
}
