using UnityEngine;

namespace LanlaLin
{   
    /// <summary>
    /// Per-slice render settings. It also holds child transforms under the mimic roots that carry
    /// the playspace offset, rotation and scale.
    /// </summary>
    public class RenderSliceView : MonoBehaviour 
    {
        /// <summary>
        /// The initial transform that the MimicTransform for this object will try to follow. If null, uses slice view transform.
        /// </summary>
        [Tooltip("If null, will use this transform automatically")]
        [SerializeField]
        public Transform mimicRoot;

        /// <summary>
        /// The initial transform that the MimicTransform for this object will try to follow. If null, uses mimicRoot.
        /// </summary>
        [SerializeField]
        [Tooltip("If null, will use Mimic Root automatically")]
        public Transform externalMimicRoot;

        /// <summary>
        /// Determines whether to use custom camera clean flags.
        /// </summary>
        [SerializeField] public bool useCustomClearFlags;
        /// <summary>
        /// Clear Flags.
        /// </summary>
        [SerializeField] public CameraClearFlags customClearFlags;

        /// <summary>
        /// Determines whether to use a custom culling mask
        /// </summary>
        [SerializeField] public bool useCustomCullingMask;
        /// <summary>
        /// The culling mask to use for this view's corresponding camera
        /// </summary>
        [SerializeField] public LayerMask customCullingMask = -1;

        /// <summary>
        /// Determines whether to use a custom near clipping plane
        /// </summary>
        [SerializeField] public bool useCustomNearClip;
        /// <summary>
        /// Custom near clipping plane
        /// </summary>
        [SerializeField] public float customNearClip = 0.03f;

        /// <summary>
        /// Determines whether to use a custom far clipping plane
        /// </summary>
        [SerializeField] public bool useCustomFarClip;
        /// <summary>
        /// Custom far clipping plane
        /// </summary>
        [SerializeField] public float customFarClip = 100f;

        /// <summary>
        /// Determines whether to flip the camera after rendering.
        /// </summary>
        [SerializeField] public bool flipView;

        /// <summary>
        /// The flip axis to use when flipping the view.
        /// </summary>
        [SerializeField] public CameraFlipper.FlipAxis flipAxis;

        /// <summary>
        /// Sets the root for a Dynamic Clipping Plane anchor.  Can be left null to tell render slice not to use Dynamic Clipping at all.
        /// </summary>
        [SerializeField] public Transform dynamicClipAnchor;

        /// <summary>
        /// Dynamic Clipping Plane Clip Mode
        /// </summary>
        [SerializeField] public DynamicClippingPlane.ClipMode dynamicClipMode;

        /// <summary>
        /// Dynamic Clipping Plane Clip Side
        /// </summary>
        [SerializeField] public DynamicClippingPlane.ClipSide dynamicClipSide;

        /// <summary>
        /// Offset to use for Dynamic Clipping Plane
        /// </summary>
        [SerializeField] public float dynamicClipOffset;

        /// <summary>
        /// Returns a Transform that exists within the Mimic Root chain that is offset based on the
        /// VRTransformOffset.  To correctly position the following camera, it will follow this
        /// Adjusted Mimic Root, which accounts for the playspace - something that regular mimic root
        /// is not capable of doing accurately.
        /// </summary>
        public Transform AdjustedMimicRoot
        {
            get
            {
                // This is created on first access, falling back to this object's transform when no
                // root is set.
                if (adjustedMimicRoot == null)
                {
                    // Makes sure it never is null
                    if (mimicRoot == null)
                        mimicRoot = transform;

                    // Creates a transform object to come under the
                    // mimic root so that it can be adjusted acc to play space.
                    adjustedMimicRoot = new GameObject("AdjustedRenderSliceViewRoot").transform;
                    // With worldPositionStays false the new child starts at local identity under
                    // the root.
                    adjustedMimicRoot.SetParent(mimicRoot, false);
                }
                return adjustedMimicRoot;
            }
        }

        /// <summary>
        /// Returns a Transform that exists within the Mimic Root chain that is offset based on the
        /// VRTransformOffset.  To correctly position the following camera, it will follow this
        /// Adjusted Mimic Root, which accounts for the playspace - something that regular mimic root
        /// is not capable of doing accurately.
        /// </summary>
        public Transform AdjustedExternalMimicRoot
        {
            get
            {
                // When both roots match, this shares the HMD adjusted root, which AdjustMimicRoots
                // creates first.
                if (adjustedExternMimicRoot == null)
                {
                    // Makes sure it never is null
				    if (externalMimicRoot == null)
					    externalMimicRoot = mimicRoot;

                    // Creates a transform object to come under the
                    // external mimic root so that it can be adjusted acc to play space.
                    if (mimicRoot == externalMimicRoot)
                    {
                        adjustedExternMimicRoot = adjustedMimicRoot;
                    }
                    else
                    {
                        adjustedExternMimicRoot = new GameObject("AdjustedExternalRenderSliceViewRoot").transform;
                        adjustedExternMimicRoot.SetParent(externalMimicRoot, false);
                    }
                }
                return adjustedExternMimicRoot;
            }
        }

        private Transform adjustedMimicRoot;
        private Transform adjustedExternMimicRoot;

        private void Awake()
        {
            // This gives each root the documented default before any accessor runs.
            if (mimicRoot == null)
                mimicRoot = transform;

            if (externalMimicRoot == null)
                externalMimicRoot = mimicRoot;
        }

        private void OnEnable()
        {
            // Current offsets are applied before subscribing. LanlaLinStorage must exist at enable
            // time, while OnDisable tolerates it already being gone.
            AdjustMimicRoots();
            LanlaLinStorage.no_instantiate_instance.OnPlayspacePositionalOffsetChanged += OnPlayspacePositionalOffsetChanged;
            LanlaLinStorage.no_instantiate_instance.OnPlayspaceRotationalOffsetChanged += OnPlayspaceRotationalOffsetChanged;
            LanlaLinStorage.no_instantiate_instance.OnPlayspaceScalarChanged += OnPlayspaceScalarChanged;
        }
        
        private void OnDisable()
        {
            if (LanlaLinStorage.no_instantiate_instance != null)
            {
                LanlaLinStorage.no_instantiate_instance.OnPlayspacePositionalOffsetChanged -= OnPlayspacePositionalOffsetChanged;
                LanlaLinStorage.no_instantiate_instance.OnPlayspaceRotationalOffsetChanged -= OnPlayspaceRotationalOffsetChanged;
                LanlaLinStorage.no_instantiate_instance.OnPlayspaceScalarChanged -= OnPlayspaceScalarChanged;
            }
        }

        private void AdjustMimicRoots()
        {
            // Adjust mimic root per playspace offset
            adjustedMimicRoot = AdjustedMimicRoot;
            // Order matters: reset, rotate and scale, then Translate in local space, so the offset
            // follows the rotated axes.
            adjustedMimicRoot.transform.localPosition = Vector3.zero;
            adjustedMimicRoot.transform.localRotation = LanlaLinStorage.no_instantiate_instance.PlayspaceRotationalOffset;
            adjustedMimicRoot.transform.localScale = Vector3.one * LanlaLinStorage.no_instantiate_instance.PlayspaceScalar;
            // Translate ignores the object's own scale, so the offset is multiplied by
            // lossyScale.x (uniform scale assumed). With offset (0,0,1), scalar 2 and a parent
            // scale of 1, it moves 2 units along its rotated forward.
            adjustedMimicRoot.transform.Translate(LanlaLinStorage.no_instantiate_instance.PlayspacePositionalOffset * adjustedMimicRoot.transform.lossyScale.x);

            // Adjust external mimic root per playspace offset
            adjustedExternMimicRoot = AdjustedExternalMimicRoot;
            // A shared root has already been adjusted above and must not be offset twice.
            if (adjustedMimicRoot != adjustedExternMimicRoot)
            {
                adjustedExternMimicRoot.transform.localPosition = Vector3.zero;
                adjustedExternMimicRoot.transform.localRotation = LanlaLinStorage.no_instantiate_instance.PlayspaceRotationalOffset;
                adjustedExternMimicRoot.transform.localScale = Vector3.one * LanlaLinStorage.no_instantiate_instance.PlayspaceScalar;
                adjustedExternMimicRoot.transform.Translate(LanlaLinStorage.no_instantiate_instance.PlayspacePositionalOffset * adjustedExternMimicRoot.transform.lossyScale.x);
            }
        }

        /// <summary>
        /// Each handler ignores its argument and recomputes from all current playspace values.
        /// </summary>
        private void OnPlayspacePositionalOffsetChanged(Vector3 offset)
        {
            AdjustMimicRoots();
        }

        private void OnPlayspaceRotationalOffsetChanged(Quaternion offset)
        {
            AdjustMimicRoots();
        }

        private void OnPlayspaceScalarChanged(float scalar)
        {
            AdjustMimicRoots();
        }
    }
}
