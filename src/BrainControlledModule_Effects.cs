/*
 * Brain module that starts or stops, as one group, every assigned particle system and audio
 * helper, then completes the requesting effect. Empty arrays are skipped.
 */
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_Effects : BrainControlledModule
{
    [SerializeField]
    private ParticleSystem[] particleSystems;
    [SerializeField]
    private AudioSourceHelper[] audioSourceHelpers;

    public void SetParticleAndAudioEffects(BrainEffectInstance requestingEffect, bool isActive)
    {
        if(particleSystems.Length > 0)
        {
            for (int i = 0; i < particleSystems.Length; i++)
            {
                if (isActive)
                {
                    // Play and Stop with true also act on child particle systems.
                    particleSystems[i].Play(true);
                }
                else
                {
                    particleSystems[i].Stop(true);
                }
            }
        }

        if(audioSourceHelpers.Length > 0)
        {
            for (int i = 0; i < audioSourceHelpers.Length; i++)
            {
                if(isActive)
                {
                    audioSourceHelpers[i].Play();
                }
                else
                {
                    audioSourceHelpers[i].Stop();
                }
            }
        }
        // Completes at once, even though stopped particles and audio may still be fading.
        Complete(requestingEffect);
    }
}
