/*
 * Runs a trailer-capture mode. It builds one UI button per segment prefab, and a click loads that
 * segment's scene and progression stage. After loading, it spawns the segment object and aims the
 * external camera at either the headset or a free third-person rig that Update flies with gamepad
 * input. The rig's pose is saved to PlayerPrefs under the segment name by a once-a-second
 * coroutine, and it is restored after loading and on a teleport with no source zone. Paired
 * string/float setters keep each slider and input field in step, clamp to the slider range, apply
 * the value to the live camera only for the active view, and persist it. PostLoadAsync has to run
 * before any view method, because it fills externCamController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using InControl;
using LanlaLin.Brain;
using LanlaLin.Teleportation;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

namespace LanlaLin
{
    // Manages trailer segment loading, and handles external in-VR camera movement
    public class TrailerManager : MonoBehaviour
    {
        // ==========            PUBLIC INSTANCE VARIABLES            ==========
        public static bool IsTrailerBuild
        {
            // Backed by a static field that Awake sets to true; nothing in this class sets it back
            // to false.
            get
            {
                return isTrailerBuild;
            }
        }

        // ==========            EDITOR EXPOSED VARIABLES            ==========
        private static bool isTrailerBuild;
        /// <summary>
        /// Listed in button order; the index JumpToSegment receives selects from this array, and
        /// each prefab's SegmentName labels its button and keys its saved view settings.
        /// </summary>
        [SerializeField]
        private TrailerSegment[] segmentPrefabs;
        [SerializeField]
        private GameObject uiRoot;
        [SerializeField]
        private Transform thirdPersonCamOrigin;
        /// <summary>
        /// Given the device index of the third controller-class device to connect; see
        /// DeviceConnected.
        /// </summary>
        [SerializeField]
        private SteamVR_TrackedObject thirdPersonCamTracker;
        /// <summary>
        /// The external camera follows this transform in third-person view; gamepad input rotates
        /// it, while movement input is applied to thirdPersonCamOrigin instead.
        /// </summary>
        [SerializeField]
        private Transform thirdPersonCamRotator;
        /// <summary>
        /// Reparented under the external camera in PostLoadAsync and made visible only in
        /// third-person view.
        /// </summary>
        [SerializeField]
        private Transform thirdPersonCamMeshPivot;
        [SerializeField]
        private Transform segmentButtonsRoot;
        [SerializeField]
        private Slider firstPersonPosSmoothSlider;
        [SerializeField]
        private Slider firstPersonRotSmoothSlider;
        [SerializeField]
        private Slider firstPersonFovSlider;
        [SerializeField]
        private Slider thirdPersonPosSmoothSlider;
        [SerializeField]
        private Slider thirdPersonRotSmoothSlider;
        [SerializeField]
        private Slider thirdPersonSpeedSlider;
        [SerializeField]
        private Slider thirdPersonFovSlider;
        [SerializeField]
        private InputField firstPersonPosSmoothField;
        [SerializeField]
        private InputField firstPersonRotSmoothField;
        [SerializeField]
        private InputField firstPersonFovField;
        [SerializeField]
        private InputField thirdPersonPosSmoothField;
        [SerializeField]
        private InputField thirdPersonRotSmoothField;
        [SerializeField]
        private InputField thirdPersonSpeedField;
        [SerializeField]
        private InputField thirdPersonFovField;
        [SerializeField]
        private GameObject thirdPersonCamPanel;
        [SerializeField]
        private GameObject firstPersonCamPanel;
        [SerializeField]
        private GameObject toolsPanel;
        [SerializeField]
        private GameObject segmentButtonPrefab;
        [SerializeField]
        private AudioMixer audioMixer;
        [SerializeField]
        private UniqueObjectData whiteboardData;
        [SerializeField]
        private UniqueObjectData headData;

        // ==========            PRIVATE INSTANCE VARIABLES            ==========
        private int activeSegmentIndex;
        /// <summary>
        /// Spawned in PostLoadAsync and destroyed on the next jump. Update handles view controls
        /// only while this is non-null.
        /// </summary>
        private TrailerSegment activeSegment;
        /// <summary>
        /// Distance per second at full stick or trigger input for the third-person rig; it is set
        /// only through SetThirdPersonSpeed.
        /// </summary>
        private float thirdPersonSpeed;
        private bool followTeleports;
        /// <summary>
        /// Re-entrancy guard. If these setters are wired to the sliders' and fields' change events,
        /// assigning slider.value or field.text inside a setter fires the event again, and this
        /// flag makes that nested call return at once.
        /// </summary>
        private bool isInCallback;
        private bool isInFirstPersonView;
        /// <summary>
        /// Set by Update whenever the rig moves; the save coroutine writes the view at most once
        /// per second while the flag is set.
        /// </summary>
        private bool thirdPersonViewDirty;
        private Coroutine saveThirdPersonViewCoroutine;
        private Transform firstZoneTransform;
        private HeadAnimationController headAnimController;
        private ExternalCameraController externCamController;
        /// <summary>
        /// Controller-class device indices currently connected, in the order they connected.
        /// </summary>
        private List<int> connectedDeviceIndices = new List<int>();

        private void Awake()
        {
            isTrailerBuild = true;
            // Keeps this object alive across the scene loads that JumpToSegment makes, so the
            // buttons, settings and coroutines survive each segment switch.
            DontDestroyOnLoad(this);
        }

        private void Start()
        {
            // Initialize the progression manager, but doesn't need saved state.
            // This way itens will be refunded and stage controller set to
            // the 0 index
            ProgressionManager.Instance.Init();

            //this is a fast hack to ensure that the saved state is loaded if it doesn't exist.
            if (GlobalStorage.Instance.GameStateData == null)
            {
                GameStateController.LoadState();
            }

            // Every panel starts hidden; PostLoadAsync shows the tools panel, and the view
            // switches choose which camera panel is visible.
            firstPersonCamPanel.SetActive(false);
            thirdPersonCamPanel.SetActive(false);
            toolsPanel.SetActive(false);

            for (int i = 0; i < segmentPrefabs.Length; i++)
            {
                // Need this since otherwise it captures i as a reference.
                // > C#, javascript, ruby, scala, php, groovy,
                // > basically any language where you write `function () {}` with closures,
                // > follow this as well. Any attempt to access or assign the variables captured
                // > will act on the same copy, which is the last value.
                // https://stackoverflow.com/questions/271440/captured-variable-in-a-loop-in-c-sharp
                int iCopy = i;

                Button segmentBtn = Instantiate<GameObject>(segmentButtonPrefab).GetComponent<Button>();
                // Parented without keeping world pose, with local rotation and scale reset, so the
                // button lays out inside the buttons root.
                segmentBtn.transform.SetParent(segmentButtonsRoot, false);
                segmentBtn.transform.localRotation = Quaternion.identity;
                segmentBtn.transform.localScale = Vector3.one;
                segmentBtn.onClick.AddListener(delegate
                {
                    JumpToSegment(iCopy);
                });
                segmentBtn.GetComponentInChildren<Text>().text = segmentPrefabs[i].SegmentName;
            }

            // DeviceConnected reads the event arguments as an int device index followed by a bool
            // connected flag.
            SteamVR_Utils.Event.Listen("device_connected", DeviceConnected);
        }

        /// <summary>
        /// Only controller-class devices are counted. Example: indices 3 and 4 are listed and 5
        /// connects, so the count reaches 3 and the tracker takes index 5. A fourth connection
        /// changes nothing, and a disconnect lowers the count so that a later connection can fill
        /// the tracker slot again.
        /// </summary>
        private void DeviceConnected(params object[] args)
        {
            int index = (int)args[0];
            bool connected = (bool)args[1];
            Valve.VR.CVRSystem vrSystem = SteamVR.instance.hmd;
            if (vrSystem.GetTrackedDeviceClass((uint)index) == Valve.VR.ETrackedDeviceClass.Controller)
            {
                if (connected)
                {
                    connectedDeviceIndices.Add(index);

                    // if the third viewpoint tracker is connected, set it up
                    if (connectedDeviceIndices.Count == 3)
                    {
                        thirdPersonCamTracker.SetDeviceIndex(index);
                    }
                }
                else
                {
                    connectedDeviceIndices.Remove(index);
                }
            }
        }

        public void JumpToSegment(int segmentIndex)
        {
            // The save coroutine is stopped before activeSegment is destroyed, because every save
            // is keyed by activeSegment.SegmentName.
            if (saveThirdPersonViewCoroutine != null)
            {
                StopCoroutine(saveThirdPersonViewCoroutine);
                saveThirdPersonViewCoroutine = null;
            }

            // don't leave behind leftover segments
            if (activeSegment != null)
            {
                Destroy(activeSegment.gameObject);
                activeSegment = null;
            }

            activeSegmentIndex = segmentIndex;

            // The index is not range-checked here; the buttons built in Start only pass 0 to
            // Length-1.
            TrailerSegment segmentToLoad = segmentPrefabs[segmentIndex];

            // Cleanup comes before LoadScene so that systems are shut down before the old scene
            // goes away.
            GameUtils.CleanupAllSystemInPreparationForSceneChange();
            SceneManager.LoadScene(segmentToLoad.SceneName);
            ProgressionManager.Instance.SetStage(segmentToLoad.progressionStageData);

            if (segmentToLoad.SceneName == "LivingRoom")
            {
                // we need to call this again since it's the only system that doesn't listen to OnSceneWasLoaded, and there is no callback for when that happens
                StartCoroutine(PostLoadAsync());
            }
            else
            {
                // Post-load work for other scenes waits for the multi-scene controller; the
                // handler unsubscribes itself, so it runs once per jump.
                GlobalStorage.Instance.MultiSceneController.OnAllScenesLoaded += MultiSceneController_OnAllScenesLoaded;
            }
        }

        public void SetFirstPersonPositionalSmoothing(string s)
        {
            // float.Parse throws on text that is not a number, so the float overload is not
            // reached for such input; the other string overloads behave the same.
            SetFirstPersonPositionalSmoothing(float.Parse(s));
        }

        /// <summary>
        /// Rounds to the nearest 0.05 and then clamps to the slider range, e.g. 0.137 becomes 2.74,
        /// rounds to 3 and ends as 0.15. The UI and PlayerPrefs are always updated, but the live
        /// camera only in first-person view, so third-person smoothing is left alone.
        /// </summary>
        public void SetFirstPersonPositionalSmoothing(float smoothFactor)
        {
            if (isInCallback)
            {
                return;
            }
            isInCallback = true;

            smoothFactor = Mathf.Clamp(Mathf.Round(smoothFactor * 20f) / 20f, firstPersonPosSmoothSlider.minValue, firstPersonPosSmoothSlider.maxValue);
            firstPersonPosSmoothSlider.value = smoothFactor;
            firstPersonPosSmoothField.text = smoothFactor.ToString("0.00", CultureInfo.InvariantCulture);

            if (isInFirstPersonView)
            {
                externCamController.SmoothFollow.positionalSmoothFactor = smoothFactor;
            }
            PlayerPrefs.SetFloat("TrailerFirstPersonPosSmooth", smoothFactor);

            isInCallback = false;
        }

        public void SetFirstPersonRotationalSmoothing(string s)
        {
            SetFirstPersonRotationalSmoothing(float.Parse(s));
        }

        /// <summary>
        /// Same rounding and flow as the positional setter, but for the rotational factor.
        /// </summary>
        public void SetFirstPersonRotationalSmoothing(float smoothFactor)
        {
            if (isInCallback)
            {
                return;
            }
            isInCallback = true;

            smoothFactor = Mathf.Clamp(Mathf.Round(smoothFactor * 20f) / 20f, firstPersonRotSmoothSlider.minValue, firstPersonRotSmoothSlider.maxValue);
            firstPersonRotSmoothSlider.value = smoothFactor;
            firstPersonRotSmoothField.text = smoothFactor.ToString("0.00", CultureInfo.InvariantCulture);

            if (isInFirstPersonView)
            {
                externCamController.SmoothFollow.rotationalSmoothFactor = smoothFactor;
            }
            PlayerPrefs.SetFloat("TrailerFirstPersonRotSmooth", smoothFactor);

            isInCallback = false;
        }

        public void SetFirstPersonFieldOfView(string s)
        {
            SetFirstPersonFieldOfView(float.Parse(s));
        }

        /// <summary>
        /// Rounded to whole degrees (59.6 becomes 60) and then clamped to the slider range.
        /// </summary>
        public void SetFirstPersonFieldOfView(float fov)
        {
            if (isInCallback)
            {
                return;
            }
            isInCallback = true;

            fov = Mathf.Clamp(Mathf.Round(fov), firstPersonFovSlider.minValue, firstPersonFovSlider.maxValue);
            firstPersonFovSlider.value = fov;
            firstPersonFovField.text = fov.ToString("0", CultureInfo.InvariantCulture); ;

            if (isInFirstPersonView)
            {
                externCamController.ExternalCamera.fieldOfView = fov;
            }
            PlayerPrefs.SetFloat("TrailerFirstPersonFov", fov);

            isInCallback = false;
        }

        public void SetThirdPersonPositionalSmoothing(string s)
        {
            SetThirdPersonPositionalSmoothing(float.Parse(s));
        }

        /// <summary>
        /// Mirror of the first-person setter: it reaches the live camera only when first-person
        /// view is not active.
        /// </summary>
        public void SetThirdPersonPositionalSmoothing(float smoothFactor)
        {
            if (isInCallback)
            {
                return;
            }
            isInCallback = true;

            smoothFactor = Mathf.Clamp(Mathf.Round(smoothFactor * 20f) / 20f, thirdPersonPosSmoothSlider.minValue, thirdPersonPosSmoothSlider.maxValue);
            thirdPersonPosSmoothSlider.value = smoothFactor;
            thirdPersonPosSmoothField.text = smoothFactor.ToString("0.00", CultureInfo.InvariantCulture);

            if (!isInFirstPersonView)
            {
                externCamController.SmoothFollow.positionalSmoothFactor = smoothFactor;
            }
            PlayerPrefs.SetFloat("TrailerThirdPersonPosSmooth", smoothFactor);

            isInCallback = false;
        }

        public void SetThirdPersonRotationalSmoothing(string s)
        {
            SetThirdPersonRotationalSmoothing(float.Parse(s));
        }

        public void SetThirdPersonRotationalSmoothing(float smoothFactor)
        {
            if (isInCallback)
            {
                return;
            }
            isInCallback = true;

            smoothFactor = Mathf.Clamp(Mathf.Round(smoothFactor * 20f) / 20f, thirdPersonRotSmoothSlider.minValue, thirdPersonRotSmoothSlider.maxValue);
            thirdPersonRotSmoothSlider.value = smoothFactor;
            thirdPersonRotSmoothField.text = smoothFactor.ToString("0.00", CultureInfo.InvariantCulture);

            if (!isInFirstPersonView)
            {
                externCamController.SmoothFollow.rotationalSmoothFactor = smoothFactor;
            }
            PlayerPrefs.SetFloat("TrailerThirdPersonRotSmooth", smoothFactor);

            isInCallback = false;
        }

        public void SetThirdPersonFieldOfView(string s)
        {
            SetThirdPersonFieldOfView(float.Parse(s));
        }

        /// <summary>
        /// Whole-degree rounding as in the first-person version; applied live only in third-person
        /// view.
        /// </summary>
        public void SetThirdPersonFieldOfView(float fov)
        {
            if (isInCallback)
            {
                return;
            }
            isInCallback = true;

            fov = Mathf.Clamp(Mathf.Round(fov), thirdPersonFovSlider.minValue, thirdPersonFovSlider.maxValue);
            thirdPersonFovSlider.value = fov;
            thirdPersonFovField.text = fov.ToString("0", CultureInfo.InvariantCulture); ;

            if (!isInFirstPersonView)
            {
                externCamController.ExternalCamera.fieldOfView = fov;
            }
            PlayerPrefs.SetFloat("TrailerThirdPersonFov", fov);

            isInCallback = false;
        }

        public void SetThirdPersonSpeed(string s)
        {
            SetThirdPersonSpeed(float.Parse(s));
        }

        /// <summary>
        /// Rounded to 0.1 steps, e.g. 0.46 becomes 4.6, rounds to 5 and ends as 0.5. Unlike the
        /// other setters it only changes a field that Update reads, so it takes effect whichever
        /// view is active.
        /// </summary>
        public void SetThirdPersonSpeed(float speed)
        {
            if (isInCallback)
            {
                return;
            }
            isInCallback = true;

            speed = Mathf.Clamp(Mathf.Round(speed * 10f) / 10f, thirdPersonSpeedSlider.minValue, thirdPersonSpeedSlider.maxValue);
            thirdPersonSpeedSlider.value = speed;
            thirdPersonSpeedField.text = speed.ToString("0.0", CultureInfo.InvariantCulture); ;

            thirdPersonSpeed = speed;
            PlayerPrefs.SetFloat("TrailerThirdPersonSpeed", speed);

            isInCallback = false;
        }

        /// <summary>
        /// Polls once a second, so continuous stick movement costs at most one PlayerPrefs write
        /// per second rather than one per frame. It runs until JumpToSegment stops it.
        /// </summary>
        private IEnumerator SaveThirdPersonViewRegularlyAsync()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                if (thirdPersonViewDirty)
                {
                    SaveThirdPersonView();
                    thirdPersonViewDirty = false;
                }
            }
        }

        /// <summary>
        /// Stores the origin's world position and the rotator's local Euler angles as
        /// space-separated strings, plus the playspace yaw, all keyed by the active segment name.
        /// The origin's rotation is not stored, because LoadThirdPersonView takes it from the
        /// current zone.
        /// </summary>
        private void SaveThirdPersonView()
        {
            Vector3 origin = thirdPersonCamOrigin.position;
            PlayerPrefs.SetString(
                "TrailerThirdPersonViewPos_" + activeSegment.SegmentName,
                origin.x + " " + origin.y + " " + origin.z);

            Vector3 rotator = thirdPersonCamRotator.localEulerAngles;
            PlayerPrefs.SetString(
                "TrailerThirdPersonViewRot_" + activeSegment.SegmentName,
                rotator.x + " " + rotator.y + " " + rotator.z);

            PlayerPrefs.SetFloat(
                "TrailerThirdPersonViewPivot_" + activeSegment.SegmentName,
                LanlaLinStorage.no_instantiate_instance.PlayspaceRotationalOffset.eulerAngles.y);
        }

        /// <summary>
        /// Reads back what SaveThirdPersonView wrote. Split() with no arguments splits on
        /// whitespace, so a missing key (an empty string) gives one element and falls through to
        /// the defaults: the zone position, or the world origin when there is no zone.
        /// </summary>
        private void LoadThirdPersonView()
        {
            // GetFloat returns 0 when no pivot was saved, which leaves the playspace unrotated.
            float pivot = PlayerPrefs.GetFloat("TrailerThirdPersonViewPivot_" + activeSegment.SegmentName);
            LanlaLinStorage.no_instantiate_instance.SetPlayspaceRotationalOffset(Quaternion.Euler(0, pivot, 0));

            TeleportZone zone = GlobalStorage.no_instantiate_instance.TeleportationController.CurrentZone;

            string[] posData = PlayerPrefs.GetString(
                "TrailerThirdPersonViewPos_" + activeSegment.SegmentName,
                string.Empty).Split();
            if (posData.Length == 3)
            {
                thirdPersonCamOrigin.position = new Vector3(float.Parse(posData[0]), float.Parse(posData[1]), float.Parse(posData[2]));
            }
            else if (zone != null)
            {
                thirdPersonCamOrigin.position = zone.transform.position;
            }
            else
            {
                thirdPersonCamOrigin.position = Vector3.zero;
            }

            string[] rotData = PlayerPrefs.GetString(
                "TrailerThirdPersonViewRot_" + activeSegment.SegmentName,
                string.Empty).Split();
            if (rotData.Length == 3)
            {
                thirdPersonCamRotator.localEulerAngles = new Vector3(float.Parse(rotData[0]), float.Parse(rotData[1]), float.Parse(rotData[2]));
            }
            else
            {
                thirdPersonCamRotator.localEulerAngles = Vector3.zero;
            }

            // The origin's rotation always comes from the current zone, even when a saved position
            // was used.
            if (zone != null)
            {
                thirdPersonCamOrigin.rotation = zone.transform.rotation;
            }
            else
            {
                thirdPersonCamOrigin.rotation = Quaternion.identity;
            }

            externCamController.SnapToTarget();
        }

        /// <summary>
        /// The setters run after isInFirstPersonView is set, so they push the stored values (or the
        /// defaults 0.15, 0.15 and 60) into the live camera; run earlier, they would only update
        /// the UI.
        /// </summary>
        public void SwitchToFirstPersonView()
        {
            // swap the target to HMD camera
            externCamController.SetTarget(LanlaLinStorage.no_instantiate_instance.MasterHMDAndInputController.CameraTransform, true);

            // Hides the third-person camera mesh.
            thirdPersonCamMeshPivot.gameObject.SetActive(false);

            isInFirstPersonView = true;

            SetFirstPersonPositionalSmoothing(PlayerPrefs.GetFloat("TrailerFirstPersonPosSmooth", 0.15f));
            SetFirstPersonRotationalSmoothing(PlayerPrefs.GetFloat("TrailerFirstPersonRotSmooth", 0.15f));
            SetFirstPersonFieldOfView(PlayerPrefs.GetFloat("TrailerFirstPersonFov", 60f));
            firstPersonCamPanel.SetActive(true);
            thirdPersonCamPanel.SetActive(false);
        }

        public void SwitchToThirdPersonView()
        {
            // Mirror of SwitchToFirstPersonView; the speed default is 0.5, and the rig mesh is
            // shown again.
            externCamController.SetTarget(thirdPersonCamRotator, true);

            thirdPersonCamMeshPivot.gameObject.SetActive(true);

            isInFirstPersonView = false;

            SetThirdPersonPositionalSmoothing(PlayerPrefs.GetFloat("TrailerThirdPersonPosSmooth", 0.15f));
            SetThirdPersonRotationalSmoothing(PlayerPrefs.GetFloat("TrailerThirdPersonRotSmooth", 0.15f));
            SetThirdPersonFieldOfView(PlayerPrefs.GetFloat("TrailerThirdPersonFov", 60f));
            SetThirdPersonSpeed(PlayerPrefs.GetFloat("TrailerThirdPersonSpeed", 0.5f));
            thirdPersonCamPanel.SetActive(true);
            firstPersonCamPanel.SetActive(false);
        }

        /// <summary>
        /// Needs a current zone. The origin is parented to the zone while the playspace offset
        /// changes, so any change that call makes to the zone's transform carries the origin with
        /// it. The origin then returns under this object, keeping its new world pose. The view is
        /// saved at once rather than through the dirty flag.
        /// </summary>
        public void PivotThirdPersonView(float angle)
        {
            thirdPersonCamOrigin.SetParent(GlobalStorage.Instance.TeleportationController.CurrentZone.transform, true);
            LanlaLinStorage.no_instantiate_instance.SetPlayspaceRotationalOffset(LanlaLinStorage.no_instantiate_instance.PlayspaceRotationalOffset * Quaternion.AngleAxis(angle, Vector3.up));
            thirdPersonCamOrigin.SetParent(transform, true);

            SaveThirdPersonView();
        }

        public void ResetThirdPersonView()
        {
            LanlaLinStorage.no_instantiate_instance.SetPlayspaceRotationalOffset(Quaternion.identity);

            TeleportZone zone = GlobalStorage.Instance.TeleportationController.CurrentZone;
            // With no zone, only the offset and the rotator are reset, and the origin stays where
            // it is.
            if (zone != null)
            {
                thirdPersonCamOrigin.position = zone.transform.position;
                thirdPersonCamOrigin.rotation = zone.transform.rotation;
            }
            thirdPersonCamRotator.localRotation = Quaternion.identity;

            externCamController.SnapToTarget();

            SaveThirdPersonView();
        }

        public void SetFollowTeleports(bool follow)
        {
            followTeleports = follow;
        }

        public void SetMuteVO(bool mute)
        {
            // -80 dB is the mixer's lowest volume and silences the group; 0 dB is unity gain. This
            // needs "VolumeOfVO" to be an exposed mixer parameter.
            audioMixer.SetFloat("VolumeOfVO", mute ? -80 : 0);
        }

        public void SetHideWhiteboard(bool hide)
        {
            UniqueObjectManager.Instance.GetObjectByUniqueObjectData(whiteboardData).gameObject.SetActive(!hide);
        }

        public void SetPlayerInvincible(bool invincible)
        {
            DeathController.Instance.PlayerInvincible = invincible;
        }

        /// <summary>
        /// Needs headAnimController, which PostLoadAsync sets. The face is saved per segment and
        /// reapplied at the end of each load.
        /// </summary>
        public void SetPlayerFace(int faceIndex)
        {
            headAnimController.SetExpression((PlayerFacialExpression)faceIndex);
            PlayerPrefs.SetInt("TrailerPlayerFace_" + activeSegment.SegmentName, faceIndex);
        }

        /// <summary>
        /// Turns off bloom on both the headset camera and the external camera when either has the
        /// component.
        /// </summary>
        private void DisableEffects()
        {
            BloomOptimized bloomEffect;

            // GetComponent returns null if it can't find anything, so why an explicit null check?
            // Because Unity overrides the == null operator to also check whether the object has
            // been destroyed.
            bloomEffect = LanlaLinStorage.Instance.MasterHMDAndInputController.HMDCamera.GetComponent<BloomOptimized>();
            if (bloomEffect != null)
            {
                bloomEffect.enabled = false;
            }

            bloomEffect = GlobalStorage.Instance.ExternalCamera.GetComponent<BloomOptimized>();
            if (bloomEffect != null)
            {
                bloomEffect.enabled = false;
            }
        }

        private void Update()
        {
            // The backquote key toggles the UI at any time; the V key and gamepad control work
            // only once a segment has been spawned.
            if (Input.GetKeyDown(KeyCode.BackQuote))
            {
                uiRoot.SetActive(!uiRoot.activeSelf);
            }

            if (activeSegment != null)
            {
                if (Input.GetKeyDown(KeyCode.V))
                {
                    if (isInFirstPersonView)
                    {
                        SwitchToThirdPersonView();
                    }
                    else
                    {
                        SwitchToFirstPersonView();
                    }
                }

                if (!isInFirstPersonView)
                {
                    // controller movement
                    Vector3 pivotRotation = new Vector3(-InputManager.ActiveDevice.RightStickY, -InputManager.ActiveDevice.DPadX, InputManager.ActiveDevice.LeftBumper.Value - InputManager.ActiveDevice.RightBumper.Value);

                    if (pivotRotation != Vector3.zero)
                    {
                        thirdPersonCamRotator.Rotate(pivotRotation.x * Time.deltaTime * 30f, -pivotRotation.y * Time.deltaTime * 30f, pivotRotation.z * Time.deltaTime * 10f);
                        thirdPersonViewDirty = true;
                    }

                    // Left stick X moves along the rotator's right, D-pad Y along world up, and
                    // the trigger difference along the rotator's forward. Full right trigger at
                    // speed 0.5 for 0.02 s moves 0.01 units forward.
                    Vector3 positionDelta = new Vector3(InputManager.ActiveDevice.LeftStickX.Value, InputManager.ActiveDevice.DPadY.Value, InputManager.ActiveDevice.RightTrigger.Value - InputManager.ActiveDevice.LeftTrigger.Value);

                    if (positionDelta != Vector3.zero)
                    {
                        Vector3 worldspaceOffset =
                            thirdPersonCamRotator.right * positionDelta.x +
                            Vector3.up * positionDelta.y +
                            thirdPersonCamRotator.forward * positionDelta.z;
                        worldspaceOffset *= Time.deltaTime * thirdPersonSpeed;
                        thirdPersonCamOrigin.position += worldspaceOffset;
                        thirdPersonViewDirty = true;
                    }
                }
            }
        }

        private void MultiSceneController_OnAllScenesLoaded(LanlaLin.SceneManagement.MultiSceneController controller)
        {
            GlobalStorage.Instance.MultiSceneController.OnAllScenesLoaded -= MultiSceneController_OnAllScenesLoaded;

            StartCoroutine(PostLoadAsync());
        }

        /// <summary>
        /// The code before the wait runs at once. It sets externCamController before
        /// SwitchToThirdPersonView needs it, and the mesh pivot is reparented with zero local
        /// offset so it sits on the external camera.
        /// </summary>
        private IEnumerator PostLoadAsync()
        {
            DisableEffects();

            externCamController = GlobalStorage.Instance.ExternalCameraController;
            externCamController.SetCapturing(true);

            thirdPersonCamMeshPivot.SetParent(externCamController.transform, false);
            thirdPersonCamMeshPivot.localPosition = Vector3.zero;
            thirdPersonCamMeshPivot.localRotation = Quaternion.identity;

            toolsPanel.SetActive(true);

            SwitchToThirdPersonView();

            // spawn the segment config prefab corresponding to our segment index
            activeSegment = Instantiate<TrailerSegment>(segmentPrefabs[activeSegmentIndex]);
            // Copies the prefab's name so that SegmentName, which reads the object name, doesn't
            // pick up Unity's "(Clone)" suffix, and the saved keys match across loads.
            activeSegment.name = segmentPrefabs[activeSegmentIndex].name;
            activeSegment.transform.SetParent(transform, false);

            BrainManager.Instance.VariableListStatus.SetVariable("IsTrailerBuild", true);

            yield return new WaitForSeconds(0.5f); // gives the Teleportation system time to settle.

            // From here on, teleports move the camera through TeleportationController_OnTeleport.
            GlobalStorage.Instance.TeleportationController.OnTeleport += TeleportationController_OnTeleport;

            LoadThirdPersonView();
            // Started after the view is restored, and the handle is kept so that JumpToSegment can
            // stop it on the next jump.
            saveThirdPersonViewCoroutine = StartCoroutine(SaveThirdPersonViewRegularlyAsync());

            headAnimController = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<HeadAnimationController>(headData);
            // The saved face for this segment is reapplied; it defaults to expression 0.
            headAnimController.SetExpression((PlayerFacialExpression)PlayerPrefs.GetInt("TrailerPlayerFace_" + activeSegment.SegmentName, 0));
        }

        /// <summary>
        /// With no source zone, the saved view is reloaded. With one, first-person view just snaps.
        /// Third-person view with following on carries the origin's pose relative to the old zone
        /// over to the new zone; with following off, the origin keeps its world pose.
        /// </summary>
        private void TeleportationController_OnTeleport(TeleportZone to, TeleportZone from)
        {
            if (from != null)
            {
                if (isInFirstPersonView)
                {
                    // just snap if we're in first person, because the
                    // user is obviously wearing the HMD
                    externCamController.SnapToTarget();
                }
                else if (followTeleports)
                {
                    Vector3 localPos = Vector3.zero;
                    Quaternion localRot = Quaternion.identity;
                    Vector3 localScale = Vector3.one;

                    // preserve local transform, since we have to parent to
                    // the new zone's transform to preserve local transform
                    thirdPersonCamOrigin.SetParent(from.transform, true);
                    localPos = thirdPersonCamOrigin.localPosition;
                    localRot = thirdPersonCamOrigin.localRotation;
                    localScale = thirdPersonCamOrigin.localScale;
                    thirdPersonCamOrigin.SetParent(to.transform, false);
                    thirdPersonCamOrigin.localPosition = localPos;
                    thirdPersonCamOrigin.localRotation = localRot;
                    thirdPersonCamOrigin.localScale = localScale;
                    thirdPersonCamOrigin.SetParent(transform, true);
                }
            }
            else
            {
                LoadThirdPersonView();
            }
        }
    }
}
