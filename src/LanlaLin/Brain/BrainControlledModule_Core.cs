/*
 * Provides the core brain-flow effects: completing, starting and stopping brains, cancelling
 * nodes, waiting on timers, variables, cause groups and started brains, setting shared variables,
 * and logging with context. Instant effects call Complete before returning. Waiting effects
 * register a callback or a timer instead, so the effect finishes later when that fires. Brain
 * lookups go through the owning instance's runtime status controller, while variables live in the
 * variable list of the BrainManager singleton.
 */
using UnityEngine;
using LanlaLin.Brain;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_Core : BrainControlledModule
    {
        /// <summary>
        /// Completes every brain that contains this effect, and only then completes the effect
        /// itself.
        /// </summary>
        public void CompleteThisBrain(BrainEffectInstance requestingEffect)
        {
            parentInstance.CurrentRuntimeStatusController.CompleteBrainsContainingEffect(requestingEffect);
            Complete(requestingEffect);
        }

        /// <summary>
        /// Starts the brain and registers a callback tied to its status controller. The effect is
        /// not completed here; AutoUnregisterCallbackAndComplete completes it when that callback
        /// fires.
        /// </summary>
        public void RunBrain(BrainEffectInstance requestingEffect, BrainData brainToStart)
        {
            BrainDataStatusController brainStatus = parentInstance.CurrentRuntimeStatusController.StartRunningBrain(brainToStart);
            BrainCallback_BrainComplete callback = new BrainCallback_BrainComplete(requestingEffect, AutoUnregisterCallbackAndComplete, brainStatus);
            RegisterCallback(callback);
        }

        public void StopRunningBrain(BrainEffectInstance requestingEffect, BrainData brainToStop)
        {
            parentInstance.CurrentRuntimeStatusController.StopRunningBrain(brainToStop);
            Complete(requestingEffect);
        }

        /// <summary>
        /// Cancels one node, found by numeric ID, in the same brain as this effect. A missing brain
        /// or node is logged, and the effect completes in every case.
        /// </summary>
        public void CancelNode(BrainEffectInstance requestingEffect, int nodeIDnumber)
        {
            BrainDataStatusController brainStatus = parentInstance.CurrentRuntimeStatusController.GetBrainForEffect(requestingEffect);
            if (brainStatus != null)
            {
                BrainNodeStatusController nodeStatusToCancel = brainStatus.GetNodeStatusByID(nodeIDnumber);
                if (nodeStatusToCancel != null)
                {
                    nodeStatusToCancel.CancelExecution();
                }
                else
                {
                    Debug.LogError("Could not find a node ID # '" + nodeIDnumber.ToString() + "' to cancel!");
                }
            }
            else
            {
                Debug.LogError("Could not find a Brain containing the requestingEffect");
            }
            Complete(requestingEffect);
        }

        /// <summary>
        /// Cancels every node of this effect's brain except the ones whose effect list contains the
        /// requesting effect (IndexOf returns -1 when it is absent), so the node running this
        /// effect is spared.
        /// </summary>
        public void CancelAllNodesExceptThis(BrainEffectInstance requestingEffect)
        {
            BrainDataStatusController brainStatus = parentInstance.CurrentRuntimeStatusController.GetBrainForEffect(requestingEffect);
            if (brainStatus != null)
            {
                for (int i = 0; i < brainStatus.NodeStatusControllers.Length; i++)
                {
                    if (System.Array.IndexOf(brainStatus.NodeStatusControllers[i].EffectStatusControllersList, requestingEffect) <= -1)
                    {
                        brainStatus.NodeStatusControllers[i].CancelExecution();
                    }
                }
            }
            else
            {
                Debug.LogError("Could not find a Brain containing the requestingEffect");
            }
            Complete(requestingEffect);
        }

        public void GOTO(BrainEffectInstance requestingEffect)
        {
            Complete(requestingEffect);
        }

        /// <summary>
        /// The float overload of Random.Range includes both bounds, so 2 and 5 give a delay
        /// anywhere from 2 to 5 seconds.
        /// </summary>
        public void WaitForRandomAmountOfTime(BrainEffectInstance requestingEffect, float minimumSeconds, float maximumSeconds)
        {
            TimeManager.Invoke(Complete, requestingEffect, UnityEngine.Random.Range(minimumSeconds, maximumSeconds));
        }

        /// <summary>
        /// Registers with the shared variable list, and the effect stays pending until
        /// VariableConditionMetCallback completes it; the int overload below uses the same
        /// callback.
        /// </summary>
        public void WaitForBoolVariable(BrainEffectInstance requestingEffect, string variableID, BrainVariable.BrainVariableComparisonTypes comparisonType, bool compareValue)
        {
            BrainManager.Instance.VariableListStatus.RegisterVariableCallback(variableID, requestingEffect, VariableConditionMetCallback, comparisonType, compareValue);
        }

        public void WaitForIntVariable(BrainEffectInstance requestingEffect, string variableID, BrainVariable.BrainVariableComparisonTypes comparisonType, int compareValue)
        {
            BrainManager.Instance.VariableListStatus.RegisterVariableCallback(variableID, requestingEffect, VariableConditionMetCallback, comparisonType, compareValue);
        }

        private void VariableConditionMetCallback(BrainEffectInstance requestingEffect)
        {
            Complete(requestingEffect);
        }

        /// <summary>
        /// StartTrackingNow watches the cause group from this moment on.
        /// StartTrackingWhenBrainStarts uses the inline variable status the brain holds for this
        /// effect: if it is already completed, the effect completes at once, and otherwise a
        /// callback waits for it. Any other tracking type registers nothing here.
        /// </summary>
        public void WaitForCauseGroup(BrainEffectInstance requestingEffect, BrainCauseGroup causeGroup, CauseGroupTrackingType trackingType)
        {
            if (trackingType == CauseGroupTrackingType.StartTrackingNow)
            {
                BrainCallback_CauseGroup callback = new BrainCallback_CauseGroup(requestingEffect, AutoUnregisterCallbackAndComplete, causeGroup);
                RegisterCallback(callback);
            }
            else if (trackingType == CauseGroupTrackingType.StartTrackingWhenBrainStarts)
            {
                BrainDataStatusController brainStatus = parentInstance.CurrentRuntimeStatusController.GetBrainForEffect(requestingEffect);
                BrainInlineVariableStatusController inlineVarStatus = brainStatus.GetInlineVariableForEffect(requestingEffect);
                if (inlineVarStatus != null)
                {
                    if (inlineVarStatus.IsCompleted)
                    {
                        Complete(requestingEffect);
                    }
                    else
                    {
                        BrainCallback_InlineVar callback = new BrainCallback_InlineVar(requestingEffect, AutoUnregisterCallbackAndComplete, inlineVarStatus);
                        RegisterCallback(callback);
                    }
                }
                else
                {
                    // A missing inline variable is logged, and the effect completes instead of
                    // waiting.
                    Debug.LogError("An inline variable was never generated for a causeGroup in " + brainStatus.Data.name);
                    Complete(requestingEffect);
                }
            }
        }

        /// <summary>
        /// Writes into the same BrainManager variable list that the wait methods register with,
        /// then completes.
        /// </summary>
        public void SetBoolVariable(BrainEffectInstance requestingEffect, string variableID, bool valueToSet)
        {
            BrainManager.Instance.VariableListStatus.SetVariable(variableID, valueToSet);
            Complete(requestingEffect);
        }

        public void SetIntVariable(BrainEffectInstance requestingEffect, string variableID, int valueToSet)
        {
            BrainManager.Instance.VariableListStatus.SetVariable(variableID, valueToSet);
            Complete(requestingEffect);
        }

        /// <summary>
        /// The log's context object is the brain data asset, so selecting the message in the Unity
        /// console highlights that asset.
        /// </summary>
        public void DebugLog(BrainEffectInstance requestingEffect, string msg)
        {
            Debug.Log(BuildDebugMessageWithStack(requestingEffect, msg), requestingEffect.ParentNodeStatus.ParentDataStatus.Data);
            Complete(requestingEffect);
        }

        public void DebugLogWarning(BrainEffectInstance requestingEffect, string msg)
        {
            Debug.LogWarning(BuildDebugMessageWithStack(requestingEffect, msg), requestingEffect.ParentNodeStatus.ParentDataStatus.Data);
            Complete(requestingEffect);
        }

        public void DebugLogError(BrainEffectInstance requestingEffect, string msg)
        {
            Debug.LogError(BuildDebugMessageWithStack(requestingEffect, msg), requestingEffect.ParentNodeStatus.ParentDataStatus.Data);
            Complete(requestingEffect);
        }

        /// <summary>
        /// Builds a multi-line message such as "&lt;b&gt;Intro&lt;/b&gt;: hello", "Effect: #2,
        /// Node: 'Open' (#5)", "BrainData: Intro", "GameObject: Door". The bold tag is Unity
        /// console rich text, and the effect number is its index in the node's effect list.
        /// </summary>
        private string BuildDebugMessageWithStack(BrainEffectInstance effectInstance, string messageContent)
        {
            string buildMsg = "<b>" + effectInstance.ParentNodeStatus.ParentDataStatus.Data.name + "</b>: " + messageContent + "\n";
            buildMsg += "Effect: #" + effectInstance.ParentNodeStatus.Node.Effects.IndexOf(effectInstance.Effect) + ", ";
            // A named node shows its name and ID; a node whose name is empty shows only its ID.
            if (effectInstance.ParentNodeStatus.Node.Name != string.Empty)
            {
                buildMsg += "Node: '" + effectInstance.ParentNodeStatus.Node.Name + "' (#" + effectInstance.ParentNodeStatus.Node.ID + ")\n";
            }
            else
            {
                buildMsg += "Node: #" + effectInstance.ParentNodeStatus.Node.ID + "\n";
            }
            buildMsg += "BrainData: " + effectInstance.ParentNodeStatus.ParentDataStatus.Data.name + "\n";
            buildMsg += "GameObject: " + effectInstance.ParentNodeStatus.ParentDataStatus.ParentInstance.ObjectInstance.gameObject.name;

            return buildMsg;
        }
    }
}
