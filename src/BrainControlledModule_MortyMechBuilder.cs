/*
 * Brain module that sets the mech builder's required surface type and count and switches its head
 * mode. Each call completes its effect immediately.
 */
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_MortyMechBuilder : BrainControlledModule {

    [SerializeField]
    private MortyMechBuilderController mechBuilder;

    public void SetSurfaceType(BrainEffectInstance requestingEffect, MortyMechSurfaceType surfaceType, int count)
    {
        mechBuilder.SetRequiredSurfaceType(surfaceType, count);
        Complete(requestingEffect);
    }

    public void ToggleHeadMode(BrainEffectInstance requestingEffect, bool state)
    {
        mechBuilder.IsHeadMode = state;
        // Changing head mode also clears the requirement to None with a count of 0.
        mechBuilder.SetRequiredSurfaceType(MortyMechSurfaceType.None, 0);
        Complete(requestingEffect);
    }
}
