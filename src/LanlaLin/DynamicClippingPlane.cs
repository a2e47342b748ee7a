using UnityEngine;

namespace LanlaLin
{
	[RequireComponent(typeof(Camera))]
	public class DynamicClippingPlane : MonoBehaviour
	{
		public enum ClipMode
		{
			Distance,   // adjusts the camera's near or far clip distance
			ExactPlane  // passes an exact plane to shaders, see Shader.SetGlobalVector(clippingPlaneParamId, ...)
		}

		public enum ClipSide
		{
			Behind,
			InFront
		}

		[SerializeField]
		public Transform anchor;

		[SerializeField]
		public ClipMode mode;

		[SerializeField]
		public ClipSide side;

		[SerializeField]
		public float offset;

		private Camera cam;
		private int clippingPlaneParamId;
		/// <summary>
		/// This is a fallback floor. Start replaces it with the HMD camera's near clip when one is
		/// available.
		/// </summary>
		private float minNearClipDist = 0.04f;

		#region UNITY_METHODS
		private void Awake()
		{
			cam = GetComponent<Camera>();

			clippingPlaneParamId = Shader.PropertyToID("g_vClippingPlane"); // unused unless ExactPlane mode
		}

		private void OnDisable()
		{
			float preCullClip = cam.nearClipPlane;
			float postCullClip = cam.farClipPlane;
			float fov = cam.fieldOfView;

			// Cache clip and FOV values and reset camera to unclipped behavior
			cam.ResetProjectionMatrix();
			cam.nearClipPlane = preCullClip;
			cam.farClipPlane = postCullClip;
			cam.fieldOfView = fov;

			// The mode is checked at disable time, so switching away from ExactPlane while enabled
			// leaves the global vector set.
			if (mode == ClipMode.ExactPlane)
			{
				// Clear shader properties since this disables the mask range "clip plane"
				Shader.SetGlobalVector(clippingPlaneParamId, Vector4.zero);
			}
		}

		private void Start()
		{
			if (LanlaLinStorage.no_instantiate_instance != null && LanlaLinStorage.no_instantiate_instance.MasterHMDAndInputController != null)
			{
				minNearClipDist = LanlaLinStorage.no_instantiate_instance.MasterHMDAndInputController.HMDCamera.nearClipPlane;
			}
		}

		/// <summary>
		/// Distance mode values are not restored after rendering. They persist until OnDisable
		/// resets the projection.
		/// </summary>
		private void OnPreCull()
		{
			// Nothing to do if disabled
			if (!enabled)
			{
				return;
			}

			// Validate there is an anchor to calculate the plane intersection and skip the draw step otherwise
			if (anchor == null)
			{
				return;
			}

			if (mode == ClipMode.ExactPlane)
			{
				// Set shader property to pass into the shader and use for pixel clip in arbitrary objects.
				Vector4 clipPlane = (Vector4)anchor.forward;
				// The plane is stored as (normal, distance). For example, an anchor at (0,0,2)
				// facing +z gives (0,0,1,2). InFront negates all four parts, so the shader clips
				// the opposite half-space.
				clipPlane.w = Vector3.Dot(anchor.position, anchor.forward);

				Shader.SetGlobalVector(clippingPlaneParamId, (side == ClipSide.Behind) ? clipPlane : -(clipPlane));
			}
			else if (mode == ClipMode.Distance)
			{
				// Set pre or post cull clip to camera property based on which side
				float camToAnchor = Vector3.Dot(anchor.position - cam.transform.position, cam.transform.forward) + offset;

				if (side == ClipSide.Behind)
				{
					// Can't set a near clip for cameras in the same position, but we just need something uber small anyhow
					cam.nearClipPlane = Mathf.Max(camToAnchor, this.minNearClipDist);
				}
				else
				{
					cam.farClipPlane = camToAnchor;
				}
			}
		}

		private void OnPostRender()
		{
			// Nothing to do if disabled
			if (!enabled)
			{
				return;
			}

			// Validate there is an anchor to calculate the plane intersection and skip the draw step otherwise
			if (anchor == null)
			{
				return;
			}

			// Cleared after each render so the shared global does not clip other cameras with this
			// plane.
			if (mode == ClipMode.ExactPlane)
			{
				// Clear shader properties since this disables the mask range clip plane
				Shader.SetGlobalVector(clippingPlaneParamId, Vector4.zero);
			}
		}
		#endregion
	}
}
