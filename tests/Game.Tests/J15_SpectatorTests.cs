/*
 * Checks the spectator feature: a desktop panel with its spectator camera, built by hand, is
 * tested for starting from its button, cycling scene anchors, F11 recording, refusing changes
 * while paused or to the same state, and being driven by a physical lever grabbed with the debug
 * right hand. Each test gets a fresh rig, a start zone at the origin, an enabled external camera
 * with its controller, and a log list fed by Unity's log callback. Dispose unsubscribes and clears
 * the active layout config. Part records every named child it fetches, so assertions can reach
 * texts, canvases and buttons by name.
 */
using System;
using System.Collections.Generic;
using LanlaLin;
using LanlaLin.Teleportation;
using LanlaLin.PlaySpaceCustomizer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.JobScene;

namespace Game.Tests
{
    public class J15_SpectatorTests : GameTest, IDisposable
    {
        readonly List<string> log = new List<string>();
        readonly MasterHMDAndInputController rig;
        readonly Camera externalCamera;
        /// <summary>
        /// Child objects fetched through Part, keyed by the name they were requested under. Asking
        /// twice for the same name overwrites the entry.
        /// </summary>
        readonly Dictionary<string, GameObject> parts = new Dictionary<string, GameObject>();

        public J15_SpectatorTests()
        {
            rig = FirstScene.Create();
            Zone(Resources.Load<UniqueObjectData>("Start/StartZone"), Vector3.zero);
            GameObject external = Inactive("ExternalCamera");
            externalCamera = external.AddComponent<Camera>();
            external.AddComponent<ExternalCameraController>();
            external.SetActive(true);
            // The subscription is made after setup, so messages from building the rig, zone and
            // camera are not collected.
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

        T Part<T>(GameObject root, string name) where T : Component
        {
            // Gets the T component of root's child named name via Child, and remembers that
            // child's GameObject under the same name.
            T part = Child<T>(root, name);
            parts[name] = part.gameObject;
            return part;
        }

        // The desktop panel as the spectator scene holds it, with the spectator camera prop as its prefab.
        SpectatorInterfaceController Interface()
        {
            // Everything is wired while the root is inactive, so the panel and its logic start
            // only once every reference is in place.
            GameObject root = Inactive("SpectatorInterface");
            SpectatorInterfaceController ui = root.AddComponent<SpectatorInterfaceController>();
            SpectatorModeLogic logic = Part<SpectatorModeLogic>(root, "Logic");
            // The logic starts disabled; the start-button test expects it to be enabled once
            // spectating begins.
            logic.enabled = false;
            GameObject cam = Prefab("SpectatorCam");
            cam.AddComponent<SpectatorCameraController>();
            Set(logic, "interfaceController", ui);
            Set(logic, "spectatorCamPrefab", cam);
            // Each name serves both as the panel's private field and as the child object's name.
            foreach (string text in new[] { "versionInfoText", "roomSizeText", "roomScaleNoticeText", "cycleInstructionsText", "platformDebugText", "fovText", "smoothingText" })
            {
                Set(ui, text, Part<Text>(root, text));
            }
            Set(ui, "spectatingInterfaceCam", Part<Camera>(root, "InterfaceCam"));
            Set(ui, "spectatingCanvas", Part<Canvas>(root, "Spectating"));
            Set(ui, "notSpectatingCanvas", Part<Canvas>(root, "NotSpectating"));
            Set(ui, "mainPanel", Part<CanvasGroup>(root, "MainPanel").gameObject);
            Set(ui, "fullScreenMessage", Part<CanvasGroup>(root, "FullScreenMessage").gameObject);
            Set(ui, "fovSlider", Part<Slider>(root, "Fov"));
            Set(ui, "smoothingSlider", Part<Slider>(root, "Smoothing"));
            Set(ui, "spectatorModeLogic", logic);
            // The UI Button is fetched so its onClick can be invoked later. The panel itself holds
            // the SimpleClickableButton added to the same object.
            Part<Button>(root, "StartButton");
            Set(ui, "startSpectatingButton", parts["StartButton"].AddComponent<SimpleClickableButton>());
            // These start hidden, so tests can tell which ones the panel switches on or off.
            foreach (string hidden in new[] { "InterfaceCam", "Spectating", "NotSpectating", "FullScreenMessage" })
            {
                parts[hidden].SetActive(false);
            }
            root.SetActive(true);
            return ui;
        }

        [Fact]
        public void StartButtonTurnsOnTheSpectatorCameraFollowingTheHeadAndCapturing()
        {
            Room.activeRoom.activeLayout.config = Asset<LayoutConfiguration>("SteamVR_2.5Meter");
            SpectatorInterfaceController ui = Interface();
            List<bool> changes = new List<bool>();
            ui.OnSpectatingChanged += changes.Add;
            EngineLoop.RunFrames(2);
            Assert.True(parts["NotSpectating"].activeSelf);
            // The room label and the version label are read before anything is started.
            Assert.Equal("0m X 0m (Medium)", parts["roomSizeText"].GetComponent<Text>().text);
            Assert.Equal("INVALID BUILD #", parts["versionInfoText"].GetComponent<Text>().text);
            // The external camera is expected off until spectating begins.
            Assert.False(externalCamera.enabled);

            // Invoking onClick directly stands for a user click on the start button.
            parts["StartButton"].GetComponent<Button>().onClick.Invoke();
            EngineLoop.RunFrames(2);

            // A single change event carrying true.
            Assert.Equal(new[] { true }, changes);
            Assert.True(ui.IsSpectating && ui.SpectatorModeLogic.enabled && externalCamera.enabled);
            Assert.True(parts["Spectating"].activeSelf && parts["InterfaceCam"].activeSelf);
            Assert.False(parts["NotSpectating"].activeSelf);
            SpectatorCameraController cam = ui.SpectatorModeLogic.SpectatorCameraController;
            Assert.True(cam.gameObject.activeInHierarchy);
            // The external camera's SmoothFollow tracks the rig's head camera.
            Assert.Same(rig.CameraTransform, externalCamera.GetComponent<SmoothFollow>().target);
            Assert.Equal("FOV (60)", parts["fovText"].GetComponent<Text>().text);
            Assert.Empty(log.FindAll(l => !l.StartsWith("Log")));
        }

        [Fact]
        public void CyclingGoesThroughTheSceneAnchorsAndBackToTheHead()
        {
            SpectatorInterfaceController ui = Interface();
            GameObject provider = Inactive("Anchors");
            // Two anchors sit at x = 2 and x = -2 under one provider, which is activated after
            // both exist.
            foreach (Vector3 at in new[] { new Vector3(2f, 1f, 0f), new Vector3(-2f, 1f, 0f) })
            {
                Inactive("Anchor", provider.transform).transform.position = at;
            }
            provider.AddComponent<SpectatorCameraAnchorProvider>();
            provider.SetActive(true);
            ui.SetSpectating(true);
            SpectatorModeLogic logic = ui.SpectatorModeLogic;
            SmoothFollow follow = externalCamera.GetComponent<SmoothFollow>();

            // The first cycle moves the external camera to the first anchor at once, with no frame
            // run, and the follow target switches to the spectator camera prop.
            logic.CycleTarget();
            Assert.Equal(new Vector3(2f, 1f, 0f), externalCamera.transform.position);
            Assert.Same(logic.SpectatorCameraController.transform, follow.target);
            logic.CycleTarget();
            Assert.Equal(new Vector3(-2f, 1f, 0f), logic.SpectatorCameraController.transform.position);
            // After the second cycle the provider records index 1, the second anchor.
            Assert.Equal(1, provider.GetComponent<SpectatorCameraAnchorProvider>().lastUsedAnchorIndex);
            // The third cycle goes back to the head, which shows in the follow target after one
            // frame.
            logic.CycleTarget();
            EngineLoop.RunFrames(1);
            Assert.Same(rig.CameraTransform, follow.target);
        }

        [Fact]
        public void F11TogglesRecordingWhichHidesThePanelBehindATimedMessage()
        {
            SpectatorInterfaceController ui = Interface();
            ui.SetSpectating(true);
            EngineLoop.RunFrames(2);

            // F11 is held for one frame and released.
            Input.SetKey(KeyCode.F11, true);
            EngineLoop.RunFrames(1);
            Input.SetKey(KeyCode.F11, false);
            // The main panel hides behind the full-screen message, which is gone after 2.4
            // seconds.
            Assert.False(parts["MainPanel"].activeSelf);
            Assert.True(parts["FullScreenMessage"].activeSelf);
            EngineLoop.RunSeconds(2.4f);
            Assert.False(parts["FullScreenMessage"].activeSelf);

            // Leaving spectator mode ends the recording.
            ui.SetSpectating(false);
            // Leaving puts the main panel back, turns the external camera off and deactivates the
            // spectator camera prop.
            Assert.True(parts["MainPanel"].activeSelf);
            Assert.False(externalCamera.enabled);
            Assert.False(ui.SpectatorModeLogic.SpectatorCameraController.gameObject.activeSelf);
        }

        [Fact]
        public void SpectatingCannotChangeWhilePausedOrToTheSameState()
        {
            SpectatorInterfaceController ui = Interface();
            int changes = 0;
            ui.OnSpectatingChanged += on => changes++;
            // The pause request takes effect at the end of the following frame, as in the rig
            // tests.
            rig.PauseGameAtEndOfFrame(true);
            EngineLoop.RunFrames(1);

            ui.SetSpectating(true);
            // The request made while paused is ignored.
            Assert.False(ui.IsSpectating);
            rig.PauseGameAtEndOfFrame(false);
            EngineLoop.RunFrames(1);
            ui.SetSpectating(true);
            // The second identical call changes nothing, so only one change event is counted.
            ui.SetSpectating(true);
            Assert.True(ui.IsSpectating);
            Assert.Equal(1, changes);
        }

        // A lever hinged about Y at the left of the right hand, its handle around the hand once turned to the given angle.
        GrabbableHinge Lever(out Transform hand)
        {
            // The same pivot and handle geometry as the height lever, with a box 0.5 m out along
            // local x.
            Vector3 pivot = new Vector3(-0.25f, 1.2f, 0.3f);
            GameObject lever = Inactive("SpectatorLever");
            lever.transform.position = pivot;
            BoxCollider box = lever.AddComponent<BoxCollider>();
            box.center = new Vector3(0.5f, 0f, 0f);
            box.size = new Vector3(0.3f, 0.3f, 0.1f);
            GrabbableHinge hinge = lever.AddComponent<GrabbableHinge>();
            Set(hinge, "axis", IndirectGrabbableController.AxisTypes.Y);
            Set(lever.AddComponent<SpectatorLeverController>(), "spectatorHinge", hinge);
            lever.SetActive(true);
            // After 0.2 s the hinge is expected at its upper end, normalized value 1.
            EngineLoop.RunSeconds(0.2f);
            hand = rig.Hands[1].transform;
            return hinge;
        }

        void PullLeverDown(Transform hand)
        {
            // The hand waits three frames at 90 degrees, then grabs and holds for two frames
            // before moving.
            Vector3 pivot = new Vector3(-0.25f, 1.2f, 0.3f);
            hand.position = pivot + Quaternion.Euler(0f, 90f, 0f) * new Vector3(0.5f, 0f, 0f);
            EngineLoop.RunFrames(3);
            hand.GetComponent<Debug_TrackedInputController>().isGrabbing = true;
            EngineLoop.RunFrames(2);
            // Sweeps from 87 to -6 degrees in 3-degree steps, 32 positions at one frame each,
            // until the hinge reaches its lower end.
            for (int angle = 87; angle >= -6; angle -= 3)
            {
                hand.position = pivot + Quaternion.Euler(0f, angle, 0f) * new Vector3(0.5f, 0f, 0f);
                EngineLoop.RunFrames(1);
            }
        }

        [Fact]
        public void PullingTheLeverStartsSpectatingAndTheDesktopSwitchPutsTheLeverBack()
        {
            SpectatorInterfaceController ui = Interface();
            Transform hand;
            GrabbableHinge hinge = Lever(out hand);
            Assert.Equal(1f, hinge.NormalizedAxisValue);

            PullLeverDown(hand);
            Assert.True(ui.IsSpectating);
            Assert.True(externalCamera.enabled);

            // Turning spectating off from the desktop side releases the hand's grab and returns
            // the hinge to 1.
            ui.SetSpectating(false);
            Assert.False(hinge.Grabbable.IsCurrInHand);
            Assert.Equal(1f, hinge.NormalizedAxisValue);
            Assert.False(ui.IsSpectating);
        }

        [Fact]
        public void LeverWithoutTheDesktopPanelLogsThatItCannotChangeSpectatorMode()
        {
            Transform hand;
            GrabbableHinge hinge = Lever(out hand);

            PullLeverDown(hand);

            // With no panel in the scene the hinge stays at the bottom, exactly one error is
            // logged and the external camera stays off.
            Assert.Equal(0f, hinge.NormalizedAxisValue);
            Assert.Equal(new[] { "Error: The spectator interface controller does not exist. Can't change spectator mode." }, log.FindAll(l => !l.StartsWith("Log")));
            Assert.False(externalCamera.enabled);
        }
    }
}
