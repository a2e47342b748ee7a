/*
 * Waits for the freeplay flag to reach a wanted value. The constructor subscribes to the
 * progression manager's freeplay event, and each change is compared with the target. On a match
 * the handler unsubscribes and completes the requesting effect. Cancel unsubscribes without
 * completing.
 */
using UnityEngine;

namespace LanlaLin.Brain
{
    public class BrainCallback_Freeplay : BrainCallback
    {
        bool desiredFreeplayState = false;
        
        public BrainCallback_Freeplay(BrainEffectInstance requestingEffect, System.Action<BrainEffectInstance> completeDelegate,
            bool _desiredFreeplayState) : base(requestingEffect, completeDelegate)
        {
            this.desiredFreeplayState = _desiredFreeplayState;
            // Only later changes fire this handler, so a flag that already equals the target is
            // never reported from here.
            ProgressionManager.Instance.OnFreeplayModeStateChanged += FreeplayStateChanged;
        }

        void FreeplayStateChanged(bool state)
        {
            if(state == desiredFreeplayState)
            {
                ProgressionManager.Instance.OnFreeplayModeStateChanged -= FreeplayStateChanged;
                completeDelegate(requestingEffect);
            }
        }

        public override void Cancel()
        {
            ProgressionManager.Instance.OnFreeplayModeStateChanged -= FreeplayStateChanged;
        }
    }

}
