/*
 * Runs a boss fight as a state machine. SetState stores the new state and starts that state's
 * coroutine, and most of these coroutines loop only while currentState still matches, so the next
 * SetState ends them a frame later. Events from the food vacuum zone, the bomb and eye collection
 * zones, the eye hit box and the sac controller move the fight forward, as does DeathController's
 * respawn event. The fight runs from the entry animation to waiting for an eye hit, then a long
 * death beam, then a loop of short charges and scatter attacks while the boss can be fed. Enough
 * enlarged food makes it constipated, an enlarged laxative spawns a bomb whose timer stuns it, and
 * sac pulls during the fight end in death. LateUpdate eases the gaze toward a target and clears
 * animator triggers every frame.
 */
using System.Collections;
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;

public class FinalBossController : MonoBehaviour {

	/// <summary>
	/// Raised from Death just before the GameObject is destroyed.
	/// </summary>
	public event System.Action OnDefeated;

	/// <summary>
	/// Idle is the default value, so it is the state before EnterScene. SetState starts no
	/// coroutine for it.
	/// </summary>
	private enum FinalBossStates {
		Idle,
		EnteringScene,
		WaitingForEyeHit,
		KillingPlayer,
		WaitingForFood,
		Constipated,
		Stunned,
		Dead
	}

	private const string ANIM_ENTER = "Arrival";
	private const string ANIM_EAT_TO_IDLE = "EatToIdle";
	private const string ANIM_EAT_TO_CONSTIPATED = "EatToConstipated";
	private const string ANIM_DODGE = "Dodge";
	private const string ANIM_BLOCK = "Block";
	private const string ANIM_STUNNED = "Stunned";
	private const string ANIM_CHARGELASER = "ChargeLaser";
	private const string ANIM_FIRELASER = "FireLaser";
	private const string ANIM_EYEHIT = "EyeHit";
	private const string ANIM_IDLE = "Idle";
	private const float actualChargeAnimationDuration = 1.33f;

    [Header("Debug")]
    [SerializeField]
    private bool logStateTransitions;
    /// <summary>
    /// Prepended to the debug messages printed when logStateTransitions is set.
    /// </summary>
    private string logPrefix = "Final Boss Entering: ";

	[Header("Animations")]
    [SerializeField]
	private Animator animationPositions;
    [SerializeField]
    private Animator bossAnimator;
	[SerializeField]
	private Transform gazeTransform;
    [SerializeField]
    private GameObject meshRoot;
	[SerializeField]
	private GameObject meshSubRoot;

	[Header("Event Datas")]
	[SerializeField]
	private WorldItemData deathBeam;
	[SerializeField]
	private WorldItemData sacReleased;
    [SerializeField]
	private WorldItemData bossItemData;
    [SerializeField]
	private WorldItemData constipated;

    [Header("Eye HitBox")]
    [SerializeField]
    private HurtTarget eyeHitBox;
    [SerializeField]
    [Range(0, 10)]
	private float gazeUpdateValue = 0.5f;
	[SerializeField]
	private ItemCollectionZone eyeCollectionZone;

	[Header("Death Beam Config")]
	[SerializeField]
    private ParticleSystem[] deathBeamChargePFX;
    [SerializeField]
    private ParticleSystem[] deathBeamFirePFX;
	[SerializeField]
	private float initialDeathBeamChargeDuration = 2f;
	[SerializeField]
	private float initialDeathBeamActiveDuration = 4.1f;
    [SerializeField]
	private GameObject deathBeamZoneObject;
	[SerializeField]
	private UVScroll deathBeamZoneUVScroll;
	[SerializeField]
	private GameObject beamObject;

    [SerializeField]
    private FinalBossAttackController attackController;
	/// <summary>
	/// Short charge length and the pause before each charge in the WaitingForFoodState loop.
	/// </summary>
	[SerializeField]
	private float beamPhaseChargeDuration = 1f;
	[SerializeField]
	private float delayBetweenFire = 4f;
	/// <summary>
	/// The beam routine holds off the player kill until the teleport controller's current zone is
	/// one of these entries.
	/// </summary>
	[SerializeField]
	private UniqueObjectData[] garageZoneDatas;

    [Header("Eat Food Config")]
    [SerializeField]
    private VacuumZoneController foodCollectionZone;
    [SerializeField]
	private WorldItemData laxativeItem;
    [SerializeField]
    private WorldItemData drainoItem;
    [SerializeField]
	private WorldItemData genericFoodData;
	[SerializeField]
	private WorldItemData bigFood;
	[SerializeField]
	private WorldItemData bigLaxative;
	[SerializeField]
	private CombinatorOutcomeData enlargedItem;
	/// <summary>
	/// Counts enlarged non-laxative foods eaten in WaitingForFood. It is reset to 0 when an
	/// enlarged laxative is eaten while constipated.
	/// </summary>
	private int numFoodItemsEaten;
    [SerializeField]
    private int numFoodItemsToSpawnBomb = 3;

    [Header("Bomb Config")]
    [SerializeField]
	private GameObject bombPrefab;
	[SerializeField]
	private float bombThrowForceMin;
    [SerializeField]
	private float bombThrowForceMax;
    [SerializeField]
	private Transform bombSpawnLocation;
    [SerializeField]
	private ItemCollectionZone bombHitCollectionZone;

	[Header("Pull Sac Config")]
	[SerializeField]
	private FinalBossSacController sacController;
	/// <summary>
	/// Incremented on every sac pull whatever the state. Death resets it.
	/// </summary>
	private int sacPullCount;
	[SerializeField]
	private int sacPullsTillBossDeath = 3;
	[SerializeField]
	private YouseeksBoxController boxController;
	[Tooltip("Length of the phase in seconds")]
	[SerializeField]
	private float sacPullableDuration = 20f;

	[Header("Death Config")]
	[SerializeField]
	private ParticleSystem bossDeathPFX;
	[SerializeField]
	private ParticleSystem[] ozzingHeadPFXs;

	[Header("Audio Settings")]
	[SerializeField]
	private AudioClip deathBeamChargeClip;
	[SerializeField]
	private AudioClip deathBeamFireClip;
	[SerializeField]
	private AudioSourceHelper beamAudioSource;
	[SerializeField]
	private AudioClip destructionClip;
	[SerializeField]
	private AudioClip giantBMDeathClip;
	[SerializeField]
	private AudioClip giantBMDyingClip;
	[SerializeField]
	private AudioClip poopClip;
	[SerializeField]
	private AudioSourceHelper explosionPreset;
	[SerializeField]
	private FoleyController foleyController;
	[SerializeField]
	private SpacePetVoiceController voiceController;

    private FinalBossStates currentState;
	/// <summary>
	/// Only ever set to true, so the eye-hit sequence can start once for this component.
	/// </summary>
	private bool eyeWasHit;
	/// <summary>
	/// A point one unit in front of gazeTransform, saved at the end of each LateUpdate. It is the
	/// start point of the next frame's Lerp.
	/// </summary>
	private Vector3 lastGaze = Vector3.zero;
	private bool updateGaze = true;
	private Transform currentGazeTarget;
    /// <summary>
    /// How far below the head GetAdjustedPlayerReference places its point.
    /// </summary>
    private float gazeAdjustment = 1f;
    private Transform playerReference;

    private void OnEnable()
    {
        // The respawn subscription is made in Start instead, where DeathController.Instance is
        // also read.
        foodCollectionZone.OnItemEnteredVacuum += ItemEnteredVacuum;
        bombHitCollectionZone.OnItemsInCollectionAdded += OnItemAddedToBombCollection;
        sacController.OnSacPulled += SacController_OnSacPulled;
        eyeHitBox.OnTargetHit += EyeHitBox_OnTargetHit;
        eyeCollectionZone.OnItemsInCollectionAdded += ItemThrownAtEye;
    }

    private void OnDisable()
    {
        // Ends whatever state coroutine is running, but currentState keeps its value. SetState
        // ignores an unchanged state.
        StopAllCoroutines();
        foodCollectionZone.OnItemEnteredVacuum -= ItemEnteredVacuum;
        bombHitCollectionZone.OnItemsInCollectionAdded -= OnItemAddedToBombCollection;
        sacController.OnSacPulled -= SacController_OnSacPulled;
        eyeHitBox.OnTargetHit -= EyeHitBox_OnTargetHit;
        eyeCollectionZone.OnItemsInCollectionAdded -= ItemThrownAtEye;
        // The singleton may already be gone when this is disabled during teardown.
        if (DeathController.Instance != null)
        {
            DeathController.Instance.OnRespawn -= PlayerRespawnAfterKill;   
        }
    }

    private void Start()
    {
	    if (logStateTransitions) {
		    Debug.LogWarning("Final Boss LogStateTransitions Is Enabled! If this annoys you uncheck the box on FinalBossController");
	    }

	    beamObject.SetActive(false);
	    // The head transform that the gaze and beam aim at.
	    playerReference = LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform;

        DeathController.Instance.OnRespawn += PlayerRespawnAfterKill;
	    // With gazeAdjustment at 1, the first Lerp starts one unit below the head.
	    lastGaze = GetAdjustedPlayerReference();
		currentGazeTarget = playerReference;
		// Stays off until WaitingForFoodState or ConstipatedState turns it on.
		foodCollectionZone.enabled = false;
    }

	private void LateUpdate()
	{
		// In the editor or a trailer build, the right bracket key skips straight to Death.
		if (Application.isEditor || TrailerManager.IsTrailerBuild) {
			if (Input.GetKeyDown(KeyCode.RightBracket)) {
				Death();
			}
		}

		if (updateGaze) {
			// The look point moves only a fraction of the way from lastGaze toward the target each
			// frame, which gives the gaze a smoothed follow.
			gazeTransform.LookAt(Vector3.Lerp(lastGaze, currentGazeTarget.position, gazeUpdateValue * Time.deltaTime));
		}
		// Cleared at the end of every frame so that a trigger set earlier in the frame does not
		// stay pending into later frames.
		bossAnimator.ResetTrigger("EatSmall");
		bossAnimator.ResetTrigger("EatBig");
		bossAnimator.ResetTrigger("EatBomb");
		bossAnimator.ResetTrigger("EatConst");
		bossAnimator.ResetTrigger("Eyeshot");
		bossAnimator.ResetTrigger("FireBig");
		bossAnimator.ResetTrigger("FireSmall");
        bossAnimator.ResetTrigger("FireSmall2");
		bossAnimator.ResetTrigger("ChargeLong");
		bossAnimator.ResetTrigger("ChargeShort");
		bossAnimator.ResetTrigger("Die");
		bossAnimator.ResetTrigger(ANIM_IDLE);
		// While the sac is held, PullDist tracks the sac's pulldist. Otherwise it returns to 1 at
		// 0.4 per second, so from 0 the return takes 2.5 seconds.
		if (sacController.Grabbable.IsCurrInHand)
		{
			bossAnimator.SetFloat("PullDist", sacController.pulldist);
		}
		else
		{
			bossAnimator.SetFloat("PullDist", Mathf.MoveTowards(bossAnimator.GetFloat("PullDist"), 1, 0.4f * Time.deltaTime));
		}

		lastGaze = gazeTransform.position + gazeTransform.forward;
	}

	public void EnterScene()
	{
		SetState(FinalBossStates.EnteringScene);
	}

	public void StartBattle()
	{
		SetState(FinalBossStates.WaitingForEyeHit);
		// Gaze following is forced back on here because other routines switch it off.
		updateGaze = true;
	}

	public void WaitForFood()
	{
		SetState(FinalBossStates.WaitingForFood);
	}

	/// <summary>
	/// Setting the current state again does nothing, so its coroutine is never started twice. The
	/// previous coroutine is not stopped here; it exits when its loop sees the new state.
	/// </summary>
	private void SetState(FinalBossStates newState)
	{
		if (currentState == newState) {
			return;
		}
		currentState = newState;

		switch (newState) {
            case FinalBossStates.EnteringScene:
                StartCoroutine(EnteringState());
                break;
            case FinalBossStates.WaitingForEyeHit:
                StartCoroutine(WaitingForPlayerHitState());
                break;
            case FinalBossStates.KillingPlayer:
                StartCoroutine(KillingPlayerState());
                break;
            case FinalBossStates.WaitingForFood:
                StartCoroutine(WaitingForFoodState());
                break;
            case FinalBossStates.Constipated:
                StartCoroutine(ConstipatedState());
                break;
            case FinalBossStates.Stunned:
                StartCoroutine(StunnedState());
                break;
            case FinalBossStates.Dead:
                StartCoroutine(DeadState());
                break;
            default: break;
		}
	}

	/// <summary>
	/// Plays the arrival animation with the gaze frozen for 14.5 seconds. It then resumes a slow
	/// follow at 0.8 and makes the voice angry, and holds until the state changes.
	/// </summary>
	private IEnumerator EnteringState()
	{
		animationPositions.Play("Default");
        bossAnimator.Play(ANIM_ENTER);
        if (foleyController != null) {
            foleyController.PlayFoleyForAnimation(ANIM_ENTER);
        }
		updateGaze = false;
		yield return new WaitForSeconds(14.5f);
		gazeUpdateValue = 0.8f;
		updateGaze = true;
        if (voiceController != null) {
            voiceController.ChangeVoiceState(SpacePetVoiceState.Angry);
        }

        while (currentState == FinalBossStates.EnteringScene) {
			yield return null;
		}
	}

	private IEnumerator WaitingForPlayerHitState()
	{
		// The Dodge bool stays on until EyeHitBox_OnTargetHit clears it.
		bossAnimator.SetBool(ANIM_DODGE, true);
		gazeUpdateValue = 5f;
		while (currentState == FinalBossStates.WaitingForEyeHit) {
			yield return null;
		}
	}

	/// <summary>
	/// Runs the long charge and then the beam. The beam routine ends by killing the player, and the
	/// respawn callback then moves the fight to WaitingForFood.
	/// </summary>
	private IEnumerator KillingPlayerState()
	{
		updateGaze = true;
		currentGazeTarget = playerReference;
		WorldEventsManager.Instance.EventOccurredSingleItem(deathBeam, "ACTIVATED");
		bossAnimator.SetTrigger("ChargeLong");
		yield return StartCoroutine(ChargeDeathBeam(initialDeathBeamChargeDuration));
		yield return StartCoroutine(FireDeathBeamRoutine(initialDeathBeamActiveDuration));
		while (currentState == FinalBossStates.KillingPlayer) {
			yield return null;
		}
	}

	/// <summary>
	/// Only a respawn after the death beam moves the fight on. Respawns in other states leave the
	/// state unchanged.
	/// </summary>
	private void PlayerRespawnAfterKill()
	{
		if (currentState == FinalBossStates.KillingPlayer) {
			SetState(FinalBossStates.WaitingForFood);
		}
	}

	/// <summary>
	/// Each pass waits until the player is alive, then pauses delayBetweenFire, then charges and
	/// fires a scatter attack. With the defaults that is a 4 s pause and a 1 s charge.
	/// </summary>
	private IEnumerator WaitingForFoodState()
	{
		foodCollectionZone.enabled = true;
		while (currentState == FinalBossStates.WaitingForFood) {
			yield return null;
			while (DeathController.Instance.PlayerIsDead) {
				yield return null;
			}
			yield return new WaitForSeconds(delayBetweenFire);
			// The state is checked again after each wait because feeding or a bomb can change it
			// in the meantime.
			if (currentState == FinalBossStates.WaitingForFood) {
				bossAnimator.SetTrigger("ChargeShort");
				yield return StartCoroutine(ChargeDeathBeam(beamPhaseChargeDuration));
			}
			if (currentState == FinalBossStates.WaitingForFood) {
				yield return attackController.ExecuteAttack(FinalBossAttackController.FinalBossAttackPattern.Scatter);
			}
		}
		// When the state went to Constipated, ConstipatedState has already re-enabled the zone, so
		// disabling it here would cut off the laxative.
		if (currentState != FinalBossStates.Constipated) {
			foodCollectionZone.enabled = false;
		}
	}

	/// <summary>
	/// Signals constipation and keeps the food zone open for the laxative. While no voice trigger
	/// is playing, it plays a strain line, then waits 3 seconds. It ends when WaitAndStun sets
	/// Stunned.
	/// </summary>
	private IEnumerator ConstipatedState()
	{
		WorldEventsManager.Instance.EventOccurredSingleItem(constipated, "ACTIVATED");

		foodCollectionZone.enabled = true;
		while (currentState == FinalBossStates.Constipated) {
			if (!voiceController.IsPlayingTrigger) {
				voiceController.PlayVoiceTrigger(SpacePetVoiceTrigger.Strain);
				yield return new WaitForSeconds(3f);
			}
			yield return null;
		}
        foodCollectionZone.enabled = false;
    }

	/// <summary>
	/// Calls SetSacState(false) and signals sacReleased. It then waits sacPullableDuration, 20 s by
	/// default, and waits longer while the sac is still in hand.
	/// </summary>
	private IEnumerator StunnedState()
	{
		if (logStateTransitions) {
			Debug.Log(logPrefix + "Sac Pullable " + Time.frameCount);
		}

		sacController.SetSacState(false);

		WorldEventsManager.Instance.EventOccurredSingleItem(sacReleased, "ACTIVATED");

		float timer = Time.time + sacPullableDuration;
		while (Time.time < timer) {
			yield return null;
		}

		while(sacController.Grabbable.IsCurrInHand)
		{
			yield return null;
		}

		// The state may have moved to Dead through sac pulls during the wait. Only a still-stunned
		// boss resets the sac and goes back to feeding.
		if (currentState == FinalBossStates.Stunned) {
			if (logStateTransitions) {
				Debug.Log(logPrefix + "Sac Pull Timed Out " + Time.frameCount);
            }
            sacController.SetSacState(true);
			SetState(FinalBossStates.WaitingForFood);
			bossAnimator.SetTrigger(ANIM_IDLE);
		}
		yield return null;
	}

	/// <summary>
	/// Plays the dying clip and the Die animation, waits 2.8 s, then calls Death. Destroying the
	/// GameObject also ends this coroutine.
	/// </summary>
	private IEnumerator DeadState()
	{
		bossAnimator.SetTrigger("Die");

		voiceController.ChangeVoiceState(SpacePetVoiceState.None);
		AudioManager.Instance.Play(giantBMDyingClip, explosionPreset, bossDeathPFX.transform.position, 1f, 1f);
		yield return new WaitForSeconds(2.8f);
		Death();
		while (currentState == FinalBossStates.Dead) {
			yield return null;
		}

	}

	/// <summary>
	/// Plays the charge effects and clip for chargeDuration seconds, or until the boss is stunned,
	/// then stops them. Callers wait for this with yield return.
	/// </summary>
	private IEnumerator ChargeDeathBeam(float chargeDuration)
	{
		for (int i = 0; i < deathBeamChargePFX.Length; i++)
		{
			deathBeamChargePFX[i].Play();
        }
		beamAudioSource.Play(deathBeamChargeClip);
		float timer = Time.time + chargeDuration;
		while (timer >= Time.time && currentState != FinalBossStates.Stunned) {
			yield return null;
		}
		beamAudioSource.Stop();
        for (int i = 0; i < deathBeamChargePFX.Length; i++)
        {
            deathBeamChargePFX[i].Stop();
        }

		bossAnimator.speed = 1f;
	}

	/// <summary>
	/// Keeps the beam aimed at the head for beamActiveDuration seconds, or until stunned. It then
	/// checks the player's current zone every frame until it matches a garageZoneDatas entry, and
	/// only then kills the player and hides the beam.
	/// </summary>
	private IEnumerator FireDeathBeamRoutine(float beamActiveDuration)
	{
		if (logStateTransitions) {
			Debug.Log(logPrefix + "DeathBeam " + Time.frameCount);
		}

		beamObject.transform.LookAt(playerReference);
		bossAnimator.SetTrigger("FireBig");
        beamAudioSource.Play(deathBeamFireClip);
		beamObject.SetActive(true);
        for (int i = 0; i < deathBeamFirePFX.Length; i++)
        {
            deathBeamFirePFX[i].Play(true);
        }
		float timer = beamActiveDuration + Time.time;
		while(timer >= Time.time && currentState != FinalBossStates.Stunned) {
			beamObject.transform.LookAt(playerReference);
			yield return null;
		}

		UniqueObjectData currentZoneData = GlobalStorage.Instance.TeleportationController.CurrentZone.UniqueObjectData;
		bool playerIsInGarage = false;
		for (int i = 0; i < garageZoneDatas.Length; i++) {
			if (garageZoneDatas[i] == currentZoneData) {
				playerIsInGarage = true;
            }
		}
		if (!playerIsInGarage)
		{
            while (!playerIsInGarage) {
                yield return null;
                currentZoneData = GlobalStorage.Instance.TeleportationController.CurrentZone.UniqueObjectData;
                for (int i = 0; i < garageZoneDatas.Length; i++) {
                    if (garageZoneDatas[i] == currentZoneData) {
                        playerIsInGarage = true;
                    }
                }
            }
            // Only when the routine had to wait for the garage, teleporting is blocked for the
            // 0.75 s before the kill, so the player stays in that zone.
            GlobalStorage.Instance.TeleportationController.CanTeleport = false;
            yield return new WaitForSeconds(0.75f);
            GlobalStorage.Instance.TeleportationController.CanTeleport = true;
		}

		DeathController.Instance.PlayerDeath();

		beamObject.SetActive(false);
        currentGazeTarget = playerReference;
        for (int i = 0; i < deathBeamFirePFX.Length; i++)
        {
            deathBeamFirePFX[i].Stop(true);
        }
    }

    /// <summary>
    /// Editor shortcut that fakes a player hit of 1 damage on the eye.
    /// </summary>
    [ContextMenu("AutoHitEye")]
    private void AutoHitEye()
    {
        DamageInstigator instigator = new DamageInstigator();
        instigator.InstigatorType = DamageInstigatorType.Player;
        EyeHitBox_OnTargetHit(1, Vector3.zero, instigator);
    }

    private void EyeHitBox_OnTargetHit(float dmg, Vector3 hitPoint, DamageInstigator instigator)
	{
		// Hits count only from the player, only while waiting for the eye hit, and only once
		// because of eyeWasHit.
		if (instigator.InstigatorType == DamageInstigatorType.Player && currentState == FinalBossStates.WaitingForEyeHit) {
			if (!eyeWasHit) {
				if (logStateTransitions) {
					Debug.Log("Final Boss: Eye hit! " + Time.frameCount);
				}
				eyeWasHit = true;
				bossAnimator.SetBool(ANIM_DODGE, false);
				StartCoroutine(EyeHitRoutine());
			}
		}
	}

	/// <summary>
	/// Freezes the gaze for 4 seconds while the Eyeshot animation plays, then restores a fast
	/// follow and starts the death beam state.
	/// </summary>
	private IEnumerator EyeHitRoutine()
	{
		if (logStateTransitions) {
			Debug.Log(logPrefix + "EyeHit " + Time.frameCount);
		}
		gazeUpdateValue = 1f;
		updateGaze = false;

		bossAnimator.SetTrigger("Eyeshot");

		yield return new WaitForSeconds(4f);

		gazeUpdateValue = 5f;
		updateGaze = true;
		SetState(FinalBossStates.KillingPlayer);
	}

	/// <summary>
	/// Every item triggers EatSmall. An edible item with data raises FED_TO. If it carries the
	/// enlargedItem combination it goes to EatFoodItem, flagged as laxative when it is
	/// laxativeItem; otherwise only an ADDED_TO event is raised. A non-edible item counts only when
	/// it is an enlarged drainoItem, and it is then treated as a laxative.
	/// </summary>
	private void ItemEnteredVacuum(VacuumZoneController vacuumZone, PickupableItem addedItem)
	{
		bossAnimator.SetTrigger("EatSmall");
		EdibleItem edible = addedItem.GetComponent<EdibleItem>();
		if (edible != null) {
			if (logStateTransitions) {
				Debug.Log("Final Boss: ate food!");
			}
			WorldItem worldItem = addedItem.GetComponent<WorldItem>();
			WorldItemData itemData = worldItem.Data;
			if (itemData != null) {
				WorldEventsManager.Instance.EventOccurredItemAppliedToItem(itemData, bossItemData, "FED_TO");
				CombinatedItemController combinedItem = addedItem.GetComponent<CombinatedItemController>();
				bool wasLaxative = (itemData == laxativeItem);
				// The CombinatedItemInfo built from enlargedItem with null parts is the query
				// passed to HasCombination.
				if (combinedItem != null && combinedItem.HasCombination(new CombinatedItemInfo(enlargedItem, null, null))) {
					EatFoodItem(wasLaxative);
				}
				else if (wasLaxative) {
					WorldEventsManager.Instance.EventOccurredItemAppliedToItem(laxativeItem, bossItemData, "ADDED_TO");
				}
				else {
					WorldEventsManager.Instance.EventOccurredItemAppliedToItem(genericFoodData, bossItemData, "ADDED_TO");
				}
			}
		}
		else {
			CombinatedItemController combinedItem = addedItem.GetComponent<CombinatedItemController>();
			if (combinedItem != null) {
				WorldItem worldItem = addedItem.GetComponent<WorldItem>();
                WorldItemData itemData = worldItem.Data;
                bool wasLaxative = (itemData == drainoItem);
                if (wasLaxative && combinedItem.HasCombination(new CombinatedItemInfo(enlargedItem, null, null))) {
					EatFoodItem(true);
				}
            }
        }
	}

    [ContextMenu("AutoEatFood")]
    private void AutoEatFood()
    {
        EatFoodItem(false);
    }

    [ContextMenu("AutoEatLax")]
    private void AutoEatLax()
    {
        EatFoodItem(true);
    }
    
	/// <summary>
	/// In WaitingForFood, enlarged food raises the count; with the default of 3, the third one
	/// makes the boss constipated. In Constipated, food only raises an event, while a laxative
	/// closes the zone, spawns the bomb and resets the count. Every other case, such as a laxative
	/// in WaitingForFood, does nothing.
	/// </summary>
	private void EatFoodItem(bool wasLaxative)
	{
		if (currentState == FinalBossStates.WaitingForFood && !wasLaxative) {
			if (logStateTransitions) {
				Debug.Log("Final Boss: ate BIG FOOD!");
			}
			WorldEventsManager.Instance.EventOccurredItemAppliedToItem(bigFood, bossItemData, "FED_TO");
			numFoodItemsEaten++;
            if (numFoodItemsEaten >= numFoodItemsToSpawnBomb)
            {
                // Halts coroutines on the attack controller before switching to Constipated.
                attackController.StopAllCoroutines();
                bossAnimator.SetTrigger("EatConst");
                bossAnimator.SetBool("Constipated", true);
                updateGaze = false;
                SetState(FinalBossStates.Constipated);
                if (logStateTransitions) {
                    Debug.Log("Final Boss: ate ENOUGH FOOD!");
                }
                WorldEventsManager.Instance.EventOccurredNoItem("FINAL_BOSS_CONSTIPATED");
            }
        }
		else if (currentState == FinalBossStates.Constipated && !wasLaxative) {
			if (logStateTransitions) {
				Debug.Log("Final Boss: ate BIG FOOD, but is waiting for Laxative!");
			}
			WorldEventsManager.Instance.EventOccurredItemAppliedToItem(bigFood, bossItemData, "FED_TO");
		}
		else if (currentState == FinalBossStates.Constipated && wasLaxative) {
			if (logStateTransitions) {
				Debug.Log("Final Boss: ate BIG LAXATIVE!");
			}
			WorldEventsManager.Instance.EventOccurredItemAppliedToItem(bigLaxative, bossItemData, "FED_TO");
            foodCollectionZone.enabled = false;
            // The state stays Constipated here. SpawnBomb's WaitAndStun later sets Stunned.
            StartCoroutine(SpawnBomb());
			bossAnimator.SetTrigger("EatBomb");
			bossAnimator.SetBool("Constipated", false);
			gazeUpdateValue = 1f;
			updateGaze = false;
			numFoodItemsEaten = 0;
			if (logStateTransitions) {
				Debug.Log("Final Boss: ate POOPED!");
			}
			WorldEventsManager.Instance.EventOccurredNoItem("FINAL_BOSS_POOPED");
		}
	}

	/// <summary>
	/// A bomb that lands in the bomb zone while the boss waits for food explodes at once and stuns
	/// the boss.
	/// </summary>
	private void OnItemAddedToBombCollection(ItemCollectionZone zone, PickupableItem addedItem)
	{
        if (currentState == FinalBossStates.WaitingForFood) {
			BossBombController bombController = addedItem.GetComponent<BossBombController>();
			if (bombController != null) {
				bombController.ManualExplosion();
				SetState(FinalBossStates.Stunned);
			}
		}
    }
    
	/// <summary>
	/// Waits 2.1 s, spawns the bomb, then stuns the boss after the bomb's ExplosionTimer. That is
	/// 2.1 s plus the timer after the laxative.
	/// </summary>
	private IEnumerator SpawnBomb()
	{
		yield return new WaitForSeconds(2.1f); //Hitting Right Time for Animation
		AudioManager.Instance.Play(poopClip, foodCollectionZone.transform, 1f, 1f);
        GameObject bombInstance = Instantiate(bombPrefab, bombSpawnLocation.position, bombSpawnLocation.rotation) as GameObject;
		BossBombController bombController = bombInstance.GetComponent<BossBombController>();
		StartCoroutine(WaitAndStun(bombController.ExplosionTimer));
	}

	private IEnumerator WaitAndStun(float duration)
	{
		yield return new WaitForSeconds(duration);
		SetState(FinalBossStates.Stunned);
    }

	[ContextMenu("Pull Sac")]
	private void SacController_OnSacPulled()
	{
		sacPullCount++;
		if (sacPullCount >= sacPullsTillBossDeath) {
			SetState(FinalBossStates.Dead);
		}
		else {
			boxController.KillAllActiveYouseeks();
			if (logStateTransitions) {
				Debug.Log("SacPulled:StartsBombs" + Time.frameCount);
			}
		}
	}

    [ContextMenu("AutoDeath")]
	private void Death()
	{
		if (logStateTransitions) {
			Debug.Log(logPrefix + "Phase 3 " + Time.frameCount);
		}
        if (OnDefeated != null)
        {
            OnDefeated();
        }
        for (int i = 0; i < ozzingHeadPFXs.Length; i++) {
			ozzingHeadPFXs[i].Stop();
		}
		meshSubRoot.SetActive(false);
		
		sacPullCount = 0;
		WorldEventsManager.Instance.EventOccurredSingleItem(bossItemData, "DESTROYED");
		// The effect is moved under GetSceneRoot's transform before Destroy, because children of
		// this GameObject are destroyed with it.
		bossDeathPFX.transform.parent = bossDeathPFX.transform.GetSceneRoot();
		bossDeathPFX.Play(true);
		AudioManager.Instance.Play(giantBMDeathClip, explosionPreset, bossDeathPFX.transform.position, 1f, 1f);
		AudioManager.Instance.Play(destructionClip, explosionPreset, bossDeathPFX.transform.position, 1f, 1f);
		Destroy(gameObject);
	}

	private void ItemThrownAtEye(ItemCollectionZone zone, PickupableItem item)
	{
		// Anything thrown into the eye zone during the feeding phase signals a FAILED event on the
		// boss.
		if (currentState == FinalBossStates.WaitingForFood) {
			WorldEventsManager.Instance.EventOccurredSingleItem(bossItemData, "FAILED");
		}
	}

	/// <summary>
	/// Returns the head position lowered by gazeAdjustment. A head at y = 1.7 with the default of 1
	/// gives y = 0.7.
	/// </summary>
	private Vector3 GetAdjustedPlayerReference()
	{
		return playerReference.position + Vector3.down * gazeAdjustment;
	}
}
