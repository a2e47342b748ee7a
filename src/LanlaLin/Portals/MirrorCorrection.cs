/*
 * Moves and turns this mesh so that it mirrors whichever camera is rendering, across
 * planeTransform, but only while the player is in the zone whose UniqueObjectData matches
 * zoneData. On Start and on every teleport it checks that match and then subscribes or
 * unsubscribes the correction from the pre-cull events of the HMD and external background slice
 * cameras. On a match it also caches a base matrix. Each pre-cull then combines that base with the
 * camera's mirrored offset to set this transform.
 */
using UnityEngine;
using LanlaLin.Teleportation;

namespace LanlaLin.Portals
{
	/// <summary>
	/// Serves as an example on how to bias a portal mesh towards a certain perspectve when rendering.
	/// Put this on your portal mesh and specify which zone you'd like to use for the correction 
	/// </summary>
	public class MirrorCorrection : MonoBehaviour
	{
		[SerializeField] private Transform planeTransform;
		[SerializeField] private UniqueObjectData zoneData;
		[SerializeField] private bool correctForHmdCam = true;
		[SerializeField] private bool correctForExternalCam = true;

		/// <summary>
		/// Base pose that every correction builds on; set only by CacheOriginalMirrorZoneMatrix.
		/// </summary>
		private Matrix4x4 origMirrorZoneMat;



		#region mono

		private void OnEnable ()
		{
			GlobalStorage.Instance.TeleportationController.OnTeleport += TeleportationController_OnTeleport;
		}

		private void OnDisable ()
		{
			if (GlobalStorage.no_instantiate_instance!=null) {
				GlobalStorage.no_instantiate_instance.TeleportationController.OnTeleport -= TeleportationController_OnTeleport;
			}
		}

		private void OnDestroy ()
		{
			if (GlobalStorage.no_instantiate_instance!=null) {
				SetShouldCorrect( false );
			}
		}

		private void Start ()
		{
			TeleportZone currZone = GlobalStorage.Instance.TeleportationController.CurrentZone;
			SetShouldCorrect( currZone.UniqueObjectData == zoneData );
			// With no match this passes null, so the mesh's own current pose becomes the base.
			CacheOriginalMirrorZoneMatrix( (currZone.UniqueObjectData == zoneData) ? currZone.transform : null );
		}

		#endregion //mono

		private void CacheOriginalMirrorZoneMatrix(Transform playerZoneTransform = null) {

			if (playerZoneTransform != null) {
				Vector3 relPos = planeTransform.InverseTransformPoint( playerZoneTransform.position );
				// Negating local z reflects the zone's position through the plane; a point 2 units
				// in front ends 2 units behind.
				relPos.z = -relPos.z;

				origMirrorZoneMat = Matrix4x4.TRS( planeTransform.TransformPoint(relPos), playerZoneTransform.rotation, playerZoneTransform.localScale );

			} else {
				// Keeps the current world pose, so the position and rotation writes below leave
				// the object where it is.
				origMirrorZoneMat = transform.localToWorldMatrix;
			}

			transform.position = origMirrorZoneMat.GetPosition();
			transform.rotation = origMirrorZoneMat.GetRotation();
		}

		private void CorrectForCamera(Transform camTransform) {
			//account for vive cams not being local input to game
			Vector3 camPosOffset = transform.InverseTransformPoint( camTransform.position );
			Vector3 camAngleOffset = (Quaternion.Inverse(transform.rotation) * camTransform.rotation).eulerAngles;

			// Maps this object's local space into the camera's local space.
			Matrix4x4 srcToDestMat = camTransform.worldToLocalMatrix * transform.localToWorldMatrix;

			// Mirrors the camera offset across the local xy plane by flipping only its z.
			Vector3 correctPos = new Vector3( camPosOffset.x, 
													camPosOffset.y,
			                                 -camPosOffset.z );


			// Mirrors the relative rotation: yaw becomes 180 minus yaw and roll is negated, so a
			// yaw of 30 becomes 150.
			Vector3 correctDir = new Vector3(	camAngleOffset.x,
			                                 180f - camAngleOffset.y,
			                                 -camAngleOffset.z );


			float playspaceScalar = LanlaLinStorage.no_instantiate_instance.PlayspaceScalar;
			// Scales the mirrored offset by the playspace scalar.
			Matrix4x4 correctOffsetMat = Matrix4x4.TRS( correctPos, Quaternion.Euler(correctDir), Vector3.one * playspaceScalar );
		

			//correction math
			Matrix4x4 srcZoneMat = origMirrorZoneMat * correctOffsetMat * srcToDestMat;

			//apply correction
			transform.position = (Vector3)srcZoneMat.GetColumn(3);
			// Takes the forward direction from column 2 and the up direction from column 1 of the
			// combined matrix.
			transform.rotation = Quaternion.LookRotation( (Vector3)srcZoneMat.GetColumn(2), (Vector3)srcZoneMat.GetColumn(1) );
		}

		#region events


		private void TeleportationController_OnTeleport (TeleportZone to, TeleportZone from)
		{
			// A null destination counts as no match, which removes the correction.
			SetShouldCorrect( to != null && to.UniqueObjectData == zoneData );

			//if the zone has a different scale/position than the mirror plane it's not going to work right D:
			//currently forcing it to be at the players tel destination location
			if (to != null && to.UniqueObjectData == zoneData) {
				CacheOriginalMirrorZoneMatrix( (to != null) ? to.transform:null );
			}
		}

		void SetShouldCorrect (bool shouldCorrect)
		{
			Camera camera = null;
			CameraEventsListener cameraEventsListener = null;

			if (correctForHmdCam) {
				camera = GlobalStorage.Instance.RenderSliceManager.GetHmdSliceCamera(RenderSlice.Background);
				if (camera != null) {
					cameraEventsListener = camera.GetComponent<CameraEventsListener>();
					if (shouldCorrect) {
						// Removing before adding keeps a single subscription even when this runs
						// several times with true.
						cameraEventsListener.OnPreCullEvent -= SliceCamera_OnPreCullEvent;
						cameraEventsListener.OnPreCullEvent += SliceCamera_OnPreCullEvent;
					} else {
						cameraEventsListener.OnPreCullEvent -= SliceCamera_OnPreCullEvent;
					}
				}
			}

			if (correctForExternalCam) {
				camera = GlobalStorage.Instance.RenderSliceManager.GetExternalSliceCamera(RenderSlice.Background);
				if (camera != null) {
					cameraEventsListener = camera.GetComponent<CameraEventsListener>();
					if (shouldCorrect) {
						cameraEventsListener.OnPreCullEvent -= SliceCamera_OnPreCullEvent;
						cameraEventsListener.OnPreCullEvent += SliceCamera_OnPreCullEvent;
					} else {
						cameraEventsListener.OnPreCullEvent -= SliceCamera_OnPreCullEvent;
					}
				}
			}
		}

		void SliceCamera_OnPreCullEvent (Camera cam)
		{
			// OnDisable leaves the pre-cull subscription in place, so a disabled component skips
			// the correction here.
			if (enabled) {
				CorrectForCamera(cam.transform);
			}
		}

		#endregion //events



	}
}
