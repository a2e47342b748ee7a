using UnityEngine;
using LanlaLin.Audio;
using LanlaLin;
/// <summary>
/// Brushing item. Plays its brushing sound while a brushable object is inside the trigger.
/// </summary>
public class BrushingItem : MonoBehaviour
{
	[SerializeField]
	private AudioSourceHelper audiosourceHelper;

	/// <summary>
	/// Only colliders whose own GameObject has the marker count. No count is kept, so the first
	/// marker collider to leave stops the sound.
	/// </summary>
	public void OnTriggerEnter(Collider other)
	{
		
		BrushingItemRigidbodyEnterExitTriggerEvents item = other.GetComponent<BrushingItemRigidbodyEnterExitTriggerEvents>();
		if(item != null)
		{
			StartBrushing();
		}
	}

	public void OnTriggerExit(Collider other)
	{
		BrushingItemRigidbodyEnterExitTriggerEvents item = other.GetComponent<BrushingItemRigidbodyEnterExitTriggerEvents>();
		if(item != null)
		{
			StopBrushing();
		}
	}

	private void StartBrushing()
	{
		audiosourceHelper.Play();
	}

	private void StopBrushing()
	{
		audiosourceHelper.Stop();
	}
}
