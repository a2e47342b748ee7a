using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    /// <summary>
    /// Singleton that owns one disabled camera per render slice for the HMD and, if one exists, for
    /// the external camera. Each camera is configured from the RenderSliceView assigned to its
    /// slice.
    /// </summary>
    public class RenderSliceManager : MonoBehaviour 
    {
        private Camera hmdCam;
        private Camera externalCam;

        private RenderSliceView hmdView;

        /// <summary>
        /// Will run in determined order from RenderSlice 0 to last slice.
        /// </summary>
        private Dictionary<RenderSlice, Camera> hmdSliceCams = new Dictionary<RenderSlice, Camera>();
        private Dictionary<RenderSlice, Camera> externalSliceCams = new Dictionary<RenderSlice, Camera>();

		private Dictionary<RenderSlice, RenderSliceView> sliceViews = new Dictionary<RenderSlice, RenderSliceView>();

        /// <summary>
        /// The first instance registers itself and survives scene loads. Any later instance
        /// destroys its own GameObject.
        /// </summary>
        private void Awake()
        {
            if (GlobalStorage.Instance.RenderSliceManager == null)
            {
                GlobalStorage.Instance.SetRenderSliceManager(this);
                // DontDestroyOnLoad only applies to root objects, so the manager is unparented
                // first.
                transform.SetParent(null, false);
                DontDestroyOnLoad(this);
            }
            else
            {
                Destroy(gameObject);
                // Returning here keeps a duplicate from adding its own RenderSliceView.
                return;
            }

            hmdView = gameObject.AddComponent<RenderSliceView>();
        }

        private void OnEnable()
        {
            Setup();
        }

        /// <summary>
        /// CreateSliceCamera reads hmdCam.transform for HMD slices, so hmdCam must be set before
        /// the first call below.
        /// </summary>
        private void Setup()
        {
            // Setup cameras
            if (LanlaLinStorage.no_instantiate_instance != null)
            {
                hmdCam = LanlaLinStorage.no_instantiate_instance.MasterHMDAndInputController.HMDCamera;
                externalCam = GlobalStorage.no_instantiate_instance.ExternalCamera;
            }

            // Creation order does not decide draw order. Each camera's depth comes from its
            // RenderSlice value.
            CreateSliceCamera(RenderSlice.RemoteBackground, addPoseUpdater: false);
            CreateSliceCamera(RenderSlice.RemoteEye, addPoseUpdater: true);
            CreateSliceCamera(RenderSlice.PortalClear, addPoseUpdater: false);
            CreateSliceCamera(RenderSlice.Background, addPoseUpdater: false);

            // External slice cameras exist only when an external camera was found. Every later
            // externalSliceCams lookup is guarded by the same check.
            if (externalCam != null)
            {
                CreateSliceCamera(RenderSlice.RemoteBackground, isExternal: true, addPoseUpdater: false);
                CreateSliceCamera(RenderSlice.RemoteEye, isExternal: true, addPoseUpdater: true);
                CreateSliceCamera(RenderSlice.PortalClear, isExternal: true, addPoseUpdater: false);
                CreateSliceCamera(RenderSlice.Background, isExternal: true, addPoseUpdater: false);
            }

            // Storing null views puts every slice key into sliceViews, which CleanUp and the
            // reconfigure loops iterate or index. It also deactivates each slice camera until a
            // real view is assigned.
            SetSliceView(RenderSlice.RemoteBackground, null);
            SetSliceView(RenderSlice.RemoteEye, null);
            SetSliceView(RenderSlice.PortalClear, null);
            SetSliceView(RenderSlice.Background, null);
        }

        private void OnDisable()
        {
            // Only the registered manager tears down the slice cameras.
            if (GlobalStorage.no_instantiate_instance == null ||
                this != GlobalStorage.no_instantiate_instance.RenderSliceManager)
                return;
            
            CleanUp();
        }

        /// <summary>
        /// Dictionary entries are not removed, only their GameObjects destroyed. A destroyed camera
        /// then compares equal to null, and Setup overwrites the entries.
        /// </summary>
        private void CleanUp()
        {
            // Want to destroy all this stuff when objects associated with scene are destroyed
            foreach (RenderSlice slice in sliceViews.Keys)
            {
                if (hmdSliceCams[slice] != null)
                {
                    Destroy(hmdSliceCams[slice].gameObject);
                }

                if (externalCam != null)
                {
                    if (externalSliceCams[slice] != null)
                    {
                        Destroy(externalSliceCams[slice].gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// This destroys everything associated with the Manager, and Re-Creates it.  Clearing everything that was
        /// associated since the RenderSliceManager should just contain essentially temporary references that should
        /// be discarded anyway (references to screens, etc)
        /// </summary>
        public void Reset()
        {
            // CleanUp must come first because Setup overwrites the dictionary entries, losing the
            // only references to the old camera objects.
            CleanUp();
            Setup();
        }
        
        private Camera CreateSliceCamera(RenderSlice slice, bool isExternal = false, bool addPoseUpdater = true)
        {
            GameObject newSliceCamGO = new GameObject("SliceCamera_" + slice + (isExternal ? " (External)" : " "));
            // Parenting to the manager keeps slice cameras alive across scene loads together with
            // it.
            newSliceCamGO.transform.SetParent(this.transform);
            newSliceCamGO.transform.localPosition = Vector3.zero;
            newSliceCamGO.transform.localRotation = Quaternion.identity;
            newSliceCamGO.transform.localScale = Vector3.one;

            Camera newSliceCam = newSliceCamGO.AddComponent<Camera>();
            // Cameras stay disabled until SetSliceEnabled turns them on.
            newSliceCam.enabled = false;
            newSliceCam.clearFlags = GetDefaultSliceClearFlags(slice);
            
            if (isExternal)
            {
                // The external view renders mono; HMD slices render both eyes.
                newSliceCam.stereoTargetEye = StereoTargetEyeMask.None;
            }
            else
            {
                newSliceCam.stereoTargetEye = StereoTargetEyeMask.Both;
            }

            // Unity draws lower depth first, so slices render in enum order. For example, a slice
            // with value 2 gets depth 2.
            newSliceCam.depth = (int) slice;
            
            // Ensure bg color of camera is black to prevent rendering before/in
            // between slices from ever other color than black.
            newSliceCam.backgroundColor = Color.black;

            // Increase the depth to ensure cameras stay in the proper order if attached
            // to external camera.
            if (isExternal)
            {
                // Adding 8 puts every external slice after all HMD slices, as long as slice values
                // stay below 8. A slice with value 3 gets depth 3 on the HMD and 11 externally.
                newSliceCam.depth += 8;
            }

            MimicTransform mimicTransform = newSliceCamGO.AddComponent<MimicTransform>();
            mimicTransform.source = isExternal ? externalCam.transform : hmdCam.transform;
            mimicTransform.enabled = false;
            
            DynamicClippingPlane dynamicClipping = newSliceCamGO.AddComponent<DynamicClippingPlane>();
            dynamicClipping.enabled = false;

            CameraFlipper flipper = newSliceCamGO.AddComponent<CameraFlipper>();
            flipper.enabled = false;

            if (addPoseUpdater)
            {
                // Only slices created with addPoseUpdater get the SteamVR pose enforcer; in Setup
                // that is RemoteEye.
                newSliceCamGO.AddComponent<SteamVRPoseUpdateEnforcer>();
            }

            if (isExternal)
            {
               // Creating the same slice twice overwrites the entry without destroying the earlier
               // camera.
               externalSliceCams[slice] = newSliceCam;
            }
            else
            {
               hmdSliceCams[slice] = newSliceCam;
            }

            newSliceCamGO.AddComponent<CameraEventsListener>();

            return newSliceCam;
        }

        /// <summary>
        /// The first slice clears to solid black, RemoteEye and PortalClear clear depth only, and
        /// Background draws over what came before. Any other slice value gets Nothing.
        /// </summary>
        private CameraClearFlags GetDefaultSliceClearFlags(RenderSlice slice)
        {
            if (slice == RenderSlice.RemoteBackground)
            {
                return CameraClearFlags.SolidColor;
            }
            else if (slice == RenderSlice.RemoteEye)
            {
                return CameraClearFlags.Depth;
            }
            else if (slice == RenderSlice.PortalClear)
            {
                return CameraClearFlags.Depth;
            }
            else if (slice == RenderSlice.Background)
            {
                return CameraClearFlags.Nothing;
            }
            return CameraClearFlags.Nothing;
        }

        /// <summary>
        /// Copies the field of view of the external camera to all of its slices.
        /// </summary>
        public void CopyExternalCameraFieldOfView()
        {
            // Without an external camera this does nothing.
            if (externalCam == null)
                return;
            
            float fov = externalCam.fieldOfView;
            SetExternalSliceCameraFieldOfView(RenderSlice.RemoteBackground, fov);
            SetExternalSliceCameraFieldOfView(RenderSlice.RemoteEye, fov);
            SetExternalSliceCameraFieldOfView(RenderSlice.PortalClear, fov);
            SetExternalSliceCameraFieldOfView(RenderSlice.Background, fov);
        }

        private void SetExternalSliceCameraFieldOfView(RenderSlice slice, float fov)
        {
            Camera sliceCam = externalSliceCams[slice];
            if (sliceCam != null)
            {
                externalSliceCams[slice].fieldOfView = fov;
                // Resetting the projection makes the new field of view take effect.
                externalSliceCams[slice].ResetProjectionMatrix();
            }   
        }
        
        /// <summary>
        /// Sets a slice camera to enabled (rendering) or disabled (not rendering) depending on the 'state' bool.
        /// Applies to external camera as well, if the external camera has been enabled.
        /// </summary>
        public void SetSliceEnabled(RenderSlice slice, bool state)
        {
            // This throws if the slice was never created.
            hmdSliceCams[slice].enabled = state;

            if (externalCam != null)
            {
                externalSliceCams[slice].enabled = state;
                // The external MimicTransform follows the slice's enabled state so a hidden camera
                // is not moved.
                MimicTransform extMT = externalSliceCams[slice].GetComponent<MimicTransform>();
                if (extMT != null)
                    extMT.enabled = state;
            }

            if (slice == RenderSlice.PortalClear)
            {
                // Background's clear flags depend on whether PortalClear is enabled, so toggling
                // PortalClear reconfigures Background.
                SetSliceView(RenderSlice.Background, sliceViews[RenderSlice.Background]);
            }
        }

        /// <summary>
        /// Gets whether a particular slice camera is enabled (rendering) or disabled (not rendering).
        /// </summary>
        public bool IsSliceEnabled(RenderSlice slice)
        {
            // Only the HMD camera is checked; SetSliceEnabled keeps the external one in step.
            return hmdSliceCams[slice].enabled;
        }

        public void SetSliceView(RenderSlice slice, RenderSliceView view)
        {
            // Assigning null deactivates the slice's camera objects.
            sliceViews[slice] = view;
            ConfigureSliceCamera(slice, view, hmdSliceCams[slice], hmdCam);

            if (externalCam != null)
                ConfigureSliceCamera(slice, view, externalSliceCams[slice], externalCam);
        }

        public RenderSliceView GetSliceView(RenderSlice slice)
        {
            RenderSliceView curView = null;
            sliceViews.TryGetValue(slice, out curView);
            return curView;
        }

        /// <summary>
        /// This clears only if the view still owns the slice, so a view released late does not wipe
        /// a newer assignment.
        /// </summary>
        public void UnsetSliceView(RenderSlice slice, RenderSliceView view)
        {
            if (GetSliceView(slice) == view)
            {
                SetSliceView(slice, null);
            }
        }

        /// <summary>
        /// Returns the next camera in the chain for a camera slice.
        /// </summary>
        /// <returns>The next camera in chain.</returns>
        /// <param name="slice">Slice.</param>
        private Camera GetNextCameraInChain(RenderSlice slice, bool isExternal)
        {
            // This assumes slice enum values are contiguous and returns null past the last slice.
            RenderSlice nextSlice = slice + 1;
            Dictionary<RenderSlice, Camera> cams = isExternal ? externalSliceCams : hmdSliceCams;
            
            if (cams == null) 
                return null;

            Camera nextCam = null;
            cams.TryGetValue(nextSlice, out nextCam);

            return nextCam;
        }

        /// <summary>
        /// Returns the previous camera in the chain for a camera slice.
        /// </summary>
        /// <returns>The previous camera in chain.</returns>
        /// <param name="slice">Slice.</param>
        private Camera GetPreviousCameraInChain(RenderSlice slice, bool isExternal)
        {
            // This returns null before the first slice.
            RenderSlice prevSlice = slice - 1;
            Dictionary<RenderSlice, Camera> cams = isExternal ? externalSliceCams : hmdSliceCams;
            
            if (cams == null)
                return null;

            Camera cam = null;
            cams.TryGetValue(prevSlice, out cam);

            return cam;
        }

        /// <summary>
        /// Both the HMD and the external camera of the slice are set, whichever camera is being
        /// configured.
        /// </summary>
        private bool SetSliceFlipped(RenderSlice slice, RenderSliceView view, RenderSliceView nextView)
        {
            bool flipState = view.flipView;

            CameraFlipper currentSliceFlipper = hmdSliceCams[slice].GetComponent<CameraFlipper>();

            currentSliceFlipper.flipAxis = view.flipAxis;
            currentSliceFlipper.enabled = flipState;

            if (externalCam != null)
            {
                currentSliceFlipper = externalSliceCams[slice].GetComponent<CameraFlipper>();

                currentSliceFlipper.flipAxis = view.flipAxis;
                currentSliceFlipper.enabled = flipState;
            }
            
            return flipState;
        }

        /// <summary>
        /// Reruns the ConfigureSliceCamera for all the external slice cameras.
        /// </summary>
        public void ReconfigureExternalSliceCameras()
        {
            // Indexing requires all four slice keys in sliceViews, which Setup guarantees.
            if (externalCam != null)
            {
                ConfigureSliceCamera(RenderSlice.RemoteBackground, sliceViews[RenderSlice.RemoteBackground], externalSliceCams[RenderSlice.RemoteBackground], externalCam);
                ConfigureSliceCamera(RenderSlice.RemoteEye, sliceViews[RenderSlice.RemoteEye], externalSliceCams[RenderSlice.RemoteEye], externalCam);
                ConfigureSliceCamera(RenderSlice.PortalClear, sliceViews[RenderSlice.PortalClear], externalSliceCams[RenderSlice.PortalClear], externalCam);
                ConfigureSliceCamera(RenderSlice.Background, sliceViews[RenderSlice.Background], externalSliceCams[RenderSlice.Background], externalCam);
            }
        }

        /// <summary>
        /// Configures the camera from a slice view for the camera chain
        /// </summary>
        /// <param name="slice">The particular camera slice pair being configured.</param>
        /// <param name="view">A specific SliceView that contains specialized references to the views used for each particular rendered pass.</param>
        /// <param name="sliceCam">The slice camera being configured.</param>
        /// <param name="sourceCam">The camera that the slice camera will get its view from and mimic (either external or HMD camera).</param>
        private void ConfigureSliceCamera(RenderSlice slice, RenderSliceView view, Camera sliceCam, Camera sourceCam)
        {
            // With no view, or an inactive source camera, the slice camera is deactivated rather
            // than left stale.
            if (sliceCam == null)
                return;

            if ((view != null) && (sourceCam != null) && sourceCam.isActiveAndEnabled)
            {
                MimicTransform mt = sliceCam.GetComponent<MimicTransform>();
                DynamicClippingPlane dcp = sliceCam.GetComponent<DynamicClippingPlane>();

                sliceCam.gameObject.SetActive(true);

                // By default a slice inherits the source camera's culling mask.
                int cascadeMask = sourceCam.cullingMask;

                if (slice == RenderSlice.Background)
                {
                    // Background and RemoteBackground default to layer 14 only.
                    cascadeMask = 1 << 14;
                }
                else if (slice == RenderSlice.RemoteBackground)
                {
                    cascadeMask = 1 << 14;
                }


                // Cascade properties down through the camera chain, unless the view has custom settings for them
                sliceCam.ResetProjectionMatrix();
                sliceCam.clearFlags = view.useCustomClearFlags ? view.customClearFlags : GetDefaultSliceClearFlags(slice);
                sliceCam.cullingMask = view.useCustomCullingMask ? view.customCullingMask.value : cascadeMask;
                sliceCam.nearClipPlane = view.useCustomNearClip ? view.customNearClip : sourceCam.nearClipPlane;
                sliceCam.farClipPlane = view.useCustomFarClip ? view.customFarClip : sourceCam.farClipPlane;
                sliceCam.fieldOfView = sourceCam.fieldOfView;
                sliceCam.rect = sourceCam.rect;


                // Layer 15 is removed after the custom mask is applied, so even a custom mask
                // cannot include it.
                sliceCam.cullingMask &= ~(1 << 15);


                // This forced SolidColor overrides a custom clear flag. Background may keep its
                // default Nothing only while PortalClear is enabled and has a view.
                if (slice == RenderSlice.Background)
                {
                    // The far background has to clear over every slice while rendering unless the portal clear
                    // slice is active and has a view.
                    if (!IsSliceEnabled(RenderSlice.PortalClear) || sliceViews[RenderSlice.PortalClear] == null)
                        sliceCam.clearFlags = CameraClearFlags.SolidColor;
                }

                // If the source camera is the HMDCamera, then we need to parent to the HMD camera's tracked obj avatar that
                // the renderer is rigged to move the eyes appropriately.  If it's the external camera, reset the local transform
                // values for 0ing it out.
                if (sourceCam == hmdCam)
                {
                    // The camera is placed under the playspace-adjusted root, and its local
                    // transform is zeroed below so it sits exactly on that root.
                    sliceCam.transform.SetParent(view.AdjustedMimicRoot, false);
                }
                else
                {
                    sliceCam.transform.SetParent(view.AdjustedExternalMimicRoot, false);
                }

                sliceCam.transform.localPosition = Vector3.zero;
                sliceCam.transform.localRotation = Quaternion.identity;
                sliceCam.transform.localScale = Vector3.one;


                // This comes after the layer-15 removal, so PortalClear always culls layer 11
                // alone, whatever the view's custom mask.
                if (slice == RenderSlice.PortalClear)
                {
                    sliceCam.cullingMask = (1 << 11);
                }

                // HMD slice cameras follow by parenting, so only external ones need
                // MimicTransform.
                mt.enabled = (sourceCam != hmdCam);
                mt.mimicRoot = view.externalMimicRoot;

                RenderSliceView nextView = null;
                sliceViews.TryGetValue(slice + 1, out nextView);

                SetSliceFlipped(slice, view, nextView);


                // Dynamic clipping is used only when the view provides an anchor.
                if (view.dynamicClipAnchor != null)
                {
                    dcp.enabled = true;
                    dcp.anchor = view.dynamicClipAnchor;
                    dcp.mode = view.dynamicClipMode;
                    dcp.side = view.dynamicClipSide;
                    dcp.offset = view.dynamicClipOffset;
                }
                else
                {
                    dcp.enabled = false;
                }
            } 
            else
            {
                sliceCam.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Gets HMD slice camera.
        /// </summary>
        public Camera GetHmdSliceCamera(RenderSlice slice)
        {
            Camera result = null;
            hmdSliceCams.TryGetValue(slice, out result);

            return result;
        }

        /// <summary>
        /// Gets External slice camera.
        /// </summary>
        public Camera GetExternalSliceCamera(RenderSlice slice)
        {
            Camera result = null;
            externalSliceCams.TryGetValue(slice, out result);

            return result;
        }

        /// <summary>
        /// Only HMD slice cameras are reconfigured here; slices without a view are skipped.
        /// </summary>
        private void DebugController_OnDebugModeToggled(bool isInDebugMode)
        {
            // Reconfigure all slice cameras with views on debug mode toggle
            foreach (RenderSlice slice in sliceViews.Keys)
            {
                if (sliceViews[slice] != null)
                {
                    ConfigureSliceCamera(slice, sliceViews[slice], hmdSliceCams[slice], hmdCam);
                }
            }
        }

        /// <summary>
        /// Sets the MimicTransform root of all the Mimic Transform cameras, so that they mimic a ceratin source's transformation
        /// chain.
        /// </summary>
        /// <param name="sourceRoot">The new root transform the MimicTransform components will mimic</param>
        public void SetMimicSourceRoot(Transform sourceRoot)
        {
            // The HMD view's root is updated before the slice MimicTransforms are pointed at it.
            hmdView.mimicRoot = sourceRoot;
            SetMimicSourceRoot(sourceRoot, false);
            if (externalCam != null)
                SetMimicSourceRoot(sourceRoot, true);
        }

        /// <summary>
        /// Sets the MimicTransform root of all the Mimic Transform cameras, so that they mimic a ceratin source's transformation
        /// chain.
        /// </summary>
        /// <param name="sourceRoot">The new root transform the MimicTransform components will mimic</param>
        /// <param name="isExternal">Determines whether the mimic camera is the external camera or hmd camera</param>
        private void SetMimicSourceRoot(Transform sourceRoot, bool isExternal)
        {
            // Indexing the camera dictionaries requires every sliceViews key to have a camera,
            // external ones included when isExternal is true.
            foreach (RenderSlice slice in sliceViews.Keys)
            {
                MimicTransform mt = null;
                if (isExternal)
                {
                    mt = externalSliceCams[slice].GetComponent<MimicTransform>();
                }
                else
                {
                    mt = hmdSliceCams[slice].GetComponent<MimicTransform>();
                }

                // For the HMD camera set as parent and also mimic root.
                // For external only set mimic root.  Slice cams need to be separate so they don't
                // pull up the same transform chain.
                if (sliceViews[slice] == hmdView)
                {
                    mt.transform.SetParent(sourceRoot, false);
                    mt.mimicRoot = sourceRoot;
                }

                mt.sourceRoot = sourceRoot;

                // Zeroing after reparenting places the camera exactly on its parent.
                mt.transform.localPosition = Vector3.zero;
                mt.transform.localRotation = Quaternion.identity;
                mt.transform.localScale = Vector3.one;
            }
        }
    }
}
