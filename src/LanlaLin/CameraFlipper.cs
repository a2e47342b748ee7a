using UnityEngine;

namespace LanlaLin
{
	/// <summary>
	/// This class flips the image rendered from a camera along the chosen axis.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class CameraFlipper : MonoBehaviour
	{
		public enum FlipAxis
		{
			X = 0,
			Y = 1
		}

		[SerializeField]
		public FlipAxis flipAxis;

		private Camera cam;
		private Matrix4x4 flipMatrix;

		#region UNITY_METHODS
		private void Awake()
		{
			cam = GetComponent<Camera>();
			// flipAxis is read only here, so changing it after Awake has no effect.
			flipMatrix = Matrix4x4.Scale((flipAxis == FlipAxis.X) ? new Vector3(-1, 1, 1) : new Vector3(1, -1, 1));
		}

		private void OnPreCull()
		{
			if (enabled)
			{
				// OnPostRender resets the projection to the unflipped one. Without this the
				// flip would compound every frame.
				cam.projectionMatrix *= flipMatrix;
			}
		}

		private void OnPreRender()
		{
			if (enabled)
			{
				if (cam.stereoTargetEye == StereoTargetEyeMask.Both)
				{
					// The eyes' view matrices are swapped only for the horizontal mirror built in Awake.
					if (flipMatrix.m00 < 0)
						cam.SetStereoViewMatrices(cam.GetStereoViewMatrix(Camera.StereoscopicEye.Right), cam.GetStereoViewMatrix(Camera.StereoscopicEye.Left));
					cam.SetStereoProjectionMatrices(cam.GetStereoProjectionMatrix(Camera.StereoscopicEye.Left) * flipMatrix, cam.GetStereoProjectionMatrix(Camera.StereoscopicEye.Right) * flipMatrix);
				}
				// Mirroring reverses triangle winding, so culling is inverted to keep front faces.
				// It must be reset in OnPostRender, or later rendering is drawn inside out.
				GL.invertCulling = true;
			}
		}

		private void OnPostRender()
		{
			if (enabled)
			{
				cam.ResetProjectionMatrix();
				if (cam.stereoTargetEye == StereoTargetEyeMask.Both)
				{
					cam.ResetStereoViewMatrices();
					cam.ResetStereoProjectionMatrices();
				}
				GL.invertCulling = false;
			}
		}
		#endregion
	}
}
