/*
 * Runs a repair sequence as a coroutine: it turns on the car shield, then fills each checkpoint in
 * turn by one frame's time per frame until it reaches checkPointDuration. A hit on the shield only
 * sets a flag. On its next frame the sequence animates the current checkpoint back to zero before
 * filling resumes. Each checkpoint shows its progress by scrolling its texture and swaps its bulb
 * material when complete, and the status text counts completed checkpoints.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;
using LanlaLin.Audio;
using TMPro;

/// <summary>
/// Handles the repair progress board above the car. Each checkpoint fills up over time
/// while the car shield is up, and the current checkpoint is cleared when the shield is hit.
/// </summary>
public class ShootoutProgressionBoardController : MonoBehaviour 
{
    [System.Serializable]
	public class CheckPoint
	{
		private const float CLEAR_DURATION = 0.5f;
		private const float CRASH_DURATION = 0.3f;

		[SerializeField] private Renderer renderer = null;
		private Material mat = null;
		[SerializeField] private Renderer lightBulb = null;

		private Vector2 UVOffset = Vector2.zero;
		private bool isComplete = false;

		public AudioClip onCompleteAudioClip;
        
		public bool IsComplete
		{
			get { return isComplete; }
		}

		private float currentTime = 0.0f;

		private float startTime = 0.0f;
		private float startValue = 0.0f;
		private float lerp = 0.0f;

		private ShootoutProgressionBoardController controller = null;

		private WaitForSeconds crashDuration = new WaitForSeconds(CRASH_DURATION);

		/// <summary>
		/// Must run before Add or Clear, since both read the controller's duration and materials.
		/// </summary>
		public void Initialize(ShootoutProgressionBoardController ctrl)
		{
			controller = ctrl;

			currentTime = 0;
			ApplyUVOffset();

			lightBulb.material = controller.bulb_Incomplete;
			isComplete = false;
		}
                
		public IEnumerator Clear()
		{
			isComplete = false;

			startTime = Time.time;
			lerp = 0;
			startValue = currentTime;

			// Mathf.Lerp clamps its factor, so the last pass lands exactly on zero even when lerp
			// passes 1.
			while (lerp < 1.0f)
			{
				lerp = (Time.time - startTime) / CLEAR_DURATION;
				currentTime = Mathf.Lerp(startValue, 0, lerp);
				ApplyUVOffset();
				yield return null;
			}

			yield return crashDuration;
		}

		public void Add()
		{
			// Completion is tested before adding, so it is seen on the call after the time reaches
			// the duration.
			isComplete = (currentTime >= controller.checkPointDuration);

			if (!isComplete)
			{
				currentTime += Time.deltaTime;
				ApplyUVOffset();
			}
			else
			{
				lightBulb.material = controller.bulb_Complete;
			}
		}
                
		private void ApplyUVOffset()
		{
			if (mat == null)
			{
				mat = renderer.material;
			}

			// Maps progress to a downward offset: 5 s of a 10 s duration gives -0.074, and time
			// past the duration stays at -0.148.
			UVOffset.y = Mathf.Lerp(0.0f, -0.148f, currentTime / controller.checkPointDuration);
			mat.mainTextureOffset = UVOffset;
		}
	}

	[Header("Debug")]
	[SerializeField] private bool forceStart = false;
	[SerializeField] private bool forceClear = false;

	[Header("References")]
	[SerializeField] private HurtTarget carShield = null;
	[SerializeField] private TextMeshPro statusText = null;

	[Space] 
	[SerializeField] private Material bulb_Complete = null;
	[SerializeField] private Material bulb_Incomplete = null;

	[Space]
	[SerializeField] private CheckPoint[] checkPoints = null;

	[Space]
	[SerializeField] private AudioSourceHelper audioSource = null;
	[SerializeField] private AudioClip clearProgressionAudioClip = null;

	private int currentCheckPointIndex = 0;
	private bool clearCurrentCheckPoint = false;

	[Header("Config")]
	[SerializeField] private float checkPointDuration = 10.0f;

	private void Start()
	{
		if (forceStart)
		{
			StartCoroutine(SystemRepair());
		}

		statusText.text = string.Format("{0} of {1} REPAIRED", currentCheckPointIndex, checkPoints.Length);
	}

	public IEnumerator SystemRepair()
	{
		carShield.gameObject.SetActive(true);
		carShield.OnTargetHit += CarShield_OnTargetHit;

		for (int i = 0; i < checkPoints.Length; ++i)
		{
			checkPoints[i].Initialize(this);
		}

		while (currentCheckPointIndex < checkPoints.Length)
		{
			while (!checkPoints[currentCheckPointIndex].IsComplete)
			{
				if (clearCurrentCheckPoint)
				{
					clearCurrentCheckPoint = false;

					if (clearProgressionAudioClip)
					{
						audioSource.Play(clearProgressionAudioClip);
					}

					// Yielding the enumerator makes the sequence wait for the full clear,
					// including the 0.3 s pause, before filling again.
					yield return checkPoints[currentCheckPointIndex].Clear();
				}
				else
				{
					checkPoints[currentCheckPointIndex].Add();
				}

				yield return null;
			}

			// Completed checkpoints are never cleared again; hits only affect the one in progress.
			++currentCheckPointIndex;
			statusText.text = string.Format("{0} of {1} REPAIRED", currentCheckPointIndex, checkPoints.Length);
		}
                
		carShield.gameObject.SetActive(false);
		carShield.OnTargetHit -= CarShield_OnTargetHit;
	}

	private void CarShield_OnTargetHit(float damage, Vector3 hitPoint, DamageInstigator instigator)
	{
		clearCurrentCheckPoint = true;
	}
}
