/*
 * Reacts only when the helmet attaches to the point whose data matches ReactOnThisAttachpointData.
 * In freeplay, or once the end-game stage is reached, it loops random "girl demon" clips from
 * spots around the player's head. Otherwise it starts the band: each music helper plays its clip,
 * and the bee clip plays on movingHelper placed at the head. A detach stops every coroutine and
 * all audio, then re-parents soundLocation back under the helmet.
 */
using UnityEngine;
using LanlaLin.Audio;
using LanlaLin;
using System.Collections;
using LanlaLin.Teleportation;

public class DemonHelmetController : MonoBehaviour
{
	[Tooltip("The Helmet will only make sound when attached to this specific attachpoint")]
	[SerializeField]
	private AttachablePointData ReactOnThisAttachpointData;

	[SerializeField]
	private AudioSourceHelper movingHelper;
	
	[SerializeField, Header("Girl Demon")]
	private Transform soundLocation;
	[SerializeField]
	private AudioClip[] demonClips;
	[SerializeField]
	private ElementSequence<AudioClip> demonRandomizer;
	[SerializeField]
	private ProgressionStageData EndGameProgressionData;
	
	[SerializeField, Header("Music Demons")]
	private AnimationCurve beeMotionCurve;
	[SerializeField]
	private Transform musicParent;
	[SerializeField]
	private AudioSourceHelper[] musicHelpers;
	[SerializeField]
	private AudioClip[] musicClips;
	[SerializeField]
	private AudioClip beeClip;

	private AttachableItem attachable;
	private Transform headLocation;

	private bool isDemonPlaying = false;

	private void Awake()
	{
		demonRandomizer = new ElementSequence<AudioClip>(demonClips);
	}

	private void Start()
	{
		// Cached in Start, so the head transform is available before any attach coroutine reads
		// it.
		headLocation = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform;
	}

	private void OnEnable()
	{
		attachable = GetComponent<AttachableItem>();
		attachable.OnAttach += Attach;
		attachable.OnDetach += Detach;
	}

	private void OnDisable()
	{
		attachable.OnAttach -= Attach;
		attachable.OnDetach -= Detach;
	}

	private void Attach(AttachableItem o, AttachablePoint p)
	{
		if (ReactOnThisAttachpointData == p.Data)
		{
			if (ProgressionManager.Instance.IsFreeplayMode ||
				ProgressionManager.Instance.IsAtOrPastStage(EndGameProgressionData))
			{
				// Moving soundLocation under the scene root keeps the sound from following the
				// helmet while it plays.
				soundLocation.transform.parent = transform.root.transform;
				StartCoroutine(PlayGirlRoutine());
			}
			else
			{
				StartCoroutine(PlayDemonBand());
			}
		}
	}

	private void Detach(AttachableItem o, AttachablePoint p)
	{
		StopAllCoroutines();

		isDemonPlaying = false;
		for (int i = 0; i < musicHelpers.Length; i++)
		{
			musicHelpers[i].Stop();
		}

		movingHelper.Stop();

		movingHelper.enabled = false;

		soundLocation.transform.parent = transform;
	}

	private IEnumerator PlayGirlRoutine()
	{
		movingHelper.enabled = true;
		isDemonPlaying = true;

		while (isDemonPlaying)
		{
			SetAudioSourceToRandomPosition();
			movingHelper.Play(demonRandomizer.GetNext());
			// Waits for the length of the clip just started, so the next clip begins only after it
			// ends.
			yield return new WaitForSeconds(demonRandomizer.Current().length);
		}
	}

	private IEnumerator PlayDemonBand()
	{
		isDemonPlaying = true;

		for (int i = 0; i < musicHelpers.Length; i++)
		{
			// Clips are paired with helpers by index, so musicClips needs at least as many entries
			// as musicHelpers.
			musicHelpers[i].Play(musicClips[i]);
		}

		movingHelper.enabled = true;

		movingHelper.Play(beeClip);
		
		soundLocation.position = headLocation.position;
		
		// While the first helper is still playing, musicParent is reset to world identity rotation
		// at each frame end. This keeps the band's layout from turning with its parent.
		while(musicHelpers[0].IsPlaying)
		{
			musicParent.rotation = Quaternion.identity;
			yield return new WaitForEndOfFrame();
		}
	}

	private void SetAudioSourceToRandomPosition()
	{
		// Each axis gets a value from -2.01 to 2.01, which places the sound inside a cube around
		// the head.
		Vector3 offset = new Vector3(Random.Range(-2.01f, 2.01f), Random.Range(-2.01f, 2.01f), Random.Range(-2.01f, 2.01f));
		soundLocation.position = headLocation.position + offset;
	}
}
