/*
 * Builds a puzzle box of eight blocks from bare GameObjects, scrambles it with private Turn
 * records made through reflection, and handles it with the rig's two hands. Build wires side,
 * anchor and block-initer prefabs into MeeseeksBoxController, activates the box at the left hand
 * and runs three frames. Its beforeStart hook lets a test change the box between activation and
 * those frames. Grabbing flips a hand's grab flag, and TwistTop turns the top side with the right
 * hand. The tests check solving, staying unsolved, handing the box between hands and smashing it,
 * through events, sounds, active flags and block parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaLin;
using UnityEngine;
using Xunit;
using static Game.Tests.Parts;

namespace Game.Tests
{
    public class J49_MeeseeksBoxTests : GameTest
    {
        readonly MasterHMDAndInputController rig;
        readonly List<string> events;
        /// <summary>
        /// Sounds are checked by identity with JobScene.IsPlaying, so each test holds on to the
        /// clips it asserts on.
        /// </summary>
        readonly AudioClip grabSound = JobScene.Clip("Grab", 1f), releaseSound = JobScene.Clip("Release", 1f), solvedSound = JobScene.Clip("Solved", 2f);
        MeeseeksBoxController box;
        GameObject button, highlight;
        Collider core;

        /// <summary>
        /// xUnit makes a fresh instance per test, so rig and events never carry over between tests.
        /// </summary>
        public J49_MeeseeksBoxTests()
        {
            rig = FirstScene.Create();
            events = JobScene.Events();
        }

        // The box prefab in the left hand: a side prefab (a thin slab on the face its up points at), an anchor
        // prefab, and eight block initers sharing one block prefab. turns scrambles it ((side, reverse) pairs).
        void Build(float smashSpeed, Action<GameObject> beforeStart, params object[] turns)
        {
            // Side prefab: a 0.1 m square slab, 0.01 m thick, set 0.05 m along its up axis. It is
            // kinematic and grabbable, and its ForceLockJoint is how the handover test tells a
            // held side apart.
            GameObject side = JobScene.Prefab("Side");
            BoxCollider slab = side.AddComponent<BoxCollider>();
            slab.center = new Vector3(0f, 0.05f, 0f);
            slab.size = new Vector3(0.1f, 0.01f, 0.1f);
            side.AddComponent<Rigidbody>().isKinematic = true;
            side.AddComponent<GrabbableItem>();
            side.AddComponent<ForceLockJoint>();

            // Anchor prefab: a 0.02 m trigger sphere, its interaction collider, and the attachable
            // point a block attaches to.
            GameObject anchor = JobScene.Prefab("Anchor");
            SphereCollider touch = Part(anchor, "Touch", Vector3.zero).AddComponent<SphereCollider>();
            touch.isTrigger = true;
            touch.radius = 0.02f;
            JobScene.Set(anchor.AddComponent<MeeseeksBoxBlockAnchor>(), "interactionCollider", touch);
            JobScene.Set(anchor.GetComponent<MeeseeksBoxBlockAnchor>(), "attachablePoint", anchor.AddComponent<AttachablePoint>());

            // Block prefab: a kinematic 0.09 m cube whose pickup starts disabled. The smash test
            // expects the pickup enabled and the body non-kinematic afterwards.
            GameObject block = JobScene.Prefab("Block");
            block.AddComponent<BoxCollider>().size = Vector3.one * 0.09f;
            block.AddComponent<Rigidbody>().isKinematic = true;
            block.AddComponent<AttachableItem>();
            block.GetComponent<PickupableItem>().enabled = false;
            block.AddComponent<HighlightableMeshController>();
            block.AddComponent<InteractableColliderPointer>();
            JobScene.Set(block.AddComponent<MeeseeksBoxBlock>(), "meshFilter", Part(block, "Mesh", Vector3.zero).AddComponent<MeshFilter>());
            GameObject[] initers = Enumerable.Range(0, 8).Select(i =>
            {
                GameObject initer = JobScene.Prefab("Block" + i);
                MeeseeksBoxBlockPrefabIniter setup = initer.AddComponent<MeeseeksBoxBlockPrefabIniter>();
                JobScene.Set(setup, "prefab", block.GetComponent<MeeseeksBoxBlock>());
                JobScene.Set(setup, "mesh", new Mesh());
                // The bits of i pick a cube corner. For example, i = 6 gives (1 - 0.5, 1 - 0.5, 0
                // - 0.5) = (0.5, 0.5, -0.5), which normalizes to about (0.577, 0.577, -0.577).
                JobScene.Set(setup, "direction", new Vector3(i / 4 % 2 - 0.5f, i / 2 % 2 - 0.5f, i % 2 - 0.5f).normalized);
                return initer;
            }).ToArray();

            GameObject root = JobScene.Inactive("MeeseeksBox");
            // Placed at the left hand, so Grabbing(0, true) takes the box itself.
            root.transform.position = rig.Hands[0].transform.position;
            root.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            root.AddComponent<Rigidbody>().isKinematic = true;
            // The core collider starts disabled, and the highlight and button inactive. Smashing
            // is expected to enable the core, and solving to show the button and highlight.
            core = Part(root, "Core", Vector3.zero).AddComponent<BoxCollider>();
            core.enabled = false;
            highlight = Part(root, "Highlight", Vector3.zero);
            highlight.SetActive(false);
            button = Part(root, "Button", Vector3.up * 0.1f);
            button.SetActive(false);
            // Turn is a private nested type, so each (side, reverse) pair is built through
            // reflection. Side is parsed by name, so a name that is not a member of its enum makes
            // Enum.Parse throw ArgumentException.
            Type turnType = typeof(MeeseeksBoxController).GetNestedType("Turn", System.Reflection.BindingFlags.NonPublic);
            // Integer division drops a trailing unpaired entry, and no turns gives an empty,
            // unscrambled puzzle.
            Array puzzle = Array.CreateInstance(turnType, turns.Length / 2);
            for (int i = 0; i < puzzle.Length; i++)
            {
                object turn = Activator.CreateInstance(turnType);
                turnType.GetField("Side").SetValue(turn, Enum.Parse(turnType.GetField("Side").FieldType, (string)turns[2 * i]));
                turnType.GetField("Reverse").SetValue(turn, turns[2 * i + 1]);
                puzzle.SetValue(turn, i);
            }
            box = root.AddComponent<MeeseeksBoxController>();
            object[] fields = { "initialPuzzle", puzzle, "smashSpeedThreshold", smashSpeed, "splitSpeed", 1f, "sidesParent", Part(root, "Sides", Vector3.zero).transform,
                "blockAnchorsParent", Part(root, "Anchors", Vector3.zero).transform, "buttonPoof", Part(root, "Poof", Vector3.zero).AddComponent<ParticleSystem>(),
                "button", button, "sidePrefab", side.GetComponent<GrabbableItem>(), "blockAnchorPrefab", anchor.GetComponent<MeeseeksBoxBlockAnchor>(), "blockPrefabs", initers,
                "coreColliders", new[] { core }, "coreParticles", core.gameObject.AddComponent<ParticleSystem>(), "originalHighlight", highlight.AddComponent<MeshFilter>(),
                "grabSound", grabSound, "releaseSound", releaseSound, "snapSound", JobScene.Clip("Snap", 0.5f), "smashSound", JobScene.Clip("Smash", 1f), "solvedSound", solvedSound,
                "myWorldItem", JobScene.Item(root, JobScene.Asset<WorldItemData>("MeeseeksBox")) };
            for (int i = 0; i < fields.Length; i += 2)
            {
                JobScene.Set(box, (string)fields[i], fields[i + 1]);
            }
            root.SetActive(true);
            // Runs after SetActive, but before the three frames, so Start and the first solved
            // check see the change.
            if (beforeStart != null)
            {
                beforeStart(root);
            }
            EngineLoop.RunFrames(3);
        }

        MeeseeksBoxBlock[] Blocks
        {
            get { return UnityEngine.Object.FindObjectsOfType<MeeseeksBoxBlock>(); }
        }

        void Grabbing(int hand, bool grabbing)
        {
            rig.Hands[hand].GetDebugTrackedController().isGrabbing = grabbing;
            // Two frames give the grab or release time to take effect before the caller asserts.
            EngineLoop.RunFrames(2);
        }

        // The right hand takes the box's top side and twists it about the box's up axis, then lets go.
        void TwistTop(float degrees)
        {
            Transform hand = rig.Hands[1].transform;
            // The hand goes 0.08 m above the box center, the spot the tests use to reach the top
            // side.
            hand.position = box.transform.position + Vector3.up * 0.08f;
            EngineLoop.RunFrames(2);
            Grabbing(1, true);
            for (int i = 1; i <= 10; i++)
            {
                // Rotation is absolute about world up, in ten equal steps; for 90 degrees that is
                // 9 degrees per frame.
                hand.rotation = Quaternion.AngleAxis(degrees * i / 10f, Vector3.up);
                EngineLoop.RunFrames(1);
            }
            Grabbing(1, false);
            // Reset after the release so that the next TwistTop starts from identity.
            hand.rotation = Quaternion.identity;
        }

        [Fact]
        public void TwistingTheScrambledTopBackSolvesTheBoxAndShowsTheButton()
        {
            // A smash threshold of 10 keeps handling from smashing the box, and one forward Up
            // turn scrambles it.
            Build(10f, null, "Up", false);
            Assert.Equal(8, Blocks.Length);
            Assert.False(button.activeSelf);

            Grabbing(0, true);
            Assert.True(JobScene.IsPlaying(grabSound));
            EngineLoop.RunSeconds(1f);
            // After a second in the hand, each block's mesh sits within 0.046 m (0.05 - 0.004) of
            // its block.
            Assert.All(Blocks, b => Assert.True(b.transform.Find("Mesh").localPosition.magnitude < 0.05f - 0.004f));

            TwistTop(90f);
            Assert.Equal(new[] { "MeeseeksBox ACTIVATED" }, events);
            Assert.True(JobScene.IsPlaying(solvedSound));
            Assert.True(button.activeSelf && highlight.activeSelf);
            EngineLoop.RunFrames(2);
            // Once solved, every block is parented straight to the box and loses its
            // AttachableItem, and the Sides container is gone.
            Assert.All(Blocks, b => Assert.Same(box.transform, b.transform.parent));
            Assert.All(Blocks, b => Assert.Null(b.GetComponent<AttachableItem>()));
            Assert.Null(box.transform.Find("Sides"));
        }

        [Fact]
        public void AQuarterTurnTheWrongWayLeavesItUnsolvedAndABoxLetGoClosesItsBlocks()
        {
            Build(10f, null, "Up", false);
            Grabbing(0, true);
            // A -90 turn adds to the scramble. A following 180 nets +90 (-90 + 180), which undoes
            // the single Up turn and solves it.
            TwistTop(-90f);
            Assert.Empty(events);
            Assert.False(button.activeSelf);
            TwistTop(180f);
            Assert.Equal(new[] { "MeeseeksBox ACTIVATED" }, events);

            // A solved box is an ordinary pickup: no open or close any more.
            Grabbing(0, false);
            // Release plays its sound only on an unsolved box.
            Assert.False(JobScene.IsPlaying(releaseSound));
        }

        [Theory]
        [InlineData(0.05f, true)]
        [InlineData(0.2f, false)]
        public void ABlockMoreThanATenthOfADegreeOffDoesNotCountAsSolved(float tilt, bool solved)
        {
            // Unscrambled, but one anchor (and so its block) sits tilted about its up axis.
            Build(10f, root => root.transform.Find("Anchors").GetChild(3).localRotation = Quaternion.AngleAxis(tilt, Vector3.up));
            // Angles of 0.05 and 0.2 degrees fall either side of the tenth-of-a-degree limit, so
            // exactly one ACTIVATED event is expected only in the smaller case.
            Assert.Equal(solved, button.activeSelf);
            Assert.Equal(solved ? 1 : 0, events.Count);
        }

        [Fact]
        public void ReleasingTheBoxClosesItUnlessTheOtherHandHoldsASideWhichThenTakesTheBox()
        {
            Build(10f, null, "Up", false);
            Grabbing(0, true);
            Grabbing(0, false);
            // Releasing an unsolved box with no other hand on it plays the release sound.
            Assert.True(JobScene.IsPlaying(releaseSound));

            Grabbing(0, true);
            rig.Hands[1].transform.position = box.transform.position + Vector3.up * 0.08f;
            EngineLoop.RunFrames(2);
            Grabbing(1, true);
            // The right hand holds a side, which the ForceLockJoint check shows.
            Assert.NotNull(rig.Hands[1].InteractionHandController.CurrGrabbedItem.GetComponent<ForceLockJoint>());
            Grabbing(0, false);
            // When the left hand lets go, the box's pickup passes to the right hand in place of
            // the side.
            Assert.Same(box.GetComponent<PickupableItem>(), rig.Hands[1].InteractionHandController.CurrGrabbedItem);
        }

        [Fact]
        public void ThrownHardAgainstAWallTheBoxSmashesIntoLoosePickups()
        {
            // A threshold of 3 lets a hand-thrown impact count as a smash.
            Build(3f, null, "Up", false);
            GameObject wall = new GameObject("Wall");
            wall.transform.position = box.transform.position + new Vector3(0f, 0f, 1.2f);
            wall.AddComponent<BoxCollider>().size = new Vector3(3f, 3f, 0.2f);
            Grabbing(0, true);
            for (int i = 0; i < 5; i++)
            {
                // The box is carried 0.1 m toward the wall each frame for five frames, so it has
                // speed when released. Gravity is then switched off so it flies straight at the
                // wall 1.2 m ahead.
                rig.Hands[0].transform.position += new Vector3(0f, 0f, 0.1f);
                EngineLoop.RunFrames(1);
            }
            box.GetComponent<Rigidbody>().useGravity = false;
            Grabbing(0, false);
            EngineLoop.RunSeconds(0.5f);

            // Smashed, not solved: the core is enabled, the highlight is off, no event has fired,
            // and all eight blocks are loose, unattached, pickupable and non-kinematic.
            Assert.True(core.enabled);
            Assert.False(highlight.activeSelf);
            Assert.Empty(events);
            Assert.Equal(8, Blocks.Length);
            Assert.All(Blocks, b =>
            {
                Assert.Null(b.GetComponent<AttachableItem>().CurrentlyAttachedTo);
                Assert.True(b.GetComponent<PickupableItem>().enabled);
                Assert.False(b.GetComponent<Rigidbody>().isKinematic);
            });
        }

        [Fact]
        public void HitHardWhileASideIsHeldTheBoxStillSmashesAndKeepsAllItsBlocks()
        {
            Build(3f, null, "Up", false);
            // Exceptions are collected from here on, so the assertion below covers the whole smash
            // while a side is held.
            List<string> exceptions = JobScene.Logs(LogType.Exception);
            Grabbing(0, true);
            rig.Hands[1].transform.position = box.transform.position + Vector3.up * 0.08f;
            EngineLoop.RunFrames(2);
            Grabbing(1, true);
            Rigidbody ball = new GameObject("Ball").AddComponent<Rigidbody>();
            ball.gameObject.AddComponent<SphereCollider>().radius = 0.05f;
            ball.useGravity = false;
            // The ball starts 0.5 m away at 5 m/s with no gravity, so it reaches the box in about
            // 0.1 s, well within the 0.5 s run.
            ball.transform.position = box.transform.position + new Vector3(0f, 0f, 0.5f);
            ball.velocity = new Vector3(0f, 0f, -5f);
            EngineLoop.RunSeconds(0.5f);

            Assert.Empty(exceptions);
            Assert.True(core.enabled);
            Assert.Null(box.transform.Find("Sides"));
            Assert.Null(rig.Hands[1].InteractionHandController.CurrGrabbedItem);
            // The held side is destroyed and the hand left empty, while all eight anchors and
            // eight blocks remain, none of the blocks attached.
            Assert.Equal(8, box.transform.Find("Anchors").childCount);
            Assert.Equal(8, Blocks.Length);
            Assert.All(Blocks, b => Assert.Null(b.GetComponent<AttachableItem>().CurrentlyAttachedTo));
        }
    }
}
