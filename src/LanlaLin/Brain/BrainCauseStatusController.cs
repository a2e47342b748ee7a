namespace LanlaLin.Brain
{
    // Runtime state of one cause of a registered cause group. BrainManager files it under its
    // event, and the event's BrainCauseListObject calls Complete (or CheckAmount) when it happens.
    public class BrainCauseStatusController
    {
        private BrainCause cause;
        private BrainCauseGroupStatusController parentGroup;

        public BrainCause Cause { get { return cause; } }
        // Set by the parent group, which decides whether an occurrence counts.
        public int TimesOccurred { get; internal set; }

        public BrainCauseStatusController(BrainCause _cause, BrainCauseGroupStatusController _parentGroup)
        {
            cause = _cause;
            parentGroup = _parentGroup;
        }

        public void Complete()
        {
            parentGroup.CauseOccurred(this);
        }

        // An event with an amount satisfies the cause when it reaches the cause's amount.
        public void CheckAmount(float amt)
        {
            if (amt >= cause.Amount)
            {
                Complete();
            }
        }
    }
}
