/*
 * Lets brain effects choose what the washer wall shows and allow the swap on the
 * TroyActivationSwitchController, completing the effect after each call.
 */
using UnityEngine;
using LanlaLin.Brain;
                                                                                         
public class BrainControlledModule_TroySwitch : BrainControlledModule
{
    public enum WasherWallState
    {
        WasherDryer,
        Troy,
    }

    //
    // Public Vars
    //
    [SerializeField] TroyActivationSwitchController troyActivationSwitchController;

    //
    // Actions
    //

    public void Select(BrainEffectInstance requestingEffect, WasherWallState wallState)
    {
        // Only WasherDryer shows the dryer, and the other state passes false.
        bool showDryer = wallState == WasherWallState.WasherDryer;
        troyActivationSwitchController.ShowDryer(showDryer);

        Complete(requestingEffect);
    }

    public void AllowTroy(BrainEffectInstance requestingEffect)
    {
        troyActivationSwitchController.AllowSwap();

        Complete(requestingEffect);
    }
}
