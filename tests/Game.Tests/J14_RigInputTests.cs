/*
 * Exercises the VR rig's input layer inside the engine test loop: the debug rig's hand setup and
 * one-frame press and release edges, input-focus pausing on a SteamVR rig assembled by hand, the
 * Oculus controller's side mapping and unmapped-button warnings, the height lever's effect on
 * playspace scale, and the room module's size, hardware and platform effects. Each test runs on a
 * fresh instance, whose constructor subscribes to Unity's log callback so every message is
 * collected. Dispose unsubscribes and clears the active layout config that the room test sets, so
 * later tests don't inherit it.
 */
using System;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Brain;
using LanlaLin.PlaySpaceCustomizer;
using UnityEngine;
using Valve.VR;
using Xunit;
using static Game.Tests.JobScene;
using Button = LanlaLin.TrackedController.ControllerButton;

namespace Game.Tests
{
    public class J14_RigInputTests : GameTest, IDisposable
    {
        /// <summary>
        /// Every Unity message raised while this instance lives, stored as the LogType name, a
        /// colon and the text, so assertions can filter by prefixes such as "Log" or "Warning".
        /// </summary>
        readonly List<string> log = new List<string>();

        public J14_RigInputTests()
        {
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            Room.activeRoom.activeLayout.config = null;
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            log.Add(type + ": " + condition);
        }

        [Fact]
        public void RigGivesEachHandItsControllerAndSideAndReportsPressEdgesForOneFrame()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            // One frame lets the rig set up both hands before their handedness and controllers are
            // read.
            EngineLoop.RunFrames(1);
            HandController left = rig.Hands[0], right = rig.Hands[1];
            Debug_TrackedInputController input = right.GetDebugTrackedController();
            Assert.True(rig.DebugModeEnabled);
            Assert.Equal(Handedness.Left, left.Handedness);
            Assert.Equal(Handedness.Right, right.Handedness);
            Assert.Same(input, right.TrackedController);

            // Setting isGrabbing is seen as a press on the next frame, where GetButtonDown is
            // true. One frame later it is false again while GetButton stays true.
            input.isGrabbing = true;
            EngineLoop.RunFrames(1);
            Assert.True(rig.GetButtonDownEitherHand(Button.GrabCustom));
            Assert.True(right.InteractionHandController.IsGrabInputButtonDown());
            EngineLoop.RunFrames(1);
            Assert.False(rig.GetButtonDownEitherHand(Button.GrabCustom));
            Assert.True(input.GetButton(Button.GrabCustom));
            Assert.False(input.GetButton(Button.Trigger));
            // Releasing likewise gives a GetButtonUp edge for exactly one frame.
            input.isGrabbing = false;
            EngineLoop.RunFrames(1);
            Assert.True(input.GetButtonUp(Button.GrabCustom));
            EngineLoop.RunFrames(1);
            Assert.False(input.GetButtonUp(Button.GrabCustom));
            // Plain Log messages are allowed, but any warning or error fails the test.
            Assert.Empty(log.FindAll(l => !l.StartsWith("Log")));
        }

        [Fact]
        public void LosingInputFocusPausesTheGameAtTheEndOfTheFrameAndRegainingItResumes()
        {
            // Hands are added under an inactive root, so each hand stays inactive in the hierarchy
            // until the root is switched on. All the rig components then start together with their
            // haptics, controller and HandController in place.
            GameObject root = Inactive("SteamVRRig");
            SteamVR_HMDAndInputController rig = root.AddComponent<SteamVR_HMDAndInputController>();
            for (int i = 0; i < 2; i++)
            {
                GameObject hand = Inactive("Hand" + i, root.transform);
                hand.SetActive(true);
                hand.AddComponent<HapticsController>();
                hand.AddComponent<SteamVR_TrackedInputController>();
                hand.AddComponent<HandController>();
            }
            root.SetActive(true);
            List<string> changes = new List<string>();
            rig.OnPaused += r => changes.Add("paused");
            rig.OnUnpaused += r => changes.Add("unpaused");
            EngineLoop.RunFrames(2);
            SteamVR_TrackedInputController controller = (SteamVR_TrackedInputController)rig.Hands[0].GetHardwareTrackedController();
            // No headset: the controller stays unbound, answers nothing and counts as tracked.
            Assert.False(controller.IsDeviceFound);
            Assert.False(controller.GetButton(Button.Trigger) || controller.GetButtonTouch(Button.GrabCustom));
            Assert.True(controller.IsControllerTracked());

            // Losing focus does not pause at once: IsPaused stays false until the end of the next
            // frame, when timeScale drops to 0.
            SteamVR_Utils.Event.Send("input_focus", false);
            Assert.False(rig.IsPaused);
            EngineLoop.RunFrames(1);
            Assert.True(rig.IsPaused);
            Assert.Equal(0f, Time.timeScale);
            SteamVR_Utils.Event.Send("input_focus", true);
            EngineLoop.RunFrames(1);

            // Each handler fired once, in the order focus was lost and regained.
            Assert.Equal(new[] { "paused", "unpaused" }, changes);
            Assert.Equal(1f, Time.timeScale);
            // Unlike the debug-rig test, no message of any level is allowed here.
            Assert.Empty(log);
        }

        [Fact]
        public void OculusControllerFollowsTheHandsSideAndWarnsAboutUnmappedButtons()
        {
            GameObject hand = Inactive("Hand");
            hand.AddComponent<HapticsController>();
            HandController handController = hand.AddComponent<HandController>();
            Oculus_TrackedInputController controller = hand.AddComponent<Oculus_TrackedInputController>();
            // The controller's private reference to its hand is set by field name before
            // activation. The handedness set afterwards is what the frame turns into LTouch.
            Set(controller, "handController", handController);
            hand.SetActive(true);
            handController.SetHandedness(Handedness.Left);
            EngineLoop.RunFrames(1);

            Assert.True(controller.IsControllerReady());
            Assert.Equal(OVRInput.Controller.LTouch, Get(controller, "controllerType"));
            // Mapped queries read false and log nothing.
            Assert.False(controller.GetButton(Button.GrabCustom) || controller.GetButtonDown(Button.Trigger));
            Assert.Empty(log);
            // None and GrabCustom have no button mask and Joystick has no 1D-axis mask. Each query
            // still returns false or 0 but logs one warning, and the warnings appear in call
            // order.
            Assert.False(controller.GetButton(Button.None));
            Assert.False(controller.GetButtonTouch(Button.GrabCustom));
            Assert.Equal(0f, controller.GetButtonRaw(Button.Joystick));
            Assert.Equal(new[] { "Warning: Unable to find button mask for:None", "Warning: Unable to find button mask for:GrabCustom", "Warning: Unable to find Axis1D mask for:Joystick" }, log);
        }

        [Fact]
        public void PullingTheHeightLeverScalesThePlayspaceAndHandsButItsInitialLocksDoNot()
        {
            MasterHMDAndInputController rig = FirstScene.Create();
            // The box sits 0.5 m along the lever's local x, so the handle is 0.5 m from the pivot.
            Vector3 pivot = new Vector3(-0.25f, 1.2f, 0.3f);
            GameObject lever = Inactive("HeightLever");
            lever.transform.position = pivot;
            BoxCollider box = lever.AddComponent<BoxCollider>();
            box.center = new Vector3(0.5f, 0f, 0f);
            box.size = new Vector3(0.3f, 0.3f, 0.1f);
            GrabbableHinge hinge = lever.AddComponent<GrabbableHinge>();
            Set(hinge, "axis", IndirectGrabbableController.AxisTypes.Y);
            Set(lever.AddComponent<HeightLeverController>(), "heightHinge", hinge);
            lever.SetActive(true);
            // After 0.2 s the hinge rests at its upper end, normalized value 1.
            EngineLoop.RunSeconds(0.2f);
            Assert.Equal(1f, hinge.NormalizedAxisValue);
            // These lock calls alone must leave PlayspaceScalar at 1.
            hinge.LockLower(false, true);
            hinge.LockUpper(false, true);
            Assert.Equal(1f, LanlaLinStorage.Instance.PlayspaceScalar);

            Transform hand = rig.Hands[1].transform;
            // Euler(0, 90, 0) turns (0.5, 0, 0) into (0, 0, -0.5), so the hand starts at (-0.25,
            // 1.2, -0.2). It waits three frames there, then grabs and holds for two frames.
            hand.position = pivot + Quaternion.Euler(0f, 90f, 0f) * new Vector3(0.5f, 0f, 0f);
            EngineLoop.RunFrames(3);
            hand.GetComponent<Debug_TrackedInputController>().isGrabbing = true;
            EngineLoop.RunFrames(2);
            // The hand sweeps from 87 down to -6 degrees in 3-degree steps, which is 32 positions
            // at one frame each, dragging the hinge to its lower end.
            for (int angle = 87; angle >= -6; angle -= 3)
            {
                hand.position = pivot + Quaternion.Euler(0f, angle, 0f) * new Vector3(0.5f, 0f, 0f);
                EngineLoop.RunFrames(1);
            }

            Assert.True(hinge.IsLowerSoftLocked);
            // At the bottom the scalar becomes 1.25 and both hands get local scale 0.8, which is 1
            // / 1.25, checked to 4 decimal places.
            Assert.Equal(1.25f, LanlaLinStorage.Instance.PlayspaceScalar);
            Assert.Equal(0.8f, rig.Hands[0].transform.localScale.x, 4);
            Assert.Equal(0.8f, hand.localScale.x, 4);
        }

        [Fact]
        public void RoomModuleReportsThePlayspaceSizeAndWarnsAboutUnknownHardwareAndPlatform()
        {
            FirstScene.Create();
            Room.activeRoom.activeLayout.config = Asset<LayoutConfiguration>("SteamVR_2.5Meter");
            // The loaded layout is resized to 2.7 by 2 m, which the module is expected to class as
            // the Medium asset.
            Room.activeRoom.activeLayout.config.sizeInMeters = new Vector2(2.7f, 2f);
            // The module gets its three size assets by field name while still inactive, so they
            // are set before it starts.
            BrainControlledModule_Room module = Inactive("RoomBrain").AddComponent<BrainControlledModule_Room>();
            Set(module, "smallPlayspaceWID", Asset<WorldItemData>("Small"));
            Set(module, "mediumPlayspaceWID", Asset<WorldItemData>("Medium"));
            Set(module, "largePlayspaceWID", Asset<WorldItemData>("Large"));
            module.gameObject.SetActive(true);
            List<string> events = Events();

            EffectRun size = RunEffect(module, "GetPlayspaceSize");
            EffectRun hardware = RunEffect(module, "GetHardware");
            EffectRun platform = RunEffect(module, "GetPlatform");
            EngineLoop.RunFrames(2);

            // Only the size effect raises an event, and all three effects finish within two
            // frames.
            Assert.Equal(new[] { "Medium PLAYSPACE_SIZE" }, events);
            Assert.True(size.Completed && hardware.Completed && platform.Completed);
            Assert.Contains("Warning: None not accounted for in Brains", log);
            // The same warning is expected exactly twice, once each for the hardware and platform
            // queries.
            Assert.Equal(2, log.FindAll(l => l == "Warning: None not accounted for in Brains").Count);
        }
    }
}
