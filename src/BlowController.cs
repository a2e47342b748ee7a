/*
 * Blows on collected items in cycles: while the trigger holds any items, it calls BlowOneFrame on
 * each non-null item every frame for blowDuration seconds, then waits blowDelay seconds before it
 * can blow again.
 */
using UnityEngine;
using System.Collections;

public class BlowController : MonoBehaviour 
{
	//-----------------
	// Variables

	[SerializeField] private BlowableItemRigidbodyEnterExitTriggerEvents trigger;

	private bool isBlowing;
	private bool isCoolingDown;

	[SerializeField] private float blowDuration = 1f;
	[SerializeField] private float blowDelay = 1f;


	//-----------------
	// MonoBehaviour Functions
	
	void Update () 
	{
		if (trigger.CollectionList.Count > 0 && !isCoolingDown && !isBlowing) {
			StartCoroutine(BeginBlowing());
		}

		if (isBlowing) {
			for (int i = 0; i < trigger.CollectionList.Count; i++) {
				if (trigger.CollectionList[i] != null) {
					trigger.CollectionList[i].BlowOneFrame();
				}
			}
		}
	}


	//-----------------
	// Coroutines

	private IEnumerator BeginBlowing() {
		isBlowing = true;

		yield return new WaitForSeconds(blowDuration);

		isBlowing = false;
	
		// StartCoroutine runs BeginCooldown at once up to its first yield, so isCoolingDown is
		// already true before the next Update could start another blow.
		StartCoroutine(BeginCooldown());
	}

	private IEnumerator BeginCooldown() {
		isCoolingDown = true;
		
		yield return new WaitForSeconds(blowDelay);
		
		isCoolingDown = false;
	}
}
