/*
 * Relays the camera's pre-cull, pre-render and post-render callbacks as C# events. Each event
 * passes the camera cached in Awake, so other components can act on this camera's render stages.
 */
using UnityEngine;
using System;

namespace LanlaLin
{
	/// <summary>
	/// Just a utility class to listen for render events and trigger appropriate actions
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class CameraEventsListener : MonoBehaviour
	{
		/// <summary>
		/// Cached in Awake so each render callback hands subscribers the same camera without a
		/// GetComponent lookup per frame.
		/// </summary>
		private Camera cam;

		public event Action<Camera> OnPreCullEvent;
		public event Action<Camera> OnPreRenderEvent;
		public event Action<Camera> OnPostRenderEvent;

		#region UNITY_METHODS
		private void Awake()
		{
			this.cam = GetComponent<Camera>();
		}

		void OnPreCull()
		{
			if (OnPreCullEvent != null)
			{
				OnPreCullEvent(this.cam);
			}
		}

		void OnPreRender()
		{
			if (OnPreRenderEvent != null)
			{
				OnPreRenderEvent(this.cam);
			}
		}

		void OnPostRender()
		{
			if (OnPostRenderEvent != null)
			{
				OnPostRenderEvent(this.cam);
			}
		}
		#endregion
	}
}
