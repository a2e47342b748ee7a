/*
 * Brain module that tells its death phone to skip the first death and completes the requesting
 * effect at once.
 */
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_DeathPhone : BrainControlledModule
{
    [SerializeField]
    private DeathPhoneController deathPhone;

    public void SkipFirstDeath(BrainEffectInstance requestingEffect)
    {
        deathPhone.SkipFirstDeath();
        Complete(requestingEffect);
    }
}
