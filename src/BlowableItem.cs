using UnityEngine;

using LanlaLin;


public class BlowableItem : CustomItem 
{
	//-----------------
	// Variables

	private float endBlowing;
	private bool isBlowing = false;
	private float endBlowDelay = 0.1f;


	//-----------------
	// Events

	public event System.Action<BlowableItem> OnBeginBlowing;

	public event System.Action<BlowableItem> OnEndBlowing;


	//-----------------
	// MonoBehaviour Functions
	
	void Update () {
		// Fires once when endBlowing has passed after a blow.
		if (isBlowing && Time.time >= endBlowing) {
			isBlowing = false;
			
			if (OnEndBlowing != null) {
				OnEndBlowing(this);
			}
		}
	}

	public void BlowOneFrame() {
		// Each call extends the end time, so a steady blower keeps one begin/end span.
		endBlowing = Time.time + endBlowDelay;
		if (isBlowing == false) {
			isBlowing = true;

			if (OnBeginBlowing != null) {
				OnBeginBlowing(this);
			}
		}
	}
}
