/*
 * Progression commands for brain effects: setting the current stage, or waiting for a stage or
 * freeplay condition. Each wait checks its condition immediately and completes at once if it
 * already holds. Otherwise it builds a BrainCallback that listens for the next change and
 * registers it, with AutoUnregisterCallbackAndComplete as the delegate to run when the callback
 * fires. The immediate check is needed because the callbacks only react to change events.
 */
using UnityEngine;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_Progression : BrainControlledModule
    {
        public void SetCurrentProgressionStage(BrainEffectInstance requestingEffect, ProgressionStageData stage)
        {
            ProgressionManager.Instance.SetStage(stage);
            this.Complete(requestingEffect);
        }

        public void WaitForExactProgressionStageToBeActive(BrainEffectInstance requestingEffect, ProgressionStageData stage)
        {
            int progressionIndex = ProgressionManager.Instance.ProgressionList.ProgressionStages.IndexOf(stage);

            if(ProgressionManager.Instance.CurrentProgressionIndex == progressionIndex)
            {
                this.Complete(requestingEffect);
            }
            else
            {
                // Exact-and-match mode fires on the first change to exactly this stage's index.
                BrainCallback_Progression cb = new BrainCallback_Progression(requestingEffect, AutoUnregisterCallbackAndComplete, progressionIndex, true, true);
                this.RegisterCallback(cb);
            }
        }

        public void WaitForExactProgressionStageToNotBeActive(BrainEffectInstance requestingEffect, ProgressionStageData stage)
        {
            int progressionIndex = ProgressionManager.Instance.ProgressionList.ProgressionStages.IndexOf(stage);

            if (ProgressionManager.Instance.CurrentProgressionIndex != progressionIndex)
            {
                this.Complete(requestingEffect);
            }
            else
            {
                // Exact-without-match mode fires on the first change to any index other than this
                // stage's.
                BrainCallback_Progression cb = new BrainCallback_Progression(requestingEffect, AutoUnregisterCallbackAndComplete, progressionIndex, true, false);
                this.RegisterCallback(cb);
            }
        }

        public void WaitForProgressionStageToBeComplete(BrainEffectInstance requestingEffect, ProgressionStageData stage)
        {
            if(ProgressionManager.Instance.IsAtOrPastStage(stage))
            {
                this.Complete(requestingEffect);
            }
            else
            {
                
                int progressionIndex = ProgressionManager.Instance.ProgressionList.ProgressionStages.IndexOf(stage);
                // Non-exact mode fires once the index reaches or passes this stage's index: a
                // stage at index 2 fires on a change to 2 or to 4.
                BrainCallback_Progression cb = new BrainCallback_Progression(requestingEffect, AutoUnregisterCallbackAndComplete, progressionIndex, false, true);
                this.RegisterCallback(cb);
            }
        }

        public void WaitForFreeplayModeState(BrainEffectInstance requestingEffect, bool desiredFreeplayModeState)
        {
            if (ProgressionManager.Instance.IsFreeplayMode == desiredFreeplayModeState)
            {
                this.Complete(requestingEffect);
            }
            else
            {
                // The freeplay callback fires on the first change event whose value equals the
                // desired state.
                BrainCallback_Freeplay cb = new BrainCallback_Freeplay(requestingEffect, AutoUnregisterCallbackAndComplete, desiredFreeplayModeState);
                this.RegisterCallback(cb);
            }
        }
    }
}
