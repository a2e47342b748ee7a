/*
 * Lets a brain effect start the phone-home machine's destruction, completing the effect as soon as
 * that call returns.
 */
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_PhoneHomeMachine : BrainControlledModule 
{
    [SerializeField]
    private PhoneHomeMachineController phoneHomeMachineController = null;

    public void DestroyMachine(BrainEffectInstance requestingEffect)
    {
        phoneHomeMachineController.PlayMachineDestruction();
        Complete(requestingEffect);
    }
}
