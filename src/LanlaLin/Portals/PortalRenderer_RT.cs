/*
 * Renders a portal surface by drawing a second camera's view into shared eye textures that the
 * surface's material samples. Each time a non-portal camera is about to draw the surface,
 * OnWillRenderObject calls Render, and a static counter stops these calls from nesting. Render
 * briefly moves registered this-side objects into line with the other side and hides excluded
 * renderers, calls PortalRenderSystem.Render, then puts everything back. After the first portal
 * render of a frame, registered other-side objects are moved the opposite way, and a coroutine
 * started in OnEnable restores them at the end of that frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace LanlaLin.Portals
{
    public class PortalRenderer_RT : MonoBehaviour
    {
        // Class

        /// <summary>
        /// A class used to store information about renderers that are excluded from rendering through the portal.
        /// </summary>
        private class ExcludedRendererInfo
        {
            public Renderer Renderer;
            /// <summary>
            /// Set only when Render turned the renderer off, so the restore pass re-enables exactly
            /// those renderers and leaves ones that were already off alone.
            /// </summary>
            public bool WasEnabled;
        }

        /// <summary>
        /// Snapshot of a registered transform's local pose, taken just before it is moved for cross
        /// rendering and written back afterwards.
        /// </summary>
        private class ObjectNearThresholdInfo
        {
            public Transform Transform;
            public Vector3 CachedLocalPosition;
            public Quaternion CachedLocalRotation;
            public Vector3 CachedLocalScale;
        }
        // Constants

        // The resolution of the vive eye cameras.
        private const int VIVE_EYE_RES_WIDTH = 1080;
        private const int VIVE_EYE_RES_HEIGHT = 1200;

        // The maximum distance that an object will still render through the portal.
        private const float MAX_RENDER_DISTANCE = 50;

        // Serialized Vars

        [SerializeField]
        private Camera portalCamera;

        /// <summary>
        /// Handed to PortalRenderSystem.Render as the near clip transform, with thresholdOffset as
        /// its offset.
        /// </summary>
        [SerializeField]
        private Transform thresholdTransform;

        [SerializeField]
        [Tooltip("Makes sure that objects near the threshold are rendered on both sides of the threshold.")]
        private bool crossRenderObjectsNearThreshold = true;

        [SerializeField]
        private bool isMirror = false;

        // If objects should be rendered behind the portal's threshold.
        [SerializeField]
        private bool renderBehindThreshold = false;

        [SerializeField]
        private bool isMonoscopic = false;

        // Public Vars

        public float thresholdOffset = 0;

        public Transform thisSideRoot;
        public Transform otherSideRoot;

        /// <summary>
        /// One-shot flag: the next Render skips the enabled and distance checks and clears the
        /// flag.
        /// </summary>
        [System.NonSerialized]
        public bool forceRenderThisFrame = false;

        // Private Vars
        private List<ExcludedRendererInfo> excludedRendererInfos = new List<ExcludedRendererInfo>();

        // The material used on the portal object.
        private Material material;

        // The two textures representing the eyes.
        private static RenderTexture leftEyeTex;
        /// <summary>
        /// Static, so every portal renderer shares the same two textures; the first Awake creates
        /// them and each render overwrites their content.
        /// </summary>
        private static RenderTexture rightEyeTex;

        // The transform of the portal's near clip plane.
        private Transform nearClipTransform;

        /// <summary>
        /// Static counter shared by all portal renderers; while one of them is rendering, a nested
        /// OnWillRenderObject on any portal returns at once.
        /// </summary>
        private static int recursiveLevel;

        /// <summary>
        /// Written by MoveObjectsNearThresholdOtherSide; the end-of-frame restore runs only when it
        /// is true, which is the one case where objects were moved.
        /// </summary>
        private bool isThisSideCloserToPlayer;
        private List<ObjectNearThresholdInfo> objectsNearThresholdOtherSide = new List<ObjectNearThresholdInfo>();
        private List<ObjectNearThresholdInfo> objectsNearThresholdThisSide = new List<ObjectNearThresholdInfo>();
        /// <summary>
        /// Limits the move of other-side objects to once per frame; it is set after the first
        /// render and cleared by the end-of-frame coroutine.
        /// </summary>
        private bool objectsNearThresholdOtherSideMoved = false;

        // Functions

        /// <summary>
        /// Awake.
        /// </summary>
        private void Awake()
        {
            // Renderer.material gives this renderer its own material instance, so texture and
            // mirror settings don't leak to other portals that use the same material. A Renderer
            // must be on this object.
            material = GetComponent<Renderer>().material;

            // Create the eye textures first if they haven't been created already.
            if (leftEyeTex == null)
            {
                leftEyeTex = CreateEyeTexture();
            }
            material.SetTexture("_LeftEyeTex", leftEyeTex);

            // A monoscopic portal neither creates nor binds the right texture, though another
            // portal may still have created the shared one.
            if (!isMonoscopic)
            {
                if (rightEyeTex == null)
                {
                    rightEyeTex = CreateEyeTexture();
                }
                material.SetTexture("_RightEyeTex", rightEyeTex);
            }

            material.SetInt("_Mirror", isMirror ? 1 : 0);
        }

        //gets the resolution based on the SteamVR.active boolean 

        private static RenderTexture CreateEyeTexture()
        {
            // Uses the screen size, or the VR eye texture size while SteamVR is active, with a
            // 24-bit depth buffer. QualitySettings.antiAliasing is 0 when anti-aliasing is off,
            // but a RenderTexture needs at least 1 sample, hence the Max.
            int width = Screen.width;
            int height = Screen.height;
            if (SteamVR.active)
            {
                width = UnityEngine.VR.VRSettings.eyeTextureWidth;
                height = UnityEngine.VR.VRSettings.eyeTextureHeight;
            }

            RenderTexture renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
            renderTexture.filterMode = FilterMode.Trilinear;
            renderTexture.antiAliasing = Mathf.Max(1, QualitySettings.antiAliasing);

            return renderTexture;
        }

        /// <summary>
        /// Duplicates are not checked: adding the same renderer twice makes two entries, and
        /// RemoveExcludedRenderer drops both.
        /// </summary>
        public void AddExcludedRenderer(Renderer r)
        {
            ExcludedRendererInfo info = new ExcludedRendererInfo();
            info.Renderer = r;
            excludedRendererInfos.Add(info);
        }

        public void RemoveExcludedRenderer(Renderer r)
        {
            excludedRendererInfos.RemoveAll((info) => info.Renderer == r);
        }

        public void ClearExcludedRenderers()
        {
            excludedRendererInfos.Clear();
        }

        /// <summary>
        /// OnDestroy.
        /// </summary>
        private void OnDestroy()
        {
        }

        private void OnEnable()
        {
            // The restore coroutine runs for as long as the component is enabled; OnDisable stops
            // it along with any other coroutine on this component.
            StartCoroutine(ResetObjectsNearThresholdOtherSideAsync());
        }

        private void OnDisable()
        {
            StopAllCoroutines();
        }

        /// <summary>
        /// Objects on this side that Render moves into line with the other side, for the length of
        /// the portal camera's render only. Entries are not deduplicated.
        /// </summary>
        public void AddObjectNearThresholdThisSide(Transform t)
        {
            ObjectNearThresholdInfo info = new ObjectNearThresholdInfo();
            info.Transform = t;
            objectsNearThresholdThisSide.Add(info);
        }

        public void RemoveObjectNearThresholdThisSide(Transform t)
        {
            objectsNearThresholdThisSide.RemoveAll((info) => info.Transform == t);
        }

        /// <summary>
        /// Objects on the other side that MoveObjectsNearThresholdOtherSide moves into line with
        /// this side for the rest of the frame.
        /// </summary>
        public void AddObjectNearThresholdOtherSide(Transform t)
        {
            ObjectNearThresholdInfo info = new ObjectNearThresholdInfo();
            info.Transform = t;
            objectsNearThresholdOtherSide.Add(info);
        }

        public void RemoveObjectNearThresholdOtherSide(Transform t)
        {
            objectsNearThresholdOtherSide.RemoveAll((info) => info.Transform == t);
        }

        /// <summary>
        /// Callback for when OnWillRenderObject.
        /// </summary>
        private void OnWillRenderObject()
        {
            // Dont render if this object is being render from the portal cam.
            if (Camera.current == portalCamera)
            {
                // The portal camera also sees this surface, and rendering from it would re-enter
                // Render.
                return;
            }

            // Dont render if we are already inside a portal render.
            if (recursiveLevel > 0)
            {
                return;
            }

            // Set in recursive level.
            ++recursiveLevel;

            // Render for the current eye.
            Render();

            // Decrement the recursive level.
            --recursiveLevel;

            // Runs after Render, so this portal's own camera saw the other-side objects in place.
            // The flag is set here even when the method moved nothing because the other side was
            // closer, which still stops a second attempt this frame.
            if (crossRenderObjectsNearThreshold && !objectsNearThresholdOtherSideMoved)
            {
                MoveObjectsNearThresholdOtherSide();
                objectsNearThresholdOtherSideMoved = true;
            }
        }

        /// <summary>
        /// Renders the Portal Cam from the current camera, hiding excluded renderers and cross rendering objects near the threshold.
        /// </summary>
        public void Render()
        {
            // If we are forced to render this frame, do so.
            if (forceRenderThisFrame)
            {
                forceRenderThisFrame = false;
            }
            else
            {
                // If we arent enabled render blank.
                if (!enabled)
                {
                    RenderBlank();
                    return;
                }

                // Return if too far from current camera to render.
                if ((transform.position - Camera.current.transform.position).sqrMagnitude > (MAX_RENDER_DISTANCE * MAX_RENDER_DISTANCE))
                {
                    // Squared distances avoid a square root: a camera 60 units away gives 3600,
                    // which is above 2500, so nothing is rendered. Render relies on Camera.current
                    // here and below, so it must be called while a camera is rendering.
                    return;
                }
            }

            if (crossRenderObjectsNearThreshold)
            {
                for (int i = 0; i < objectsNearThresholdThisSide.Count; ++i)
                {
                    ObjectNearThresholdInfo info = objectsNearThresholdThisSide[i];
                    if (info.Transform == null)
                    {
                        continue;
                    }

                    // The pose is cached before the move so the loop after the portal render can
                    // put the object back exactly.
                    info.CachedLocalPosition = info.Transform.localPosition;
                    info.CachedLocalRotation = info.Transform.localRotation;
                    info.CachedLocalScale = info.Transform.localScale;
                    MimicTransform.Mimic(info.Transform, thisSideRoot, info.Transform, otherSideRoot, false);
                }
            }

            for (int i = 0; i < excludedRendererInfos.Count; ++i)
            {
                ExcludedRendererInfo info = excludedRendererInfos[i];
                // Only renderers that are on get flagged and hidden; destroyed ones, which compare
                // equal to null in Unity, are skipped.
                if (info.Renderer != null && info.Renderer.enabled)
                {
                    info.WasEnabled = true;
                    info.Renderer.enabled = false;
                }
            }

            PortalRenderSystem.Render(portalCamera, Camera.current, leftEyeTex, rightEyeTex, thisSideRoot, otherSideRoot, thresholdTransform, thresholdOffset, isMirror, renderBehindThreshold, isMonoscopic);

            if (crossRenderObjectsNearThreshold)
            {
                for (int i = 0; i < objectsNearThresholdThisSide.Count; ++i)
                {
                    ObjectNearThresholdInfo info = objectsNearThresholdThisSide[i];
                    if (info.Transform == null)
                    {
                        continue;
                    }

                    // Restores the poses cached above; a transform destroyed in the meantime is
                    // skipped, as in the caching loop.
                    info.Transform.localPosition = info.CachedLocalPosition;
                    info.Transform.localRotation = info.CachedLocalRotation;
                    info.Transform.localScale = info.CachedLocalScale;
                }
            }

            for (int i = 0; i < excludedRendererInfos.Count; ++i)
            {
                ExcludedRendererInfo info = excludedRendererInfos[i];
                if (info.WasEnabled)
                {
                    info.Renderer.enabled = true;
                    info.WasEnabled = false;
                }
            }
        }

        private void RenderBlank()
        {

        }

        //Moves the objects on the other side of the threshold to be in line with this threshold
        public void MoveObjectsNearThresholdOtherSide()
        {
            // Needs a camera tagged MainCamera. The squared distances of the two roots from it are
            // compared: for example, 4 against 9 marks this side as closer, and only then are
            // other-side objects moved.
            Vector3 mainCamPosition = Camera.main.transform.position;
            float distanceToThisSide = (thisSideRoot.position - mainCamPosition).sqrMagnitude;
            float distanceToOtherSide = (otherSideRoot.position - mainCamPosition).sqrMagnitude;

            isThisSideCloserToPlayer = distanceToThisSide < distanceToOtherSide;
            if (isThisSideCloserToPlayer)
            {
                for (int i = 0; i < objectsNearThresholdOtherSide.Count; ++i)
                {
                    ObjectNearThresholdInfo info = objectsNearThresholdOtherSide[i];
                    if (info.Transform == null)
                    {
                        continue;
                    }

                    info.CachedLocalPosition = info.Transform.localPosition;
                    info.CachedLocalRotation = info.Transform.localRotation;
                    info.CachedLocalScale = info.Transform.localScale;
                    MimicTransform.Mimic(info.Transform, otherSideRoot, info.Transform, thisSideRoot, false);
                }
                objectsNearThresholdOtherSideMoved = true;
            }
        }

        private IEnumerator ResetObjectsNearThresholdOtherSideAsync()
        {
            while (true)
            {
                // WaitForEndOfFrame resumes after all cameras have rendered, so moved objects stay
                // moved for every camera in the frame and are back in place before the next
                // frame's updates.
                yield return new WaitForEndOfFrame();

                if (crossRenderObjectsNearThreshold && objectsNearThresholdOtherSideMoved)
                {
                    if (isThisSideCloserToPlayer)
                    {
                        for (int i = 0; i < objectsNearThresholdOtherSide.Count; ++i)
                        {
                            ObjectNearThresholdInfo info = objectsNearThresholdOtherSide[i];
                            if (info.Transform == null)
                            {
                                continue;
                            }

                            info.Transform.localPosition = info.CachedLocalPosition;
                            info.Transform.localRotation = info.CachedLocalRotation;
                            info.Transform.localScale = info.CachedLocalScale;
                        }
                    }
                    // Cleared even when nothing was moved, so the first portal render of the next
                    // frame checks the distances again.
                    objectsNearThresholdOtherSideMoved = false;
                }                
            }
        }
    }
}
