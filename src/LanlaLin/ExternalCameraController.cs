/*
 * Awake fills in any unassigned reference: the first Camera among its children (inactive ones
 * included), then a SmoothFollow on this object, which it adds if there is none. It then switches
 * the camera off and hands this controller to GlobalStorage.Instance. SetTarget and SnapToTarget
 * pass through to the SmoothFollow, and SetCapturing turns rendering on and off by enabling the
 * camera.
 */
using UnityEngine;

namespace LanlaLin
{
    // The external camera shown on the desktop (spectator view or trailer capture). It follows a
    // target through its SmoothFollow and renders only while capturing. It registers itself with
    // GlobalStorage.
    public class ExternalCameraController : MonoBehaviour
    {
        [SerializeField]
        private Camera externalCamera;
        [SerializeField]
        private SmoothFollow smoothFollow;

        public Camera ExternalCamera
        {
            get { return externalCamera; }
        }

        public SmoothFollow SmoothFollow
        {
            get { return smoothFollow; }
        }

        public void SetTarget(Transform target, bool snapToTarget)
        {
            smoothFollow.target = target;
            // When false, moving to the new target is left to SmoothFollow; when true, the camera
            // jumps there at once.
            if (snapToTarget)
            {
                SnapToTarget();
            }
        }

        public void SnapToTarget()
        {
            smoothFollow.SnapToTarget();
        }

        public void SetCapturing(bool isCapturing)
        {
            externalCamera.enabled = isCapturing;
        }

        private void Awake()
        {
            if (externalCamera == null)
            {
                externalCamera = GetComponentInChildren<Camera>(true);
            }
            if (smoothFollow == null)
            {
                smoothFollow = GetComponent<SmoothFollow>();
                if (smoothFollow == null)
                {
                    smoothFollow = gameObject.AddComponent<SmoothFollow>();
                }
            }
            // The camera starts disabled, so nothing renders until SetCapturing(true).
            SetCapturing(false);
            GlobalStorage.Instance.SetExternalCameraController(this);
        }
    }
}
