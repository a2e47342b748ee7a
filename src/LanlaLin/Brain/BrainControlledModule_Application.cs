/*
 * Quits the running application when a brain effect requests it, then completes that effect.
 */
using UnityEngine;
using LanlaLin.Brain;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_Application : BrainControlledModule
    {
        public void Quit(BrainEffectInstance requestingEffect)
        {
            Application.Quit();
            Complete(requestingEffect);
        }
    }
}
