/*
 * Tests for render slices. The manager builds one camera per slice for the HMD and for an external
 * camera. A view's settings are applied to its slice camera, and the render state changed around
 * one slice render is set and then restored. The file also checks that a second manager removes
 * itself, how distance clipping moves the near and far planes, and how the GPU check adjusts bloom
 * and render scale. Each test builds its objects, steps the engine with EngineLoop or renders
 * directly, and asserts on what it sees. Most tests end by checking that the error log gathered in
 * the constructor stayed empty.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using LanlaLin;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Xunit;

namespace Game.Tests
{
    public class J09_RenderSliceTests : GameTest
    {
        /// <summary>
        /// Depths are asserted against each slice's numeric enum value, so the order of this array
        /// does not matter.
        /// </summary>
        static readonly RenderSlice[] Slices = { RenderSlice.RemoteBackground, RenderSlice.RemoteEye, RenderSlice.PortalClear, RenderSlice.Background };
        /// <summary>
        /// Collects Error and Exception log entries during a test; the final Assert.Empty fails the
        /// test if any code logged one.
        /// </summary>
        readonly List<string> errors;

        // Logged after the base constructor has cleared the previous test's objects.
        public J09_RenderSliceTests()
        {
            errors = JobScene.Logs(LogType.Error, LogType.Exception);
        }

        // The plane the clip shaders read (g_vClippingPlane), as the engine keeps it.
        static Vector4 ClippingPlane()
        {
            // The private static globalVectors dictionary of Shader is read by reflection; if that
            // field were absent, GetField would return null and GetValue would throw.
            Dictionary<int, Vector4> globals = (Dictionary<int, Vector4>)typeof(Shader).GetField("globalVectors", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Vector4 plane;
            // When the ID was never set, TryGetValue leaves plane at Vector4.zero, so "never set"
            // and "reset to zero" both read as zero in the assertion after rendering.
            globals.TryGetValue(Shader.PropertyToID("g_vClippingPlane"), out plane);
            return plane;
        }

        [Fact]
        public void EachSourceCameraGetsFourSliceCamerasThatTakeTheirViewsSettings()
        {
            // The external camera exists before FirstScene.Create, and the loop below expects an
            // external slice camera for every slice.
            GameObject external = new GameObject("ExternalCamera");
            external.AddComponent<Camera>();
            external.AddComponent<ExternalCameraController>();
            MasterHMDAndInputController rig = FirstScene.Create();
            RenderSliceManager slices = GlobalStorage.Instance.RenderSliceManager;
            foreach (RenderSlice slice in Slices)
            {
                // For a slice with value n, the HMD copy gets depth n and the external copy n + 8,
                // so each external copy draws after its HMD copy.
                Assert.Equal((float)slice, slices.GetHmdSliceCamera(slice).depth);
                Assert.Equal((float)slice + 8f, slices.GetExternalSliceCamera(slice).depth);
                // Slice cameras start inactive and disabled until a view is assigned and the slice
                // is enabled.
                Assert.False(slices.GetHmdSliceCamera(slice).gameObject.activeSelf);
                Assert.False(slices.IsSliceEnabled(slice));
            }
            // RemoteEye clears only depth, keeping the colour drawn by lower-depth cameras.
            Assert.Equal(CameraClearFlags.Depth, slices.GetHmdSliceCamera(RenderSlice.RemoteEye).clearFlags);
            // The external copies target no VR eye, so they render as ordinary screen cameras.
            Assert.Equal(StereoTargetEyeMask.None, slices.GetExternalSliceCamera(RenderSlice.RemoteEye).stereoTargetEye);

            // This view mirrors the image and clips at an exact plane through an anchor 2 m ahead.
            GameObject sky = new GameObject("Sky");
            RenderSliceView view = sky.AddComponent<RenderSliceView>();
            view.flipView = true;
            view.dynamicClipAnchor = new GameObject("Horizon").transform;
            view.dynamicClipAnchor.position = new Vector3(0f, 0f, 2f);
            view.dynamicClipMode = DynamicClippingPlane.ClipMode.ExactPlane;
            slices.SetSliceView(RenderSlice.Background, view);
            slices.SetSliceEnabled(RenderSlice.Background, true);
            Camera background = slices.GetHmdSliceCamera(RenderSlice.Background);
            Assert.True(background.isActiveAndEnabled);
            // The slice camera draws only layer 14.
            Assert.Equal(1 << 14, background.cullingMask);
            Assert.Equal(CameraClearFlags.SolidColor, background.clearFlags);
            // The camera is parented under the view's adjusted root, so it moves with that root.
            Assert.Same(view.AdjustedMimicRoot, background.transform.parent);
            // The field of view is copied from the rig's HMD camera.
            Assert.Equal(rig.HMDCamera.fieldOfView, background.fieldOfView);

            string during = null;
            Matrix4x4 projection = background.projectionMatrix;
            // This records the state while the camera renders: the clip plane, the culling flag,
            // and whether the projection's m00 was negated.
            background.GetComponent<CameraEventsListener>().OnPreRenderEvent += cam => during = ClippingPlane() + " " + GL.invertCulling + " " + (cam.projectionMatrix.m00 == -projection.m00);
            background.Render();
            // The anchor at z = 2 with ExactPlane yields the plane (0, 0, 1, 2). Mirroring negates
            // m00, which reverses triangle winding, so culling is inverted for the duration of the
            // render.
            Assert.Equal(new Vector4(0f, 0f, 1f, 2f) + " True True", during);
            // After rendering, all three are restored: the plane is zero, culling is back to
            // normal and the projection matrix is unchanged.
            Assert.Equal(Vector4.zero, ClippingPlane());
            Assert.False(GL.invertCulling);
            Assert.Equal(projection, background.projectionMatrix);

            LanlaLinStorage.Instance.SetPlayspacePositionalOffset(new Vector3(0.5f, 0f, 0f));
            // A playspace offset of 0.5 m along x moves the slice camera by the same amount,
            // because it hangs under the view's adjusted root.
            Assert.Equal(new Vector3(0.5f, 0f, 0f), background.transform.position);
            Assert.Empty(errors);
        }

        [Fact]
        public void ASecondManagerDestroysItselfAndLeavesTheFirstInCharge()
        {
            FirstScene.Create();
            RenderSliceManager first = GlobalStorage.Instance.RenderSliceManager;
            Camera firstBackground = first.GetHmdSliceCamera(RenderSlice.Background);

            RenderSliceManager second = new GameObject("RenderSliceManager2").AddComponent<RenderSliceManager>();
            // One frame gives the new manager's startup time to notice that a manager already
            // exists.
            EngineLoop.RunFrames(1);

            // This uses UnityEngine.Object's bool conversion, which is false once the object is
            // destroyed.
            Assert.False(second);
            Assert.Same(first, GlobalStorage.Instance.RenderSliceManager);
            Assert.True(firstBackground);
            // Destroying the second manager must leave the first manager's slice camera objects
            // untouched and in place.
            Assert.Same(firstBackground, first.GetHmdSliceCamera(RenderSlice.Background));
            Assert.Empty(errors);
        }

        [Fact]
        public void DistanceClippingMovesTheNearOrFarPlaneToTheAnchor()
        {
            FirstScene.Create();
            Camera cam = new GameObject("SliceCamera").AddComponent<Camera>();
            DynamicClippingPlane clip = cam.gameObject.AddComponent<DynamicClippingPlane>();
            clip.anchor = new GameObject("Anchor").transform;
            clip.anchor.position = new Vector3(0f, 0f, 3f);
            // With the anchor 3 m ahead and an offset of 0.5, the default side pushes the near
            // plane to 3 + 0.5 = 3.5.
            clip.offset = 0.5f;
            EngineLoop.RunFrames(1);

            cam.Render();
            Assert.Equal(3.5f, cam.nearClipPlane);
            clip.anchor.position = new Vector3(0f, 0f, -2f);
            cam.Render();
            // With the anchor 2 m behind the camera, the near plane returns to 0.3, Unity's
            // default camera near plane.
            Assert.Equal(0.3f, cam.nearClipPlane);
            clip.side = DynamicClippingPlane.ClipSide.InFront;
            clip.anchor.position = new Vector3(0f, 0f, 10f);
            cam.Render();
            // With ClipSide.InFront, the far plane moves instead: 10 + 0.5 = 10.5.
            Assert.Equal(10.5f, cam.farClipPlane);
        }

        [Theory]
        [InlineData("NULL DEVICE", false, 0.857f)]
        [InlineData("GTX 1080", true, 1f)]
        public void AWeakGraphicsCardTurnsBloomOffAndLowersTheRenderScale(string weakCard, bool bloomOn, float scale)
        {
            GameObject cameraObject = new GameObject("Camera");
            // The object stays inactive so that the private fields below are set before any
            // component's Awake or OnEnable runs.
            cameraObject.SetActive(false);
            BloomOptimized bloom = cameraObject.AddComponent<BloomOptimized>();
            ValveCamera valve = cameraObject.AddComponent<ValveCamera>();
            GPUDependentCameraSettings settings = cameraObject.AddComponent<GPUDependentCameraSettings>();
            JobScene.Set(settings, "bloom", bloom);
            JobScene.Set(settings, "valveCamera", valve);
            // The stand-in's card is "Null Device"; the first case lists it among the weak cards.
            typeof(GPUPerfChecker).GetField("lowPerfGPUNames", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, new[] { "GTX 970", weakCard });
            cameraObject.SetActive(true);

            EngineLoop.RunFrames(1);

            Assert.Equal(bloomOn, bloom.enabled);
            // A weak card gets render scale 0.857 with bloom off; a card missing from the list
            // keeps 1 with bloom on.
            Assert.Equal(scale, valve.m_defaultRenderTargetScaleWithoutAdaptive);
        }
    }
}
