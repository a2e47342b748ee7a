/*
 * Exposes public entry points that drive a character's props and gaze. A projectile gun is shown,
 * fired, dropped or broken in the hand picked by RightHanded; a laser gun fires; a portal gun is
 * pointed at stored portals; aiming targets the player's head; and the laundry basket is carried.
 * Basket drops and laundry dumps only set flags, and LateUpdate does that work on the next frame.
 * Gaze targets are chosen by name, and when the spine joins the gaze, LateUpdate ramps the weight
 * of two aim components, cached in Awake, up or down.
 */
using UnityEngine;
using System.Collections;
using RootMotion.Dynamics;
using LanlaLin;

public class RickAnimationEventController : MonoBehaviour {

	/// <summary>
	/// GazeAtInternal upper-cases its argument before matching these, so names match regardless of
	/// case.
	/// </summary>
	private const string player = "PLAYER";
	private const string morty = "MORTY";
	private const string watch = "WATCH";
	private const string none = "NONE";
	private const string buttmouth = "LILBUTTMOUTH";

	[SerializeField] private UniqueObjectData laundryBasket;
	[SerializeField] private Transform hand;
	[SerializeField] private Transform leftHand;
	[SerializeField] private bool holdingLaundry;
	[SerializeField] private ProjectileGunController gunController;
	[SerializeField] private ProjectileGunController gunControllerLeft;
	[SerializeField] private LaserGunController rickGunController;
	[SerializeField] private GameObject gunPrefabToThrow;
	[SerializeField] private Animator rick;

	[SerializeField] private PortalGunController portalGunController;
	[SerializeField] private PortalGunController portalGunControllerLeft;

	[SerializeField] private UniqueObjectData[] portals;

	[SerializeField] private AimSystem dramaticAim;
	[SerializeField] private AimSystem wristAim;
	[SerializeField] private Animator animator;
	[SerializeField] private AimSystem lookSystem;

	[SerializeField] private PuppetMaster puppetMaster;
	public bool HoldingLaundry { get { return this.holdingLaundry; } }
	[SerializeField] private UniqueObjectData mortyData;
	[SerializeField] private UniqueObjectData buttmouthData;
	[SerializeField] private UniqueObjectData smartWatchData;

	private bool didFirstBasketDrop;
	[SerializeField] private Vector3 parentedPosition;
	[SerializeField] private Vector3 parentedRotation;
	/// <summary>
	/// Starts empty so LateUpdate's length check skips restoring collisions if the basket was never
	/// picked up.
	/// </summary>
	private Collider[] basketColliders = new Collider[0];

	private bool rightHanded = true;
	public bool RightHanded {
		get {
			return rightHanded;
		}
		set {
			rightHanded = value;
		}
	}

    void Awake() {
		this.spineLookComponent0 = this.lookSystem.GetAimComponent(0);
		this.spineLookComponent1 = this.lookSystem.GetAimComponent(1);
    }

	/// <summary>
	/// Only the gun in the active hand is shown.
	/// </summary>
	public void PullGun() {
		if (rightHanded) {
			gunController.gameObject.SetActive(true);
		} else {
			gunControllerLeft.gameObject.SetActive(true);
		}
	}

	public void ShootGun(float delayDeathAfterShoot) {

        if (this.rightHanded) {
		    gunController.Shoot();
        } else {
		    gunControllerLeft.Shoot();
        }
	}

	public void ShootRickGun() {
		rickGunController.ReadyToFire = true;
		rickGunController.Safety = true;

		rickGunController.Shoot();
	}

	public void PullPortalGun() {
		if (rightHanded) {
			portalGunController.gameObject.SetActive(true);
		} else {
			portalGunControllerLeft.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Hides both portal guns regardless of handedness.
	/// </summary>
	public void HidePortalGun() {
			portalGunController.gameObject.SetActive(false);
			portalGunControllerLeft.gameObject.SetActive(false);
		
	}

	/// <summary>
	/// If no portal component is returned for the index, nothing fires.
	/// </summary>
	public void CreatePortal(int index) {
		var portal = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SwirlyPortalEntranceController>(portals[index]);
		if (portal != null) {
			if (rightHanded) {
				portalGunController.ShootAt(portal);
			} else {
				portalGunControllerLeft.ShootAt(portal);
			}
		}
	}

	/// <summary>
	/// Acts as a toggle. While the basket is held, it is released to the level controller with
	/// physics on. Otherwise it is parented to the right hand, but only if it has never been
	/// dropped, so after the first drop it can't be picked up again.
	/// </summary>
	public void PickUpLaundry() {
		Debug.Log("PICKUP LAUNDRY");
		var basket = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(this.laundryBasket).transform;
		this.basketColliders = basket.GetComponentsInChildren<Collider>();

		//IGNORE SELECT COLLISIONS
		if(puppetMaster!=null) {
			// Each puppet muscle ignores every basket collider while the basket is carried. The
			// drop in LateUpdate or the release here restores these collisions.
			foreach(var muscle in puppetMaster.muscles) {
				foreach(var mcol in muscle.colliders) {
					foreach(var col in basketColliders) {
						// On a first call, with holding false and no drop yet, this passes true;
						// the call that releases passes false, and any later call also passes
						// false.
						PhysicsSafe.IgnoreCollision(mcol, col, !this.holdingLaundry && !didFirstBasketDrop);
					}
				}
			}
		}
		if (this.holdingLaundry) {
			basket.parent = LanlaLin.LanlaLinStorage.Instance.LevelController.transform;
			Rigidbody rb = basket.GetComponent<Rigidbody>();
			rb.isKinematic = false;
            rb.useGravity = true;
			this.holdingLaundry = false;
            didFirstBasketDrop = true;
		} else if (didFirstBasketDrop == false) {
			basket.parent = this.hand;
            // The pose is set after parenting, so parentedPosition and parentedRotation are
            // relative to the hand.
            basket.localPosition = parentedPosition;
            basket.localEulerAngles = parentedRotation;
			this.holdingLaundry = true;
		}
		this.animator.SetBool("HoldingLaundry", this.holdingLaundry);
	}

	void LateUpdate() {
		// The ratio moves at 1 per second, toward 0.25 when gazing with the spine or toward 0
		// otherwise. From 0 it reaches 0.25 after 0.25 s, and then isSpineLookRatioOk stops
		// further changes. Component 1 is set to match component 0 at each step.
		if (!isSpineLookRatioOk) {
			if (isLookingWithSpine) {
				spineLookComponent0.Ratio = Mathf.Min(0.25f, spineLookComponent0.Ratio + (Time.deltaTime * 1f));
				this.spineLookComponent1.Ratio = this.spineLookComponent0.Ratio;
				
				if (spineLookComponent0.Ratio >= 0.25f) {
					isSpineLookRatioOk = true;
				}
			} else {
				spineLookComponent0.Ratio = Mathf.Max(0f, spineLookComponent0.Ratio - (Time.deltaTime * 1f));
				this.spineLookComponent1.Ratio = this.spineLookComponent0.Ratio;

				if (spineLookComponent0.Ratio <= 0f) {
					isSpineLookRatioOk = true;
				}
			}
		}

		if (dropBasketDelayed) {
			Debug.Log("DROP BASKET");
            didFirstBasketDrop = true;
			var basket = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(this.laundryBasket).transform;
			// The basket keeps its world pose while moving under the RicksGarage scene controller,
			// then falls under gravity.
			basket.SetParent(GlobalStorage.Instance.MultiSceneController.GetSceneController("RicksGarage").transform, true);
			Rigidbody rb = basket.GetComponent<Rigidbody>();
			rb.isKinematic = false;
			rb.useGravity = true;
			this.holdingLaundry = false;
			this.animator.SetBool("HoldingLaundry", this.holdingLaundry);

			//NO LONGER IGNORE COLLISIONS
			if(basketColliders.Length>0 && puppetMaster !=null) {
				foreach(var muscle in puppetMaster.muscles) {
					foreach(var mcol in muscle.colliders) {
						foreach(var col in basketColliders) {
							PhysicsSafe.IgnoreCollision(mcol, col, false);
						}
					}
				}
			}

			this.dropBasketDelayed = false;
		}
		// If no LaundryBasketController is found the dump does nothing, but the flag still clears,
		// so it isn't retried.
		if (dropLaundryDelayed) {
			var laundry = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<LaundryBasketController>(this.laundryBasket);
			if (laundry != null) {
				laundry.DropLaundry();
			}

			dropLaundryDelayed = false;
		}
	}

	private bool dropBasketDelayed;
	/// <summary>
	/// Only sets a flag; the reparenting and physics change happen in the next LateUpdate.
	/// </summary>
	public void DropBasket() {
		dropBasketDelayed = true;
	}

	private bool dropLaundryDelayed;
	/// <summary>
	/// Clears holdingLaundry and the animator flag at once, while DropLaundry runs in the next
	/// LateUpdate; the basket itself isn't reparented here.
	/// </summary>
	public void DumpBasket() {
		Debug.Log("DUMP BASKET");
		dropLaundryDelayed = true;
		holdingLaundry = false;
		this.animator.SetBool("HoldingLaundry", this.holdingLaundry);
	}

	public void TurnOffSelf() {
		this.gameObject.SetActive(false);
	}

	public void Aim() {
        dramaticAim.SetTarget(LanlaLin.LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform);
	}

	public void AimWithWrist() {
        wristAim.SetTarget(LanlaLin.LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform);
	}

	public void StopAiming() {
		dramaticAim.SetTarget(null);
		wristAim.SetTarget(null);
	}

public void GazeAt(string s) {
    GazeAtInternal(s, false);
}

public void GazeAtUsingSpine(string s) {
    GazeAtInternal(s, true);
}

private AimSystem.AimComponent spineLookComponent0;
private AimSystem.AimComponent spineLookComponent1;
private bool isLookingWithSpine;
private bool isSpineLookRatioOk;

/// <summary>
/// Unknown names behave like NONE and clear the target. The buttmouth and watch targets are set
/// only when their object is found.
/// </summary>
private void GazeAtInternal(string s, bool useSpine) {
	switch (s.ToUpper()) {
		case player:
            lookSystem.SetTarget(LanlaLin.LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform);
			break;
		case morty:
            lookSystem.SetTarget(UniqueObjectManager.Instance.GetObjectByUniqueObjectData(mortyData).GetComponent<CharacterPartsListing>().GetPart(CharacterPartID.Head));
			break;
		case buttmouth:
				var bo = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(buttmouthData);
				if(bo!=null) {
            		lookSystem.SetTarget(bo.transform);
				}
			break;
		case watch:
				var wo = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(smartWatchData);
				if(wo!=null) {
            		lookSystem.SetTarget(wo.transform);
				}
			break;
		case none:
			lookSystem.SetTarget(null);
			break;
		default:
			lookSystem.SetTarget(null);
			break;
	}

	// Spine gaze applies only when there is a target and useSpine is set; a change clears
	// isSpineLookRatioOk so LateUpdate ramps the ratio toward the new goal.
	var newIsLookingWithSpine = lookSystem.Target != null && useSpine;
	if (newIsLookingWithSpine != this.isLookingWithSpine) {
		this.isLookingWithSpine = newIsLookingWithSpine;
		this.isSpineLookRatioOk = false;
	}
}

	public void DropGun() {

		this.StartCoroutine(DropGunRoutine());
	}

	/// <summary>
	/// Hides both gun models and waits a frame, then spawns the throwable gun at the active hand's
	/// pose. Two frames later it pushes the gun along its negative right axis with a force of 1000.
	/// </summary>
	IEnumerator DropGunRoutine() {
		this.gunController.gameObject.SetActive(false);
		this.gunControllerLeft.gameObject.SetActive(false);
		yield return null;

		Transform throwFrom = null;
		if (this.rightHanded) {
			throwFrom = this.hand;
		} else {
			throwFrom = this.leftHand;
		}

		var thrownGun = Instantiate(this.gunPrefabToThrow, throwFrom.position, throwFrom.rotation) as GameObject;


		yield return null;
		yield return null;
		thrownGun.GetComponent<Rigidbody>().AddForce(thrownGun.transform.right * -1000);
	}

		/// <summary>
		/// Works like the drop, but after a single frame the spawned gun gets a force of 200 up and
		/// 200 backward along its local axes.
		/// </summary>
		IEnumerator BreakGunRoutine() {
		this.gunController.gameObject.SetActive(false);
		this.gunControllerLeft.gameObject.SetActive(false);
		yield return null;

		Transform throwFrom = null;
		if (this.rightHanded) {
			throwFrom = this.hand;
		} else {
			throwFrom = this.leftHand;
		}

		var thrownGun = Instantiate(this.gunPrefabToThrow, throwFrom.position, throwFrom.rotation) as GameObject;
		yield return null;
		thrownGun.GetComponent<Rigidbody>().AddForce(thrownGun.transform.up * 200 + thrownGun.transform.forward * -200);
	}

	public void BreakGun() {
		this.StartCoroutine(BreakGunRoutine());

	}


}
