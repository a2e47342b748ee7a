using System;
using UnityEngine;

namespace LanlaLin
{
    // One tracked hand of the rig. It knows its side, its tracking-space origin and its two tracked
    // controllers: the hardware one (SteamVR or Oculus) and the debug one. The hardware controller
    // answers input unless the rig runs in debug mode (no VR runtime) or the hand has none; only that
    // controller stays enabled, and it drives the hand's haptics.
    public class HandController : MonoBehaviour
    {
        [SerializeField]
        private Handedness handedness = Handedness.Unknown;
        [SerializeField]
        private Transform origin;
        [SerializeField]
        private TrackedController hardwareTrackedController;
        [SerializeField]
        private Debug_TrackedInputController debugTrackedController;

        private InteractionHandController interactionHandController;
        private MasterHMDAndInputController rig;

        public event Action<Handedness> OnHandednessChange;

        public Handedness Handedness
        {
            get { return handedness; }
        }

        public InteractionHandController InteractionHandController
        {
            get
            {
                if (interactionHandController == null)
                {
                    interactionHandController = GetComponent<InteractionHandController>();
                }
                return interactionHandController;
            }
        }

        // The hand's tracking-space origin (its parent unless set); teleports and the playspace move it.
        public Transform Origin
        {
            get { return origin != null ? origin : transform.parent; }
        }

        // The transform the tracked controller moves.
        public Transform TrackedTransform
        {
            get { return TrackedController != null ? TrackedController.transform : transform; }
        }

        // The controller that answers this hand's input.
        public TrackedController TrackedController
        {
            get
            {
                TrackedController hardware = GetHardwareTrackedController();
                Debug_TrackedInputController debug = GetDebugTrackedController();
                return hardware == null || (debug != null && IsDebugMode) ? debug : hardware;
            }
        }

        private bool IsDebugMode
        {
            get
            {
                if (rig == null)
                {
                    rig = GetComponentInParent<MasterHMDAndInputController>();
                }
                return rig != null ? rig.DebugModeEnabled : VRPlatform.GetCurrVRPlatformType() == VRPlatformTypes.None;
            }
        }

        public void SetHandedness(Handedness newHandedness)
        {
            if (handedness == newHandedness)
            {
                return;
            }
            handedness = newHandedness;
            if (OnHandednessChange != null)
            {
                OnHandednessChange(newHandedness);
            }
        }

        public TrackedController GetHardwareTrackedController()
        {
            return hardwareTrackedController;
        }

        public Debug_TrackedInputController GetDebugTrackedController()
        {
            return debugTrackedController;
        }

        public void ReleaseAnythingInHand()
        {
            if (InteractionHandController != null)
            {
                InteractionHandController.TryRelease(true, true);
            }
        }

        private void Awake()
        {
            FindTrackedControllers();
        }

        private void Start()
        {
            // Controllers added after Awake (a hand built in code) are picked up here.
            FindTrackedControllers();
            TrackedController used = TrackedController;
            if (hardwareTrackedController != null)
            {
                hardwareTrackedController.enabled = hardwareTrackedController == used;
            }
            if (debugTrackedController != null)
            {
                debugTrackedController.enabled = debugTrackedController == used;
            }

            HapticsController haptics = GetComponent<HapticsController>();
            if (haptics != null && used != null)
            {
                haptics.Init(used);
            }
        }

        private void FindTrackedControllers()
        {
            if (debugTrackedController == null)
            {
                debugTrackedController = GetComponentInChildren<Debug_TrackedInputController>(true);
            }
            if (hardwareTrackedController == null)
            {
                TrackedController[] controllers = GetComponentsInChildren<TrackedController>(true);
                for (int i = 0; i < controllers.Length && hardwareTrackedController == null; i++)
                {
                    if (!(controllers[i] is Debug_TrackedInputController))
                    {
                        hardwareTrackedController = controllers[i];
                    }
                }
            }
        }
    }
}
