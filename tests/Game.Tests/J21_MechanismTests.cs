/*
 * Builds door hinges, a locking door, the grabbable module and a pull cord in a scene, then moves
 * a hand into them frame by frame and checks the events, the grabbed item, the enabled flags and
 * the haptics that result. Door makes a kinematic hinge with a small handle collider 0.5 m along
 * X. The callers put the pivot 0.5 m to the hand's negative X, so the handle starts right at the
 * hand. MoveHand moves the hand in steps, so grabbing and hinge code see a continuous drag rather
 * than a jump.
 */
using System.Collections.Generic;
using LanlaLin;
using UnityEngine;
using Xunit;
using static Game.Tests.J18SceneData;

namespace Game.Tests
{
    public class J21_MechanismTests : GameTest
    {
        // A door turning about Y at its object's position, shut at its lower end; its handle is 0.5 m along X.
        static GrabbableHinge Door(string name, Vector3 pivot, System.Action<GameObject> fill = null)
        {
            // The hinge is read back from the built object. fill runs last in the callback, so
            // anything it adds can rely on the rigidbody, the handle and the hinge already being
            // there.
            return Build(name, pivot, go =>
            {
                // A kinematic body is not moved by gravity or collisions, so only the hinge logic
                // changes the door's pose.
                go.AddComponent<Rigidbody>().isKinematic = true;
                GameObject handle = new GameObject(name + "Handle");
                handle.transform.SetParent(go.transform, false);
                // This offset matches the hand's start in every test, because each test places the
                // pivot 0.5 m to the hand's negative X.
                handle.transform.localPosition = new Vector3(0.5f, 0f, 0f);
                handle.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
                go.AddComponent<GrabbableItem>();
                GrabbableHinge hinge = go.AddComponent<GrabbableHinge>();
                // The tests treat turning about Y with the lock at the lower end as shut: the
                // first frames after building raise CLOSED.
                JobScene.Set(hinge, "axis", IndirectGrabbableController.AxisTypes.Y);
                JobScene.Set(hinge, "initialLock", LimitedIndirectGrabbableController.LockingPosition.Lower);
                if (fill != null)
                {
                    fill(go);
                }
            }).GetComponent<GrabbableHinge>();
        }

        static void MoveHand(HandController hand, Vector3 to)
        {
            // The hand moves in five equal steps, each followed by one frame. For example, going
            // from x 0 to x 0.5 visits 0.1, 0.2, 0.3, 0.4 and 0.5.
            Vector3 from = hand.transform.position;
            for (int i = 1; i <= 5; i++)
            {
                hand.transform.position = Vector3.Lerp(from, to, i / 5f);
                EngineLoop.RunFrames(1);
            }
            // One extra frame at the final position, so the assertions see the state after the
            // hand has come to rest.
            EngineLoop.RunFrames(1);
        }

        [Fact]
        public void OpeningAndShuttingADoorRaisesOpenedAndClosed()
        {
            // The second hand of the rig is used, and the pivot is set so that the door handle
            // lies exactly under it.
            HandController hand = FirstScene.Create().Hands[1];
            Vector3 pivot = hand.transform.position - new Vector3(0.5f, 0f, 0f);
            WorldItemData fridgeData = Asset<WorldItemData>("Fridge");
            // Only the two frames after building fall inside the capture, so a single CLOSED shows
            // the door reports its shut state once when it starts.
            List<string> events = Events(fridgeData, () =>
            {
                Door("Fridge", pivot, go =>
                {
                    HingeOpenedClosedEventController openClose = go.AddComponent<HingeOpenedClosedEventController>();
                    JobScene.Set(openClose, "hinge", go.GetComponent<GrabbableHinge>());
                    JobScene.Set(openClose, "worldItemData", fridgeData);
                });
                EngineLoop.RunFrames(2);
            });
            Assert.Equal(new[] { "CLOSED" }, events);

            events = Events(fridgeData, () =>
            {
                SetGrabbing(hand, true);
                EngineLoop.RunFrames(2);
                // Pivot plus (0.35, 0, -0.35) is about 0.49 m from the pivot, at 45 degrees from
                // the shut direction. Dragging the handle there swings the door out of its lower
                // lock.
                MoveHand(hand, pivot + new Vector3(0.35f, 0f, -0.35f));
            });
            Assert.Equal(new[] { "OPENED" }, events);

            // Pivot plus (0.5, 0, 0) is the handle's shut position, so returning there should
            // close the door once more.
            events = Events(fridgeData, () => MoveHand(hand, pivot + new Vector3(0.5f, 0f, 0f)));
            Assert.Equal(new[] { "CLOSED" }, events);
        }

        [Fact]
        public void LockingHandsTheGripToTheLockedDoorAndTurnsOffTheContents()
        {
            HandController hand = FirstScene.Create().Hands[1];
            Vector3 pivot = hand.transform.position - new Vector3(0.5f, 0f, 0f);
            UniqueObjectData shelfData = Asset<UniqueObjectData>("Shelf");
            WorldItemData noteData = Asset<WorldItemData>("Note");
            // The shelf sits 5 m up, away from the hand. Parenting the key and the note under it
            // makes them its contents.
            GameObject shelf = Build("Shelf", new Vector3(0f, 5f, 0f), go => JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", shelfData));
            GrabbableItem key = Item("Key", shelf.transform.position).GetComponent<GrabbableItem>();
            GrabbableItem note = Item("Note", shelf.transform.position, noteData).GetComponent<GrabbableItem>();
            key.transform.SetParent(shelf.transform);
            note.transform.SetParent(shelf.transform);
            GrabbableHinge moving = Door("MovingDoor", pivot);
            // Both doors share one pivot. The locked door's grabbable starts disabled, so at first
            // the hand can only take the moving door.
            GrabbableHinge locked = Door("LockedDoor", pivot, go => go.GetComponent<GrabbableItem>().enabled = false);
            BrainControlledModule_Grabbable module = null;
            Build("DoorSystem", Vector3.zero, go =>
            {
                LockingDoor door = go.AddComponent<LockingDoor>();
                JobScene.Set(door, "movingDoor", moving);
                JobScene.Set(door, "lockedDoor", locked);
                JobScene.Set(door, "grabbableContentsRootUniqueData", shelfData);
                // The note's data is on the ignore list. That is why locking disables the key but
                // leaves the note enabled.
                JobScene.Set(door, "datasOfGrabbablesToIgnore", new List<WorldItemData> { noteData });
                module = go.AddComponent<BrainControlledModule_Grabbable>();
            });
            EngineLoop.RunFrames(2);
            SetGrabbing(hand, true);
            EngineLoop.RunFrames(2);
            // Grabbing before the lock lets the test check that the grip is passed from one door
            // to the other.
            Assert.Equal(moving.Grabbable, hand.InteractionHandController.CurrGrabbedItem);
            int completed = 0;

            // Locking moves the grip to the locked door, disables the moving door's grabbable and
            // switches off the shelf's contents that are not ignored.
            module.SetDoorLocked(Effect(module, () => completed++), true);

            Assert.Equal(1, completed);
            Assert.Equal(locked.Grabbable, hand.InteractionHandController.CurrGrabbedItem);
            Assert.False(moving.Grabbable.enabled);
            Assert.False(key.enabled);
            Assert.True(note.enabled);

            // Something else switches the key back on; a repeated lock leaves it be.
            key.enabled = true;
            // A second lock while already locked still completes, but it neither disables the
            // contents again nor moves the grip.
            module.SetDoorLocked(Effect(module, () => completed++), true);
            Assert.True(key.enabled);
            Assert.Equal(locked.Grabbable, hand.InteractionHandController.CurrGrabbedItem);

            // Unlocking hands the grip back to the moving door, disables the locked door and turns
            // the contents on again.
            module.SetDoorLocked(Effect(module, () => completed++), false);

            // Three completions, one per call, including the repeated lock.
            Assert.Equal(3, completed);
            Assert.Equal(moving.Grabbable, hand.InteractionHandController.CurrGrabbedItem);
            Assert.False(locked.Grabbable.enabled);
            Assert.True(key.enabled);
        }

        [Fact]
        public void TheGrabbableModuleTogglesItsGrabbablesAndScriptsAndCompletesWithoutADoor()
        {
            GrabbableItem lid = Item("Lid", Vector3.zero).GetComponent<GrabbableItem>();
            BrainControlledModule_Grabbable module = null;
            Build("Box", Vector3.zero, go =>
            {
                module = go.AddComponent<BrainControlledModule_Grabbable>();
                // The lid is this module's only grabbable, so toggling it off should disable just
                // the lid.
                JobScene.Set(module, "grabbableItems", new[] { lid });
                JobScene.Set(module, "additionalScripts", new MonoBehaviour[] { go.AddComponent<RotateAtSpeed>() });
            });
            int completed = 0;

            module.SetGrabbable(Effect(module, () => completed++), false);
            module.SetStateOfAdditionalScripts(Effect(module, () => completed++), false);
            // No doors are set on this module, yet the lock call still completes, which brings the
            // count to three.
            module.SetDoorLocked(Effect(module, () => completed++), true);

            Assert.Equal(3, completed);
            Assert.False(lid.enabled);
            Assert.False(module.GetComponent<RotateAtSpeed>().enabled);
        }

        [Fact]
        public void ACordPulledPastItsThresholdIsLetGoFiresOnceAndReturnsToRest()
        {
            HandController hand = FirstScene.Create().Hands[1];
            // The handle rests at the cord's base, where the hand is.
            Vector3 top = hand.transform.position;
            // The cord's base and its rest point both start at the hand, so the pull distance is
            // measured from the hand's starting height.
            Transform cordBase = new GameObject("CordBase").transform, rest = new GameObject("CordRest").transform;
            cordBase.position = top;
            rest.position = top;
            PullCordController cord = null;
            GameObject handle = Item("CordHandle", hand.transform.position, null, go =>
            {
                Object.DestroyImmediate(go.GetComponent<PickupableItem>());
                go.AddComponent<GrabbableItem>();
                cord = go.AddComponent<PullCordController>();
                JobScene.Set(cord, "pullCordColliders", new Collider[] { go.GetComponent<BoxCollider>() });
                JobScene.Set(cord, "pullCordGrabbable", go.GetComponent<GrabbableItem>());
                JobScene.Set(cord, "stringRenderer", go.AddComponent<LineRenderer>());
                JobScene.Set(cord, "stringBaseTransform", cordBase);
                JobScene.Set(cord, "stringHandleTransform", go.transform);
                JobScene.Set(cord, "lockedPositionTransform", rest);
                JobScene.Set(cord, "springJoing", go.AddComponent<SpringJoint>());
                // The handle must get more than 0.6 m from the base to count as a pull.
                JobScene.Set(cord, "activationPullThreshold", 0.6f);
            });
            int pulls = 0;
            cord.OnPullCordPulled += c => pulls++;
            // The looping haptic the cord plays in the hand that pulls it.
            HapticInfoObject haptic() => (HapticInfoObject)JobScene.Get(cord, "pullLoopingHaptics");
            EngineLoop.RunFrames(2);
            SetGrabbing(hand, true);
            EngineLoop.RunFrames(2);

            // A 0.5 m pull stays under the 0.6 threshold: the looping haptic plays in the hand and
            // no pull fires yet.
            MoveHand(hand, top - new Vector3(0f, 0.5f, 0f));
            Assert.True(hand.GetComponent<HapticsController>().ContainHaptic(haptic()));
            Assert.Equal(300f, haptic().PulseRateMicroSec, 1);
            Assert.Equal(0, pulls);
            // At 0.7 m the pull passes the threshold. The cord fires once, drops the hand's grip
            // and stops the haptic.
            MoveHand(hand, top - new Vector3(0f, 0.7f, 0f));

            Assert.Equal(1, pulls);
            Assert.Null(hand.InteractionHandController.CurrGrabbedItem);
            Assert.False(hand.GetComponent<HapticsController>().ContainHaptic(haptic()));
            // The spring pulls the handle back near its base (the physics stand-in has no solver).
            handle.transform.position = top - new Vector3(0f, 0.05f, 0f);
            // Ten frames with the handle near its base let the cord snap it to the rest point and
            // re-enable its grabbable. The pull count stays at 1, so the return does not fire
            // again.
            EngineLoop.RunFrames(10);

            Assert.Equal(1, pulls);
            Assert.Equal(rest.position, handle.transform.position);
            Assert.True(cord.GetComponent<GrabbableItem>().enabled);
        }
    }
}
