using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin.Brain
{
    // Runtime state of one running BrainData graph on an object: a status controller per node,
    // the links between nodes (an effect's NodeIDToTriggerOnComplete runs that node once the
    // effect completes) and the inline cause groups tracked while the brain is enabled.
    public class BrainDataStatusController
    {
        private BrainData data;
        private BrainInstanceStatusController parentInstance;
        private BrainNodeStatusController[] nodeStatusControllers;
        private Dictionary<BrainEffectInstance, BrainInlineVariableStatusController> inlineVariables = new Dictionary<BrainEffectInstance, BrainInlineVariableStatusController>();
        private bool isEnabled;

        public BrainData Data { get { return data; } }
        public BrainInstanceStatusController ParentInstance { get { return parentInstance; } }
        public BrainNodeStatusController[] NodeStatusControllers { get { return nodeStatusControllers; } }

        public Action<BrainDataStatusController> OnBrainComplete;
        public Action<BrainNodeStatusController, BrainEffectInstance> OnEffectNeedsToExecute;
        public Action<BrainNodeStatusController> OnNodeExecutionCancelled;
        public Action<BrainNodeStatusController> OnNodeExecuted;
        public Action<BrainEffectInstance> OnEditorShouldFlashEffectCompletion;

        public BrainDataStatusController(BrainData _data, BrainInstanceStatusController _parentInstance)
        {
            data = _data;
            parentInstance = _parentInstance;

            nodeStatusControllers = new BrainNodeStatusController[data.Nodes.Count];
            for (int i = 0; i < nodeStatusControllers.Length; i++)
            {
                BrainNodeStatusController node = new BrainNodeStatusController(data.Nodes[i], this);
                node.OnEffectNeedsToExecute += EffectNeedsToExecute;
                node.OnEffectCompletedWithinNode += EffectCompletedWithinNode;
                node.OnNodeExecutionCancelled += NodeExecutionCancelled;
                nodeStatusControllers[i] = node;
            }
        }

        // Enabling starts tracking the inline cause groups and, when raiseBrainEvent is set, raises
        // the BRAIN_START brain event; disabling stops the tracking. Nodes run only while enabled.
        public void SetEnabledState(bool enabled, bool raiseBrainEvent)
        {
            if (enabled && !isEnabled)
            {
                CreateInlineVariables();
            }
            else if (!enabled && isEnabled)
            {
                foreach (BrainInlineVariableStatusController inlineVariable in inlineVariables.Values)
                {
                    inlineVariable.Unregister();
                }
                inlineVariables.Clear();
            }
            isEnabled = enabled;

            if (enabled && raiseBrainEvent)
            {
                BrainManager.Instance.BrainEventOccurred(WorldEvents.BRAIN_START, data);
            }
        }

        public void ExecuteNodeByID(int id)
        {
            BrainNodeStatusController node = GetNodeStatusByID(id);
            if (node == null)
            {
                Debug.LogError(data.name + " has no node #" + id + " to execute.", data);
            }
            else if (isEnabled)
            {
                node.Execute();
                OnNodeExecuted?.Invoke(node);
            }
        }

        public void CancelExecution()
        {
            for (int i = 0; i < nodeStatusControllers.Length; i++)
            {
                nodeStatusControllers[i].CancelExecution();
            }
        }

        // Reports the brain as complete (RunBrain waits for this) and raises BRAIN_COMPLETE. Its
        // nodes keep their state; the owner decides whether to stop it.
        public void Complete()
        {
            OnBrainComplete?.Invoke(this);
            BrainManager.Instance.BrainEventOccurred(WorldEvents.BRAIN_COMPLETE, data);
        }

        public BrainNodeStatusController GetNodeStatusByID(int id)
        {
            for (int i = 0; i < nodeStatusControllers.Length; i++)
            {
                if (nodeStatusControllers[i].Node.ID == id)
                {
                    return nodeStatusControllers[i];
                }
            }
            return null;
        }

        public BrainInlineVariableStatusController GetInlineVariableForEffect(BrainEffectInstance effect)
        {
            BrainInlineVariableStatusController inlineVariable;
            inlineVariables.TryGetValue(effect, out inlineVariable);
            return inlineVariable;
        }

        // One inline variable per WaitForCauseGroup effect (parameters: cause group, tracking
        // type) that waits in StartTrackingWhenBrainStarts mode.
        private void CreateInlineVariables()
        {
            string coreName = typeof(BrainControlledModule_Core).ToString();
            for (int i = 0; i < nodeStatusControllers.Length; i++)
            {
                BrainEffectInstance[] effects = nodeStatusControllers[i].EffectStatusControllersList;
                for (int j = 0; j < effects.Length; j++)
                {
                    object[] parameters = effects[j].CachedParameters;
                    if (effects[j].Effect.ClassName == coreName && effects[j].Effect.FunctionToCall == nameof(BrainControlledModule_Core.WaitForCauseGroup)
                        && parameters.Length == 3 && parameters[1] is BrainCauseGroup && parameters[2] is int trackingType
                        && trackingType == (int)CauseGroupTrackingType.StartTrackingWhenBrainStarts)
                    {
                        inlineVariables[effects[j]] = new BrainInlineVariableStatusController((BrainCauseGroup)parameters[1]);
                    }
                }
            }
        }

        private void EffectNeedsToExecute(BrainNodeStatusController node, BrainEffectInstance effect)
        {
            OnEffectNeedsToExecute?.Invoke(node, effect);
        }

        private void NodeExecutionCancelled(BrainNodeStatusController node)
        {
            OnNodeExecutionCancelled?.Invoke(node);
        }

        // A completed effect of a running node in an enabled brain passes control to the node it
        // links to.
        private void EffectCompletedWithinNode(BrainEffectInstance effect, BrainNodeStatusController node)
        {
            OnEditorShouldFlashEffectCompletion?.Invoke(effect);

            if (isEnabled && node.IsRunning && effect.Effect.NodeIDToTriggerOnComplete != -1)
            {
                ExecuteNodeByID(effect.Effect.NodeIDToTriggerOnComplete);
            }
        }
    }
}
