/*
 * Brain module that forwards boss steps (entering the scene, starting the battle, waiting for
 * food) to FinalBossController. Each completes its effect right after the call.
 */
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;


public class BrainControlledModule_FinalBoss : BrainControlledModule {

    [SerializeField]
    private FinalBossController finalBossController;



    public void EnterScene(BrainEffectInstance requestingEffect)
    {
        finalBossController.EnterScene();
        Complete(requestingEffect);
    }

    public void StartBattle(BrainEffectInstance requestingEffect)
    {
        finalBossController.StartBattle();
        Complete(requestingEffect);
    }

    public void WaitForFood(BrainEffectInstance requestingEffect)
    {
        // Completes right after the call returns.
        finalBossController.WaitForFood();
        Complete(requestingEffect);
    }
}
