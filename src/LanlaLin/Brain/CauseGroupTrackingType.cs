namespace LanlaLin.Brain
{
    // How BrainControlledModule_Core.WaitForCauseGroup counts a cause group: from the moment the
    // wait starts, or from the moment its brain started (through an inline variable).
    public enum CauseGroupTrackingType
    {
        StartTrackingNow,
        StartTrackingWhenBrainStarts
    }
}
