/*
 * Fades the headset view with OpenVR compositor overlays rather than by drawing into the scene.
 * OnEnable creates two overlays: a huge tinted quad held in front of the headset, whose alpha is
 * the fade, and, only if a texture is assigned, a loading panel placed in standing space.
 * FadeInRoutine and FadeOutRoutine both run FadeOverlayRoutine, which ramps alpha each frame and
 * re-sends each overlay's texture, size, colour and pose on every show call. For scene loads it
 * cross-fades between the two overlays over one second and hands the covered period to the
 * compositor grid, pausing and resuming SteamVR rendering around it.
 */
using System.Collections;
using Valve.VR;
using UnityEngine;

namespace LanlaLin
{
    public class ScreenFader_SteamVR : ScreenFader
    {
        [SerializeField]
        Texture2D loadingOverlayTexture;

        /// <summary>
        /// Rebuilt from company and product names on every enable, so it stays the same and lets
        /// ShowOverlay find a lost handle again with FindOverlay.
        /// </summary>
        string overlayKey;
        /// <summary>
        /// Zero means no overlay exists; each helper returns early on zero, and DestroyOverlay puts
        /// it back to zero.
        /// </summary>
        ulong overlayHandle;

        string loadingOverlayKey;
        ulong loadingOverlayHandle;

        SteamVR_Utils.RigidTransform loadingOverlayRigidTransform;
        [SerializeField]
        float loadingOverlayDistance = 2.0f;


        protected override void OnEnable()
        {
            base.OnEnable();

            // Reset on every enable, so until a fade reaches 0.95 alpha the loading panel sits at
            // the standing-space origin instead of a pose from an earlier enable.
            loadingOverlayRigidTransform = new SteamVR_Utils.RigidTransform(Vector3.zero, Quaternion.identity);

            CreateOverlay();
            // Either creation can log an error and disable this component; this second call still
            // runs afterwards.
            CreateLoadingOverlay();
        }


        protected override void OnDisable()
        {
            base.OnDisable();

            // Each overlay is hidden before its handle is destroyed and zeroed.
            HideOverlay();
            DestroyOverlay();

            HideLoadingOverlay();
            DestroyLoadingOverlay();
        }


        protected IEnumerator FadeOverlayRoutine(float fadeTime, float destinationAlpha, bool isSceneLoad)
        {
            // Starts from the opposite extreme of the target, not from currentAlpha: a target of 0
            // starts at 1 and a target of 1 starts at 0, wherever the previous fade ended.
            var sourceAlpha = 1.0f - Mathf.Clamp01(destinationAlpha);
            var time = 0.0f;

            // The loading panel's pose is captured once per fade, on the first frame alpha reaches
            // 0.95.
            bool needsLoadingTransform = true;

			//If a new game is loaded, wait for one seconds with a fullscreen image then transition to the Compositor overlay
			if (isSceneLoad && destinationAlpha == 0.0f) {
				// Over one second the fade overlay ramps 0 to 1 while the loading panel ramps 1 to
				// 0; at 0.25 s the overlay is at 0.25 and the panel at 0.75, so the panel
				// dissolves into the solid colour.
				time = 0.0f;
				float fadeToGridAlpha = 1.0f;
				while (time < 1.0f) {
					time += Time.deltaTime;
					fadeToGridAlpha = Mathf.Lerp (0.0f, 1.0f, time / 1.0f);
					ShowOverlay (fadeToGridAlpha);
					ShowLoadingOverlay (1 - fadeToGridAlpha);
					yield return null;
				}

				ShowOverlay (1.0f);
				HideLoadingOverlay ();
				// With the view covered, the compositor grid is faded out and scene rendering
				// resumed, undoing what the scene-load fade-out branch below sets.
				OpenVR.Compositor.FadeGrid (0.0f, false);
				SteamVR_Render.pauseRendering = false;
			}

            while (time < fadeTime)
            {
                time += Time.deltaTime;
                // Linear ramp: with fadeTime 2 and target 1, alpha is 0.25 after 0.5 s. Mathf.Lerp
                // clamps its t to 0..1, so time overshooting fadeTime on the last frame still
                // gives the target.
                currentAlpha = Mathf.Lerp(sourceAlpha, destinationAlpha, time / fadeTime);

                // On a fade-out this runs when the view is 95% covered, so the panel is
                // repositioned while the player can barely see.
                if (needsLoadingTransform && currentAlpha >= 0.95f)
                {
                    UpdateLoadingOverlayTransform();
                    needsLoadingTransform = false;
                }

                ShowOverlay(currentAlpha);

                yield return null;
            }

            currentAlpha = destinationAlpha;

            ShowOverlay(currentAlpha);
            // The loading panel is left fully visible only when a scene-load fade-out has reached
            // 1; every other ending sets it to 0.
            ShowLoadingOverlay((isSceneLoad && currentAlpha >= 1.0f) ? 1.0f : 0.0f);

            // If the fade completed and we're loading a level, hand off from the overlay
            //  to the texture.  The grid is already rendering in the compositor, so we just need to 
            //  fade it out with the API call.  This is much smoother than immediately fading it out
            //  and letting the user's playspace show until the new level is showing.
            //  It is also better than opening the steam overlay "chaperone" widget when in the game
            //  scene as the user can't hit the menu.  Now the user can continue to hit the chaperone
            //  widget for a better sense of their play area in the new scene.
            if (isSceneLoad && destinationAlpha == 1.0f)
			{
				OpenVR.Compositor.FadeGrid (0.0f, true);
				SteamVR_Render.pauseRendering = true;

				time = 0.0f;
				// The reverse cross-fade: over one second the overlay goes 1 to 0 while the panel
				// goes 0 to 1, leaving only the panel over the grid.
				float fadeToGridAlpha = 0.0f;
				while (time < 1.0f) {
					time += Time.deltaTime;
					fadeToGridAlpha = Mathf.Lerp (1.0f, 0.0f, time / 1.0f);
					ShowOverlay (fadeToGridAlpha);
					ShowLoadingOverlay (1 - fadeToGridAlpha);
					yield return null;
				}

				HideOverlay ();
			}

            // After a fade-in both overlays are hidden, so nothing is composited over the scene.
            if (destinationAlpha == 0.0f)
            {
                HideOverlay();
                HideLoadingOverlay();
            }
        }

        protected override IEnumerator FadeInRoutine(float fadeTime, bool isSceneLoad)
        {
            // A frame time of 0.11111111 s or more, or a scene load, delays the fade by two
            // seconds of scaled time before OnFadeInBegin fires.
            if (Time.deltaTime >= 0.11111111f || isSceneLoad)
            {
                // the level has just loaded, delay fade in
                yield return new WaitForSeconds(2.0f);
            }

            if (OnFadeInBegin != null)
                OnFadeInBegin();

            // Waits for the nested fade to finish; fadeInCoroutine is already null by the time
            // OnFadeInComplete runs.
            yield return StartCoroutine(FadeOverlayRoutine(fadeTime, 0.0f, isSceneLoad));

            fadeInCoroutine = null;

            if (OnFadeInComplete != null)
                OnFadeInComplete();
        }

        protected override IEnumerator FadeOutRoutine(float fadeTime, bool isSceneLoad)
        {
            // Unlike fade-in, there is no start delay or begin event; the coroutine field is
            // likewise cleared before OnFadeOutComplete is invoked.
            yield return StartCoroutine(FadeOverlayRoutine(fadeTime, 1.0f, isSceneLoad));

            fadeOutCoroutine = null;

            if (OnFadeOutComplete != null)
                OnFadeOutComplete();
        }


        void CreateOverlay()
        {
            overlayKey = "unity:" + Application.companyName + "." + Application.productName + ".ScreenFader";

            var overlay = OpenVR.Overlay;

            if (overlay == null)
                return;

            // Creates only when no handle is held, so an overlay that already exists is reused.
            if (overlayHandle == 0)
            {
                var error = overlay.CreateOverlay(overlayKey, "ScreenFader", ref overlayHandle);

                if (error != EVROverlayError.None)
                {
                    Debug.LogError("Couldn't create ScreenFader overlay: " + overlay.GetOverlayErrorNameFromEnum(error));
                    enabled = false;
                }
            }
        }


        void DestroyOverlay()
        {
            var overlay = OpenVR.Overlay;

            if (overlay == null)
                return;

            if (overlayHandle == 0)
                return;

            overlay.DestroyOverlay(overlayHandle);

            overlayHandle = 0;
        }


        void ShowOverlay(float alpha)
        {
            var overlay = OpenVR.Overlay;

            if (overlay == null)
                return;

            if (overlayHandle == 0)
                return;

            var error = overlay.ShowOverlay(overlayHandle);

            // A handle the runtime no longer recognises is looked up again by key; if that lookup
            // fails, the error is logged and nothing else is sent on this call.
            if (error == EVROverlayError.InvalidHandle || error == EVROverlayError.UnknownOverlay)
            {
                if (overlay.FindOverlay(overlayKey, ref overlayHandle) != EVROverlayError.None)
                {
                    Debug.LogError("Couldn't show ScreenFader overlay: " + overlay.GetOverlayErrorNameFromEnum(error));
                    return;
                }
            }

            var texture = new Texture_t();
            // A white texture tinted by SetOverlayColor below gives a solid backgroundColor quad,
            // and the alpha argument carries the fade.
            texture.handle = Texture2D.whiteTexture.GetNativeTexturePtr();
            texture.eType = SteamVR.instance.graphicsAPI;
            texture.eColorSpace = EColorSpace.Auto;
            overlay.SetOverlayTexture(overlayHandle, ref texture);

            // 1000 m wide at 5 m in front of device index 0, the headset, so it fills the whole
            // view.
            overlay.SetOverlayWidthInMeters(overlayHandle, 1000.0f);

            overlay.SetOverlayColor(overlayHandle, backgroundColor.r, backgroundColor.g, backgroundColor.b);
            overlay.SetOverlayAlpha(overlayHandle, alpha);

            var hmdTransform = new SteamVR_Utils.RigidTransform(new Vector3(0f, 0f, 5.0f), Quaternion.identity);
            var hmdMatrix = hmdTransform.ToHmdMatrix34();
            // The pose is relative to the headset, so the fade quad follows head movement.
            overlay.SetOverlayTransformTrackedDeviceRelative(overlayHandle, 0, ref hmdMatrix);
        }


        void HideOverlay()
        {
            var overlay = OpenVR.Overlay;

            if (overlay == null)
                return;

            if (overlayHandle == 0)
                return;

            overlay.HideOverlay(overlayHandle);
        }

        void CreateLoadingOverlay()
        {
            loadingOverlayKey = "unity:" + Application.companyName + "." + Application.productName + ".ScreenFaderLoading";

            var overlay = OpenVR.Overlay;

            // Without a loading texture no overlay is created, and ShowLoadingOverlay then returns
            // early.
            if (overlay == null || loadingOverlayTexture == null)
                return;

            if (loadingOverlayHandle == 0)
            {
                var error = overlay.CreateOverlay(loadingOverlayKey, "ScreenFaderLoading", ref loadingOverlayHandle);

                if (error != EVROverlayError.None)
                {
                    Debug.LogError("Couldn't create ScreenFader Loading overlay: " + overlay.GetOverlayErrorNameFromEnum(error));
                    enabled = false;
                }
            }
        }


        void DestroyLoadingOverlay()
        {
            var overlay = OpenVR.Overlay;

            if (overlay == null)
                return;

            if (loadingOverlayHandle == 0)
                return;

            overlay.DestroyOverlay(loadingOverlayHandle);

            loadingOverlayHandle = 0;
        }


        void ShowLoadingOverlay(float alpha)
        {
            var overlay = OpenVR.Overlay;

            if (overlay == null || loadingOverlayHandle == 0 || loadingOverlayTexture == null)
                return;

            var error = overlay.ShowOverlay(loadingOverlayHandle);

            if (error == EVROverlayError.InvalidHandle || error == EVROverlayError.UnknownOverlay)
            {
                if (overlay.FindOverlay(loadingOverlayKey, ref loadingOverlayHandle) != EVROverlayError.None)
                {
                    Debug.LogError("Couldn't show ScreenFader Loading overlay: " + overlay.GetOverlayErrorNameFromEnum(error));
                    return;
                }
            }

            var texture = new Texture_t();
            texture.handle = loadingOverlayTexture.GetNativeTexturePtr();
            texture.eType = SteamVR.instance.graphicsAPI;
            texture.eColorSpace = EColorSpace.Auto;
            overlay.SetOverlayTexture(loadingOverlayHandle, ref texture);
            overlay.SetOverlayWidthInMeters(loadingOverlayHandle, 1.0f);     // Note: a full size overlay will cause artifacts on screen during level load

            // For DirectX the v range is swapped (vMin 1, vMax 0), which flips the texture
            // vertically; other APIs keep the default bounds.
            if (SteamVR.instance.graphicsAPI == EGraphicsAPIConvention.API_DirectX)
            {
                var textureBounds = new VRTextureBounds_t();
                textureBounds.uMin = 0;
                textureBounds.vMin = 1;
                textureBounds.uMax = 1;
                textureBounds.vMax = 0;

                overlay.SetOverlayTextureBounds(loadingOverlayHandle, ref textureBounds);
            }

            // A white tint leaves the texture's colours unchanged, so only alpha varies.
            overlay.SetOverlayColor(loadingOverlayHandle, 1, 1, 1);
            overlay.SetOverlayAlpha(loadingOverlayHandle, alpha);

            var overlayTransform = loadingOverlayRigidTransform.ToHmdMatrix34();
            // An absolute standing-space pose, unlike the fade quad, so the panel stays put as the
            // head turns.
            overlay.SetOverlayTransformAbsolute(loadingOverlayHandle, ETrackingUniverseOrigin.TrackingUniverseStanding, ref overlayTransform);
        }


        void HideLoadingOverlay()
        {
            var overlay = OpenVR.Overlay;

            if (overlay == null)
                return;

            if (loadingOverlayHandle == 0)
                return;

            overlay.HideOverlay(loadingOverlayHandle);
        }

        // A standing room scale game may have a transform offset from center, so
        //  we need to center this relative to the camera's parent transform
        void UpdateLoadingOverlayTransform()
        {
            // Keeps the camera's height but centres on the standing origin, then moves
            // loadingOverlayDistance along the parent's forward flattened onto the ground: height
            // 1.7, forward (0,0,1) and distance 2 give (0, 1.7, 2), oriented along that direction.
            // This needs a parent transform.
            Vector3 worldPos = new Vector3(0, transform.position.y, 0);
            Vector3 worldDir = new Vector3(transform.parent.forward.x, 0, transform.parent.forward.z).normalized;
            Vector3 targetPos = worldPos + worldDir * loadingOverlayDistance;
            Quaternion targetRot = Quaternion.LookRotation(worldDir, Vector3.up);
            loadingOverlayRigidTransform = new SteamVR_Utils.RigidTransform(targetPos, targetRot);
        }
    }
}
