/*
 * Plays a clip when a rigidbody carrying the configured WorldItemData enters a trigger. Matching
 * compares the data by reference to that single asset. Entries while the audio source is still
 * playing are ignored, so repeated entries neither restart nor overlap the clip.
 */
namespace LanlaLin
{
	using LanlaLin.Audio;
	using UnityEngine;

	public class ItemCollectionTriggerAudio : MonoBehaviour
	{
		[SerializeField]
		private RigidbodyEnterExitTriggerEvents rigidbodyEnterExitTrigger;

		[SerializeField]
		private WorldItemData itemDataToTrigger;

		[SerializeField]
		private AudioSourceHelper audioSourceHelper;

		[SerializeField]
		private AudioClip audioToPlay;

		private void OnEnable()
		{
			this.rigidbodyEnterExitTrigger.OnRigidbodyEnterTrigger += this.RigidbodyEnterExitTriggerOnOnRigidbodyEnterTrigger;
		}

		private void OnDisable()
		{
			this.rigidbodyEnterExitTrigger.OnRigidbodyEnterTrigger -= this.RigidbodyEnterExitTriggerOnOnRigidbodyEnterTrigger;
		}

		private void RigidbodyEnterExitTriggerOnOnRigidbodyEnterTrigger(Rigidbody r)
		{
			// The WorldItem is looked up only on the rigidbody's own GameObject; bodies without
			// one are ignored.
			WorldItem worldItem = r.GetComponent<WorldItem>();
			if (worldItem != null && worldItem.Data == this.itemDataToTrigger)
			{
				// The clip is assigned only when starting, so a playing sound is never swapped
				// out.
				if (this.audioSourceHelper.IsPlaying == false)
				{
					this.audioSourceHelper.Clip = this.audioToPlay;
					this.audioSourceHelper.Play();
				}
			}
		}
	}
}
