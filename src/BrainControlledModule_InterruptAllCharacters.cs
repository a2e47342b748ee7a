/*
 * Brain module that stops every voice module's audio that is currently playing, across all brain
 * instances registered with BrainManager.
 */
using LanlaLin.Brain;

public class BrainControlledModule_InterruptAllCharacters : BrainControlledModule
{
    ///<summary>Allows single brain events to interrupt speaking/active character brains</summary>
    public void InterruptAllCharacters(BrainEffectInstance requestingEffect)
    {
        // Voice modules are registered under their type name, so that string is the lookup key.
        string moduleStringRef = typeof(BrainControlledModule_Voice).ToString();
        for (int i = 0; i < BrainManager.Instance.RegisteredInstanceStatusControllers.Count; i++)
        {
            var brainInstance = BrainManager.Instance.RegisteredInstanceStatusControllers[i].ObjectInstance;
            // Brain instances without a voice module are skipped.
            if (brainInstance.RegisteredModuleEvents.ContainsKey(moduleStringRef))
            {
                var voiceModule = (BrainControlledModule_Voice)brainInstance.RegisteredModuleEvents[moduleStringRef];
                if (voiceModule.VoiceLorvevelAudioSource.IsPlaying)
                {
                    // Only a voice that is playing is stopped, and only then is its animator sent
                    // the Cancel trigger.
                    voiceModule.VoiceLorvevelAudioSource.Stop();
                    if(voiceModule.Animator != null)
                    {
                        voiceModule.Animator.SetTrigger("Cancel");
                    }
                }
            }
        }
        // Completes after the scan, even when nothing was playing.
        Complete(requestingEffect);
    }
}
