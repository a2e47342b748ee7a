/*
 * Brain module for the dryer: it makes the cartridge flap grabbable or not, swings the cartridge
 * slot open, and switches the dryer portal through DryerController. Each call completes its effect
 * immediately.
 */
using LanlaLin.Brain;
using LanlaLin;
using UnityEngine;

public class BrainControlledModule_Dryer : BrainControlledModule
{
    [SerializeField]
    private GrabbableHinge cartridgeSlot;
    [SerializeField]
    private GrabbableItem cartridgeFlapGrabbable;
    [SerializeField]
    private DryerController dryerController;

    void Start()
    {
        // The flap cannot be grabbed until a brain effect enables it.
        cartridgeFlapGrabbable.enabled = false;
    }

    public void ButtmouthOpensCartridgeSlot(BrainEffectInstance requestingEffect)
    {
        cartridgeFlapGrabbable.enabled = true;
        // Tweens the hinge to its fully open normalized value over 0.5 s with no delay; the effect
        // completes without waiting for the tween.
        cartridgeSlot.TweenToNormalizedAxisValue(1, 0.5f, 0.0f, GoEaseType.QuadInOut);
        Complete(requestingEffect);
    }

    public void SetCartridgeSlotIsGrabbable(BrainEffectInstance requestingEffect, bool isGrabbable)
    {
        cartridgeFlapGrabbable.enabled = isGrabbable;
        Complete(requestingEffect);
    }

    public void SetDryportalActive(BrainEffectInstance requestingEffect, bool isActive)
    {
        dryerController.SetDryerPortalActive(isActive);
        Complete(requestingEffect);
    }
}
