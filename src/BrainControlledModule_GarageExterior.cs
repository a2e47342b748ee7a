/*
 * Brain module that switches all assigned car spawners on or off together and completes the
 * requesting effect.
 */
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_GarageExterior : BrainControlledModule
{
    [SerializeField]
    private CarSpawner[] carSpawners;

    public void CarSpawnerEnabled(BrainEffectInstance requestingEffect, bool isEnabled)
    {
        for (int i = 0; i < carSpawners.Length; i++)
        {
            carSpawners[i].enabled = isEnabled;
        }
        Complete(requestingEffect);
    }
}
