/*
 * Lets brain effects allow or block hatching and trigger a hatch on the egg controller, each
 * completing at once.
 */
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_SpacePetEgg : BrainControlledModule
{
    [SerializeField]
    private SpacePetEggController eggController;
    /// <summary>
    /// Exposes the serialized controller so other code can read or replace it at runtime.
    /// </summary>
    public SpacePetEggController EggController
    {
        get { return eggController; }
        set { eggController = value; }
    }

    public void ToggleHatching(BrainEffectInstance requestingEffect, bool state)
    {
        eggController.CanHatch = state;
        Complete(requestingEffect);
    }

    public void Hatch(BrainEffectInstance requestingEffect)
    {
        eggController.Hatch();
        Complete(requestingEffect);
    }
}
