/*
 * Sends "Chapter Start" and "Chapter Complete" custom analytics events. The "Chapter Name"
 * parameter is the name of the brain data asset that owns the requesting effect, reached through
 * its parent node status and data status. Each call completes the effect immediately.
 */
using UnityEngine;
using LanlaLin.Brain;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_Analytics : BrainControlledModule
    {
        public void ChapterStart(BrainEffectInstance requestingEffect)
        {
            AnalyticsManager.CustomEvent("Chapter Start", "Chapter Name", requestingEffect.ParentNodeStatus.ParentDataStatus.Data.name);
            Complete(requestingEffect);
        }

        public void ChapterComplete(BrainEffectInstance requestingEffect)
        {
            AnalyticsManager.CustomEvent("Chapter Complete", "Chapter Name", requestingEffect.ParentNodeStatus.ParentDataStatus.Data.name);
            Complete(requestingEffect);
        }
    }
}
