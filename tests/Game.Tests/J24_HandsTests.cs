/*
 * Exercises the hand systems on the first scene's rig, where Hands[0] is the left hand and
 * Hands[1] the right. It covers passing items between hands and the guards on auto-grab, high
 * fives, opening the wrist, player brain effects, the goo's hand-speed audio, destroyed hands
 * regrowing, and a Youseeks hand ignoring its own head. Hands are driven by setting their
 * transforms and their grab state with SetGrabbing, then running a few frames so trigger and grab
 * updates happen before each check. Scene objects are made with Build and Item, and their
 * serialized fields are filled with JobScene.Set.
 */
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;
using Xunit;
using static Game.Tests.J18SceneData;

namespace Game.Tests
{
    public class J24_HandsTests : GameTest
    {
        // The left hand takes what is at it, then carries it to the right hand, whose grab is held.
        static void PassLeftToRight(MasterHMDAndInputController rig)
        {
            HandController left = rig.Hands[0], right = rig.Hands[1];
            // Two frames first let the item's overlap with the left hand register, so the grab
            // that follows finds it.
            EngineLoop.RunFrames(2);
            SetGrabbing(left, true);
            // Both grabs are set in the same frame; the right one stays held while the left hand
            // moves over.
            SetGrabbing(right, true);
            EngineLoop.RunFrames(3);
            // The left hand, holding the item, is placed 5 cm along negative x from the right
            // hand, close enough for the right hand to take it.
            left.transform.position = right.transform.position + new Vector3(-0.05f, 0f, 0f);
            EngineLoop.RunFrames(3);
        }

        [Fact]
        public void AnItemBroughtToTheOtherHandWhileItsGrabIsHeldIsTakenByIt()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            HandPassingController right = rig.Hands[1].GetComponent<HandPassingController>();
            int autograbs = 0;
            // Counts each auto-grab the right hand reports.
            right.ItemAutograbbed += p => autograbs++;
            GrabbableItem cup = Item("Cup", rig.Hands[0].transform.position).GetComponent<GrabbableItem>();

            PassLeftToRight(rig);

            // Exactly one auto-grab is expected, with the cup now in the right hand and the left
            // hand empty.
            Assert.Equal(1, autograbs);
            Assert.Equal(cup, rig.Hands[1].InteractionHandController.CurrGrabbedItem);
            Assert.Null(rig.Hands[0].InteractionHandController.CurrGrabbedItem);
            // Ten more frames check that the right hand keeps the cup rather than losing it again.
            EngineLoop.RunFrames(10);
            Assert.Equal(cup, rig.Hands[1].InteractionHandController.CurrGrabbedItem);
        }

        [Fact]
        public void AfterTwoQuickDropsTheNextDropStillHoldsOffAutoGrabForItsDelay()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            HandController right = rig.Hands[1];
            int autograbs = 0;
            right.GetComponent<HandPassingController>().ItemAutograbbed += p => autograbs++;
            // other lies 0.3 above the right hand's start and gives a second spot for a drop.
            Vector3 at = right.transform.position, other = at + new Vector3(0f, 0.3f, 0f);
            Item("CupA", at);
            Item("CupB", other);
            GrabbableItem passed = Item("CupD", rig.Hands[0].transform.position).GetComponent<GrabbableItem>();
            // Moves the right hand to the spot, grabs and then releases whatever lies there, with
            // frames between so each step registers.
            void GrabAndDrop(Vector3 cup)
            {
                right.transform.position = cup;
                EngineLoop.RunFrames(2);
                SetGrabbing(right, true);
                EngineLoop.RunFrames(3);
                SetGrabbing(right, false);
                EngineLoop.RunFrames(3);
            }

            // Two cups dropped within the delay, then a second later one more just before the other hand passes a cup.
            GrabAndDrop(at);
            GrabAndDrop(other);
            // The one second pause separates the first two drops from the third, so only the third
            // drop's delay can cover the pass.
            EngineLoop.RunSeconds(1f);
            Item("CupC", at);
            GrabAndDrop(at);
            right.transform.position = other;
            PassLeftToRight(rig);

            // The pass comes within a few frames of the third drop, so no auto-grab should happen
            // and the passed cup stays in the left hand.
            Assert.Equal(0, autograbs);
            Assert.Equal(passed, rig.Hands[0].InteractionHandController.CurrGrabbedItem);
        }

        [Fact]
        public void WithoutATriggerOrForAnIgnoredItemNoHandPassingHappens()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            WorldItemData ticketData = Asset<WorldItemData>("Ticket");
            // A hand whose auto-grab trigger is missing.
            rig.Hands[1].gameObject.SetActive(false);
            // The trigger is cleared while the hand is inactive, so reactivating the hand runs its
            // enable-time check against the empty field.
            JobScene.Set(rig.Hands[1].GetComponent<HandPassingController>(), "autoGrabTrigger", null);
            // Reactivating is expected to log exactly this one error.
            Assert.Equal(new[] { "No auto-grab trigger assigned. Hand passing will not work if you don't have one." }, Logged(LogType.Error, () => rig.Hands[1].gameObject.SetActive(true)));
            GrabbableItem cup = Item("Cup", rig.Hands[0].transform.position).GetComponent<GrabbableItem>();
            PassLeftToRight(rig);
            // Without the trigger the cup stays in the left hand.
            Assert.Equal(cup, rig.Hands[0].InteractionHandController.CurrGrabbedItem);

            // The loop and scene are reset so the second case starts from a fresh rig.
            EngineLoop.Reset();
            rig = FirstScene.Create();
            // The right hand ignores the ticket's kind, so the ticket is expected to stay in the
            // left hand after the same pass.
            JobScene.Set(rig.Hands[1].GetComponent<HandPassingController>(), "ignoredAutoGrabs", new List<WorldItemData> { ticketData });
            GrabbableItem ticket = Item("Ticket", rig.Hands[0].transform.position, ticketData).GetComponent<GrabbableItem>();
            PassLeftToRight(rig);
            Assert.Equal(ticket, rig.Hands[0].InteractionHandController.CurrGrabbedItem);
        }

        [Fact]
        public void AHighFiveOnlyWhenAllowedPlaysOpensTheWristAndIsRaisedOnce()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            HandController hand = rig.Hands[1];
            WristOpener wrist = hand.GetComponent<WristOpener>();
            AudioSourceHelper slap = null;
            HighFiveController highFive = Build("RickHand", new Vector3(0f, 1.2f, 1.5f), go =>
            {
                // The Rick hand is a trigger sphere at (0, 1.2, 1.5) whose detection zone tells
                // the controller when a hand enters.
                go.AddComponent<SphereCollider>().isTrigger = true;
                slap = go.AddComponent<AudioSourceHelper>();
                HighFiveController controller = go.AddComponent<HighFiveController>();
                JobScene.Set(controller, "handTrigger", go.AddComponent<BodyPartDetectionZone>());
                JobScene.Set(controller, "highFiveAudioSource", slap);
            }).GetComponent<HighFiveController>();
            slap.Clip = Clip("Slap");
            List<string> raised = new List<string>();
            System.Action<WorldItemData, string, WorldItemData, float> onEvent = (i, verb, i2, a) => raised.Add(verb);
            // The handler goes onto the shared events singleton and is removed before the checks,
            // so it does not see events from other tests.
            WorldEventsManager.Instance.OnEventOccurred += onEvent;

            // High fives are not yet allowed, so this first slap must not play the sound.
            Slap(hand, highFive);
            Assert.False(slap.IsPlaying);
            highFive.CanHighFive = true;
            // Of the two slaps after allowing it, the first raises HIGH_FIVED, plays the slap,
            // opens the wrist and turns CanHighFive off again, so the second raises nothing.
            Slap(hand, highFive);
            Slap(hand, highFive);
            WorldEventsManager.Instance.OnEventOccurred -= onEvent;

            Assert.Equal(new[] { "HIGH_FIVED" }, raised);
            Assert.True(slap.IsPlaying);
            Assert.True(wrist.IsOpen);
            Assert.False(highFive.CanHighFive);
        }

        static void Slap(HandController hand, HighFiveController highFive)
        {
            // The hand goes into the Rick hand and back out, two frames each way, so every call is
            // a fresh entry.
            Vector3 rest = hand.transform.position;
            hand.transform.position = highFive.transform.position;
            EngineLoop.RunFrames(2);
            hand.transform.position = rest;
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void OpenWristOpensTheHandNotWearingTheWatch()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            WristOpener leftWrist = rig.Hands[0].GetComponent<WristOpener>(), rightWrist = rig.Hands[1].GetComponent<WristOpener>();
            UniqueObjectData watchData = Asset<UniqueObjectData>("SmartWatch");
            GameObject watch = Build("SmartWatch", Vector3.zero, go => JobScene.Set(go.AddComponent<UniqueObject>(), "uniqueObjectData", watchData));
            // The watch as the scene leaves it: worn on the right hand. Its own behaviour is not part of this job.
            watch.SetActive(false);
            // The watch's controller records the right hand as the one wearing it; the player
            // module finds the watch through its unique data.
            JobScene.Set(watch.AddComponent<SmartWatchController>(), "_attachedHand", rig.Hands[1].InteractionHandController);
            BrainControlledModule_Player player = null;
            Build("PlayerBrain", Vector3.zero, go => JobScene.Set(player = go.AddComponent<BrainControlledModule_Player>(), "smartWatch", watchData));
            int completed = 0;

            // Opening the wrist is expected to act only on the left hand, the one without the
            // watch, and to complete within the call.
            player.OpenWrist(Effect(player, () => completed++));

            Assert.True(leftWrist.IsOpen);
            Assert.False(rightWrist.IsOpen);
            Assert.Equal(1, completed);
        }

        [Fact]
        public void PlayerEffectsDropWhatTheHandsHoldAndSetInvincibility()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            GrabbableItem cup = Item("Cup", rig.Hands[0].transform.position).GetComponent<GrabbableItem>();
            GrabbableItem plate = Item("Plate", rig.Hands[1].transform.position).GetComponent<GrabbableItem>();
            BrainControlledModule_Player player = null;
            Build("PlayerBrain", Vector3.zero, go => player = go.AddComponent<BrainControlledModule_Player>());
            // Frames run before grabbing so both items register as overlapping their hands.
            EngineLoop.RunFrames(2);
            SetGrabbing(rig.Hands[0], true);
            SetGrabbing(rig.Hands[1], true);
            EngineLoop.RunFrames(2);
            Assert.True(cup.IsCurrInHand && plate.IsCurrInHand);
            int completed = 0;

            // Both effects complete during the call: the hands are emptied and the death
            // controller singleton marks the player invincible.
            player.DropHeldAndWornItems(Effect(player, () => completed++));
            player.ToggleInvincibility(Effect(player, () => completed++), true);

            Assert.False(cup.IsCurrInHand);
            Assert.False(plate.IsCurrInHand);
            Assert.True(DeathController.Instance.PlayerInvincible);
            Assert.Equal(2, completed);
        }

        [Fact]
        public void TheGooFollowsTheHandsSpeedWhileItIsInside()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            HandController hand = rig.Hands[0];
            GameObject parent = new GameObject("GooAudio");
            AudioSourceHelper squelch = new GameObject("Squelch").AddComponent<AudioSourceHelper>();
            squelch.transform.SetParent(parent.transform, false);
            squelch.Clip = Clip("Squelch", 10f);
            squelch.Loop = true;
            AudioClip plop = Clip("Plop");
            // The goo's trigger box sits at the point used as inside below, so moving the left
            // hand there enters it.
            Build("Goo", new Vector3(-0.25f, 0.5f, 0.3f), go =>
            {
                go.AddComponent<BoxCollider>().isTrigger = true;
                GooInsertionController goo = go.AddComponent<GooInsertionController>();
                JobScene.Set(goo, "originalParent", parent);
                JobScene.Set(goo, "bodyPartDetectionZone", go.AddComponent<BodyPartDetectionZone>());
                // The squelch is given as the left hand's source, so it is the source checked when
                // the left hand enters.
                JobScene.Set(goo, "leftHandLorvevelAudioSource", squelch);
                JobScene.Set(goo, "rightHandLorvevelAudioSource", new GameObject("Other").AddComponent<AudioSourceHelper>());
                JobScene.Set(goo, "gooEntranceClip", plop);
            });
            Vector3 inside = new Vector3(-0.25f, 0.5f, 0.3f), outside = hand.transform.position;

            hand.transform.position = inside;
            EngineLoop.RunFrames(3);
            // On entry the squelch is moved under the hand and started, at volume 0 because the
            // hand has not moved yet.
            Assert.Equal(hand.transform, squelch.transform.parent);
            Assert.True(squelch.IsPlaying);
            Assert.Equal(0f, squelch.Volume, 2);
            // Three frames each moving the hand 2.5 cm along z give it a steady speed; the volume
            // is then expected near 0.5 and the pitch near 1.1, to one decimal place.
            for (int i = 0; i < 3; i++)
            {
                hand.transform.position += new Vector3(0f, 0f, 0.025f);
                EngineLoop.RunFrames(1);
            }
            Assert.Equal(0.5f, squelch.Volume, 1);
            Assert.Equal(1.1f, squelch.Pitch, 1);

            hand.transform.position = outside;
            // After the hand leaves, within 0.3 seconds the squelch should be back under its
            // original parent and stopped.
            EngineLoop.RunSeconds(0.3f);
            Assert.Equal(parent.transform, squelch.transform.parent);
            Assert.False(squelch.IsPlaying);
            hand.transform.position = inside;
            EngineLoop.RunFrames(3);
            // Re-entering is expected to play the entrance clip.
            Assert.True(IsPlaying(plop));
        }

        [Fact]
        public void DestroyedHandsHideStopGrabbingThenRegrow()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            HandController hand = rig.Hands[0];
            // The hand is expected to have HandModel and Stump children, swapped while the hand is
            // destroyed.
            GameObject model = hand.transform.Find("HandModel").gameObject, stump = hand.transform.Find("Stump").gameObject;
            HandDestruction destruction = hand.GetComponent<HandDestruction>();
            EngineLoop.RunFrames(2);

            // The argument is the time until regrowth: one frame later the model is hidden, the
            // stump shown and grabbing disabled, and after 1.1 seconds all three are restored.
            destruction.DestroyHands(1f);
            EngineLoop.RunFrames(1);
            Assert.False(model.activeSelf);
            Assert.True(stump.activeSelf);
            Assert.False(hand.InteractionHandController.enabled);
            EngineLoop.RunSeconds(1.1f);

            Assert.True(model.activeSelf);
            Assert.False(stump.activeSelf);
            Assert.True(hand.InteractionHandController.enabled);
        }
    
        // Counts the collisions its object's body reports.
        class CollisionCounter : MonoBehaviour
        {
            public int Count;

            /// <summary>
            /// Unity only sends collision enter between non-trigger colliders when at least one
            /// side has a non-kinematic body, as the head has.
            /// </summary>
            private void OnCollisionEnter(Collision collision)
            {
                Count++;
            }
        }

        [Fact]
        public void WhatAYouseeksHandHoldsPassesThroughItsHeadUntilLetGo()
        {
            GameObject headObject = Build("YouseeksHead", new Vector3(0f, 1f, 0f), go =>
            {
                // The head is a 0.1 radius sphere with a free body whose gravity is off, so it
                // stays where it is built until something solid reaches it.
                go.AddComponent<SphereCollider>().radius = 0.1f;
                Rigidbody body = go.AddComponent<Rigidbody>();
                body.useGravity = false;
                go.AddComponent<CollisionCounter>();
            });
            // The Youseeks' head and hand controllers only hold the head colliders and the hand collider here; their
            // own behaviour belongs to the Youseeks job.
            GameObject youseeksData = new GameObject("YouseeksData");
            youseeksData.SetActive(false);
            YouseeksHeadController head = youseeksData.AddComponent<YouseeksHeadController>();
            JobScene.Set(head, "headColliders", new Collider[] { headObject.GetComponent<Collider>() });
            YouseeksHandController handData = youseeksData.AddComponent<YouseeksHandController>();
            JobScene.Set(handData, "handColliderGO", new GameObject("HandCollider"));
            JobScene.Set(handData, "headController", head);
            HandController hand = Build("YouseeksHand", new Vector3(1f, 1f, 0f), go =>
            {
                go.AddComponent<HapticsController>();
                go.AddComponent<Debug_TrackedInputController>();
                // The hand body is kinematic, so it follows its transform, and its trigger sphere
                // finds items to grab.
                go.AddComponent<Rigidbody>().isKinematic = true;
                go.AddComponent<SphereCollider>().isTrigger = true;
                go.AddComponent<HandController>();
                // The component under test gets the hand's interaction controller and the Youseeks
                // hand data, which reaches the head colliders through the head controller.
                IgnoreGrabbableWithHeadColliders ignore = go.AddComponent<IgnoreGrabbableWithHeadColliders>();
                JobScene.Set(ignore, "interactionHandController", go.AddComponent<InteractionHandController>());
                JobScene.Set(ignore, "handController", handData);
            }).GetComponent<HandController>();
            GameObject pie = Item("Pie", hand.transform.position);
            EngineLoop.RunFrames(2);
            SetGrabbing(hand, true);
            EngineLoop.RunFrames(2);
            Assert.True(pie.GetComponent<GrabbableItem>().IsCurrInHand);

            // While held, the pie is carried onto the head for three frames and no collision is
            // counted.
            hand.transform.position = headObject.transform.position;
            EngineLoop.RunFrames(3);
            Assert.Equal(0, headObject.GetComponent<CollisionCounter>().Count);
            hand.transform.position = new Vector3(1f, 1f, 0f);
            EngineLoop.RunFrames(2);
            SetGrabbing(hand, false);
            EngineLoop.RunFrames(2);
            // After release the pie is made kinematic and put on the head, so its collider
            // overlaps the head's free body; exactly one collision is expected now that the head
            // is no longer ignored.
            pie.GetComponent<Rigidbody>().isKinematic = true;
            pie.transform.position = headObject.transform.position;
            EngineLoop.RunFrames(3);

            Assert.Equal(1, headObject.GetComponent<CollisionCounter>().Count);
        }
    }
}
