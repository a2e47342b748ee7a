/*
 * Drives one pooled enemy through its life: placement at a spawn node, gliding between nodes,
 * periodic charged shots, and a death that ends in either a ragdoll or a pooled simple effect.
 * OnEnable resets health, limbs and the ragdoll, then starts LocomotionRoutine. That routine
 * starts ShootRoutine once the first node is reached, and both loop while IsAlive holds. Hit,
 * reached directly or through a destroyed limb, drops health and on reaching zero stops both loops
 * and runs DeathRoutine. DeathRoutine hands the object back through enemyManager.ReleaseEnemy.
 * LateUpdate keeps turning the body toward either the player head or ricksCar, chosen by
 * enemyManager.IsPhase1Active.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using System.Collections;
using LanlaLin;
using LanlaLin.Audio;

public class EnemyController : MonoBehaviour, IDamageable {

	/// <summary>
	/// When true, every death takes the pooled simple-effect path, whatever the ragdoll count.
	/// </summary>
	private static bool ALWAYS_USE_SIMPLE_DEATH_EFFECT = false;

	public event System.Action<EnemyController> OnDeath;
	/// <summary>
	/// Health is an int, so alive means at least 1 point left; OnDisable sets it to 0, which ends
	/// every loop that polls this.
	/// </summary>
	public bool IsAlive { get { return currentHealth >= 1; } }

	[Header("Enemy Config")]
	[SerializeField]
	private int maxHealth = 3;

	[Header("References")]
	[SerializeField]
	private Rigidbody m_rigidbody = null;

	[SerializeField]
	private UniqueObjectData enemySafeSpawnLocation = null;
	/// <summary>
	/// Resolved in Awake from enemySafeSpawnLocation; OnEnable moves the enemy here before
	/// locomotion picks a real node.
	/// </summary>
	private Transform safeSpawnLocation = null;

	[SerializeField]
	private UniqueObjectData enemyManagerData = null;
	private EnemyManager enemyManager = null;

	[SerializeField]
	public int enemyCharVOIndex = 0;

	[SerializeField]
	private Renderer[] renderers = null;

	[SerializeField]
	private DestructableLimbController[] destructableLimbs = null;

	[Header("Ragdoll Config")]
	#region RAGDOLL CONFIG
	[SerializeField]
	private Transform ragdollRoot = null;

	/// <summary>
	/// Hidden arrays are filled by OnValidate in the editor from ragdollRoot and
	/// unragdolledColliderRoot, not assigned by hand.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private Collider[] ragdollColliders = null;

	[HideInInspector]
	[SerializeField]
	private Rigidbody[] ragdollRigidbodies = null;

	[SerializeField]
	private Rigidbody gunRigidbody = null;

	[SerializeField]
	private Collider[] gunColliders = null;

	[SerializeField]
	private Transform unragdolledColliderRoot = null;
	[HideInInspector]
	[SerializeField]
	private Collider[] unragdolledColliders = null;

	[SerializeField]
	private bool forceRagdollDuringPlay = false;
	[SerializeField]
	private bool resetRagdollDuringPlay = false;
	#endregion

	public bool IsHeadDestroyed { get { return isHeadDestroyed; } }
	public int ArmHitCount { get { return armHitCount; } }
	public int LegHitCount { get { return legHitCount; } }
	private int currentHealth = 0;
	private int armHitCount = 0;
	private int legHitCount = 0;
	private bool isHeadDestroyed = false;

	[Header("Sound Settings")]
	[SerializeField]
	private AudioSourceHelper gunAudioSource = null;
	[SerializeField]
	private AudioSourceHelper voAudioSource = null;
	public AudioSourceHelper VoAudioSource { get { return voAudioSource; } }
	/// <summary>
	/// Working copy of defaultMoveForce, restored on each enable; it sets the pace of the lerp in
	/// LocomotionRoutine.
	/// </summary>
	private float movementForce = 70f;
	[Header("Locomotion")]
	[SerializeField]
	private float defaultMoveForce = 50f;
	private NodeManager nodeManager = null;

	[SerializeField]
	[Tooltip("The Min Seconds Before Enemy Jumps To a New Node")]
	[Range(0, 15)] private float nodeJumpTimeMin = 5f;
	[Tooltip("The Max Seconds Before Enemy Jumps To a New Node")]
	[SerializeField]
	[Range(0, 15)] private float nodeJumpTimeMax = 8f;

	[SerializeField]
	[Range(0, 3f)]
	[Tooltip("Size of accuracy cone, 0 = deadon, 3 = random point up to 3 meters off")]
	private float carHitAccuracy = .25f;
	[Range(0, 3f)]
	[Tooltip("Size of accuracy cone, 0 = deadon, 3 = random point up to 3 meters off")]
	[SerializeField] private float playerHitAccuracy = 1.25f;

	private NodeManager.Node targetNode = null;
	private Coroutine locomotionRoutine = null;
	private Coroutine shootRoutine = null;
	private Coroutine deathRoutine = null;

	[Header("Animation And VFX")]

	[SerializeField]
	private Animator animator = null;

	[SerializeField]
	private AnimationClip shootAnimationClip = null;

	[SerializeField]
	private AnimationClip idle = null;
	[SerializeField]
	private AnimationClip hit = null;

	[SerializeField]
	private ParticleSystem deathFx = null;

	[Header("Gun Config")]
	[SerializeField]
	private Transform bulletOrigin = null;

	[SerializeField]
	private ParticleSystem muzzleFlash = null;

	[SerializeField]
	private ParticleSystem chargeShotPFX = null;
	[SerializeField]
	private AudioClip chargeShotClip = null;

	[SerializeField]
	private float rateOfFire = 4f;
	[SerializeField]
	private float rateOfFirePlayer = 4f;

	[SerializeField]
	private AudioClip[] fireClips;

	/// <summary>
	/// Once enemyManager reports this many active ragdolls, further deaths fall back to the simple
	/// effect to cap physics load.
	/// </summary>
	private static int MAX_RAGDOLLS_BEFORE_USING_SIMPLE_DEATH_EFFECT = 3;
	/// <summary>
	/// Random per-enable offset into Perlin noise so enemies spawned together don't sway in
	/// lockstep.
	/// </summary>
	private Vector2 noiseOffset = Vector2.zero;
	private float accuracyModifier;
	private float timeToPerfectAccuracy;
	private float timeStartedAccuracyRamp;
	private float initialAccuracyModifier;
	private Transform playerHead = null;

	/// <summary>
	/// Starts an accuracy ramp: LateUpdate lerps accuracyModifier from perc toward 1 over
	/// timeToPerfect seconds. For example, perc 0.2 and 10 s gives 0.6 after 5 s.
	/// </summary>
	public void SetAccuracyModifier(float perc, float timeToPerfect)
	{
		accuracyModifier = perc;
		initialAccuracyModifier = perc;
		timeToPerfectAccuracy = timeToPerfect;
		timeStartedAccuracyRamp = Time.time;
	}

	private void Awake()
	{
		// Awake only resolves references and subscribes to limb events once; per-spawn state is
		// reset in OnEnable because the object is pooled and re-enabled.
		enemyManager = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<EnemyManager>(enemyManagerData);
		safeSpawnLocation = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(enemySafeSpawnLocation).transform;
		nodeManager = NodeManager.Instance;
		playerHead = LanlaLinStorage.Instance.MasterHMDAndInputController.HMDCamera.transform;

		for (int i = 0; i < destructableLimbs.Length; i++)
		{
			destructableLimbs[i].OnJointBlastOff += DestructableJoints_OnJointBlastOff;
		}
	}

	private void OnEnable()
	{
		noiseOffset = new Vector2(UnityEngine.Random.Range(-10, 10f), UnityEngine.Random.Range(-10, 10f));

		//set spawn position
		if (safeSpawnLocation)
		{
			// Re-fetches the spawn transform, since the object is reused across enables.
			safeSpawnLocation = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(enemySafeSpawnLocation).transform;
		}
		transform.position = safeSpawnLocation.position;
		m_rigidbody.velocity = Vector3.zero;
		// Kinematic so the scripted position writes in LocomotionRoutine are not fought by
		// physics.
		m_rigidbody.isKinematic = true;

		for (int i = 0; i < renderers.Length; i++)
		{
			renderers[i].enabled = true;
		}
		// Order matters: the ragdoll must be off and counters cleared before health is restored
		// and locomotion starts.
		SetRagdoll(false);
		ResetLimbCount();

		currentHealth = maxHealth;
		movementForce = defaultMoveForce;

		if (locomotionRoutine != null)
		{
			StopCoroutine(locomotionRoutine);
		}
		// Stops any leftover routine first so two locomotion loops never move the same body.
		locomotionRoutine = StartCoroutine(LocomotionRoutine());
	}

	private void OnDisable()
	{
		m_rigidbody.velocity = Vector3.zero;
		// Unity stops an object's coroutines when it is disabled, so these handles are cleared to
		// let the next enable start fresh.
		deathRoutine = null;
		currentHealth = 0;

		if (shootRoutine != null)
		{
			StopCoroutine(shootRoutine);
			shootRoutine = null;
		}

		if (locomotionRoutine != null)
		{
			StopCoroutine(locomotionRoutine);
			locomotionRoutine = null;
		}

	}

	/// <summary>
	/// Setting a node frees the previously held one and claims the new one, so at most one node per
	/// enemy is marked occupied.
	/// </summary>
	private NodeManager.Node TargetNode
	{
		get
		{
			return targetNode;
		}

		set
		{
			if (targetNode != null)
			{
				targetNode.isOccupied = false;
			}

			targetNode = value;
			targetNode.isOccupied = true;
		}
	}

	private void OnDestroy()
	{
		for (int i = 0; i < destructableLimbs.Length; i++)
		{
			destructableLimbs[i].OnJointBlastOff -= DestructableJoints_OnJointBlastOff;
		}
	}

	public void ResetLimbCount()
	{
		legHitCount = 0;
		armHitCount = 0;
		isHeadDestroyed = false;
	}

	/// <summary>
	/// A blown-off limb counts as a hit for its damage. The VO event passes false and the limb, and
	/// the counters record which sockets were lost for later queries.
	/// </summary>
	private void DestructableJoints_OnJointBlastOff(DestructableLimbController limb, float damage)
	{
		Hit(damage, Vector3.zero);

		enemyManager.EnemyVOEvent(this, false, limb); //limb was destroyed with a bullet

		switch(limb.JointSocket)
		{
			case DestructableLimbController.LimbSocket.Head:
				isHeadDestroyed = true;
				break;
			case DestructableLimbController.LimbSocket.LeftArm:
			case DestructableLimbController.LimbSocket.RightArm:
				armHitCount++;
				break;
			case DestructableLimbController.LimbSocket.LeftLeg:
			case DestructableLimbController.LimbSocket.RightLeg:
				legHitCount++;
				break;
		}
	}

	/// <summary>
	/// Health drops by the damage rounded to an int, e.g. 2.4 becomes 2. Zero damage and hits on an
	/// already dead enemy are logged or ignored.
	/// </summary>
	public void Hit(float damage, Vector3 hitPoint, DamageInstigator instigator = null)
	{
		if (damage == 0)
		{
			Debug.Log(gameObject.name + " Was Hit For 0. Alive:" + IsAlive);
		}

		if (damage == 0 || !IsAlive)
			return;
		currentHealth -= Mathf.RoundToInt(damage);

		animator.Play(hit.name);

		if(currentHealth <= 0)
		{
			currentHealth = 0;
			// The null check keeps a second lethal hit, such as a limb blast in the same frame,
			// from starting another death.
			if (deathRoutine == null)
			{
				if (locomotionRoutine != null)
				{
					StopCoroutine(locomotionRoutine);
				}
				if(shootRoutine != null)
				{
					StopCoroutine(shootRoutine);
				}
				// The simple effect is chosen for huge hits (10000 or more) or when the ragdoll
				// cap is reached. With the cap at 3, a fourth simultaneous death skips the
				// ragdoll.
				deathRoutine = StartCoroutine(DeathRoutine(damage >= 10000f || !(enemyManager.ActiveRagdolls < MAX_RAGDOLLS_BEFORE_USING_SIMPLE_DEATH_EFFECT)));

				// Player kills get an extra VO event with no limb, marking a kill made without a
				// limb being destroyed.
				if (instigator != null && instigator.InstigatorType == DamageInstigatorType.Player)
				{
					enemyManager.EnemyVOEvent(this, true, null); //limb was not destroyed with a bullet, enemy killed instantly by gun/car
				}

			}
		}
	}

	/// <summary>
	/// Listeners hear OnDeath before any effect plays. Both branches end by clearing deathRoutine
	/// and returning the object to the enemy pool.
	/// </summary>
	private IEnumerator DeathRoutine(bool useSimpleDeathEffect)
	{

		//let the game know the enemy has died.

		if (OnDeath != null)
		{
			OnDeath(this);
		}

		if (useSimpleDeathEffect || ALWAYS_USE_SIMPLE_DEATH_EFFECT)
		{
			var simpleDeathEffect = enemyManager.enemySimpleDeathEffectPool.Fetch(transform.position, transform.rotation);
			// The pooled effect is handed back after 4 through TimeManager.Invoke, independent of
			// this object, which is released right away.
			TimeManager.Invoke(ReleaseSimpleDeathEffect, simpleDeathEffect, 4);
		}
		else
		{
			deathFx.Play(true);
			SetRagdoll(true);
			// Paired with EnemyStoppedBeingRagdoll below so enemyManager.ActiveRagdolls counts
			// only bodies still simulating.
			enemyManager.EnemyBecameRagdoll();

			// The push points away from whatever the enemy was shooting at, so the body flies back
			// from the player head or from ricksCar.
			Vector3 hackVector3 = (transform.position - playerHead.position).normalized;
			if (!IsShootingAtPlayer())
			{
				hackVector3 = (transform.position - nodeManager.ricksCar.position).normalized;
			}
			// One torque value is shared by every bone, so the whole body spins one way rather
			// than twisting apart.
			float torqueAmount = UnityEngine.Random.Range(-1500f, 1500f);
			for (int i = 0; i < ragdollRigidbodies.Length; i++)
			{
				ragdollRigidbodies[i].AddForce(hackVector3 * UnityEngine.Random.Range(500f, 1500f) + Vector3.up * UnityEngine.Random.Range(100f, 300f));
				ragdollRigidbodies[i].AddRelativeTorque(Vector3.right * torqueAmount);
			}

			// Timeline: ragdoll for 2.2 s, second burst of deathFx and renderers hidden, then 2 s
			// more before the ragdoll count drops and the object is released.
			yield return new WaitForSeconds(2.2f);
			deathFx.Play(true);

			for (int i = 0; i < renderers.Length; i++)
			{
				renderers[i].enabled = false;
			}

			yield return new WaitForSeconds(2f);
			enemyManager.EnemyStoppedBeingRagdoll();
		}
		deathRoutine = null;
		enemyManager.ReleaseEnemy(gameObject);

	}

	private void ReleaseSimpleDeathEffect(object effect)
	{
		RepeatableExplosionEffect simpleDeathEffect = (RepeatableExplosionEffect)effect;
		enemyManager.enemySimpleDeathEffectPool.Release(simpleDeathEffect);
	}

	/// <summary>
	/// Ragdoll colliders stay enabled in both states: triggers while animated, solid while
	/// ragdolled. The plain colliders and the animator are on only in the animated state.
	/// </summary>
	private void SetRagdoll(bool isActive)
	{
		for (int i = 0; i < ragdollColliders.Length; i++)
		{
			ragdollColliders[i].enabled = true;
			ragdollColliders[i].isTrigger = !isActive;
		}
		for (int i = 0; i < ragdollRigidbodies.Length; i++)
		{
			ragdollRigidbodies[i].isKinematic = !isActive;
		}
		for (int i = 0; i < gunColliders.Length; i++)
		{
			gunColliders[i].enabled = true;
			gunColliders[i].isTrigger = !isActive;
		}
		gunRigidbody.isKinematic = !isActive;
		for (int i = 0; i < unragdolledColliders.Length; i++)
		{
			unragdolledColliders[i].enabled = !isActive;
		}

		animator.enabled = !isActive;

		if (!isActive)
		{
			m_rigidbody.useGravity = false;
			m_rigidbody.velocity = Vector3.zero;
		}
		else
		{
			// Only the ragdoll branch changes isKinematic on the root body; the animated branch
			// leaves it, and OnEnable sets it to kinematic itself.
			m_rigidbody.isKinematic = false;
		}
	}

	private void LateUpdate()
	{
		// Fraction of the ramp elapsed, clamped to 0..1, so accuracy stays at 1 once the ramp time
		// has passed.
		accuracyModifier = Mathf.Lerp(initialAccuracyModifier, 1.0f, Mathf.Clamp01((Time.time - timeStartedAccuracyRamp) / timeToPerfectAccuracy));
		
		Vector3 shootAtPoint;
		if (!IsShootingAtPlayer())
		{
			// Aim at the car always carries the full 4x noise sway. Aim at the player narrows from
			// 5x to 0.5x as accuracyModifier rises to 1.
			shootAtPoint = nodeManager.ricksCar.position + GetNoiseAmt() * 4f;
		}
		else
		{
			shootAtPoint = playerHead.position + GetNoiseAmt() * Mathf.Lerp(5f, .5f, accuracyModifier);
		}
		// Turns at most 200 degrees per second toward the point, so aim changes are smoothed
		// instead of snapping.
		transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation((shootAtPoint - transform.position).normalized), Time.deltaTime * 200f);
	}

	private bool PercentChance(float percent)
	{
		// The draw is an integer 0..100 inclusive, so a percent of p passes with (p+1)/101 odds,
		// e.g. 50 gives 51/101, and 100 always passes.
		return UnityEngine.Random.Range(0, 101) <= percent;
	}

	private Vector3 GetNoiseAmt()
	{
		// Perlin output lies roughly in 0..1; subtracting 0.5 centres the offset on zero in x and
		// y, with z left untouched.
		float x = Mathf.PerlinNoise(Time.time + noiseOffset.x, .25f);
		float y = Mathf.PerlinNoise(Time.time + noiseOffset.y, .75f);
		return new Vector3(x - .5f, y - .5f, 0);
	}

	private IEnumerator LocomotionRoutine()
	{
		// The spawn node is claimed first and becomes the index the first real destination is
		// picked near.
		TargetNode = nodeManager.GetRandomUnoccupiedNode(NodeManager.e_NodeGroups.Spawn);
		yield return null; //in some cases this needs a frame. Very mysterious

		transform.position = targetNode.tr.position;

		// The first destination is a near node in either MidRangeLow or LongRangeMed, chosen by a
		// coin flip.
		if (PercentChance(50f))
		{
			TargetNode = nodeManager.GetUnoccupiedNodeByIndexOrNeighborNodes(NodeManager.e_NodeGroups.MidRangeLow, targetNode.index);
		}
		else
		{
			TargetNode = nodeManager.GetUnoccupiedNodeByIndexOrNeighborNodes(NodeManager.e_NodeGroups.LongRangeMed, targetNode.index);
		}

		bool isFirstMove = true;
		// basePosition is the noise-free path; noise is added only on write, so sway never
		// accumulates into drift.
		Vector3 basePosition = transform.position;

		while (IsAlive)
		{
			//move into position
			var originalPosition = basePosition;
			var desiredPosition = targetNode.tr.position;

			float t = 0;
			while (t <= 1)
			{
				// At the default force of 50, t grows about 0.096 per second, so a move takes
				// roughly 10.4 s. The first move runs 2.3x faster, about 4.5 s.
				t += movementForce / 520 * Time.deltaTime * (isFirstMove ? 2.3f : 1f);
				basePosition = Vector3.Lerp(originalPosition, desiredPosition, Mathf.SmoothStep(0, 1, t));
				m_rigidbody.transform.position = basePosition + GetNoiseAmt();
				yield return null;

				if (!IsAlive)
				{
					yield break;
				}
			}

			if (shootRoutine != null)
			{
				StopCoroutine(shootRoutine);
			}
			// Shooting starts only after arriving, and is restarted on each arrival so a single
			// shoot loop runs.
			shootRoutine = StartCoroutine(ShootRoutine());

			enemyManager.EnemyVOEvent(this, true, null);


			//idle
			float idleTime = 0;
			if (isFirstMove)
			{
				idleTime = UnityEngine.Random.Range(0.5f, 1f);
				isFirstMove = false;
			}
			else {
				idleTime = UnityEngine.Random.Range(nodeJumpTimeMin, nodeJumpTimeMax);
			}

			t = 0;
			// Idle still applies noise each frame so the enemy hovers rather than freezing.
			while (t <= idleTime)
			{
				m_rigidbody.transform.position = basePosition + GetNoiseAmt();
				t += Time.deltaTime;
				yield return null;

				if (!IsAlive)
				{
					yield break;
				}
			}

			//decide next move
			if (PercentChance(10))
			{
				TargetNode = nodeManager.GetUnoccupiedNodeByIndexOrNeighborNodes(NodeManager.e_NodeGroups.LongRangeHigh, targetNode.index);
			}
			else if (PercentChance(20))
			{
				TargetNode = nodeManager.GetUnoccupiedNodeByIndexOrNeighborNodes(NodeManager.e_NodeGroups.LongRangeMed, targetNode.index);
			}
			else if (PercentChance(20))
			{
				TargetNode = nodeManager.GetUnoccupiedNodeByIndexOrNeighborNodes(NodeManager.e_NodeGroups.MidRangeHigh, targetNode.index);
			}
			else if (PercentChance(40))
			{
				TargetNode = nodeManager.GetUnoccupiedNodeByIndexOrNeighborNodes(nodeManager.GetRandomMediumNodeGroup(), targetNode.index);

			}
			else if (PercentChance(100))
			{
				TargetNode = nodeManager.GetRandomUnoccupiedNode(nodeManager.GetRandomMediumNodeGroup());
			}
		}
	}

	/// <summary>
	/// The player is the target outside phase 1; during phase 1 the target is ricksCar.
	/// </summary>
	bool IsShootingAtPlayer()
	{
		return !enemyManager.IsPhase1Active;
	}

	private IEnumerator ShootRoutine()
	{
		while (IsAlive)
		{
			chargeShotPFX.Play(true);
			if (chargeShotClip)
			{
				gunAudioSource.Pitch = 1;
				gunAudioSource.Play(chargeShotClip);
			}
			// The charge effect and sound lead each shot by 1.75 s.
			yield return new WaitForSeconds(1.75f);

			Vector3 target;
			Vector3 closeEnoughPoint;

			//instead of just shooting at the players head or the cars location directly, we'll shoot at "close enough to the target"
			if (!IsShootingAtPlayer())
			{
				target = nodeManager.ricksCar.position;
				closeEnoughPoint = target + (UnityEngine.Random.insideUnitSphere * carHitAccuracy);
			}
			else
			{
				target = playerHead.position;
				// The miss radius shrinks from playerHitAccuracy toward 0 as accuracyModifier
				// reaches 1. Car shots use the fixed carHitAccuracy radius.
				closeEnoughPoint = target + (UnityEngine.Random.insideUnitSphere * Mathf.Lerp(playerHitAccuracy, 0.0f, accuracyModifier));
			}

			//get the direction to the CloseEnoughPoint
			var shootVector = (closeEnoughPoint - bulletOrigin.position).normalized;

			//create a bullet using that direction
			var bullet = enemyManager.enemyBulletPool.Fetch(bulletOrigin.position, Quaternion.LookRotation(shootVector, Vector3.up));
			// Each fetched bullet gets a release handler, which removes itself before returning
			// the bullet, so a reused bullet carries no stale subscription.
			bullet.OnReadyToBeReleasedToPool += BulletReadyToBeReleased;

			gunAudioSource.Pitch = UnityEngine.Random.Range(.8f, 1.1f);
			gunAudioSource.Play(fireClips[UnityEngine.Random.Range(0, fireClips.Length)]);

			if (animator != null && shootAnimationClip != null)
			{
				animator.Play(shootAnimationClip.name);
			}

			if (muzzleFlash != null)
			{
				muzzleFlash.Clear(true);
				muzzleFlash.Play(true);
			}

			yield return new WaitForSeconds(shootAnimationClip.length);
			// With rateOfFire 4, the gap after the shot clip is a random 3 to 5.5 s.
			yield return new WaitForSeconds((IsShootingAtPlayer() ? rateOfFirePlayer : rateOfFire) + UnityEngine.Random.Range(-1f, 1.5f));
		}
	}

	private void BulletReadyToBeReleased(HitScanBullet obj)
	{
		obj.OnReadyToBeReleasedToPool -= BulletReadyToBeReleased;
		enemyManager.enemyBulletPool.Release(obj);
	}

	private void OnDrawGizmos()
	{
		if (targetNode != null && targetNode.tr != null)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(transform.position, targetNode.tr.position);
		}

	}

	/// <summary>
	/// In the editor it fills empty limb and renderer arrays, rebuilds the hidden ragdoll arrays
	/// and sets bones kinematic with gravity. During play the two bool fields act as one-shot
	/// buttons that toggle the ragdoll.
	/// </summary>
	void OnValidate()
	{

		if (!Application.isPlaying)
		{
			if (destructableLimbs.Length == 0)
			{
				destructableLimbs = GetComponentsInChildren<DestructableLimbController>(true);
			}
			if (renderers.Length == 0)
			{
				renderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
			}


			ragdollColliders = ragdollRoot.GetComponentsInChildren<Collider>(true);
			for (int i = 0; i < ragdollColliders.Length; i++)
			{
				ragdollColliders[i].enabled = true;
			}

			ragdollRigidbodies = ragdollRoot.GetComponentsInChildren<Rigidbody>(true);
			for (int i = 0; i < ragdollRigidbodies.Length; i++)
			{
				ragdollRigidbodies[i].isKinematic = true;
				ragdollRigidbodies[i].useGravity = true;
			}

			if (unragdolledColliderRoot != null)
			{
				unragdolledColliders = unragdolledColliderRoot.GetComponentsInChildren<Collider>(true);
			}
		}

		if (forceRagdollDuringPlay)
		{
			forceRagdollDuringPlay = false;
			if (Application.isPlaying)
				SetRagdoll(true);
		}
		if (resetRagdollDuringPlay)
		{
			resetRagdollDuringPlay = false;
			if (Application.isPlaying)
				SetRagdoll(false);
		}
	}
}
