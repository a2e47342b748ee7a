using System;

namespace LanlaLin.Brain
{
    // Runtime state of a registered BrainCauseGroup: counts its causes' occurrences (positive causes
    // add one, negative ones take one away, never below zero) and reports the count and the
    // moments the group's logic becomes met or unmet.
    public class BrainCauseGroupStatusController
    {
        private BrainCauseGroup group;
        private BrainCauseStatusController[] causeStatuses;
        private int count;
        private bool isCompleted;
        private bool resetPending;

        // How many holders registered this group with BrainManager; it is dropped at zero.
        internal int Registrations;

        public BrainCauseGroup Group { get { return group; } }
        public BrainCauseStatusController[] CauseStatuses { get { return causeStatuses; } }
        public int Count { get { return count; } }
        public bool IsCompleted { get { return isCompleted; } }

        public Action<BrainCauseGroupStatusController> OnCauseGroupCompleted;
        public Action<BrainCauseGroupStatusController> OnCauseGroupUncompleted;
        public Action<BrainCauseGroupStatusController, int> OnCauseGroupCountChanged;

        public BrainCauseGroupStatusController(BrainCauseGroup _group)
        {
            group = _group;
            causeStatuses = new BrainCauseStatusController[group.Causes.Count];
            for (int i = 0; i < causeStatuses.Length; i++)
            {
                causeStatuses[i] = new BrainCauseStatusController(group.Causes[i], this);
            }
        }

        public void CauseOccurred(BrainCauseStatusController cause)
        {
            // A group that resets on completion starts again from zero at the next occurrence.
            if (resetPending)
            {
                resetPending = false;
                isCompleted = false;
                count = 0;
                for (int i = 0; i < causeStatuses.Length; i++)
                {
                    causeStatuses[i].TimesOccurred = 0;
                }
            }

            // A cause that does not allow repeated contribution counts only its first occurrence.
            if (!cause.Cause.AllowRepeatedContribution && cause.TimesOccurred > 0)
            {
                return;
            }
            cause.TimesOccurred++;

            count = Math.Max(0, count + (cause.Cause.IsPositive ? 1 : -1));
            OnCauseGroupCountChanged?.Invoke(this, count);

            bool completed = CheckIfCauseGroupLogicCompleted();
            if (completed && !isCompleted)
            {
                isCompleted = true;
                resetPending = group.ResetOnComplete;
                OnCauseGroupCompleted?.Invoke(this);
            }
            else if (!completed && isCompleted)
            {
                isCompleted = false;
                OnCauseGroupUncompleted?.Invoke(this);
            }
        }

        // All: every positive cause has occurred. Any: the count is above zero. Number: the count
        // reached NumberRequiredToComplete.
        public bool CheckIfCauseGroupLogicCompleted()
        {
            switch (group.LogicType)
            {
                case BrainCauseGroup.LogicTypes.ExecuteOnAllComplete:
                    bool anyPositive = false;
                    for (int i = 0; i < causeStatuses.Length; i++)
                    {
                        if (causeStatuses[i].Cause.IsPositive)
                        {
                            if (causeStatuses[i].TimesOccurred == 0)
                            {
                                return false;
                            }
                            anyPositive = true;
                        }
                    }
                    return anyPositive;
                case BrainCauseGroup.LogicTypes.ExecuteOnAnyComplete:
                    return count > 0;
                case BrainCauseGroup.LogicTypes.ExecuteAfterNumberComplete:
                    return count >= group.NumberRequiredToComplete;
            }
            return false;
        }
    }
}
