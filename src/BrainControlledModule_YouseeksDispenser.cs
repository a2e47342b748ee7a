/*
 * Passes brain effect requests to the youseeks box controller, either setting its tutorial flag or
 * killing all active youseeks. Each effect completes once the controller call returns.
 */
using UnityEngine;
using LanlaLin.Brain;
                                                                                         
public class BrainControlledModule_YouseeksDispenser : BrainControlledModule
{
    //
    // Public Vars
    //
    [SerializeField] YouseeksBoxController youseeksBoxController;
    
    //
    // Actions
    //

    public void SetTutorialState(BrainEffectInstance requestingEffect, bool state)
    {
        youseeksBoxController.IsTutorial = state;

        Complete(requestingEffect);
    }

    public void KillAllActiveYouseeks(BrainEffectInstance requestingEffect)
    {
        youseeksBoxController.KillAllActiveYouseeks();
        
        Complete(requestingEffect);
    }
}
