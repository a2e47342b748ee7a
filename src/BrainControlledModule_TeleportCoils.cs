/*
 * Shows or hides each coil by toggling every Renderer and Collider found under it, so a hidden
 * coil is both invisible and does not collide. The effect is completed only when one is given.
 */
using UnityEngine;
using LanlaLin.Brain;

public class BrainControlledModule_TeleportCoils : BrainControlledModule
{
    [SerializeField] GameObject[] coils;

    public void ShowCoils(BrainEffectInstance requestingEffect, bool isEnabled)
    {
        for (int i = 0; i < coils.Length; i++)
        {
            Renderer[] rends = coils[i].GetComponentsInChildren<Renderer>();
            for (int j = 0; j < rends.Length; j++)
            {
                rends[j].enabled = isEnabled;
            }
            Collider[] cols = coils[i].GetComponentsInChildren<Collider>();
            for (int j = 0; j < cols.Length; j++)
            {
                cols[j].enabled = isEnabled;
            }
        }

        // A null effect lets code call ShowCoils directly without completing anything.
        if (requestingEffect != null)
            Complete(requestingEffect);
    }
}
