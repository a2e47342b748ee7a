/*
 * Reports an achievement to the achievement manager as the integer value of its enum, then
 * completes the requesting brain effect at once.
 */
using UnityEngine;
using LanlaLin.Brain;

namespace LanlaLin.Brain
{
    public class BrainControlledModule_Achievements : BrainControlledModule
    {
        public void CompleteAchievement(BrainEffectInstance requestingEffect, Achievements achievement)
        {
            AchievementManager.CompleteAchievement((int)achievement);
            Complete(requestingEffect);
        }
    }
}
