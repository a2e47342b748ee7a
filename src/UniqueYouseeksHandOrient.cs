using UnityEngine;

/// <summary>
/// Moves and rotates this object onto an attach point so that the
/// hand orient transform lines up with that point.
/// </summary>
public class UniqueYouseeksHandOrient : MonoBehaviour {
    [SerializeField] private Transform handOrient;

    private Vector3 GetPositionOffset(Transform initialPoint) {
        return initialPoint.transform.InverseTransformPoint(handOrient.position);
    }

    public void AlignTo(Transform attachPoint) {
        Debug.Log("Trying");
        transform.position = attachPoint.position;

        var temp = handOrient;
        transform.localRotation = Quaternion.Euler(180, 0, 0);
        // handOrient's world rotation is read after the line above has already changed this
        // transform.
        transform.localRotation = Quaternion.Inverse(temp.rotation) * transform.rotation;

        Vector3 scale = transform.localScale;
        Vector3 offset = -transform.InverseTransformPoint(temp.position - attachPoint.TransformVector(GetPositionOffset(attachPoint)));
        // InverseTransformPoint divides by scale but Translate in self space does not, so scale is
        // multiplied back: scale 2 and local offset 0.5 moves 1 world unit.
        offset.x *= scale.x;
        offset.y *= scale.y;
        offset.z *= scale.z;
        transform.Translate(offset);
    }
}
