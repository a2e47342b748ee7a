using UnityEngine;

namespace LanlaLin
{
    // Copies a pose from one reference space into another. As a component, it makes its transform
    // hold the pose that source has relative to sourceRoot, relative to mimicRoot instead (a null
    // root is world space).
    public class MimicTransform : MonoBehaviour
    {
        public Transform source;
        public Transform sourceRoot;
        public Transform mimicRoot;

        private void LateUpdate()
        {
            if (source != null)
            {
                Mimic(source, sourceRoot, transform, mimicRoot);
            }
        }

        // Puts target where obj is, re-expressed from fromSpace in toSpace: position, rotation and
        // scale (scaled by the spaces' X scale ratio). mirror reflects through the space's local
        // XY plane, so a mirrored double faces back, its left and right swapped. obj and target
        // may be the same transform.
        public static void Mimic(Transform obj, Transform fromSpace, Transform target, Transform toSpace, bool mirror = false)
        {
            Vector3 position = obj.position;
            Vector3 forward = obj.forward;
            Vector3 up = obj.up;
            Vector3 scale = obj.lossyScale;
            if (fromSpace != null)
            {
                position = fromSpace.InverseTransformPoint(position);
                forward = fromSpace.InverseTransformDirection(forward);
                up = fromSpace.InverseTransformDirection(up);
                scale /= fromSpace.lossyScale.x;
            }
            if (mirror)
            {
                position.z = -position.z;
                forward.z = -forward.z;
                up.z = -up.z;
            }
            if (toSpace != null)
            {
                position = toSpace.TransformPoint(position);
                forward = toSpace.TransformDirection(forward);
                up = toSpace.TransformDirection(up);
                scale *= toSpace.lossyScale.x;
            }
            target.SetPositionAndRotation(position, Quaternion.LookRotation(forward, up));
            if (target.parent != null)
            {
                Vector3 parentScale = target.parent.lossyScale;
                scale = new Vector3(scale.x / parentScale.x, scale.y / parentScale.y, scale.z / parentScale.z);
            }
            target.localScale = scale;
        }
    }
}
