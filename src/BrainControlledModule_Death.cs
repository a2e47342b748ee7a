/*
 * Brain module that triggers player death through DeathController, then completes the requesting
 * effect.
 */
using LanlaLin.Brain;

public class BrainControlledModule_Death : BrainControlledModule
{
    public void KillPlayer(BrainEffectInstance requestingEffect)
    {
        DeathController.Instance.PlayerDeath();
        Complete(requestingEffect);
    }
}
