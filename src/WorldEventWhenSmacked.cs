/*
 * Raises a world event when any rigidbody in the smack trigger moves fast enough, then ignores
 * smacks for minSecsBetweenSmacks seconds. The event is raised on the set world item, or else on
 * the smacking object's own WorldItem if it has one.
 */
using UnityEngine;

using LanlaLin;







public class WorldEventWhenSmacked : MonoBehaviour 
{
	//-----------------
	// Variables

	[SerializeField] private WorldEventData worldEventToCallOnSmack;

	[Tooltip("If blank, will use the worldItem of the object that did the smacking")]
	[SerializeField] private WorldItem worldItemToCallEventOn;

	[SerializeField] private RigidbodyEnterExitTriggerEvents smackTrigger;

	private float smackDelay = 0f;

	[SerializeField] private float requiredSmackVelocity = 2;
	[SerializeField] private float minSecsBetweenSmacks = 1;

	
	//-----------------
	// MonoBehaviour Functions
	
	void Update () 
	{
		if ( smackDelay > 0 ) {
			smackDelay -= Time.deltaTime;
			return;
		}

		if (smackTrigger == null) {
			return;
		}

		foreach (var rigidbodyTriggerInfo in smackTrigger.ActiveRigidbodiesTriggerInfo) {
			// The threshold is compared with the squared speed, so the default 2 is passed at
			// about 1.41 units per second.
			if (rigidbodyTriggerInfo.Rigidbody != null &&
				rigidbodyTriggerInfo.Rigidbody.velocity.sqrMagnitude >= requiredSmackVelocity) {
				smackDelay = minSecsBetweenSmacks;

				if (worldItemToCallEventOn != null) {
					WorldEventsManager.Instance.EventOccurredSingleItem(worldItemToCallEventOn.Data, worldEventToCallOnSmack.WorldEventName);
				}
				else {
					var worldItem = rigidbodyTriggerInfo.Rigidbody.gameObject.GetComponent<WorldItem>();
					if (worldItem != null) {
						WorldEventsManager.Instance.EventOccurredSingleItem(worldItem.Data, worldEventToCallOnSmack.WorldEventName);
					}
				}
			}
		}
	}
}
