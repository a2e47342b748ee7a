using UnityEngine;
using UnityEngine.UI;

namespace LanlaLin
{
	/// <summary>
	/// Shows the newest 16 log messages as rich text, fed by Unity's log callback.
	/// </summary>
	public class DebugConsole : MonoBehaviour
	{
		private const int maxLines = 16;

		[SerializeField]
		private Text consoleText;

		[SerializeField]
		private RectTransform rectTransform;

		[SerializeField]
		private CanvasGroup canvasGroup;

		private GrabbableItem grabbableItem;
		private Rigidbody consoleRigidBody;
		private string logBuffer;
		private int lineCount;

        void Awake()
		{
			// The width is forced to 1000 units whatever the prefab sets.
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 1000f);
            grabbableItem = GetComponent<GrabbableItem>();
			consoleRigidBody = GetComponent<Rigidbody>();
		}

		void Update () 
		{

		}

		void OnEnable()
		{
			// Only subscribed while enabled, so messages logged while disabled are never shown.
			// GrabbableItem must be on this object or these lines throw.
			Application.logMessageReceived += OnLogMessageReceived;
			grabbableItem.OnReleased += OnConsoleReleased;
		}

        void OnDisable()
		{
			Application.logMessageReceived -= OnLogMessageReceived;
			grabbableItem.OnReleased -= OnConsoleReleased;
		}

		void OnConsoleReleased(GrabbableItem item)
		{
			// Freezes the panel where it is let go so it stays floating.
			consoleRigidBody.isKinematic = true;
		}

		void OnLogMessageReceived(string message, string stackTrace, LogType type)
		{
			string typeColor;

			if (type == LogType.Error || type == LogType.Exception)
			{
				typeColor = "red";
			}
			else if (type == LogType.Warning)
			{
				typeColor = "yellow";
			}
			else
			{
				typeColor = "white";
			}

			// Prefix the newline if this isn't the first time writing.
			logBuffer += FormatConsoleLine(Time.realtimeSinceStartup.ToString("0000.00"), message, typeColor, lineCount > 0 ? true : false);
			// Each message counts as one line even if it contains newlines. Trimming then cuts
			// up to the newline that starts the next message.
			lineCount++;

			// Throw away any lines after the first max lines.
			while (lineCount > maxLines)
			{
				// Drops the oldest line along with its newline.
				logBuffer = logBuffer.Substring(logBuffer.IndexOf("\n<color=#cdcdcd>") + 1);
				lineCount--;
			}

			// Write the log buffer text into the text display.
			consoleText.text = logBuffer;
		}

		string FormatConsoleLine(string label, string value, string valueColor, bool includeNewLine)
		{
			// The newline is prefixed rather than appended, so the buffer never ends in an empty
			// line and the '\n' before each label always ends the previous entry.
			string lineEnd = includeNewLine ? "\n" : string.Empty;
			return lineEnd + "<color=#cdcdcd>" + label + ":</color> <color=" + valueColor + ">" + value + "</color>";
		}
    }
}
