using UnityEngine;

/// <summary>
/// Moves this object under the transient scene root whenever it is enabled.
/// </summary>
public class UnparentOnCreate : MonoBehaviour {
	/// <summary>
	/// Runs on every enable, so re-enabling under another parent moves it back.
	/// </summary>
	private void OnEnable() {
		transform.SetParent(GlobalStorage.Instance.GetTransientSceneRoot());
	}
}
