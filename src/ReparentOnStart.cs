/*
 * At Start, reparents this object under newParent, or under the transient scene root when none is
 * set, keeping its world pose.
 */
using UnityEngine;

public class ReparentOnStart : MonoBehaviour {
    [SerializeField]
    private Transform newParent;

    void Start() {
        var parentToSetTo = newParent == null ? this.GetTransientSceneRoot() : newParent;

        transform.SetParent(parentToSetTo, true);
    }
}
