/*
 * Drives the spectator camera while spectating is on; SpectatorInterfaceController enables and
 * disables this component. It creates the camera from a prefab on first need and points it either
 * at the player's head (anchorIndex -1) or at a child transform of the anchor provider registered
 * for the player's current scene. Providers are stored one per scene, and each remembers the last
 * anchor index used, so a teleport back into a scene restores that anchor. Update toggles
 * recording on F11 and turns a quick double press of a controller button into CycleTarget, which
 * steps through the anchors and then back to the head.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace LanlaLin
{
    public class SpectatorModeLogic : MonoBehaviour
    {
        const float FULL_SCREEN_MESSAGE_DURATION = 2.3f;
        /// <summary>
        /// Maximum gap in seconds between two presses for them to count as a double press.
        /// </summary>
        const float CYCLE_TARGET_COOLDOWN = 0.5f;

        [SerializeField] SpectatorInterfaceController interfaceController;
        [SerializeField] GameObject spectatorCamPrefab;

        float recordStartTime = 0f;
        bool isRecording = false;
        MasterHMDAndInputController masterHMDAndInputController = null;
        SpectatorCameraController spectatorCamController = null;
        TrackedController.ControllerButton cycleTargetButton = TrackedController.ControllerButton.InteractCustom;
        /// <summary>
        /// Flag mask covering both thumbstick clicks, so either thumbstick can cycle.
        /// </summary>
        OVRInput.Button cycleTargetButtonOculus = OVRInput.Button.PrimaryThumbstick | OVRInput.Button.SecondaryThumbstick;
        InteractionHandController lastCycleTargetHand = null;
        /// <summary>
        /// Negative infinity makes sure the very first press is never taken as the second half of a
        /// double press.
        /// </summary>
        float lastCycleTargetTime = float.NegativeInfinity;

        /// <summary>
        /// Scene of the player's current zone; the teleport handler compares against it to spot a
        /// scene change.
        /// </summary>
        Scene playerScene;
        SpectatorCameraAnchorProvider anchorProvider;
        /// <summary>
        /// One provider per scene; registering a second provider in the same scene replaces the
        /// first.
        /// </summary>
        Dictionary<Scene, SpectatorCameraAnchorProvider> anchorProviders = new Dictionary<Scene, SpectatorCameraAnchorProvider>();

        /// <summary>
        /// -1 means follow the head; any other value is a child index of anchorProvider.
        /// </summary>
        int anchorIndex = -1;

        /// <summary>
        /// Reading this property may create the camera, so callers such as the interface get a live
        /// controller whenever a prefab is assigned.
        /// </summary>
        public SpectatorCameraController SpectatorCameraController {
            get {
                EnsureSpectatorCameraExists();
                return spectatorCamController;
            }
        }

        void OnEnable()
        {
            // enabled is already true inside OnEnable, so a first-time creation here also runs
            // FindAndSetTarget with the old scene and provider; the call at the end repeats it
            // with current values.
            EnsureSpectatorCameraExists();

            if (GlobalStorage.no_instantiate_instance.TeleportationController != null)
            {
                if (GlobalStorage.no_instantiate_instance.TeleportationController.CurrentZone != null)
                {
                    playerScene = GlobalStorage.no_instantiate_instance.TeleportationController.CurrentZone.gameObject.scene;
                    // TryGetValue sets anchorProvider to null when this scene has no provider.
                    anchorProviders.TryGetValue(playerScene, out anchorProvider);
                }
                else
                {
                    // With no zone, the active scene is used and anchorProvider keeps its earlier
                    // value.
                    playerScene = SceneManager.GetActiveScene();
                }

                // Paired with the removal in OnDisable, so each enable adds exactly one handler.
                GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport += TeleportationController_OnTeleport;
            }
            else
            {
                playerScene = SceneManager.GetActiveScene();
            }

            EnsureSpectatorCameraExists();
            FindAndSetTarget();
        }

        /// <summary>
        /// Creates the camera at most once. It is parented under TeleportationController.CurrentZone
        /// when that exists. The field is assigned before FindAndSetTarget, so its own
        /// EnsureSpectatorCameraExists call doesn't instantiate again.
        /// </summary>
        public void EnsureSpectatorCameraExists()
        {
            if (spectatorCamController == null && spectatorCamPrefab != null)
            {
                GameObject spectatorCam = Instantiate(spectatorCamPrefab);
                spectatorCamController = spectatorCam.GetComponent<SpectatorCameraController>();
                var teleportationController = GlobalStorage.no_instantiate_instance.TeleportationController;
                if (teleportationController != null && teleportationController.CurrentZone != null)
                    spectatorCam.transform.SetParent(teleportationController.CurrentZone.GetTransientSceneRoot());
                // A camera created while this component is disabled, for example through the
                // property getter, stays hidden until spectating starts.
                if (enabled)
                {
                    FindAndSetTarget();
                }
                else
                {
                    spectatorCam.SetActive(false);
                }
            }
        }

        void OnDisable()
        {
            // Hides rather than destroys, so the same camera and its settings are reused on the
            // next enable.
            if (spectatorCamController != null)
                spectatorCamController.gameObject.SetActive(false);

            // Guarded, so disabling works even when GlobalStorage or its teleport controller is
            // gone.
            if (GlobalStorage.no_instantiate_instance != null && GlobalStorage.no_instantiate_instance.TeleportationController != null)
                GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= TeleportationController_OnTeleport;

            // Leaving spectating also ends recording and restores the interface panel.
            SetRecording(false);
        }

        public void RegisterAnchorProvider(SpectatorCameraAnchorProvider anchorProvider)
        {
            anchorProviders[anchorProvider.gameObject.scene] = anchorProvider;
        }

        public void UnregisterAnchorProvider(SpectatorCameraAnchorProvider anchorProvider)
        {
            // Removes whatever entry is stored for that provider's scene.
            anchorProviders.Remove(anchorProvider.gameObject.scene);
        }

        /// <summary>
        /// With anchorIndex -1 the camera follows the head. Otherwise the provider is looked up
        /// from the current zone if it is missing, and the camera jumps to that child. An index
        /// past the last child, or no provider at all, resets to -1 and follows the head again.
        /// Example with three anchors: CycleTarget moves -1 to 0, 1, 2, then 3, which falls back to
        /// the head.
        /// </summary>
        public void FindAndSetTarget()
        {
            EnsureSpectatorCameraExists();

            if (anchorIndex == -1)
            {
                spectatorCamController.FollowHead();
            }
            else
            {
                if (anchorProvider == null)
                {
                    var teleportationController = GlobalStorage.no_instantiate_instance.TeleportationController;
                    Teleportation.TeleportZone currZone = teleportationController != null ? teleportationController.CurrentZone : null;
                    if (currZone != null)
                    {
                        anchorProviders.TryGetValue(currZone.gameObject.scene, out anchorProvider);
                    }
                }

                if (anchorProvider != null)
                {
                    if (anchorIndex < anchorProvider.transform.childCount)
                    {
                        // Saved on the provider so the teleport handler can restore this anchor
                        // when the player comes back to the scene.
                        anchorProvider.lastUsedAnchorIndex = anchorIndex;
                        spectatorCamController.JumpTo(anchorProvider.transform.GetChild(anchorIndex));
                    }
                    else
                    {
                        anchorIndex = -1;
                    }
                }
                else
                {
                    anchorIndex = -1;
                }

                if (anchorIndex == -1)
                {
                    spectatorCamController.FollowHead();
                }
            }
        }

        public void CycleTarget()
        {
            // No bounds check here; FindAndSetTarget wraps an index that is too high back to -1.
            anchorIndex++;
            FindAndSetTarget();
        }

        public void SetRecording(bool isRecording)
        {
            // This flag drives the F11 toggle; the interface hides its panel and shows the
            // message.
            this.isRecording = isRecording;
            interfaceController.SetRecording(isRecording);
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.F11))
            {
                SetRecording(!isRecording);
            }

            if (masterHMDAndInputController == null)
            {
                // Fetched lazily; controller input is not checked until a frame after it is found.
                masterHMDAndInputController = LanlaLinStorage.Instance.MasterHMDAndInputController;
            }
            else
            {
                var hardwareType = VRPlatform.GetCurrVRPlatformHardwareType();

                // A press on a hand stores that hand and the time. A second press on the same hand
                // within 0.5 s cycles and clears the hand, so a third press starts over. A slower
                // second press only resets the time. A press on the other hand replaces the stored
                // hand.
                if (hardwareType == VRPlatformHardwareType.SteamVRCompatible && masterHMDAndInputController.GetButtonDownEitherHand(cycleTargetButton))
                {
                    for (int i = 0; i < masterHMDAndInputController.Hands.Count; i++)
                    {
                        if (masterHMDAndInputController.Hands[i].TrackedController.GetButtonDown(cycleTargetButton))
                        {
                            if (lastCycleTargetHand == masterHMDAndInputController.Hands[i].InteractionHandController)
                            {
                                if (Time.time - lastCycleTargetTime < CYCLE_TARGET_COOLDOWN)
                                {
                                    CycleTarget();
                                    lastCycleTargetHand = null;
                                }
                                else
                                {
                                    lastCycleTargetTime = Time.time;
                                }
                            }
                            else
                            {
                                lastCycleTargetHand = masterHMDAndInputController.Hands[i].InteractionHandController;
                                lastCycleTargetTime = Time.time;
                                break;
                            }
                        }
                    }
                }
                else if (hardwareType == VRPlatformHardwareType.OculusRift)
                {
                    if (VRPlatform.GetCurrVRPlatformType() == VRPlatformTypes.Oculus)
                    {
                        // Acts on release of either thumbstick: a release within 0.5 s of the
                        // recorded time cycles, otherwise the time is recorded.
                        if (OVRInput.GetUp(cycleTargetButtonOculus, OVRInput.Controller.Active))
                        {
                            if (Time.time - lastCycleTargetTime < CYCLE_TARGET_COOLDOWN)
                            {
                                CycleTarget();
                            }
                            else
                            {
                                lastCycleTargetTime = Time.time;
                            }
                        }
                    }
                    else if (VRPlatform.GetCurrVRPlatformType() == VRPlatformTypes.SteamVR && HandsAreNotNull())
                    {
                        // Oculus hardware running under SteamVR: the same timing rule, applied to
                        // a release of InteractCustom on either of the first two hands.
                        if (masterHMDAndInputController.Hands[0].TrackedController.GetButtonUp(TrackedController.ControllerButton.InteractCustom) || 
                            masterHMDAndInputController.Hands[1].TrackedController.GetButtonUp(TrackedController.ControllerButton.InteractCustom))
                        {
                            if (Time.time - lastCycleTargetTime < CYCLE_TARGET_COOLDOWN)
                            {
                                CycleTarget();
                            }
                            else
                            {
                                lastCycleTargetTime = Time.time;
                            }
                        }
                    }
                }
            }
        }

        bool HandsAreNotNull()
        {
            // True only when the controller, the hands at indexes 0 and 1, and both of their
            // tracked controllers exist, which the SteamVR branch above indexes directly.
            if (masterHMDAndInputController != null && masterHMDAndInputController.Hands[1] != null && masterHMDAndInputController.Hands[0] != null &&
                masterHMDAndInputController.Hands[0].TrackedController != null && masterHMDAndInputController.Hands[1].TrackedController != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        void TeleportationController_OnTeleport(Teleportation.TeleportZone to, Teleportation.TeleportZone from)
        {
            EnsureSpectatorCameraExists();

            Scene newScene = to.gameObject.scene;

            // Same-scene teleports skip this block and only reach the snap check below.
            if (playerScene != newScene)
            {
                playerScene = newScene;
                // Picks up the new scene's provider, or null. When an anchor was in use, the
                // provider's remembered index replaces it; with no provider, FindAndSetTarget
                // resets to -1.
                anchorProviders.TryGetValue(playerScene, out anchorProvider);
                if (anchorIndex != -1 && anchorProvider != null)
                {
                    anchorIndex = anchorProvider.lastUsedAnchorIndex;
                }

                // A grabbed camera is not retargeted, so it stays where it is being held.
                if (!spectatorCamController.IsGrabbed)
                {
                    FindAndSetTarget();
                }
            }

            // Snapping happens when the camera follows the head or is grabbed; a camera at an
            // anchor was already moved by JumpTo.
            if (anchorIndex == -1 || spectatorCamController.IsGrabbed || newScene != playerScene)
                spectatorCamController.SnapExternalCamera();
        }
    }
}
