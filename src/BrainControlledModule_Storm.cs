/*
 * Starts and stops a storm made of particle effects and audio sources when a brain effect asks for
 * it. Play and Stop each walk both arrays and then pass the effect to Complete right away, so
 * completion does not wait for particles or sound to finish. FadeSkybox is a coroutine that lerps
 * the skybox material's color toward a target over a duration, one step per frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LanlaLin.Brain;
using LanlaLin.Audio;

public class BrainControlledModule_Storm : BrainControlledModule
{
    [SerializeField] ParticleSystem[] stormFX;
    [SerializeField] AudioSourceHelper[] stormAudioSources;
    [SerializeField] MeshRenderer skyBox;

	void Start ()
    {
	}
	
    public void Play(BrainEffectInstance requestingEffect)
    {
        for(int i = 0; i < stormFX.Length; i++)
        {
            // Passing true also plays particle systems nested under this one.
            stormFX[i].Play(true);
        }
        for (int i = 0; i < stormAudioSources.Length; i++)
        {
            stormAudioSources[i].Play();
        }

        Complete(requestingEffect);
    }

    IEnumerator FadeSkybox(Color targetColor, float duration)
    {
        Color initalColor = skyBox.material.color;
        float startTime = Time.time;
        float lerp = 0;
        while (lerp < 1)
        {
            // lerp is elapsed time over duration. With a duration of 2 and 1 s elapsed it is 0.5,
            // and the loop ends once it reaches 1.
            lerp = (Time.time - startTime) / duration;
            skyBox.material.color = Color.Lerp(initalColor, targetColor, lerp);

            yield return null;
        }
    }

    public void Stop(BrainEffectInstance requestingEffect)
    {
        for (int i = 0; i < stormFX.Length; i++)
        {
            // Passing true stops nested particle systems as well.
            stormFX[i].Stop(true);
        }
        for (int i = 0; i < stormAudioSources.Length; i++)
        {
            stormAudioSources[i].Stop();
        }

        Complete(requestingEffect);
    }
}
