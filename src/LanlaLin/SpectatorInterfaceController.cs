/*
 * Runs the desktop spectator panel: it fills in the platform, build and play-area labels, then
 * waits until gameplay objects exist before showing the not-spectating canvas. A start-button
 * click measures the play area again and calls SetSpectating(true). SetSpectating enables
 * SpectatorModeLogic, turns on external camera capture and swaps the two canvases, and it is the
 * only place that raises OnSpectatingChanged. The FOV and smoothing setters pass values to the
 * spectator camera controller, then read its values back into the sliders and labels.
 * SpectatorModeLogic calls SetRecording to hide the main panel and show a timed full-screen
 * message.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Globalization;
using UnityEngine.UI;

namespace LanlaLin
{
    /// <summary>
    /// Desktop spectator panel. It registers itself with LanlaLinStorage and survives scene loads,
    /// so it stays subscribed to the start button for the whole session.
    /// </summary>
    public class SpectatorInterfaceController : MonoBehaviour
    {
        /// <summary>
        /// Awake picks one of these two hints from the hardware type; on any other hardware the
        /// label keeps the text it already has.
        /// </summary>
        const string VIVE_CYCLE_INSTRUCTION_TEXT = "(or double-click Grip on controller)";
        const string OCULUS_CYCLE_INSTRUCTION_TEXT = "(or press joystick on controller)";
        const float MAX_TIME_BETWEEN_CLICKS = 0.5f;
        const int NUM_OF_CLICKS_REQUIRED_TO_GO_TO_RECORD_MODE = 4;
        const TrackedController.ControllerButton START_RECORD_MODE_SHORTCUT_BUTTON = TrackedController.ControllerButton.InteractCustom;
        /// <summary>
        /// Time in seconds that ShowFullScreenMessageAsync keeps the message visible.
        /// </summary>
        const float FULL_SCREEN_MESSAGE_DURATION = 2.3f;

        [SerializeField] Camera spectatingInterfaceCam;
        [SerializeField] Canvas spectatingCanvas;
        [SerializeField] Canvas notSpectatingCanvas;
        [SerializeField] GameObject mainPanel;
        [SerializeField] Text versionInfoText;
        [SerializeField] Text roomSizeText;
        [SerializeField] Text roomScaleNoticeText;
        [SerializeField] Text cycleInstructionsText;
        [SerializeField] Text platformDebugText;
        [SerializeField] Slider fovSlider;
        [SerializeField] Slider smoothingSlider;
        [SerializeField] Text fovText;
        [SerializeField] Text smoothingText;
        [SerializeField] GameObject fullScreenMessage;
        [SerializeField] SpectatorModeLogic spectatorModeLogic;
        [SerializeField] SimpleClickableButton startSpectatingButton;

        InteractionHandController lastHandThatClickedRecordModeButton = null;
        bool isSpectating = false;
        /// <summary>
        /// Handle to a running ShowFullScreenMessageAsync; the coroutine sets it back to null when
        /// it finishes, so SetRecording(false) only stops a message that is still showing.
        /// </summary>
        Coroutine fullScreenMessageCoroutine;
        public SpectatorModeLogic SpectatorModeLogic { get { return spectatorModeLogic; } }
        public bool IsSpectating { get { return isSpectating; } }
        /// <summary>
        /// Raised only by SetSpectating, only when the state really changes and fireEvent is true.
        /// </summary>
        public event Action<bool> OnSpectatingChanged;

        void Awake()
        {
            // Registering in Awake makes the panel reachable through LanlaLinStorage before any
            // Start runs, and DontDestroyOnLoad keeps that reference valid across scene loads.
            LanlaLinStorage.Instance.SetSpectatorInterfaceController(this);
            DontDestroyOnLoad(this.gameObject);

            if (VRPlatform.GetCurrVRPlatformHardwareType() == VRPlatformHardwareType.OculusRift)
                cycleInstructionsText.text = OCULUS_CYCLE_INSTRUCTION_TEXT;
            else if (VRPlatform.GetCurrVRPlatformHardwareType() == VRPlatformHardwareType.SteamVRCompatible)
                cycleInstructionsText.text = VIVE_CYCLE_INSTRUCTION_TEXT;
        }

        void OnEnable()
        {
            // Subscribing here and removing the handler in OnDisable means a disabled panel
            // ignores clicks, and re-enabling it never adds the handler twice.
            startSpectatingButton.OnClicked += StartSpectatingButton_Clicked;
        }

        void OnDisable()
        {
            startSpectatingButton.OnClicked -= StartSpectatingButton_Clicked;
        }

        void Start()
        {
            // Trailer builds deactivate the whole panel, so OnDisable removes the click handler
            // and ShowDelayed never starts.
            if (TrailerManager.IsTrailerBuild)
            {
                gameObject.SetActive(false);
                return;
            }

            platformDebugText.text = VRPlatform.GetCurrVRPlatformType() + ": " + VRPlatform.GetCurrVRPlatformHardwareType();
            // An empty string leaves the notice blank when room-scale is off.
            roomScaleNoticeText.text = VRPlatform.IsRoomScale ? "Room-scale Enabled" : string.Empty;

            VersionInfoStorage versionInfo = VersionInfoStorage.LoadVersionInfoStorageFromResources();
            if (versionInfo != null)
                versionInfoText.text = "Build #" + versionInfo.GetBuildNumber();
            else
                versionInfoText.text = "INVALID BUILD #";

            // First measurement; StartSpectatingButton_Clicked measures again before each
            // spectating session.
            RefreshPlayspaceSize();
            StartCoroutine(ShowDelayed());
        }

        /// <summary>
        /// Polls once per frame until GlobalStorage, its camera, render-slice and teleportation
        /// controllers, and a current zone all exist; SetSpectating and SpectatorModeLogic.OnEnable
        /// read these objects.
        /// </summary>
        IEnumerator ShowDelayed()
        {
            // Wait to show until we're at gameplay
            while (GlobalStorage.no_instantiate_instance == null
                || GlobalStorage.no_instantiate_instance.ExternalCameraController == null
                || GlobalStorage.no_instantiate_instance.RenderSliceManager == null
                || GlobalStorage.no_instantiate_instance.TeleportationController == null
                || GlobalStorage.no_instantiate_instance.TeleportationController.CurrentZone == null)
            {
                yield return null;
            }

            notSpectatingCanvas.gameObject.SetActive(true);
        }

        void RefreshPlayspaceSize()
        {
            // Stays zero on platforms other than SteamVR and Oculus, so the label then reads "0m X
            // 0m".
            Vector2 playspaceSize = Vector2.zero;

            if (VRPlatform.GetCurrVRPlatformType() == VRPlatformTypes.SteamVR)
            {
                playspaceSize = GetPlayspaceSize_SteamVR();
            }
            else if (VRPlatform.GetCurrVRPlatformType() == VRPlatformTypes.Oculus)
            {
                playspaceSize = GetPlayspaceSize_OVR();
            }

            // Stays "--" when no configuration is active or its name matches none of the six known
            // names.
            string sizeString = "--";

            if (PlaySpaceCustomizer.Room.hasActiveConfiguration)
            {
                string configName = PlaySpaceCustomizer.Room.activeRoom.configuration.name;
                if (configName == "SteamVR_3Meter" || configName == "Oculus_3Meter")
                    sizeString = "Large";
                else if (configName == "SteamVR_2.5Meter" || configName == "Oculus_2.5Meter")
                    sizeString = "Medium";
                else if (configName == "SteamVR_2Meter" || configName == "Oculus_2Meter")
                    sizeString = "Small";
            }

            // Cuts the size to two decimals without rounding: 3.456 becomes 345.6, truncated to
            // 345, then 3.45. The invariant culture always writes '.' as the decimal separator.
            roomSizeText.text = (Math.Truncate(playspaceSize.x * 100f) / 100d).ToString(CultureInfo.InvariantCulture) + "m X " +
                (Math.Truncate(playspaceSize.y * 100f) / 100d).ToString(CultureInfo.InvariantCulture) + "m (" + sizeString + ")";
        }

        Vector2 GetPlayspaceSize_SteamVR()
        {
            // If no SteamVR session is running, OpenVR is started just for this query and shut
            // down at the end; an existing session is reused and left running. err is not read; a
            // null chaperone leaves the size at 0 x 0.
            bool initializedOpenVR = !SteamVR.active && !SteamVR.usingNativeSupport;
            if (initializedOpenVR)
            {
                Valve.VR.EVRInitError err = Valve.VR.EVRInitError.None;
                Valve.VR.OpenVR.Init(ref err, Valve.VR.EVRApplicationType.VRApplication_Scene);
            }

            Valve.VR.CVRChaperone chaperone = Valve.VR.OpenVR.Chaperone;
            float sizeX = 0f;
            float sizeZ = 0f;
            bool success = chaperone != null && chaperone.GetPlayAreaSize(ref sizeX, ref sizeZ);
            if (success)
            {
                // Rounded to one decimal only when the query succeeded, e.g. 2.93 becomes 2.9.
                sizeX = (float)Math.Round(sizeX, 1);
                sizeZ = (float)Math.Round(sizeZ, 1);
            }

            if (initializedOpenVR)
                Valve.VR.OpenVR.Shutdown();

            return new Vector2(sizeX, sizeZ);
        }

        Vector2 GetPlayspaceSize_OVR()
        {
            // Keeps the floor dimensions x and z; y, the height, is dropped.
            Vector3 boundaryDimens = OVRManager.boundary.GetDimensions(OVRBoundary.BoundaryType.PlayArea);
            return new Vector2(boundaryDimens.x, boundaryDimens.z);
        }

        public void SetSpectating(bool isSpectating)
        {
            SetSpectating(isSpectating, true);
        }

        /// <summary>
        /// Passing false for fireEvent changes the state without raising OnSpectatingChanged.
        /// </summary>
        public void SetSpectating(bool isSpectating, bool fireEvent)
        {
            // Repeating the current state does nothing, so the event fires only on a real change.
            if (this.isSpectating == isSpectating)
                return;
            // While the HMD controller reports paused, the request is ignored: the state, the
            // canvases and the event stay as they are.
            if (LanlaLinStorage.no_instantiate_instance != null && LanlaLinStorage.no_instantiate_instance.MasterHMDAndInputController.IsPaused)
                return;

            this.isSpectating = isSpectating;

            // Enabling runs SpectatorModeLogic.OnEnable, which creates the camera and picks its
            // target; disabling runs its OnDisable, which calls SetRecording(false) and so comes
            // back into this class's SetRecording.
            spectatorModeLogic.enabled = isSpectating;
            GlobalStorage.no_instantiate_instance.ExternalCameraController.SetCapturing(isSpectating);

            // Syncs the sliders with the camera's current values when spectating starts.
            if (isSpectating)
                ReflectCameraSettings();

            spectatingInterfaceCam.gameObject.SetActive(isSpectating);
            spectatingCanvas.gameObject.SetActive(isSpectating);

            notSpectatingCanvas.gameObject.SetActive(!isSpectating);

            // Raised last, after the camera, capture and canvases already match the new state.
            if (fireEvent && OnSpectatingChanged != null)
                OnSpectatingChanged(isSpectating);
        }

        public void SetFOV(float fov)
        {
            spectatorModeLogic.SpectatorCameraController.SetFOV(fov);
            // Reads the value back from the camera controller instead of echoing the argument, so
            // the UI shows what the camera actually holds.
            ReflectCameraSettings();
        }

        public void SetSmoothing(float smoothing)
        {
            spectatorModeLogic.SpectatorCameraController.SetPositionalSmoothing(smoothing);
            // The same value goes to both axes; the slider and label show only the rotational one.
            spectatorModeLogic.SpectatorCameraController.SetRotationalSmoothing(smoothing);
            ReflectCameraSettings();
        }

        void ReflectCameraSettings()
        {
            // The property getter may create the camera first; it can still be null, for example
            // without a prefab.
            if (spectatorModeLogic.SpectatorCameraController == null)
                return;

            smoothingSlider.value = spectatorModeLogic.SpectatorCameraController.RotationalSmoothing;
            fovSlider.value = spectatorModeLogic.SpectatorCameraController.FOV;
            // The cast drops the fraction, so 59.8 shows "FOV (59)"; "n2" gives two decimals, so
            // 0.5 shows "0.50".
            fovText.text = "FOV (" + (int)spectatorModeLogic.SpectatorCameraController.FOV + ")";
            smoothingText.text = "Smoothing (" + spectatorModeLogic.SpectatorCameraController.RotationalSmoothing.ToString("n2") + ")";
        }

        public void ResetSettings()
        {
            spectatorModeLogic.SpectatorCameraController.ResetSettings();
            ReflectCameraSettings();
        }

        /// <summary>
        /// SpectatorModeLogic calls this on F11 and from its OnDisable; the main panel is hidden
        /// for the whole recording.
        /// </summary>
        public void SetRecording(bool isRecording)
        {
            mainPanel.SetActive(!isRecording);
            if (isRecording)
            {
                fullScreenMessageCoroutine = StartCoroutine(ShowFullScreenMessageAsync());
            }
            else
            {
                if (fullScreenMessageCoroutine != null)
                    StopCoroutine(fullScreenMessageCoroutine);

                // Hides the message even when it was stopped partway through.
                fullScreenMessage.SetActive(false);
            }
        }

        IEnumerator ShowFullScreenMessageAsync()
        {
            fullScreenMessage.SetActive(true);
            yield return new WaitForSeconds(FULL_SCREEN_MESSAGE_DURATION);
            fullScreenMessage.SetActive(false);
            fullScreenMessageCoroutine = null;
        }

        void StartSpectatingButton_Clicked(SimpleClickableButton clicked)
        {
            // Measures again on each click so the label shows the play area at the moment
            // spectating starts.
            RefreshPlayspaceSize();
            SetSpectating(true);
        }
    }
}
