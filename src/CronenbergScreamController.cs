using UnityEngine;
using LanlaLin.Audio;
using LanlaLin;

/// <summary>
/// Randomizes list of Audio Clips. Plays through list in order, and randomly selected a screaming Cronenberg when played.
/// </summary>
public class CronenbergScreamController : MonoBehaviour
{
	[SerializeField]
	private AudioSourceHelper audioSourceHelper;
	[SerializeField]
	private AudioClip[] screamingCronenberg;
	private ElementSequence<AudioClip> randomCronenberg;

	void Awake() {
		// Built in Awake from the inspector array, so the sequence exists before any scream is
		// requested.
		randomCronenberg = new ElementSequence<AudioClip> (screamingCronenberg);
	} 

	private void PlayNextScream()
	{
		// Each call takes the next clip from the sequence.
		audioSourceHelper.Play (randomCronenberg.GetNext ());
	}
}
