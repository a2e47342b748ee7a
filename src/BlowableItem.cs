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
		// Fires on every frame once endBlowing has passed, also before the first blow, since
		// endBlowing starts at 0.
		if (Time.time >= endBlowing) {
			isBlowing = false;
			
			if (OnEndBlowing != null) {
				OnEndBlowing(this);
			}
		}
	}

	public void BlowOneFrame() {
		if (isBlowing == false) {
			// Further calls don't extend the end time, so under a steady blower a new begin is
			// raised roughly every 0.1 s.
			endBlowing = Time.time + endBlowDelay;
			isBlowing = true;

			if (OnBeginBlowing != null) {
				OnBeginBlowing(this);
			}
		}
	}
}
