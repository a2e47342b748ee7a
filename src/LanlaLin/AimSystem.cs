/*
 * Turns a set of transforms toward a target each time Calculate is called, and fades the aim in
 * and out over 0.25 s when a target is set or cleared. Each AimComponent measures rotations in its
 * FrameOfReference, or else its parent, or else world space. It can aim through an Orient
 * transform, whose rotation is carried onto Transform by a kept offset. Calculate brings the
 * target into that space, builds a look rotation, replaces or clamps yaw and pitch as configured,
 * and eases CurrentRotation toward the result before writing it back with the fade weight. When
 * the target is the head and the current teleport zone is microverseTeleportZone, the aim goes to
 * the microverse machine instead.
 */
using UnityEngine;

namespace LanlaLin
{
    public class AimSystem : MonoBehaviour
    {
        [System.Serializable]
        public class AimComponent
        {
            public Transform Transform;
            [Tooltip("Optional")]
            public Transform FrameOfReference;
            [Tooltip("Optional")]
            public Transform Orient;
            public float Ratio = 1.0f;
            public float Responsiveness = 1.0f;
            public bool UseYaw = true;
            public bool LimitYaw;
            public float MinYaw = -180f;
            public float MaxYaw = 180f;
            public bool UsePitch = true;
            public bool LimitPitch;
            public float MinPitch = -90f;
            public float MaxPitch = 90f;

            /// <summary>
            /// Smoothed aim in frame space. It only advances while a target exists, but it is
            /// applied on every frame of a fade-out.
            /// </summary>
            [System.NonSerialized]
            public Quaternion CurrentRotation;
            [System.NonSerialized]
            public Quaternion TargetRotation;

            /// <summary>
            /// Uses the same frame choice as the two rotation methods below, so positions and
            /// rotations agree: FrameOfReference, else parent, else the point unchanged in world
            /// space.
            /// </summary>
            public Vector3 InverseTransformPoint(Vector3 p)
            {
                if (FrameOfReference != null)
                    return FrameOfReference.InverseTransformPoint(p);

                if (Transform.parent != null)
                    return Transform.parent.InverseTransformPoint(p);

                return p;
            }

            /// <summary>
            /// Gives Orient's world rotation, or Transform's when Orient is unset, relative to the
            /// component's frame. Calculate reads this to keep yaw or pitch when that axis is
            /// switched off.
            /// </summary>
            public Quaternion GetOrientedRotation()
            {
                var rot = (Orient != null) ? Orient.rotation : Transform.rotation;
                var frameRot = (FrameOfReference != null) ? FrameOfReference.rotation : ((Transform.parent != null) ? Transform.parent.rotation : Quaternion.identity);
                return Quaternion.Inverse(frameRot) * rot;
            }

            /// <summary>
            /// offset is Transform's rotation relative to the Orient rotation, and it is reapplied
            /// after the slerp so their relative pose is kept. The slerp starts from the present
            /// world rotation with t = Ratio*weight, so Ratio 0.5 at full weight covers half the
            /// remaining turn on each call.
            /// </summary>
            public void SetOrientedRotation(Quaternion orientedLocalRot, float weight)
            {
                var oriRot = (Orient != null) ? Orient.rotation : Transform.rotation;
                Quaternion offset = Quaternion.Inverse(oriRot) * Transform.rotation;
                var rot = (FrameOfReference != null) ? FrameOfReference.rotation : ((Transform.parent != null) ? Transform.parent.rotation : Quaternion.identity);
                Transform.rotation = Quaternion.Slerp(oriRot, rot * orientedLocalRot, Ratio * weight) * offset;
            }
        }

        [SerializeField]
        private Transform target = null;
        [SerializeField]
        private AimComponent[] aimComponents = null;
        /// <summary>
        /// Fade progress, 0 to 1, stepped by Time.deltaTime / fadeDuration. At 60 fps that is about
        /// 0.067 per frame, so a full fade takes 0.25 s.
        /// </summary>
        private float effect = 0.0f;
        private float fadeDuration = 0.25f;
        [SerializeField] private UniqueObjectData microverseMachine;
        [SerializeField] private UniqueObjectData microverseTeleportZone;
        private Transform microverseMachineTransform;
        public Transform Target { get { return target; } }
        private Transform head;
        private LanlaLin.Teleportation.TeleportationController teleportationController;


        /// <summary>
        /// Flat tangents at both keys make this smoothstep-like: effect 0.25 gives a weight of
        /// about 0.156, and 0.5 gives 0.5.
        /// </summary>
        private static readonly AnimationCurve weightCurve = new AnimationCurve(
            new Keyframe(0, 0, 0, 0),
            new Keyframe(1, 1, 0, 0)
            );

        private void Start()
        {
            head = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform;


            if (microverseMachine != null)
            {
                // Resolved once here. Calculate only reads this cached transform.
                microverseMachineTransform = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<Transform>(microverseMachine);
            }
            teleportationController = GlobalStorage.Instance.TeleportationController;

            SetTarget(target);
        }

        /// <summary>
        /// Returns the component object itself, so field changes take effect on the next Calculate.
        /// </summary>
        public AimComponent GetAimComponent(int index)
        {
            return aimComponents[index];
        }

        public void SetTarget(Transform newTarget)
        {
            // Only a change from no target to a target seeds CurrentRotation from the present
            // pose. Switching between two targets keeps the smoothed rotation, so the turn
            // continues from where it is.
            if (target == null && newTarget != null)
            {
                for (int i = 0; i < aimComponents.Length; i++)
                {
                    AimComponent comp = aimComponents[i];

                    comp.CurrentRotation = comp.GetOrientedRotation();
                }
            }

            target = newTarget;
        }

        /// <summary>
        /// AimSystemManager calls this from LateUpdate, after animation has posed the transforms
        /// for the frame.
        /// </summary>
        public void Calculate()
        {
            if (target != null)
            {
                if (effect < 1.0f)
                    effect = Mathf.Min(1.0f, effect + Time.deltaTime / fadeDuration);
            }
            else
            {
                if (effect > 0.0f)
                    effect = Mathf.Max(0.0f, effect - Time.deltaTime / fadeDuration);
            }

            // Once the fade is fully out, the transforms are left as other code posed them.
            if (effect <= 0.0f)
                return;

            var weight = weightCurve.Evaluate(effect);

            for (int i = 0; i < aimComponents.Length; i++)
            {
                var comp = aimComponents[i];

                Vector3 euler = Vector3.zero;
                // Read before this frame's change, and used for any axis whose Use flag is off.
                var oriRotEuler = comp.GetOrientedRotation().eulerAngles;

                if (target != null)
                {
                    Transform aimTarget = target;
                    if (target == head && microverseMachine != null && microverseTeleportZone != null && teleportationController.CurrentZone.UniqueObjectData == microverseTeleportZone)
                    {
                        aimTarget = microverseMachineTransform;
                    }

                    var targetPos = comp.InverseTransformPoint(aimTarget.position);

                    // eulerAngles returns values in the 0..360 range.
                    euler = Quaternion.LookRotation(targetPos).eulerAngles;

                    if (comp.UseYaw)
                    {
                        // Wraps to -180..180 before clamping. With MinYaw -30, a yaw of 350
                        // becomes -10 and is kept, while 200 becomes -160 and clamps to -30.
                        if (comp.LimitYaw)
                        {
                            while (euler.y > 180) euler.y -= 360;
                            while (euler.y < -180) euler.y += 360;
                            euler.y = Mathf.Clamp(euler.y, comp.MinYaw, comp.MaxYaw);
                        }
                    }
                    else
                        euler.y = oriRotEuler.y;

                    if (comp.UsePitch)
                    {
                        // Same wrap for pitch. For example, 330 becomes -30 and is then clamped
                        // against MinPitch and MaxPitch.
                        if (comp.LimitPitch)
                        {
                            while (euler.x > 180) euler.x -= 360;
                            while (euler.x < -180) euler.x += 360;
                            euler.x = Mathf.Clamp(euler.x, comp.MinPitch, comp.MaxPitch);
                        }
                    }

                    else
                        euler.x = oriRotEuler.x;

                    comp.TargetRotation = Quaternion.Euler(euler);

                    // t = deltaTime * Responsiveness * 8, so at 60 fps with Responsiveness 1 the
                    // rotation closes about 13% of the gap each frame. Slerp clamps t, so a t
                    // above 1 snaps straight to the target.
                    comp.CurrentRotation = Quaternion.Slerp(comp.CurrentRotation, comp.TargetRotation, Time.deltaTime * comp.Responsiveness * 8);
                }

                // This also runs with no target, applying the last CurrentRotation with a
                // shrinking weight during the fade-out.
                comp.SetOrientedRotation(comp.CurrentRotation, weight);
            }
        }
    }
}
