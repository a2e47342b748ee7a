/*
 * Brain module that switches the scene between storm and calm. Each direction starts or stops the
 * storm particles, storm audio, thunder and tree animation, then fades the skybox, extra skyboxes
 * and cloud rings to that state's colors over transitionDuration. The requesting effect completes
 * only when the color fade ends, in FadeSkyboxAndComplete.
 */
using LanlaLin;
using LanlaLin.Audio;
using LanlaLin.Brain;
using System.Collections;
using UnityEngine;

public class BrainControlledModule_Environment : BrainControlledModule
{
    [SerializeField, Header("References")]
    private MeshRenderer skyBox;
    /// <summary>
    /// Extra skyboxes are tinted with the same sky colors as skyBox.
    /// </summary>
    [SerializeField]
    MeshRenderer[] altSkyBox;
    /// <summary>
    /// Seconds for the color fade and for the storm audio fade in and out.
    /// </summary>
    [SerializeField]
    private float transitionDuration;

    [SerializeField, Header("Storm State")]
    private Color stormSkyColor;
    [SerializeField]
    private Color stormCloudColor;
    [SerializeField]
    private ParticleSystem[] stormFX;
    [SerializeField]
    private AudioSourceHelper[] stormAudioSources;
    [SerializeField]
    private Renderer[] cloudRingRenderers;
    [SerializeField]
    private ParticleSoundEmmitter thunderSoundEmmitter;

    [SerializeField, Header("Calm State")]
    private Color calmSkyColor;
    [SerializeField]
    private Color calmCloudColor;

    [SerializeField]
    private Animator treeAnimator;
    
    public void GoToStorm(BrainEffectInstance requestingEffect)
    {
        for (int i = 0; i < stormFX.Length; i++)
        {
            stormFX[i].Play(true);
        }
        if (stormAudioSources.Length > 0)
        {
            for (int i = 0; i < stormAudioSources.Length; i++)
            {
                if (stormAudioSources[i] != null)
                {
                    stormAudioSources[i].Play();
                    // Each storm source fades in over the same time as the sky.
                    stormAudioSources[i].ApplyVolumeCurve(CommonCurves.Ease, transitionDuration);
                }
            }
        }
        PlayThunderSync();
        // Trees start blowing 3.5 s after the storm begins.
        StartCoroutine(PlayTreeAnimationOnDelay(3.5f));
        StartCoroutine(FadeSkyboxAndComplete(stormSkyColor, stormCloudColor, requestingEffect));
    }

    private IEnumerator PlayTreeAnimationOnDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        treeAnimator.Play("TreesBlowing");
    }

    public void GoToCalm(BrainEffectInstance requestingEffect)
    {
        for (int i = 0; i < stormFX.Length; i++)
        {
            stormFX[i].Stop(true);
        }
        if (stormAudioSources.Length > 0)
        {
            for (int i = 0; i < stormAudioSources.Length; i++)
            {
                if (stormAudioSources[i] != null)
                {
                    stormAudioSources[i].ApplyVolumeCurve(CommonCurves.InverseEase, transitionDuration);
                    // Each source fades out, then stops once the fade is done; null entries are
                    // skipped.
                    TimeManager.Invoke(stormAudioSources[i].Stop, transitionDuration);
                }
            }
        }
        // Turning the emitter flag off ends the thunder started by PlayThunderSync.
        thunderSoundEmmitter.activateSoundEmitter = false;
        // Trees stop right away, not after the fade.
        treeAnimator.Stop();
        StartCoroutine(FadeSkyboxAndComplete(calmSkyColor, calmCloudColor, requestingEffect));
    }

    IEnumerator FadeSkyboxAndComplete(Color skyTargetColor, Color cloudTargetColor, BrainEffectInstance requestingEffect)
    {
        // Start colors are read from the skybox and the first cloud ring only, so every cloud ring
        // fades from that one color, and at least one cloud ring must be assigned.
        Color skyInitalColor = skyBox.material.color;
        Color cloudInitalColor = cloudRingRenderers[0].material.color;
        float startTime = Time.time;
        float lerp = 0;
        while (lerp < 1)
        {
            // Progress is elapsed time over transitionDuration: with 4 s, one second in gives
            // 0.25; Color.Lerp clamps past 1, so the last frame lands on the target colors.
            lerp = (Time.time - startTime) / transitionDuration;
            skyBox.material.color = Color.Lerp(skyInitalColor, skyTargetColor, lerp);
            if (altSkyBox != null)
            {
                for (int i = 0; i < altSkyBox.Length; i++)
                {
                    altSkyBox[i].material.color = Color.Lerp(skyInitalColor, skyTargetColor, lerp);
                }
            }
            for (int i = 0; i < cloudRingRenderers.Length; i++)
            {
                cloudRingRenderers[i].material.color = Color.Lerp(cloudInitalColor, cloudTargetColor, lerp);
            }
            yield return null;
        }
        // Completes only after the final frame of the fade.
        Complete(requestingEffect);
    }

    /// <summary>
    /// Only sets the emitter's flag; the thunder sounds themselves come from the emitter.
    /// </summary>
    private void PlayThunderSync()
    {
        thunderSoundEmmitter.activateSoundEmitter = true;
    }
}
