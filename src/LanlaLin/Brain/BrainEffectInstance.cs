/*
 * Represents one running use of a brain effect under a node status, holding its resolved
 * parameters and a completion hook.
 */
using System;

namespace LanlaLin.Brain
{
    public class BrainEffectInstance
    {
        private BrainEffect effect;
        public BrainEffect Effect { get { return effect; } }

        private BrainNodeStatusController parentNodeStatus;
        public BrainNodeStatusController ParentNodeStatus { get { return parentNodeStatus; } }

        public Action<BrainEffectInstance> OnEffectCompleted;
        
        private object[] cachedParameters;
        public object[] CachedParameters { get { return cachedParameters; } }

        public BrainEffectInstance(BrainEffect _effect, BrainNodeStatusController _parentNode)
        {
            effect = _effect;
            parentNodeStatus = _parentNode;
            // Parameters are resolved once here, after effect and parentNodeStatus are set, so
            // GetParameters can already read them from this instance.
            cachedParameters = _effect.GetParameters(this);
        }

        public void DoCompletedEvent()
        {
            if (OnEffectCompleted != null)
            {
                OnEffectCompleted(this);
            }
        }
    }
}
