/*
 * Keeps a grabbable chip tethered to this object by a tendon until something breaks it: attaching
 * the item to a point, player death, grabbing the chip with the wrist handler's hand, or pulling
 * it too far away. Detaching destroys the joints and follow components and plays a break sound
 * while the tendon is visible. LateUpdate then shrinks the tendon to nothing and hides it. On
 * enable, the chip is moved to the transient scene root and enlarged, and the damping joint is
 * softened over about a second.
 */
using UnityEngine;
using System.Collections;
using LanlaLin;
using LanlaLin.Audio;

public class ReplaceOnBreak : MonoBehaviour {

	[SerializeField]
	private GrabbableItem disableGrab;
	[SerializeField]
	private GameObject chipObject;
	public bool isDone;
	[SerializeField]
	private GameObject tendon;
	[SerializeField]
	private Transform tendonStart;
	[SerializeField]
	private Transform tendonEnd;
	private float dist;
	[SerializeField]
	private float maxDist;
	[SerializeField]
	private FixedJoint tendonJoint;
	[SerializeField]
	private SmoothFollow tendonSmoothFollow;
	[SerializeField]
	private LanlaLin.AttachableItem item;
	[SerializeField]
	private OpenWristInteractionHandler wristInteractionHandler;
	[SerializeField]
	private SpringJoint dampingJoint;
	[SerializeField]
	private FollowWhenPlayerTeleports followPlayer;

	[Header("Audio Settings")]
	[SerializeField]
	private AudioClip tendonBreakClip;

	bool hasBeenInitialized;

	void OnEnable() {
		item.OnAttach += AttachableItem_OnAttach;
		disableGrab.OnGrabbed += OnChipGrabbed;
		chipObject.transform.SetParent(GlobalStorage.Instance.GetTransientSceneRoot());
		chipObject.transform.localScale = Vector3.one * 1.3f;
		DeathController.Instance.OnDeath += OnDeath;

		if(dampingJoint!=null) {
			this.StartCoroutine(LerpDownDamping());
		}
	}

	/// <summary>
	/// Mathf.Lerp clamps t, so the damper moves from 100000 toward 100 as t reaches 1 (about 50050
	/// at t = 0.5), and the loop ends once t passes 1.
	/// </summary>
	IEnumerator LerpDownDamping() {
		float t = 0;
		while (t <= 1f) {
			t += Time.deltaTime;
			dampingJoint.damper = Mathf.Lerp(100000, 100, t);
			yield return null;
		}
	}

	private void OnDeath() {
		Detatch();
	}

	void OnDisable() {
		item.OnAttach -= AttachableItem_OnAttach;
		disableGrab.OnGrabbed -= OnChipGrabbed;
		if (DeathController.Instance != null) {
			DeathController.Instance.OnDeath -= OnDeath;
		}

	}

	private void AttachableItem_OnAttach(LanlaLin.AttachableItem itemAttached, LanlaLin.AttachablePoint attachPoint) {
		Detatch();

		StartCoroutine(WaitAndReset());
	}


	void LateUpdate() {
		if (isDone && tendon.activeSelf) {
			// The x scale drops by 0.02 per frame, so starting from 1 it reaches 0 after 50
			// frames, and the tendon is then deactivated.
			tendonStart.localScale = Vector3.MoveTowards(tendonStart.localScale, new Vector3(0f, 1, 1), 0.02f);
			if (tendonStart.localScale.x <= 0) {
				tendon.SetActive(false);
			}
		}
		if (disableGrab != null) {
			dist = Vector3.Distance(transform.position, disableGrab.transform.position);
			if(dist<maxDist) {
				hasBeenInitialized=true;
			}

			if (!isDone) {
				// Beyond maxDist the tether breaks only while the chip is in hand; beyond 10 units
				// it breaks even when the chip isn't held.
				if (dist > maxDist && disableGrab.IsCurrInHand) {
					Detatch();
				}else if(dist>10 && !isDone) {
					Detatch();
				}
			}
		}
		
	}

	void OnChipGrabbed(GrabbableItem obj) {
		if (obj.CurrInteractableHand == wristInteractionHandler.InteractionHand) {
			Detatch();
		}
	}

	public void Detatch() {
		
		if(followPlayer!=null) {
			Destroy(followPlayer);
		}

		disableGrab.OnGrabbed -= OnChipGrabbed;
		if (DeathController.Instance != null) {
			DeathController.Instance.OnDeath -= OnDeath;
		}
		isDone = true;
		if (isDone && tendon.activeSelf) {
			AudioManager.Instance.Play(this.tendonBreakClip, this.tendonEnd, 1f, 1f);
		}

		if (tendonJoint != null) {
			Destroy(tendonJoint);
		}

		if(tendonSmoothFollow!=null) {
			Destroy(tendonSmoothFollow);
		}

		if(dampingJoint!=null) {
			Destroy(dampingJoint);
		}
	}

	/// <summary>
	/// Waits 1.4 seconds after the attach before resetting the wrist.
	/// </summary>
	IEnumerator WaitAndReset() {
		yield return new WaitForSeconds(1.4f);
		wristInteractionHandler.wristOpener.ResetWrist(true);
	}

}
