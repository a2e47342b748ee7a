/*
 * Holds capture box settings and, when the object is selected in the editor, draws the box in red,
 * rotated by CaptureEulers relative to this object.
 */
using UnityEngine;

public class TroyBoyCaptureParams : MonoBehaviour
{
	public Vector3 CaptureCenter;
	public Vector3 CaptureEulers;
	public Vector3 CaptureSize = Vector3.one;
	public Vector3 CaptureCamRotateAmount = Vector3.up;
	
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.red;
		Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation * Quaternion.Euler(CaptureEulers), transform.localScale);
		Gizmos.DrawWireCube(CaptureCenter, CaptureSize);
	}
}
