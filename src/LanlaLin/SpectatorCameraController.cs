/*
 * The setters store field of view and smoothing locally and push them through ApplySettings to the
 * external camera, which is looked up afresh on each use and may be missing, in which case only
 * the stored values change. OnEnable pushes the stored values again. Update retargets the camera
 * every frame, so grabbing or releasing the prop switches the view without any call. JumpTo leaves
 * head following, and FollowHead brings it back.
 */
using UnityEngine;

namespace LanlaLin
{
    // The spectator camera prop, which the player can pick up. It sets the external camera's field
    // of view and smoothing, and points it either at the player's head (following the head) or at
    // the prop's lens (on an anchor, or while the prop is held).
    public class SpectatorCameraController : MonoBehaviour
    {
        private const float DefaultFOV = 60f;
        private const float DefaultSmoothing = 0.15f;

        [SerializeField]
        private GrabbableItem grabbable;
        [SerializeField]
        private Transform lens;

        /// <summary>
        /// These copies outlive the external camera, so settings made while it is absent take
        /// effect on the next ApplySettings.
        /// </summary>
        private float fov = DefaultFOV;
        private float positionalSmoothing = DefaultSmoothing;
        private float rotationalSmoothing = DefaultSmoothing;
        private bool isFollowingHead = true;

        public float FOV
        {
            get { return fov; }
        }

        public float RotationalSmoothing
        {
            get { return rotationalSmoothing; }
        }

        public bool IsGrabbed
        {
            get { return grabbable != null && grabbable.IsCurrInHand; }
        }

        /// <summary>
        /// This is null when the global storage has not been created, so every caller checks it
        /// before use.
        /// </summary>
        private static ExternalCameraController ExternalCamera
        {
            get { return GlobalStorage.no_instantiate_instance != null ? GlobalStorage.no_instantiate_instance.ExternalCameraController : null; }
        }

        public void SetFOV(float fov)
        {
            this.fov = fov;
            ApplySettings();
        }

        public void SetPositionalSmoothing(float smoothing)
        {
            positionalSmoothing = smoothing;
            ApplySettings();
        }

        public void SetRotationalSmoothing(float smoothing)
        {
            rotationalSmoothing = smoothing;
            ApplySettings();
        }

        public void ResetSettings()
        {
            fov = DefaultFOV;
            positionalSmoothing = DefaultSmoothing;
            rotationalSmoothing = DefaultSmoothing;
            ApplySettings();
        }

        public void FollowHead()
        {
            isFollowingHead = true;
            UpdateTarget();
        }

        // Puts the prop on the anchor (out of the hand, if held) and cuts the view to it.
        public void JumpTo(Transform anchor)
        {
            if (IsGrabbed)
            {
                // The grip is let go first, so the hand no longer holds the prop when it is placed
                // on the anchor.
                grabbable.CurrInteractableHand.TryRelease(true, true);
            }
            isFollowingHead = false;
            transform.position = anchor.position;
            transform.rotation = anchor.rotation;
            Rigidbody body = GetComponent<Rigidbody>();
            // Zeroing the motion stops a physics-driven prop from sliding or tumbling off the
            // anchor once it is moved, and a kinematic body is left as it is.
            if (body != null && !body.isKinematic)
            {
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
            UpdateTarget();
            // This runs after UpdateTarget, so the camera jumps straight to the new target instead
            // of smoothing across the gap.
            SnapExternalCamera();
        }

        public void SnapExternalCamera()
        {
            if (ExternalCamera != null)
            {
                ExternalCamera.SnapToTarget();
            }
        }

        private void Awake()
        {
            if (grabbable == null)
            {
                grabbable = GetComponent<GrabbableItem>();
            }
            if (lens == null)
            {
                // With no lens set, the prop's own transform is the viewpoint.
                lens = transform;
            }
        }

        private void OnEnable()
        {
            ApplySettings();
        }

        // Picking the prop up switches the view to it, so the player can film with it.
        private void Update()
        {
            UpdateTarget();
        }

        private void UpdateTarget()
        {
            ExternalCameraController externalCamera = ExternalCamera;
            LanlaLinStorage storage = LanlaLinStorage.no_instantiate_instance;
            Transform head = storage != null && storage.MasterHMDAndInputController != null ? storage.MasterHMDAndInputController.CameraTransform : null;
            // For example, a prop that is following the head and not held looks from the head.
            // Once grabbed, it switches to the lens even though isFollowingHead stays true. After
            // JumpTo, it always uses the lens. With no head transform, it falls back to the lens.
            Transform target = isFollowingHead && !IsGrabbed && head != null ? head : lens;
            // Comparing first keeps SetTarget from being called every frame while the target is
            // unchanged.
            if (externalCamera != null && externalCamera.SmoothFollow.target != target)
            {
                externalCamera.SetTarget(target, false);
            }
        }

        private void ApplySettings()
        {
            ExternalCameraController externalCamera = ExternalCamera;
            if (externalCamera == null)
            {
                return;
            }
            // The smoothing values go straight into the camera's SmoothFollow, where a value of 0
            // or less makes it follow exactly.
            externalCamera.ExternalCamera.fieldOfView = fov;
            externalCamera.SmoothFollow.positionalSmoothFactor = positionalSmoothing;
            externalCamera.SmoothFollow.rotationalSmoothFactor = rotationalSmoothing;
        }
    }
}
