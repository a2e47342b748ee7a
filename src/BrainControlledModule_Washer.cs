/*
 * Forwards brain actions to a washing machine controller: closing and deleting its contents,
 * emptying fluid, finishing its intro and setting its shake duration flag. Each action completes
 * the requesting effect right after the controller call returns.
 */
using UnityEngine;
using LanlaLin.Brain;
                                                                                         
public class BrainControlledModule_Washer : BrainControlledModule
{
    //
    // Public Vars
    //
    [SerializeField] WashingMachineController washer;
    
    //
    // Actions
    //

    public void CloseAndDeleteContents(BrainEffectInstance requestingEffect)
    {
        washer.CloseAndDeleteContents();

        Complete(requestingEffect);
    }

    public void EmptyFluid(BrainEffectInstance requestingEffect)
    {
        washer.EmptyFluid();

        Complete(requestingEffect);
    }

    public void CompleteIntro(BrainEffectInstance requestingEffect)
    {
        washer.CompleteIntro();

        Complete(requestingEffect);
    }

    /// <summary>
    /// Changes how long the washer takes to complete its cycle.
    /// </summary>
    public void SetUseAlternateShakeDuration(BrainEffectInstance requestingEffect, bool useAlternateShakeDuration)
    {
        // This only sets a field on the controller, and the effect completes at once without
        // waiting for a cycle.
        washer.useAlternateShakeDuration = useAlternateShakeDuration;
        Complete(requestingEffect);
    }
}
