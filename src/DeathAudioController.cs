/*
 * Ramps the mixer's "masterLowpassFreq" parameter when the item is grabbed or released. A grab
 * sweeps it from 22000 down to muffledFreq over muffledTime seconds, and a release sweeps it back
 * up. The switchfloat field chooses the direction. The coroutine reads that field on every frame,
 * so changing it also affects a ramp that is already running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using LanlaLin;
using LanlaLin.Audio;

public class DeathAudioController : MonoBehaviour
{	
	public AudioMixer SpatializerMixer;

	[SerializeField]
	private PickupableItem item;


	[SerializeField]
	private float muffledTime = 3.0f;

	[SerializeField]
	private float muffledFreq = 150.0f;

	float muffleTimePassed = 0;
	/// <summary>
	/// Holds only 1.0 (muffle) or 0.0 (unmuffle), which makes the exact float comparisons in
	/// muffleRoutine dependable.
	/// </summary>
	float switchfloat = 1.0f;
	
	private void Awake()
	{
		
	}

	private void OnEnable()
	{
		item.OnGrabbed += ItemGrabbed;
		item.OnReleased += ItemReleased;

	}

	private void OnDisable()
	{
		item.OnGrabbed -= ItemGrabbed;
		item.OnReleased -= ItemReleased;
	}


	
	void ItemGrabbed(GrabbableItem grabbedItem)
	{
		Debug.Log("Grabbed");
		switchfloat = 1.0f;
		deathMuffle(muffledFreq, muffledTime);
	}
	
	
	void ItemReleased(GrabbableItem grabbedItem)
	{
		Debug.Log("Released");
		switchfloat = 0.0f;
		deathMuffle(muffledFreq, muffledTime);
	}


	
	public void deathMuffle(float muffledFreq = 150f, float muffledTime = 3f)
	{
		StartCoroutine(muffleRoutine());
	}



	/// <summary>
	/// The coroutine reads the serialized muffledTime and muffledFreq fields. For example, with a
	/// muffledTime of 3, at 1.5 s t is 0.5 and the muffle value is about 11075. On the last frame t
	/// can go past 1, but Mathf.Lerp clamps it.
	/// </summary>
	IEnumerator muffleRoutine()
	{
		float muffledTimePassed = 0f;


		while (muffledTimePassed <= muffledTime)
		{
			// if switchfloat is nonzero (weird work around because switchfloat = {0 or 1}) do this
			if (switchfloat == 1.0f)
			{
				//muffle the music
				SpatializerMixer.SetFloat("masterLowpassFreq", Mathf.Lerp(22000f, muffledFreq, muffledTimePassed * 1 / muffledTime));
			}

			// if switchfloat is zero, do this
			if (switchfloat == 0.0f)
			{
				//unmuffle the music
				SpatializerMixer.SetFloat("masterLowpassFreq", Mathf.Lerp(muffledFreq, 22000f, muffledTimePassed * 1 / muffledTime));
			}

			muffledTimePassed += Time.deltaTime;

			yield return null;
		}
	}


}
