using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Root of the player rig: the head origin with the HMD camera and the head under it, the hands
    // (each under its own origin) and the screen fader. It tracks the pause state and switches
    // tracking off while paused. Parts not wired in the scene are found among its children.
    // Platform subclasses bind the hardware; with no VR runtime the rig runs in debug mode, where
    // the hands read their debug tracked controllers.
    public class MasterHMDAndInputController : MonoBehaviour
    {
        [SerializeField]
        private List<HandController> hands = new List<HandController>();
        [SerializeField]
        private HeadController head;
        [SerializeField]
        private Transform headOrigin;
        [SerializeField]
        private Camera hmdCamera;
        [SerializeField]
        private ScreenFader screenFader;

        private bool isPaused;
        private float timeScaleBeforePause = 1f;
        private Coroutine pauseCoroutine;

        public event Action<MasterHMDAndInputController> OnPaused;
        public event Action<MasterHMDAndInputController> OnUnpaused;

        public List<HandController> Hands
        {
            get { return hands; }
        }

        public HeadController Head
        {
            get { return head; }
        }

        // The tracking-space origin of the head; the HMD camera moves under it.
        public Transform HeadOrigin
        {
            get { return headOrigin; }
        }

        public Camera HMDCamera
        {
            get { return hmdCamera; }
        }

        public Transform CameraTransform
        {
            get { return hmdCamera != null ? hmdCamera.transform : null; }
        }

        public ScreenFader ScreenFader
        {
            get { return screenFader; }
        }

        public bool IsPaused
        {
            get { return isPaused; }
        }

        // No VR runtime: the hands are driven by their debug tracked controllers.
        public bool DebugModeEnabled
        {
            get { return VRPlatform.GetCurrVRPlatformType() == VRPlatformTypes.None; }
        }

        public virtual void Awake()
        {
            FindMissingParts();
            DontDestroyOnLoad(gameObject);
        }

        // Parts added after Awake (a rig built in code) are picked up here.
        private void Start()
        {
            FindMissingParts();

            // In debug mode nothing reports which hand is which, so the first is left and the second right.
            if (DebugModeEnabled)
            {
                for (int i = 0; i < hands.Count; i++)
                {
                    if (hands[i].Handedness == Handedness.Unknown)
                    {
                        hands[i].SetHandedness(i == 0 ? Handedness.Left : Handedness.Right);
                    }
                }
            }
        }

        // Nothing to do per frame in the base; subclasses follow their hardware here.
        public virtual void Update()
        {
        }

        // Pausing stops game time and tracking. It takes effect at the end of the frame, so the
        // frame in progress finishes as it started; the last request of a frame wins.
        public void PauseGameAtEndOfFrame(bool pause)
        {
            if (pauseCoroutine != null)
            {
                StopCoroutine(pauseCoroutine);
            }
            pauseCoroutine = StartCoroutine(SetPausedAtEndOfFrame(pause));
        }

        public bool GetButtonDownEitherHand(TrackedController.ControllerButton button)
        {
            for (int i = 0; i < hands.Count; i++)
            {
                TrackedController controller = hands[i].TrackedController;
                if (controller != null && controller.GetButtonDown(button))
                {
                    return true;
                }
            }
            return false;
        }

        protected virtual void EnableTracking()
        {
            for (int i = 0; i < hands.Count; i++)
            {
                if (hands[i].TrackedController != null)
                {
                    hands[i].TrackedController.EnableTracking();
                }
            }
        }

        protected virtual void DisableTracking()
        {
            for (int i = 0; i < hands.Count; i++)
            {
                if (hands[i].TrackedController != null)
                {
                    hands[i].TrackedController.DisableTracking();
                }
            }
        }

        private IEnumerator SetPausedAtEndOfFrame(bool pause)
        {
            yield return new WaitForEndOfFrame();
            pauseCoroutine = null;
            if (pause == isPaused)
            {
                yield break;
            }

            isPaused = pause;
            if (pause)
            {
                timeScaleBeforePause = Time.timeScale;
                Time.timeScale = 0f;
                DisableTracking();
                if (OnPaused != null)
                {
                    OnPaused(this);
                }
            }
            else
            {
                Time.timeScale = timeScaleBeforePause;
                EnableTracking();
                if (OnUnpaused != null)
                {
                    OnUnpaused(this);
                }
            }
        }

        private void FindMissingParts()
        {
            if (hands.Count == 0)
            {
                hands.AddRange(GetComponentsInChildren<HandController>(true));
            }
            if (head == null)
            {
                head = GetComponentInChildren<HeadController>(true);
            }
            if (hmdCamera == null && head != null)
            {
                hmdCamera = head.GetComponentInParent<Camera>();
            }
            if (hmdCamera == null)
            {
                hmdCamera = GetComponentInChildren<Camera>(true);
            }
            if (headOrigin == null && hmdCamera != null)
            {
                headOrigin = hmdCamera.transform.parent;
            }
            if (screenFader == null)
            {
                screenFader = GetComponentInChildren<ScreenFader>(true);
            }
        }
    }
}
