using System;
using UnityEngine;

namespace LanlaLin
{
    // Makes this transform follow a target with smoothing. Each smooth factor is the time, in seconds,
    // the follower takes to close about two thirds of the gap; 0 follows exactly.
    public class SmoothFollow : MonoBehaviour
    {
        public Transform target;
        public float positionalSmoothFactor = 0.15f;
        public float rotationalSmoothFactor = 0.15f;

        // Jumps onto the target at once.
        public void SnapToTarget()
        {
            if (target != null)
            {
                transform.position = target.position;
                transform.rotation = target.rotation;
            }
        }

        private void LateUpdate()
        {
            if (target == null)
            {
                return;
            }
            transform.position = Vector3.Lerp(transform.position, target.position, Step(positionalSmoothFactor));
            transform.rotation = Quaternion.Slerp(transform.rotation, target.rotation, Step(rotationalSmoothFactor));
        }

        private static float Step(float smoothFactor)
        {
            return smoothFactor <= 0f ? 1f : 1f - (float)Math.Exp(-Time.deltaTime / smoothFactor);
        }
    }
}
