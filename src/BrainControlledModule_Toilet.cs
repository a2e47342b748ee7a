/*
 * Passes a brain action to the toilet controller to skip the plunger and megaseed step, then
 * completes the requesting effect.
 */
using UnityEngine;
using LanlaLin.Brain;
                                                                                         
public class BrainControlledModule_Toilet : BrainControlledModule
{
    [SerializeField]
	ToiletController toiletController;

    //
    // Actions
    //

    public void SkippedOverPlunging(BrainEffectInstance requestingEffect)
    {
        toiletController.SkipPlungerAndMegaseed();
        Complete(requestingEffect);
    }
}
