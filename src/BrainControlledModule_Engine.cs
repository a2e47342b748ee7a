/*
 * Brain module for the engine: it marks engine parts complete on EngineController and switches the
 * battery drawer's grabbing and the fluid sphere together. Each call completes its effect
 * immediately.
 */
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_Engine : BrainControlledModule
{
    [SerializeField]
    private EngineController engineController;
    [SerializeField]
    private GrabbableSlider batteryBoxSlider;
    [SerializeField]
    private FluidSphereController fluidSphere;

    public void CompleteEnginePart(BrainEffectInstance requestingEffect, WorldItemData enginePartData)
    {
        engineController.CompleteEnginePart(enginePartData);
        Complete(requestingEffect);
    }

    public void ToggleBatteryDrawerAndFluidSphere(BrainEffectInstance requestingEffect, bool state)
    {
        // One flag drives both, so the drawer and the sphere are always on or off together.
        batteryBoxSlider.Grabbable.enabled = state;
        fluidSphere.enabled = state;
        Complete(requestingEffect);
    }

}
