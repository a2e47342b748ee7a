/*
 * Registers one cause group with BrainManager when constructed and mirrors its completion state in
 * IsCompleted. Unregister detaches both handlers and releases the one registration this instance
 * holds; BrainManager counts registrations, so each instance should call it only once.
 */
using System;

namespace LanlaLin.Brain
{
    // A cause group of a WaitForCauseGroup effect in StartTrackingWhenBrainStarts mode, tracked by
    // its brain from the moment the brain is enabled until it is disabled.
    public class BrainInlineVariableStatusController
    {
        private BrainCauseGroupStatusController causeGroupStatus;
        private bool isCompleted;

        public bool IsCompleted { get { return isCompleted; } }

        public Action<BrainInlineVariableStatusController> OnComplete;

        public BrainInlineVariableStatusController(BrainCauseGroup causeGroup)
        {
            causeGroupStatus = BrainManager.Instance.RegisterCauseGroup(causeGroup);
            causeGroupStatus.OnCauseGroupCompleted += CauseGroupCompleted;
            causeGroupStatus.OnCauseGroupUncompleted += CauseGroupUncompleted;
        }

        public void Unregister()
        {
            causeGroupStatus.OnCauseGroupCompleted -= CauseGroupCompleted;
            causeGroupStatus.OnCauseGroupUncompleted -= CauseGroupUncompleted;
            BrainManager.Instance.UnregisterCauseGroup(causeGroupStatus);
        }

        private void CauseGroupCompleted(BrainCauseGroupStatusController c)
        {
            isCompleted = true;
            OnComplete?.Invoke(this);
        }

        /// <summary>
        /// Losing completion only clears the flag and raises no event, so OnComplete fires only
        /// when the group becomes complete.
        /// </summary>
        private void CauseGroupUncompleted(BrainCauseGroupStatusController c)
        {
            isCompleted = false;
        }
    }
}
