/*
 * Brain module for the egg shoot-out: it drives an EnemyManager found through unique-object data
 * in Awake and an egg holder. RunPhase1 completes its effect only once the required number of
 * kills is reached. RunPhase2 completes at once, while a separate 10 second coroutine later
 * changes the player's death flags. The other calls forward to the manager or egg holder and
 * complete immediately.
 */
using LanlaLin;
using LanlaLin.Brain;
using System.Collections;
using UnityEngine;

public class BrainControlledModule_EggShootOut : BrainControlledModule
{
    [SerializeField, Header("References")]
    private UniqueObjectData enemyManagerData;
    private EnemyManager enemyManager;

    [SerializeField]
    private int killsRequiredForPhase1;
    [SerializeField]
    private EggHolderController eggHolder;

    public override void Awake()
    {
        base.Awake();
        // Looked up in Awake, so the enemy manager must already be registered by then.
        enemyManager = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<EnemyManager>(enemyManagerData);
    }

    public void KillAllEnemies(BrainEffectInstance requestingEffect)
    {
        enemyManager.KillAllEnemiesAndStopSpawning();
        Complete(requestingEffect);
    }

    public void RunPhase1(BrainEffectInstance requestingEffect)
    {
        // Completion is left to Phase1Routine.
        StartCoroutine(Phase1Routine(requestingEffect));
    }

    private IEnumerator Phase1Routine(BrainEffectInstance requestingEffect)
    {
        enemyManager.RunPhase1();
        // Holds the effect open until the manager reports killsRequiredForPhase1 kills.
        yield return enemyManager.WaitForRequiredKillCount(killsRequiredForPhase1);
        Complete(requestingEffect);
    }

    public void RunPhase2(BrainEffectInstance requestingEffect)
    {
        // This coroutine keeps running after the effect completes.
        StartCoroutine(AllowPlayerToShootSelf());
        enemyManager.RunPhase2();
        Complete(requestingEffect);
    }

    private IEnumerator AllowPlayerToShootSelf()
    {
        // After 10 s the player may shoot themselves and is no longer invincible.
        yield return new WaitForSeconds(10);
        DeathController.Instance.PlayerCanShootSelf = true;
        DeathController.Instance.PlayerInvincible = false;
    }

    public void DisableEnemiesAndStopSpawning(BrainEffectInstance requestingEffect)
    {
        enemyManager.StopSpawningEnemies();
        // Stops spawning first, then releases the enemies already present.
        enemyManager.ReleaseAllEnemies();
        Complete(requestingEffect);
    }

    public void DestroyAllUnusedEggs(BrainEffectInstance requestingEffect)
    {
        eggHolder.DestroyAllUnusedCreatedEggs();
        Complete(requestingEffect);
    }
}
