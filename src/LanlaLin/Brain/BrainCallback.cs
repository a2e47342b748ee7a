/*
 * Wraps a pending brain effect that must wait for an outside event before it finishes. Each
 * subclass subscribes to one event in its constructor. When that event fires, the subclass
 * unsubscribes and calls completeDelegate with the requesting effect. Cancel only unsubscribes, so
 * a cancelled wait never reports completion. The cause-group variant also registers its group with
 * BrainManager on creation and unregisters it on completion or cancel.
 */
using System;

namespace LanlaLin.Brain
{
    public abstract class BrainCallback
    {
        protected BrainEffectInstance requestingEffect;
        protected Action<BrainEffectInstance> completeDelegate;
        /// <summary>
        /// Implementations must detach from the watched event without invoking completeDelegate.
        /// </summary>
        public abstract void Cancel();

        public BrainCallback(BrainEffectInstance effect, Action<BrainEffectInstance> _completeDelegate)
        {
            requestingEffect = effect;
            completeDelegate = _completeDelegate;
        }

        public BrainEffectInstance RequestingEffect { get { return requestingEffect; } }
    }

    public class BrainCallback_CauseGroup : BrainCallback
    {
        private BrainCauseGroup causeGroup;

        private BrainCauseGroupStatusController causeStatus;

        public BrainCallback_CauseGroup(BrainEffectInstance effect, Action<BrainEffectInstance> _completeDelegate, BrainCauseGroup _causeGroup) : base(effect, _completeDelegate)
        {
            // Registering returns the status controller whose completion event is watched; the
            // group stays registered until completion or Cancel.
            causeStatus = BrainManager.Instance.RegisterCauseGroup(_causeGroup);
            causeGroup = _causeGroup;

            causeStatus.OnCauseGroupCompleted += CauseStatusCompleted;
        }

        private void CauseStatusCompleted(BrainCauseGroupStatusController c)
        {
            // Unregisters and detaches before notifying, so this handler cannot run again for the
            // same group.
            BrainManager.Instance.UnregisterCauseGroup(causeGroup);
            causeStatus.OnCauseGroupCompleted -= CauseStatusCompleted;
            completeDelegate(requestingEffect);
        }

        public override void Cancel()
        {
            BrainManager.Instance.UnregisterCauseGroup(causeGroup);
            causeStatus.OnCauseGroupCompleted -= CauseStatusCompleted;
        }
    }

    public class BrainCallback_InlineVar : BrainCallback
    {
        private BrainInlineVariableStatusController inlineVariable;

        public BrainCallback_InlineVar (BrainEffectInstance effect, Action<BrainEffectInstance> _completeDelegate, BrainInlineVariableStatusController _var) : base(effect, _completeDelegate)
        {
            inlineVariable = _var;
            inlineVariable.OnComplete += InlineVarCompleted;
        }

        /// <summary>
        /// Same pattern without a BrainManager registration: the caller supplies the inline
        /// variable controller, and this callback only listens for its completion.
        /// </summary>
        private void InlineVarCompleted(BrainInlineVariableStatusController _var)
        {
            inlineVariable.OnComplete -= InlineVarCompleted;
            completeDelegate(requestingEffect);
        }

        public override void Cancel()
        {
            inlineVariable.OnComplete -= InlineVarCompleted;
        }
    }

    public class BrainCallback_BrainComplete : BrainCallback
    {
        private BrainDataStatusController brainStatus;
        public BrainCallback_BrainComplete(BrainEffectInstance effect, Action<BrainEffectInstance> _completeDelegate, BrainDataStatusController _brainStatus) : base(effect, _completeDelegate)
        {
            brainStatus = _brainStatus;
            brainStatus.OnBrainComplete += BrainComplete;
        }

        private void BrainComplete(BrainDataStatusController status)
        {
            status.OnBrainComplete -= BrainComplete;
            completeDelegate(requestingEffect);
        }

        public override void Cancel()
        {
            brainStatus.OnBrainComplete -= BrainComplete;
        }
    }
}
