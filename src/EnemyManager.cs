/*
 * Runs the enemy side of a shootout round: coroutines pull pooled enemies into play, counters
 * track how many are active and alive, death events drive the score, and voice reactions are
 * chosen by random rolls. Start must run before spawning or voice events, since it caches the
 * pooled controllers, gives each a voice set and subscribes to their deaths. RunPhase1 or
 * RunPhase2 stops any earlier spawn coroutine and starts its own. Both phases share activeEnemies,
 * aliveEnemies and enemyWasJustKilled with SpawnSingleEnemy, ReleaseEnemy and EnemyDeath. Player
 * death releases every enemy and zeroes the kill count, and each kill past the saved high score
 * updates the display and saves game state.
 */
using UnityEngine;
using System.Collections;
using LanlaLin;
using LanlaLin.Audio;
using TMPro;

public class EnemyManager : MonoBehaviour 
{
	#region #### Variable Declarations ####
	/// <summary>
	/// Selects which reaction list FindDifferentEnemyAndPlay reads from a bystander's voice asset.
	/// </summary>
	private enum FriendChat
	{
		FriendArmsHit=0,
		FriendLegsHit=1,
		FriendDeath=2		
	}

	private const int ACHIEVEMENT_KILL_COUNT = 100;

	/// <summary>
	/// phase1SpawnRate is the number of seconds Phase1Routine waits between spawn attempts, and
	/// each kill shortens that wait.
	/// </summary>
	[Header("Phase1")]
	[SerializeField]
	private float phase1SpawnRate = 2f;
	[SerializeField] // The number of alive enemies allowed to be around player at once.
	private float phase1SpawnCap = 8f;
	[Header("Phase2")]
	[SerializeField] // The number of alive enemies allowed to be around player at once.
	private int phase2SpawnCap = 8;
	[SerializeField] // The maximum number of enemies to be spawned in a given wave.
	private int phase2MaxWaveSize = 6;
	[SerializeField] // The time after which spawned enemies start becoming more accurate.
	private float timeUntilDifficultyBeginsRampingUp = 10f;
	[SerializeField] // The time after which spawned enemies start out perfectly accurate.
	private float timeUntilPerfectAccuracyAchieved = 60f;
	[SerializeField] // The time it takes a spawned enemy to become perfectly accurate.
	private float timeForSpawnedEnemyToBecomePerfectlyAccurate = 20f;
	
	[Header("Pools")]
	public SimplePool enemyPool;

	[SerializeField] private HitScanBullet enemyBulletPrefab;
	[SerializeField] private RepeatableExplosionEffect enemySimpleDeathEffect;
	/// <summary>
	/// Both pools are built in Awake, so they are null until it has run.
	/// </summary>
	public ObjectPool<HitScanBullet> enemyBulletPool;
	public ObjectPool<RepeatableExplosionEffect> enemySimpleDeathEffectPool;

	/// <summary>
	/// Raised by SpawnSingleEnemy and lowered only by ReleaseEnemy, so a dead enemy still counts
	/// until it is released; both spawn caps test this value.
	/// </summary>
	private int activeEnemies;
	/// <summary>
	/// Raised on spawn, lowered on each death event and zeroed by ReleaseAllEnemies; Phase2Routine
	/// waits on it between waves.
	/// </summary>
	private int aliveEnemies;

	private int enemiesKilled = 0; // Keeps track of how many enemies were killed in this round of shootout mode.
	private bool enemyWasJustKilled = false; // Keeps track of if an enemy was killed, so the next spawn comes sooner.

	/// <summary>
	/// Changed only through EnemyBecameRagdoll and EnemyStoppedBeingRagdoll, and zeroed by
	/// ReleaseAllEnemies.
	/// </summary>
	private int activeRagdolls;

	private bool isPhase1Active = true;
	public int ActiveRagdolls { get { return activeRagdolls; } }
	public bool IsPhase1Active { get { return isPhase1Active; } }

	[Header("Audio")]
	[SerializeField]
	private EnemyVO[] enemyVOArray;
	[SerializeField] private AudioClip[] limbBlastClips;
	[SerializeField] private AudioSourceHelper audioSourceHelperPreset;

    [SerializeField] 
    private TextMeshPro scoreTextMesh;
	#endregion

	[Space]
	private EnemyController[] enemyControllers;

	/// <summary>
	/// Handle of the running phase coroutine, so a later phase or StopSpawningEnemies can end it
	/// before another starts.
	/// </summary>
	private Coroutine spawnRoutine;
	#region #### Unity Methods ####
	private void OnEnable()
    {
		// Subscribing happens in OnEnable, so DeathController.Instance must already exist when
		// this component is enabled.
		DeathController.Instance.OnDeath += PlayerDeath;
	}

	private void OnDisable()
    {
		// The singleton may already be gone during teardown, so the unsubscribe is skipped in that
		// case.
		if (DeathController.Instance != null)
		{
			DeathController.Instance.OnDeath -= PlayerDeath;
		}
	}

	private void Awake () 
	{
		// The pools are made in Awake with sizes 15 and 5, so they exist before Start runs.
		enemyBulletPool = new ObjectPool<HitScanBullet>(enemyBulletPrefab, 15, true, true, transform, Vector3.zero);
		enemySimpleDeathEffectPool = new ObjectPool<RepeatableExplosionEffect>(enemySimpleDeathEffect, 5, true, true, transform, Vector3.zero);
	}

	private void Start ()
    {
		// Passing true includes inactive children, so pooled enemies that are currently disabled
		// are found too.
		enemyControllers = enemyPool.GetComponentsInChildren<EnemyController>(true);
		for (int i = 0; i < enemyControllers.Length; i++)
        {
			// Voices are assigned round-robin: with 3 voice assets, controllers 0 to 4 get indices
			// 0, 1, 2, 0, 1. The array must not be empty, or the modulo divides by zero.
			enemyControllers[i].enemyCharVOIndex = i % enemyVOArray.Length;
			enemyControllers[i].OnDeath += EnemyDeath;
		}
		for (int i = 0; i < enemyVOArray.Length; ++i)
        {
			// Each voice asset must build its sequences before any clip getter is read; otherwise
			// those getters reach null sequences.
			enemyVOArray[i].InitializeVoElements();
		}

        // D4 pads the number to at least four digits, so a high score of 7 shows as 0007.
        scoreTextMesh.text = string.Format("{0:D4}", GlobalStorage.Instance.GameStateData.ShootoutHighScore);
	}

	private void OnDestroy()
	{
		for (int i = 0; i < enemyControllers.Length; i++)
		{
			enemyControllers[i].OnDeath -= EnemyDeath;
		}
	}

	#endregion
	#region #### Core Functionality ####
	public void RunPhase1()
    {
		isPhase1Active = true;
		// Any running phase is stopped first so that two spawn loops never run together.
		StopSpawningEnemies();
		spawnRoutine = StartCoroutine(Phase1Routine());
	}

	private IEnumerator Phase1Routine()
    {
		while (true)
        {
			// A float cap is compared with an int count; with the default of 8, spawning pauses
			// while 8 or more enemies are active.
			if (activeEnemies < phase1SpawnCap)
			{
				SpawnSingleEnemy(0, 10000);
			}

			float t = 0;
			// The loop waits until more than phase1SpawnRate seconds have passed. A kill adds
			// rate/1.25 at once: with the default 2 s that is 1.6 s, so a kill right after a spawn
			// brings the next attempt about 0.4 s later.
			while (t <= phase1SpawnRate)
			{
				t += Time.deltaTime;

				if (enemyWasJustKilled)
                {
					// The flag is cleared here, so several kills within one frame count as a
					// single shortcut.
					enemyWasJustKilled = false;
					t += phase1SpawnRate / 1.25f;
				}

				yield return null;
			}
		}
	}


	public void RunPhase2()
    {
		isPhase1Active = false;
		StopSpawningEnemies();
		spawnRoutine = StartCoroutine(Phase2Routine());
	}

    /// <summary>
    /// Returns 0 up to timeUntilDifficultyBeginsRampingUp, then timePassed divided by
    /// timeUntilPerfectAccuracyAchieved, clamped to 0..1. With the defaults of 10 and 60: 5 s gives
    /// 0, 10.5 s jumps to 0.175, 30 s gives 0.5, and 60 s or later gives 1.
    /// </summary>
    private float GetAccuracyModifier(float timePassed)
    {
        if (timePassed <= timeUntilDifficultyBeginsRampingUp)
        {
            return 0;
        }
        else
        {
            return Mathf.Clamp01(timePassed / timeUntilPerfectAccuracyAchieved);
        }
    }

	private IEnumerator Phase2Routine()
    {
		// waveCount starts at 1 and grows by one per cleared wave up to phase2MaxWaveSize; t is
		// declared outside the loop, so it keeps adding up across waves.
		int waveCount = 1;
        float t = 0;

		// Accuracy ramps are measured from the start of this phase, not from the start of the
		// game.
		float phase2StartTime = Time.time;

        while (true)
        {
            int spawnedThisWave = 0;
            // Each wave spawns exactly waveCount enemies with a pause of 0.1 to 0.4 s after each
            // one; while the cap is reached, it re-checks every frame without counting a spawn.
            while (spawnedThisWave < waveCount)
            {
				if (activeEnemies < phase2SpawnCap)
				{
					spawnedThisWave++;
					SpawnSingleEnemy(GetAccuracyModifier(Time.time - phase2StartTime), timeForSpawnedEnemyToBecomePerfectlyAccurate);
					yield return new WaitForSeconds(Random.Range(0.1f, 0.4f));
				}
				else
				{
					yield return null;
				}
            }

            // Integer division sets the threshold: wave 1 waits until 0 are alive, wave 3 until 1
            // or fewer, and wave 6 until 3 or fewer.
            while (aliveEnemies > waveCount / 2)
            {
				// If there's a cap to the wave size, allow enemies to continue spawning while wave is over halfway done.
                if (waveCount >= phase2MaxWaveSize)
                {
                    t += Time.deltaTime;
                    // t is never reset, so once 1.5 s in total has passed at maximum wave size, an
                    // enemy spawns on every frame in which the active count is below the cap.
                    if (t >= 1.5f && activeEnemies < phase2SpawnCap)
                    {
                        SpawnSingleEnemy(GetAccuracyModifier(Time.time - phase2StartTime), timeForSpawnedEnemyToBecomePerfectlyAccurate);
                    }
                }

                yield return null;
            }

            // If we aren't at the cap for wave size, we should continue increasing size while waiting.
            if (waveCount < phase2MaxWaveSize)
            {
                // After growing, the loop falls through to the one-second pause below and then
                // starts the next, larger wave.
                waveCount++;
            }
            // If we are at max wave size, keep spawning enemies at an increasing rate.
            else
            {
                // This inner loop never exits, so the wave loop ends here and only StopCoroutine
                // stops it. Each spawn divides the delay by 1.5 (1 s, 0.67 s, 0.44 s, 0.30 s), so
                // spawning soon happens on every frame the cap allows.
                float spawnDelay = 1;
                float delayTime = 0;
                while (true)
                {
                    delayTime += Time.deltaTime;
                    if (delayTime >= spawnDelay && activeEnemies < phase2SpawnCap)
                    {
                        SpawnSingleEnemy(GetAccuracyModifier(Time.time - phase2StartTime), timeForSpawnedEnemyToBecomePerfectlyAccurate);
                        spawnDelay /= 1.5f;
                        delayTime = 0;
                    }
                    yield return null;
                }
            }

            yield return new WaitForSeconds(1);
		}
	}

	public void StopSpawningEnemies()
    {
		// Only the last phase started is tracked here; KillAllEnemiesAsync runs under its own
		// StartCoroutine call and is not stopped by this method.
		if (spawnRoutine != null)
        {
			StopCoroutine(spawnRoutine);
		}
	}

	private GameObject SpawnSingleEnemy(float accuracyModifier, float timeToPerfect)
    {	
		// Get an enemy from the pool & put them into the battlefield.
		GameObject newEnemy = enemyPool.Fetch();
		newEnemy.gameObject.SetActive(true);		
		// The pooled object must carry an EnemyController, because the result of GetComponent is
		// used without a check.
		EnemyController currController = newEnemy.GetComponent<EnemyController>();
		currController.SetAccuracyModifier(accuracyModifier, timeToPerfect);

		// Both counters rise together, but activeEnemies falls only in ReleaseEnemy, while
		// aliveEnemies falls only in EnemyDeath or ReleaseAllEnemies.
		activeEnemies++;
		aliveEnemies++;

		return newEnemy;
	}

	/// <summary>
	/// One roll from 0 to 100 inclusive picks the reaction. In the special case, a living enemy
	/// says a misc line on 86-100. A dead enemy with its head intact gets its own death line on
	/// 81-100, a bystander's line on 61-80, a hit line on 31-60 and silence on 0-30. Otherwise limb
	/// must be non-null: a blast sound plays at the limb, and a living, headed, silent enemy reacts
	/// to arm or leg hits using the same 81/61/31 bands.
	/// </summary>
	public void EnemyVOEvent(EnemyController enemy, bool isSpecialCase,  DestructableLimbController limb = null)
    {
        int percentRoll = Random.Range(0, 101);

        if (isSpecialCase)
        {
            if (enemy.IsAlive)
            {
                if (percentRoll > 85)
                {
                    AudioClip clip = enemyVOArray[enemy.enemyCharVOIndex].MiscLinesClip;
                    if (clip != null)
                    {
                        enemy.VoAudioSource.Play(clip);
                    }
                }
            }
            else
            {
                // A destroyed head cuts off any playing voice instead of rolling for a new line.
                if (!enemy.IsHeadDestroyed)
                {
                    if (percentRoll > 80)
                    {
                        AudioClip sprite1Clip = enemyVOArray[enemy.enemyCharVOIndex].DeathClip;
                        if (sprite1Clip != null)
                        {
                            enemy.VoAudioSource.Play(sprite1Clip);
                        }
                    }
                    else if (percentRoll > 60)
                    {
                        FindDifferentEnemyAndPlay(enemy, FriendChat.FriendDeath);
                    }
                    else if (percentRoll > 30)
                    {
                        AudioClip sprite1Clip = enemyVOArray[enemy.enemyCharVOIndex].HitClip;
                        if (sprite1Clip != null)
                        {
                            enemy.VoAudioSource.Play(sprite1Clip);
                        }
                    }
                }
                else
                {
                    // Stop the ragdoll from talking.
                    enemy.VoAudioSource.Stop();
                }
            }
        }
        else
        {
            AudioManager.Instance.Play(
                limbBlastClips[Random.Range(0, limbBlastClips.Length)],
                audioSourceHelperPreset,
                limb.transform,
                0.8f,
                Random.Range(0.8f, 1.2f)
            );

            // A voice line already playing on this enemy is never interrupted by a limb reaction.
            if (!enemy.VoAudioSource.IsPlaying)
            {
                if (enemy.IsAlive && !enemy.IsHeadDestroyed)
                {
                    switch (limb.JointSocket)
                    {
                        // Head hits give no voice reaction here, though the blast sound above
                        // still plays.
                        case DestructableLimbController.LimbSocket.Head:
                            break;
                        case DestructableLimbController.LimbSocket.LeftArm:
                        case DestructableLimbController.LimbSocket.RightArm:

                            if (percentRoll > 80)
                            {
                                // An ArmHitCount below 2 picks the single-arm line, and 2 or more
                                // picks the both-arms line; the leg case below follows the same
                                // rule using LegHitCount.
                                if (enemy.ArmHitCount < 2)
                                {

                                    AudioClip sprite1Clip = enemyVOArray[enemy.enemyCharVOIndex].ArmOffClip;
                                    if (sprite1Clip != null)
                                    {
                                        enemy.VoAudioSource.Play(sprite1Clip);
                                    }
                                }
                                else
                                {
                                    AudioClip sprite1Clip = enemyVOArray[enemy.enemyCharVOIndex].BothArmsOffClip;
                                    if (sprite1Clip != null)
                                    {
                                        enemy.VoAudioSource.Play(sprite1Clip);
                                    }
                                }
                            }
                            else if (percentRoll > 60)
                            {
                                FindDifferentEnemyAndPlay(enemy, FriendChat.FriendArmsHit);
                            }
                            else if (percentRoll > 30)
                            {
                                AudioClip sprite1Clip = enemyVOArray[enemy.enemyCharVOIndex].HitClip;
                                if (sprite1Clip != null)
                                {
                                    enemy.VoAudioSource.Play(sprite1Clip);
                                }
                            }
                            break;
                        case DestructableLimbController.LimbSocket.LeftLeg:
                        case DestructableLimbController.LimbSocket.RightLeg:

                            if (percentRoll > 80)
                            {
                                if (enemy.LegHitCount < 2)
                                {
                                    AudioClip sprite1Clip = enemyVOArray[enemy.enemyCharVOIndex].LegOffClip;
                                    if (sprite1Clip != null)
                                    {
                                        enemy.VoAudioSource.Play(sprite1Clip);
                                    }
                                }
                                else
                                {
                                    AudioClip sprite1Clip = enemyVOArray[enemy.enemyCharVOIndex].BothLegsOffClip;
                                    if (sprite1Clip != null)
                                    {
                                        enemy.VoAudioSource.Play(sprite1Clip);
                                    }
                                }
                            }
                            else if (percentRoll > 60)
                            {
                                FindDifferentEnemyAndPlay(enemy, FriendChat.FriendLegsHit);
                            }
                            else if (percentRoll > 30)
                            {
                                AudioClip sprite1Clip = enemyVOArray[enemy.enemyCharVOIndex].HitClip;
                                if (sprite1Clip != null)
                                {
                                    enemy.VoAudioSource.Play(sprite1Clip);
                                }
                            }
                            break;
                    }
                }
            }
        }
	}

	/// <summary>
	/// Walks the controllers in pool order and uses the first living enemy, other than the source,
	/// whose voice is silent. It stops there even if that enemy's asset has no clip, so at most one
	/// bystander speaks.
	/// </summary>
	private void FindDifferentEnemyAndPlay(EnemyController enemy, FriendChat clipType)
    {
		// Search for any available enemy while we're not currently using the indexed enemy.
		for (int i = 0; i < enemyControllers.Length; ++i)
		{
			if (enemyControllers[i].IsAlive && enemyControllers[i] != enemy && !enemyControllers[i].VoAudioSource.IsPlaying)
			{
				AudioClip friendClip = null;
				EnemyController otherEnemy = enemyControllers[i];
				if(clipType == FriendChat.FriendDeath)
				{
					friendClip = enemyVOArray[otherEnemy.enemyCharVOIndex].FriendDiedClip;
				}
				else if (clipType == FriendChat.FriendArmsHit)
				{
					friendClip = enemyVOArray[otherEnemy.enemyCharVOIndex].FriendArmsHitClip;
				}
				else if(clipType == FriendChat.FriendLegsHit)
				{
					friendClip = enemyVOArray[otherEnemy.enemyCharVOIndex].FriendLegsHitClip;
				}
				if (friendClip != null)
				{
					otherEnemy.VoAudioSource.Play(friendClip);
				}
				break;
			}
		}
	}

	private void PlayerDeath()
    {
		// Player death ends the round: every active enemy is released and the kill count restarts,
		// while the saved high score is kept.
		ReleaseAllEnemies();
		enemiesKilled = 0;
	}

    public void ReleaseAllEnemies()
    {
        if(enemyControllers != null)
        {
            for (int i = 0; i < enemyControllers.Length; i++)
            {
                // Only active objects are released, so each spawn's increment of activeEnemies is
                // undone once.
                if (enemyControllers[i].gameObject.activeInHierarchy)
                {
                    ReleaseEnemy(enemyControllers[i].gameObject);
                }
            }
        }

		// Released enemies raise no death events here, so the alive and ragdoll counts are zeroed
		// directly.
		aliveEnemies = 0;
		activeRagdolls = 0;
	}

	public void KillAllEnemiesAndStopSpawning()
    {
		StopSpawningEnemies();
		// Spawning stops first so that no new enemy appears while the kill pass runs.
		StartCoroutine(KillAllEnemiesAsync());
	}

	private IEnumerator KillAllEnemiesAsync()
    {
		EnemyController[] controllers = enemyControllers;
		Debug.Log("need to destroy " + controllers.Length + " enemies");

        if (controllers != null)
        {
            // Counts kills since the last yield; after every three kills the loop waits one frame,
            // so 7 living enemies are killed across three frames.
            int frameworkTemporary = 0;
            for (int i = 0; i < controllers.Length; ++i)
            {
                if (frameworkTemporary >= 3)
                {
                    yield return null;
                    frameworkTemporary = 0;
                }

                if (controllers[i] != null && controllers[i].gameObject.activeInHierarchy)
                {                    
                    if (controllers[i].IsAlive)
                    {
                        // Each living enemy is killed through its own Hit method with infinite
                        // damage rather than being deactivated.
                        controllers[i].Hit(Mathf.Infinity, controllers[i].transform.position, null);
                        ++frameworkTemporary;
                    }
                }      
            }
        }     
    }

	public void ReleaseEnemy(GameObject enemyToRelease)
    {
		// Each call lowers activeEnemies by one, so it must be called exactly once per spawned
		// enemy.
		enemyToRelease.SetActive(false);
		activeEnemies--;
	}

	private void EnemyDeath(EnemyController ec)
    {
		// Runs for each controller death through the OnDeath subscription made in Start.
		enemiesKilled += 1;
		aliveEnemies--;
        // Phase1Routine reads and clears this flag to shorten its current wait.
        enemyWasJustKilled = true;

        AnalyticsManager.CustomEvent("Shootout", "Score", enemiesKilled);

        // Only a new record refreshes the display and saves state, and the 100-kill achievement is
        // checked only then.
        if (enemiesKilled > GlobalStorage.Instance.GameStateData.ShootoutHighScore)
        {
            scoreTextMesh.text = string.Format("{0:D4}", enemiesKilled);
            GlobalStorage.Instance.GameStateData.SetShootoutHighScore(enemiesKilled);

            if (enemiesKilled >= ACHIEVEMENT_KILL_COUNT)
            {
                AchievementManager.CompleteAchievement(1);
            }

            GameStateController.SaveState();
        }
	}

    public IEnumerator WaitForRequiredKillCount(int requiredKills)
    {
        // Resets the same counter used for the score and high-score checks, then yields each frame
        // until enough deaths arrive; PlayerDeath also zeroes it, which restarts the count.
        enemiesKilled = 0;
        while (enemiesKilled < requiredKills) {
            yield return null;
        }
    }

	public void EnemyBecameRagdoll()
    {
		activeRagdolls++;
	}

	public void EnemyStoppedBeingRagdoll()
    {
		activeRagdolls--;
	}
	#endregion
}
