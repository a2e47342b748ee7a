/*
 * Shows a frame rate and the Mono heap sizes in a UI Text, rebuilt every frame. The rate is
 * averaged over windows of about updateRate seconds. When the attached GrabbableItem is released,
 * the Rigidbody is made kinematic so that the panel holds its place.
 */
using UnityEngine;
using UnityEngine.UI;

namespace LanlaLin
{
	public class DebugProfiler : MonoBehaviour
	{
		[SerializeField]
		Text profilerText;

		GrabbableItem grabbableItem;
		Rigidbody consoleRigidBody;

		int frameCount = 0 ;
		double timeAccumulator = 0.0;
		double fps = 0.0;
		/// <summary>
		/// Length in seconds of each frame-rate averaging window.
		/// </summary>
		double updateRate = 0.5; // 1.0 = 1 second, 0.5 = 500ms


		void Awake()
		{
			grabbableItem = GetComponent<GrabbableItem>();
			consoleRigidBody = GetComponent<Rigidbody>();
		}

		void Update () 
		{
			UpdateFPS();
			UpdateProfilerText();
		}

		void OnEnable()
		{
			grabbableItem.OnReleased += OnProfilerReleased;
		}

        void OnDisable()
		{
			grabbableItem.OnReleased -= OnProfilerReleased;
		}

		void OnProfilerReleased(GrabbableItem item)
		{
			consoleRigidBody.isKinematic = true;
		}

		private void UpdateFPS()
		{
			this.frameCount ++;
			this.timeAccumulator += Time.deltaTime;
			if (this.timeAccumulator > this.updateRate)
			{
				// Example: 31 frames over 0.51 s gives about 60.8. The time beyond updateRate
				// carries into the next window, while the frame count restarts at zero.
				this.fps = this.frameCount / this.timeAccumulator;
				this.frameCount = 0;
				this.timeAccumulator -= this.updateRate;
			}
		}

		private void UpdateProfilerText()
		{
			string buffer = string.Empty;

			buffer += FormatProfilerLine("FPS", ((int)fps).ToString(), "#00ff00");
			buffer += FormatProfilerLine("Heap", Profiler.GetMonoHeapSize().ToString("N0") + "bytes", "white", "\n");
			// The FPS and Heap lines each end with "\n", and the Used line ends with nothing, so
			// the text has no trailing empty line.
			buffer += FormatProfilerLine("Used", Profiler.GetMonoUsedSize().ToString("N0") + "bytes", "white", string.Empty);

			// Post the message.
			profilerText.text = buffer;

		}

		string FormatProfilerLine(string label, string value, string valueColor, string lineEnd = "\n")
		{
			return "<color=#cdcdcd>" + label + ":</color> <color=" + valueColor + ">" + value + "</color>" + lineEnd;
		}

	}
}
