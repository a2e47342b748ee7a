/*
 * Drives the debugging and trailer-recording tools through a simulated engine loop and checks
 * their visible effects: scene jumps, camera placement, saved view settings, the on-screen console
 * and profiler, scripted head and hand moves, trailer stripping, logging helpers and the 2D asset
 * builder. Each test builds its objects by hand and wires private fields through Set. Part records
 * each wired child by name, so assertions can reach it after the tool has run. Unity log messages
 * are captured from construction until Dispose, which also resets the static state that the
 * trailer tool and the asset builder change.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LanlaLin;
using LanlaLin.Teleportation;
using LanlaLin.Brain;
using LanlaLin.Debugging;
using LanlaLin.LorvevelDebug;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Game.Tests.JobScene;

namespace Game.Tests
{
    public class J16_DebugToolsTests : GameTest, IDisposable
    {
        /// <summary>
        /// Each entry is the log type and text, e.g. "Warning: careful", so tests can filter by the
        /// type prefix.
        /// </summary>
        readonly List<string> log = new List<string>();
        /// <summary>
        /// Captured at construction so Dispose can put it back after AssetBuilder2D sets it to
        /// zero.
        /// </summary>
        readonly Vector3 gravity = Physics.gravity;
        /// <summary>
        /// Keyed by child name as passed to Part; a later Part call with the same name overwrites
        /// the entry.
        /// </summary>
        readonly Dictionary<string, GameObject> parts = new Dictionary<string, GameObject>();
        MasterHMDAndInputController rig;
        Camera externalCamera;
        /// <summary>
        /// Kept so Dispose can unhook its DeviceConnected handler; it stays null in tests that
        /// never call Trailer.
        /// </summary>
        TrailerManager trailerManager;

        public J16_DebugToolsTests()
        {
            // Hooked before any test step so messages from component startup are captured too.
            Application.logMessageReceived += OnLog;
        }

        public void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            // The trailer flag only ever turns on within a run; later tests play a normal build.
            typeof(TrailerManager).GetField("isTrailerBuild", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            // The manager listens to the static SteamVR bus for the whole session, and the asset builder zeroes global gravity.
            if (!ReferenceEquals(trailerManager, null))
            {
                // The delegate is bound to this exact manager instance and method so Remove
                // matches the handler it registered; the check above uses ReferenceEquals rather
                // than Unity's overloaded ==, so a manager already destroyed by a scene load is
                // still unhooked.
                SteamVR_Utils.Event.Remove("device_connected", (SteamVR_Utils.Event.Handler)Delegate.CreateDelegate(typeof(SteamVR_Utils.Event.Handler), trailerManager, "DeviceConnected"));
            }
            // Restored unconditionally, since only the last test creates the asset builder but
            // Dispose cannot tell which test ran.
            Physics.gravity = gravity;
        }

        void OnLog(string condition, string stackTrace, LogType type)
        {
            log.Add(type + ": " + condition);
        }

        /// <summary>
        /// Gets the named child's T component through Child and records that child's GameObject
        /// under the same name in parts.
        /// </summary>
        T Part<T>(GameObject root, string name) where T : Component
        {
            T part = Child<T>(root, name);
            parts[name] = part.gameObject;
            return part;
        }

        // The player's start scene plus the trailer tool as the trailer build's scene holds it, with one segment
        // that loads the living room at stage 2.
        TrailerManager Trailer()
        {
            rig = FirstScene.Create();
            GameObject external = Inactive("ExternalCamera");
            // Kept across scene loads because the segment jump replaces the scene and the tests
            // still assert this camera's position and enabled state afterwards.
            UnityEngine.Object.DontDestroyOnLoad(external);
            externalCamera = external.AddComponent<Camera>();
            external.AddComponent<ExternalCameraController>();
            external.SetActive(true);
            // The head is built inactive and only activated after its private references and
            // unique data are set, so its components start with their fields filled.
            GameObject head = Inactive("AnimatedHead", rig.Head.transform);
            HeadAnimationController face = head.AddComponent<HeadAnimationController>();
            face.enabled = false;
            Set(face, "headAnimator", Part<Animator>(head, "HeadAnimator"));
            Set(face, "staticHead", Part<MeshFilter>(head, "StaticHead").gameObject);
            SkinnedMeshRenderer mesh = Part<SkinnedMeshRenderer>(head, "Face");
            mesh.sharedMesh = new Mesh();
            Set(face, "dynamicFace", mesh);
            UniqueObjectData headData = Asset<UniqueObjectData>("PlayerHead");
            // The same data asset is handed to the trailer as headData below.
            Unique(head, headData);
            head.SetActive(true);

            GameObject segment = Prefab("A_Intro");
            // Survives the scene load triggered by its own jump, since the manager still holds it
            // in segmentPrefabs.
            UnityEngine.Object.DontDestroyOnLoad(segment);
            TrailerSegment intro = segment.AddComponent<TrailerSegment>();
            Set(intro, "sceneName", "LivingRoom");
            // The first test expects progression index 1 after jumping to this stage.
            intro.progressionStageData = Resources.Load<ProgressionStageData>("Progression/Stages/Stage2");
            // Button prefab with a Label child; the first test expects the label "Intro" for the
            // segment named "A_Intro".
            GameObject button = Prefab("SegmentButton");
            button.AddComponent<Button>();
            Child<Text>(button, "Label");

            GameObject root = Inactive("TrailerManager");
            // Also stored in the field so Dispose can remove its event handler.
            TrailerManager trailer = trailerManager = root.AddComponent<TrailerManager>();
            Set(trailer, "segmentPrefabs", new[] { intro });
            Set(trailer, "segmentButtonPrefab", button);
            // Read back by the first test to check the voice-over mute level.
            Set(trailer, "audioMixer", new AudioMixer());
            Set(trailer, "headData", headData);
            foreach (string panel in new[] { "uiRoot", "segmentButtonsRoot", "thirdPersonCamPanel", "firstPersonCamPanel", "toolsPanel", "thirdPersonCamMeshPivot" })
            {
                // Four of the six fields take the child's GameObject; segmentButtonsRoot and
                // thirdPersonCamMeshPivot take its Transform instead.
                Set(trailer, panel, panel == "uiRoot" || panel == "thirdPersonCamPanel" || panel == "firstPersonCamPanel" || panel == "toolsPanel" ? (object)Part<CanvasGroup>(root, panel).gameObject : Part<CanvasGroup>(root, panel).transform);
            }
            Transform origin = Part<CanvasGroup>(root, "thirdPersonCamOrigin").transform;
            Set(trailer, "thirdPersonCamOrigin", origin);
            // The rotator is nested under the origin, so moving the origin carries the rotator
            // with it.
            Set(trailer, "thirdPersonCamRotator", Part<CanvasGroup>(origin.gameObject, "thirdPersonCamRotator").transform);
            foreach (string view in new[] { "firstPersonPosSmooth", "firstPersonRotSmooth", "firstPersonFov", "thirdPersonPosSmooth", "thirdPersonRotSmooth", "thirdPersonSpeed", "thirdPersonFov" })
            {
                Slider slider = Part<Slider>(root, view + "Slider");
                // Field-of-view sliders get a maximum of 120 and the rest 2, so values the tests
                // set, such as 60 or 0.5, stay in range.
                slider.maxValue = view.EndsWith("Fov") ? 120f : 2f;
                Set(trailer, view + "Slider", slider);
                Set(trailer, view + "Field", Part<InputField>(root, view + "Field"));
            }
            root.SetActive(true);
            // One frame lets the tool's startup run before any test inspects its UI.
            EngineLoop.RunFrames(1);
            return trailer;
        }

        // Clicks the segment's button; the loaded scene holds the start zone at the given spot.
        void JumpToIntro(Vector3 zoneAt, bool withZone = true)
        {
            // Clicks the button the tool built under segmentButtonsRoot rather than calling the
            // jump directly, so the button wiring is covered too.
            parts["segmentButtonsRoot"].GetComponentInChildren<Button>().onClick.Invoke();
            EngineLoop.RunFrames(1);
            // The zone is placed after one frame, once the new scene has loaded, so it lives in
            // that scene; passing false leaves the scene without a start zone to exercise the
            // origin fallback.
            if (withZone)
            {
                Zone(Resources.Load<UniqueObjectData>("Start/StartZone"), zoneAt);
            }
            EngineLoop.RunSeconds(0.6f);
        }

        [Fact]
        public void TrailerSegmentJumpSetsTheStageReloadsTheSceneAndPlacesTheCameraAtTheSavedView()
        {
            TrailerManager trailer = Trailer();
            Assert.True(TrailerManager.IsTrailerBuild);
            Assert.Equal("Intro", parts["segmentButtonsRoot"].GetComponentInChildren<Text>().text);
            Assert.False(parts["toolsPanel"].activeSelf);
            // Created in the start scene; Assert.False on a Unity object passes once it is
            // destroyed, showing the jump unloaded the old scene.
            GameObject sceneProp = new GameObject("Couch");

            JumpToIntro(new Vector3(5f, 0f, 5f));

            Assert.Equal("LivingRoom", SceneManager.GetActiveScene().name);
            Assert.False(sceneProp);
            // Index 1 corresponds to the Stage2 asset set on the segment.
            Assert.Equal(1, ProgressionManager.Instance.CurrentProgressionIndex);
            Assert.True(BrainManager.Instance.VariableListStatus.VariableStatuses["IsTrailerBuild"].GetBoolValue());
            Assert.True(externalCamera.enabled && parts["toolsPanel"].activeSelf && parts["thirdPersonCamPanel"].activeSelf);
            Transform origin = parts["thirdPersonCamOrigin"].transform;
            // With no saved view, the origin lands on the start zone placed at (5, 0, 5).
            Assert.Equal(new Vector3(5f, 0f, 5f), origin.position);
            Assert.Equal(origin.position, externalCamera.transform.position);
            Assert.True(parts["HeadAnimator"].activeSelf);

            // Pivoting saves the angle and the current origin, written as space-separated
            // components ("5 0 5") and keyed by the segment name Intro.
            trailer.PivotThirdPersonView(90f);
            Assert.Equal(90f, PlayerPrefs.GetFloat("TrailerThirdPersonViewPivot_Intro"), 2);
            Assert.Equal("5 0 5", PlayerPrefs.GetString("TrailerThirdPersonViewPos_Intro"));
            trailer.SetMuteVO(true);
            float vo;
            // The test expects the VO group at -80 when muted.
            Assert.True(((AudioMixer)Get(trailer, "audioMixer")).GetFloat("VolumeOfVO", out vo) && vo == -80f);
            // Only plain Log entries are allowed; any Warning, Error or Exception during setup and
            // jump fails the test.
            Assert.Empty(log.FindAll(l => !l.StartsWith("Log")));
        }

        [Fact]
        public void MissingOrMalformedSavedViewFallsBackToTheZoneThenToTheOrigin()
        {
            Trailer();
            // A saved view with two components instead of three is not used, so the origin falls
            // back to the zone at (3, 0, 1).
            PlayerPrefs.SetString("TrailerThirdPersonViewPos_Intro", "1 2");
            JumpToIntro(new Vector3(3f, 0f, 1f));
            Assert.Equal(new Vector3(3f, 0f, 1f), parts["thirdPersonCamOrigin"].transform.position);

            // With the same bad value and no zone in the scene, the origin falls back to zero.
            JumpToIntro(Vector3.zero, false);
            Assert.Equal(Vector3.zero, parts["thirdPersonCamOrigin"].transform.position);

            // A well-formed "1 2 3" takes priority over the zone, giving (1, 2, 3).
            PlayerPrefs.SetString("TrailerThirdPersonViewPos_Intro", "1 2 3");
            JumpToIntro(new Vector3(3f, 0f, 1f));
            Assert.Equal(new Vector3(1f, 2f, 3f), parts["thirdPersonCamOrigin"].transform.position);
        }

        [Fact]
        public void KeysToggleTheToolAndSwitchViewsAndSettingsSnapAndPersist()
        {
            TrailerManager trailer = Trailer();
            JumpToIntro(Vector3.zero);
            // The back-quote key hides the whole tool UI.
            Input.SetKey(KeyCode.BackQuote, true);
            EngineLoop.RunFrames(1);
            Input.SetKey(KeyCode.BackQuote, false);
            Assert.False(parts["uiRoot"].activeSelf);

            // V switches to first person: SmoothFollow then targets the rig camera and the
            // first-person panel shows.
            Input.SetKey(KeyCode.V, true);
            EngineLoop.RunFrames(1);
            Input.SetKey(KeyCode.V, false);
            Assert.Same(rig.CameraTransform, externalCamera.GetComponent<SmoothFollow>().target);
            Assert.True(parts["firstPersonCamPanel"].activeSelf);

            // The test expects snapped values: 59.6 becomes 60 degrees, speed 0.46 shows as "0.5",
            // and smoothing 0.137 becomes 0.15 both in PlayerPrefs and on SmoothFollow.
            trailer.SetFirstPersonFieldOfView("59.6");
            trailer.SetThirdPersonSpeed(0.46f);
            trailer.SetFirstPersonPositionalSmoothing(0.137f);
            Assert.Equal(60f, externalCamera.fieldOfView);
            Assert.Equal("0.5", parts["thirdPersonSpeedField"].GetComponent<InputField>().text);
            Assert.Equal(0.15f, PlayerPrefs.GetFloat("TrailerFirstPersonPosSmooth"), 4);
            Assert.Equal(0.15f, externalCamera.GetComponent<SmoothFollow>().positionalSmoothFactor, 4);
        }

        [Fact]
        public void ConsoleShowsTheNewestSixteenMessagesColouredByType()
        {
            // The panel is a grabbable item, so it needs a collider and rigidbody alongside
            // GrabbableItem.
            GameObject panel = Inactive("DebugConsole");
            panel.AddComponent<BoxCollider>();
            Rigidbody body = panel.AddComponent<Rigidbody>();
            panel.AddComponent<GrabbableItem>();
            DebugConsole console = panel.AddComponent<DebugConsole>();
            Text text = Part<Text>(panel, "Text");
            Set(console, "consoleText", text);
            Set(console, "rectTransform", panel.AddComponent<RectTransform>());
            panel.SetActive(true);

            Debug.LogWarning("careful");
            for (int i = 0; i < 16; i++)
            {
                Debug.Log("line " + i);
            }
            Debug.LogError("broken");

            string[] lines = text.text.Split('\n');
            Assert.Equal(16, lines.Length);
            // Each line ends with the message wrapped in its type's colour, white for Log and red
            // for Error.
            Assert.EndsWith(":</color> <color=white>line 1</color>", lines[0]);
            Assert.EndsWith(":</color> <color=red>broken</color>", lines[15]);
            Assert.DoesNotContain("careful", text.text);
        }

        [Fact]
        public void ProfilerShowsTheFrameRateOverHalfSecondWindows()
        {
            GameObject panel = Inactive("DebugProfiler");
            panel.AddComponent<BoxCollider>();
            panel.AddComponent<Rigidbody>();
            panel.AddComponent<GrabbableItem>();
            Text text = Part<Text>(panel, "Text");
            Set(panel.AddComponent<DebugProfiler>(), "profilerText", text);
            panel.SetActive(true);

            // Within the first half-second window no rate has been measured yet, so it shows 0.
            EngineLoop.RunFrames(10);
            Assert.StartsWith("<color=#cdcdcd>FPS:</color> <color=#00ff00>0</color>\n", text.text);
            EngineLoop.RunSeconds(0.6f);
            // After the window closes, the test accepts 59 or 60 frames per second.
            Assert.Matches("^<color=#cdcdcd>FPS:</color> <color=#00ff00>(59|60)</color>", text.text);
            Assert.Contains("Heap:", text.text);
        }

        [Fact]
        public void DebugHeadAndHandsMovesTheHeadWithTheHandsAndTogglesAGrab()
        {
            rig = FirstScene.Create();
            EngineLoop.RunFrames(1);
            DebugHeadAndHands debug = new DebugHeadAndHands();
            // The right hand's offset from the head, taken before any move.
            Vector3 handFromHead = rig.Hands[1].transform.position - rig.CameraTransform.position;

            debug.MoveCameraLocally(new Vector3(0f, 0f, 1f));
            debug.ApplyHandsLocalOrientations();
            debug.ToggleGrab(DebugHeadAndHands.SecondHand);
            EngineLoop.RunFrames(1);

            // Moving locally by 1 on z gives (0, 1.7, 1), so the camera starts at (0, 1.7, 0).
            Assert.Equal(new Vector3(0f, 1.7f, 1f), rig.CameraTransform.position);
            // The hand keeps its offset from the head, plus 0.03 on each axis from the orientation
            // step, checked to within 1e-4.
            Assert.True(Vector3.Distance(handFromHead + new Vector3(0.03f, 0.03f, 0.03f), rig.Hands[1].transform.position - rig.CameraTransform.position) < 1e-4f);
            // ToggleGrab with SecondHand presses grab on Hands[1] only; the first hand stays
            // released.
            Assert.True(rig.Hands[1].GetDebugTrackedController().GetButton(TrackedController.ControllerButton.GrabCustom));
            Assert.False(rig.Hands[0].GetDebugTrackedController().GetButton(TrackedController.ControllerButton.GrabCustom));
        }

        [Fact]
        public void TrailerStrippingLoggingHelpersAndTheAssetBuilderDoTheirOneThing()
        {
            // One list of RemoveForTrailer is set for each kind of removal, so each effect is
            // checked separately.
            GameObject poster = new GameObject("Poster"), lamp = new GameObject("Lamp");
            GameObject stripper = Inactive("RemoveForTrailer");
            MeshRenderer glow = lamp.AddComponent<MeshRenderer>();
            Light light = lamp.AddComponent<Light>();
            SmoothFollow follow = lamp.AddComponent<SmoothFollow>();
            RemoveForTrailer remove = stripper.AddComponent<RemoveForTrailer>();
            Set(remove, "gameObjectsToDestroy", new[] { poster });
            Set(remove, "gameObjectsToDeactivate", new[] { lamp });
            Set(remove, "componentsToDestroy", new Component[] { light });
            Set(remove, "scriptsToDisable", new MonoBehaviour[] { follow });
            stripper.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.False(poster);
            Assert.False(lamp.activeSelf);
            Assert.False(light);
            // Destroying only the Light leaves the lamp's MeshRenderer in place, and the script
            // list disables SmoothFollow without removing it.
            Assert.True(glow && !follow.enabled);

            GameObject parent = new GameObject("Shelf");
            GameObject watched = Inactive("Trophy", parent.transform);
            watched.AddComponent<LogIndirectDestroy>();
            watched.SetActive(true);
            EngineLoop.RunFrames(1);
            // Destroying the Shelf parent makes the watched Trophy report one error naming both
            // objects.
            UnityEngine.Object.Destroy(parent);
            EngineLoop.RunFrames(1);
            poster = new GameObject("Poster2");
            // Only the call whose id equals the object's own instance id is logged; the id one
            // higher adds nothing.
            poster.Log(poster.GetInstanceID(), "for me");
            poster.Log(poster.GetInstanceID() + 1, "not for me");
            // The exact two-entry list also proves that nothing else was logged in this part.
            Assert.Equal(new[] { "Error: One of Trophy's parents was destroyed (Shelf)", "Log: for me" }, log);

            GameObject builder = Inactive("AssetBuilder");
            GameObject container = Inactive("Objects", builder.transform);
            GameObject first = Inactive("First", container.transform), second = Inactive("Second", container.transform);
            AssetBuilder2D assets = builder.AddComponent<AssetBuilder2D>();
            assets.objContainer = container;
            assets.notForUseObjContainer = Inactive("Unused", builder.transform);
            container.SetActive(true);
            builder.SetActive(true);
            // Two frames let the builder start; it zeroes global gravity and leaves First active.
            EngineLoop.RunFrames(2);
            Assert.Equal(Vector3.zero, Physics.gravity);
            Assert.True(first.activeSelf);
            // Activating Second makes the builder deactivate First, leaving only Second active.
            second.SetActive(true);
            EngineLoop.RunFrames(1);
            Assert.False(first.activeSelf);
            Assert.True(second.activeSelf);
        }
    }
}
