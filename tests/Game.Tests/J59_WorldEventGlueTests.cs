/*
 * Checks components that turn trigger entries, button presses, slider ends, fast hits, aiming,
 * head position and grabs into world events. Each test reads the strings collected by
 * JobScene.Events. Zone makes bare trigger boxes, Body makes items tied to a WorldItemData, and
 * Glue adds a component to an inactive object, sets its fields from name and value pairs, then
 * activates it. Each assert compares the whole ordered event list, so an extra or repeated event
 * also fails. The list is cleared between the parts of a test.
 */
using System.Collections.Generic;
using LanlaLin;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class J59_WorldEventGlueTests : GameTest
    {
        readonly MasterHMDAndInputController rig;
        /// <summary>
        /// Each event arrives as one string: the item name, the event name and, for targeted
        /// events, the target name, for example "Remote POINTED_AT TV".
        /// </summary>
        readonly List<string> events;
        /// <summary>
        /// The rock's data is never in the first watch list, so the rock serves as a body that must
        /// not raise events.
        /// </summary>
        readonly WorldItemData ballData = JobScene.Asset<WorldItemData>("Ball"), rockData = JobScene.Asset<WorldItemData>("Rock");

        public J59_WorldEventGlueTests()
        {
            rig = FirstScene.Create();
            events = JobScene.Events();
        }

        static WorldEventData Verb(string name)
        {
            return JobScene.Asset<WorldEventData>(name);
        }

        /// <summary>
        /// The trigger box has no item data of its own; the hoop test attaches one later through
        /// JobScene.Item.
        /// </summary>
        static RigidbodyEnterExitTriggerEvents Zone(string name, Vector3 at)
        {
            GameObject go = new GameObject(name);
            go.transform.position = at;
            go.AddComponent<BoxCollider>().isTrigger = true;
            return go.AddComponent<RigidbodyEnterExitTriggerEvents>();
        }

        GameObject Body(string name, WorldItemData data, Vector3 at)
        {
            return J18SceneData.Item(name, at, data);
        }

        /// <summary>
        /// fields alternates names and values, so ("trigger", zone, "worldItemsToWatchFor", list)
        /// sets two fields. It must hold an even number of entries, with a string at each even
        /// index.
        /// </summary>
        static T Glue<T>(string name, params object[] fields) where T : Component
        {
            GameObject go = JobScene.Inactive(name);
            T c = go.AddComponent<T>();
            for (int i = 0; i < fields.Length; i += 2)
            {
                JobScene.Set(c, (string)fields[i], fields[i + 1]);
            }
            // Activation comes last so the component wakes with its fields already set.
            go.SetActive(true);
            return c;
        }

        [Fact]
        public void AWatchedItemEnteringAndLeavingATriggerRaisesTheDesignersEvents()
        {
            RigidbodyEnterExitTriggerEvents zone = Zone("Hoop", new Vector3(5f, 0f, 0f));
            Glue<SimpleWorldEventBasedOnTrigger>("HoopEvents", "trigger", zone, "worldItemsToWatchFor", new[] { ballData },
                "worldEventToCallWhenEntered", Verb("ACTIVATED"), "worldEventToCallWhenExited", Verb("DEACTIVATED"));
            GameObject ball = Body("Ball", ballData, new Vector3(8f, 0f, 0f));
            GameObject rock = Body("Rock", rockData, new Vector3(8f, 0f, 0f));
            EngineLoop.RunFrames(2);

            // Both bodies enter and leave together, but only the watched ball is reported.
            ball.transform.position = rock.transform.position = zone.transform.position;
            EngineLoop.RunFrames(2);
            ball.transform.position = rock.transform.position = new Vector3(8f, 0f, 0f);
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { "Ball ACTIVATED", "Ball DEACTIVATED" }, events);

            events.Clear();
            WorldItem hoop = JobScene.Item(zone.gameObject, JobScene.Asset<WorldItemData>("HoopItem"));
            // A second glue on the same trigger watches the rock and names the hoop as the target
            // item. The expected event is therefore raised on HoopItem, not on the rock.
            Glue<SimpleWorldEventBasedOnTrigger>("HoopOnHoop", "trigger", zone, "worldItemsToWatchFor", new[] { rockData },
                "worldItemToCallEventOn", hoop, "worldEventToCallWhenEntered", Verb("USED"));
            rock.transform.position = zone.transform.position;
            EngineLoop.RunFrames(2);
            // The list holds exactly one event, so the first glue, which watches only the ball,
            // stays silent when the rock enters.
            Assert.Equal(new[] { "HoopItem USED" }, events);
        }

        [Fact]
        public void ButtonsAndSliderLocksRaiseTheirEvents()
        {
            GameObject cap = new GameObject("Button");
            cap.transform.position = new Vector3(0.25f, 1.1f, 0.3f);
            cap.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.02f, 0.05f);
            PushableButton button = cap.AddComponent<PushableButton>();
            WorldItemData doorbell = JobScene.Asset<WorldItemData>("Doorbell");
            Glue<SimpleWorldEventOnButtonPress>("ButtonEvents", "button", button, "eventWorldItemData", doorbell, "eventEventData", Verb("USED"));
            EngineLoop.RunFrames(2);
            // Moving the hand onto the button cap and running five frames presses it.
            rig.Hands[1].transform.position = cap.transform.position;
            EngineLoop.RunFrames(5);
            Assert.Equal(new[] { "Doorbell USED" }, events);

            events.Clear();
            GameObject go = new GameObject("Switch");
            go.AddComponent<BoxCollider>();
            go.AddComponent<Rigidbody>().isKinematic = true;
            GrabbableSlider slider = go.AddComponent<GrabbableSlider>();
            // With activateOnUpper set to true, reaching the upper end raises ACTIVATED and
            // returning to the lower end raises DEACTIVATED.
            Glue<SliderEvents>("SwitchEvents", "slider", slider, "worldItem", JobScene.Item(go, JobScene.Asset<WorldItemData>("Switch")), "activateOnUpper", true);
            EngineLoop.RunFrames(1);
            // Zero-length tweens raise both events without any frame being run.
            slider.TweenToNormalizedAxisValue(1f, 0f, 0f);
            slider.TweenToNormalizedAxisValue(0f, 0f, 0f);
            Assert.Equal(new[] { "Switch ACTIVATED", "Switch DEACTIVATED" }, events);
        }

        [Fact]
        public void OnlyAFastBodyInTheTriggerCountsAsASmackAndThenOnlyOncePerCooldown()
        {
            RigidbodyEnterExitTriggerEvents zone = Zone("Gong", new Vector3(5f, 0f, 0f));
            // The 10-unit box keeps the moving ball inside the trigger for the whole test.
            zone.GetComponent<BoxCollider>().size = Vector3.one * 10f;
            Glue<WorldEventWhenSmacked>("GongEvents", "smackTrigger", zone, "worldEventToCallOnSmack", Verb("HIT"));
            Rigidbody body = Body("Ball", ballData, zone.transform.position).GetComponent<Rigidbody>();
            body.isKinematic = false;
            body.useGravity = false;
            // At 0.5 units per second the ball is too slow to count as a smack.
            body.velocity = new Vector3(0.5f, 0f, 0f);
            EngineLoop.RunFrames(5);
            Assert.Empty(events);

            body.velocity = new Vector3(2f, 0f, 0f);
            EngineLoop.RunFrames(30);
            // Thirty frames at 2 units per second give exactly one HIT, and a further 0.6 seconds
            // gives exactly one more.
            Assert.Equal(new[] { "Ball HIT" }, events);
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(new[] { "Ball HIT", "Ball HIT" }, events);
        }

        [Fact]
        public void TheRemoteRaisesPointedAtOnWhatItAimsAtOnlyWhileHeld()
        {
            WorldItemData tvData = JobScene.Asset<WorldItemData>("TV");
            GameObject tv = new GameObject("TV");
            tv.transform.position = new Vector3(0.25f, 1.2f, 4f);
            tv.AddComponent<BoxCollider>().size = Vector3.one;
            JobScene.Item(tv, tvData);
            GameObject remote = Body("Remote", JobScene.Asset<WorldItemData>("Remote"), rig.Hands[1].transform.position);
            remote.SetActive(false);
            PushableButton button = Parts.Button(remote, "Button", new Vector3(0f, 0.15f, 0f));
            UniversalRemote controller = remote.AddComponent<UniversalRemote>();
            // The remote fires from its own transform, towards the TV box placed in front of the
            // hands.
            JobScene.Set(controller, "FirePoint", remote.transform);
            JobScene.Set(controller, "remoteButton", button);
            remote.SetActive(true);
            EngineLoop.RunFrames(2);

            // The left hand presses the remote's button, first while it lies there, then while the right hand holds it.
            PressWithLeftHand(button);
            // Pressing while the remote lies unheld raises nothing.
            Assert.Empty(events);
            rig.Hands[1].GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            Assert.True(remote.GetComponent<PickupableItem>().IsCurrInHand);
            PressWithLeftHand(button);
            // Once the remote is held, the same press raises POINTED_AT with the TV as the target.
            Assert.Equal(new[] { "Remote POINTED_AT TV" }, events);
        }

        /// <summary>
        /// The hand at index 0 is moved onto the button for five frames and then moved back for
        /// five frames. Moving it back releases the press, so a later call can press again.
        /// </summary>
        void PressWithLeftHand(PushableButton button)
        {
            Vector3 rest = rig.Hands[0].transform.position;
            rig.Hands[0].transform.position = button.transform.position;
            EngineLoop.RunFrames(5);
            rig.Hands[0].transform.position = rest;
            EngineLoop.RunFrames(5);
        }

        [Fact]
        public void TheHeadInTheCalibrationSpotTheRipCordAndTheQuipWineRaiseTheirEvents()
        {
            WorldItemData head = JobScene.Asset<WorldItemData>("PlayerHead");
            GameObject spot = new GameObject("CalibrationSpot");
            spot.transform.position = new Vector3(3f, 1.7f, 0f);
            spot.AddComponent<BoxCollider>().isTrigger = true;
            Glue<YouseeksCalibrationPositionController>("Calibration", "detection", spot.AddComponent<BodyPartDetectionZone>(),
                "worldItem", JobScene.Item(spot, JobScene.Asset<WorldItemData>("Spot")), "playerHead", head);
            EngineLoop.RunFrames(2);
            // Moving the rig to x = 3 brings the head into the spot's trigger, and moving it back
            // to the origin takes it out again.
            rig.transform.position = new Vector3(3f, 0f, 0f);
            EngineLoop.RunFrames(2);
            rig.transform.position = Vector3.zero;
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { "PlayerHead ADDED_TO Spot", "PlayerHead REMOVED_FROM Spot" }, events);

            events.Clear();
            GameObject cord = JobScene.Inactive("RipCord");
            cord.AddComponent<BoxCollider>();
            cord.AddComponent<Rigidbody>().isKinematic = true;
            GrabbableSlider handle = cord.AddComponent<GrabbableSlider>();
            YouseeksRipCordController rip = cord.AddComponent<YouseeksRipCordController>();
            JobScene.Set(rip, "handle", handle);
            JobScene.Set(rip, "worldItem", JobScene.Item(cord, JobScene.Asset<WorldItemData>("RipCord")));
            JobScene.Set(rip, "grabbable", cord.GetComponent<GrabbableItem>());
            cord.SetActive(true);
            EngineLoop.RunFrames(1);
            // A zero-length tween to the lower end pulls the cord: USED is raised, the cord object
            // deactivates itself and the handle ends up locked at its upper end.
            handle.TweenToNormalizedAxisValue(0f, 0f, 0f);
            Assert.Equal(new[] { "RipCord USED" }, events);
            Assert.False(cord.activeSelf);
            Assert.True(handle.IsUpperLocked);

            events.Clear();
            WorldItemData wine = JobScene.Asset<WorldItemData>("Wine");
            GameObject bottle = Body("Wine", wine, rig.Hands[0].transform.position);
            WineQuipController quip = Glue<WineQuipController>("Quip", "pickupableItem", bottle.GetComponent<PickupableItem>(), "wineWorldItemData", wine);
            quip.Setup(true);
            EngineLoop.RunFrames(2);
            // The bottle was placed at this hand, so grabbing with it picks the bottle up and
            // raises ACTIVATED once.
            rig.Hands[0].GetDebugTrackedController().isGrabbing = true;
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { "Wine ACTIVATED" }, events);
        }
    }
}
