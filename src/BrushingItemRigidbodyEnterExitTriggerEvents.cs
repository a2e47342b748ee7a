using UnityEngine;
/// <summary>
/// Marker component that BrushingItem looks for on colliders entering or leaving its trigger.
/// </summary>
public class BrushingItemRigidbodyEnterExitTriggerEvents : MonoBehaviour {
}
