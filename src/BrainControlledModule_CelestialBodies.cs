/*
 * Sets this object's local scale uniformly from one float and completes the requesting effect.
 */
using UnityEngine;
using LanlaLin;

public class BrainControlledModule_CelestialBodies : LanlaLin.Brain.BrainControlledModule
{
    public void ScaleObject(LanlaLin.Brain.BrainEffectInstance requestingEffect, float scale)
    {
        // A scale of 2 gives (2, 2, 2).
        transform.localScale = Vector3.one * scale;
        Complete(requestingEffect);
    }
}
