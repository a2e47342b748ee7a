/*
 * Starts a screen fade on the master HMD controller and completes the requesting effect once the
 * fade's duration has passed, by scheduling Complete through TimeManager.Invoke with that same
 * duration.
 */
namespace LanlaLin.Brain
{
    public class BrainControlledModule_ScreenFader : BrainControlledModule
    {
        public void FadeOut(BrainEffectInstance requestingEffect, float duration)
        {
            LanlaLinStorage.Instance.MasterHMDAndInputController.ScreenFader.FadeOut(duration, false);
            TimeManager.Invoke(Complete, requestingEffect, duration);
        }

        public void FadeIn(BrainEffectInstance requestingEffect, float duration)
        {
            LanlaLinStorage.Instance.MasterHMDAndInputController.ScreenFader.FadeIn(duration, false);
            TimeManager.Invoke(Complete, requestingEffect, duration);
        }
    }
}
