/*
 * Every 0.025 seconds, sets the alpha of a glow material from the loudness of a voice audio
 * source, and clears the colour when the voice stops.
 */
using System.Collections;
using UnityEngine;


public class RicksCarVoiceGlowEffect : MonoBehaviour
{
    [SerializeField]    private AudioSource voiceSource;
    [SerializeField]    private Renderer glowRenderer;

    private float[] voiceData;
    private Color origGlowColor;
    private Material glowMaterial;
    private float loudness;

    [SerializeField] private float glowMultiplier = 1.0f;

    void Awake()
    {
        voiceData = new float[64];
        // Reading renderer.material gives this renderer its own material instance, so changing its
        // colour leaves other renderers that share the asset unchanged.
        glowMaterial = glowRenderer.material;
        origGlowColor = glowMaterial.color;
    }

    void Start()
    {
        StartCoroutine(UpdateGlowAsync());
    }

    IEnumerator UpdateGlowAsync()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.025f);

            if (!voiceSource.isPlaying)
            {
                if (glowMaterial.color.a != 0)
                {
                    glowMaterial.color = Color.clear;
                }

                continue;
            }

            voiceSource.GetOutputData(voiceData, 0);
            float newLoudness = 0;
            // Takes the peak absolute value of every eighth of the 64 output samples on channel 0
            // and then scales it by glowMultiplier.
            for (int i = 0; i < voiceData.Length; i += 8)
            {
                newLoudness = Mathf.Max(newLoudness, Mathf.Abs(voiceData[i]));
            }
            newLoudness = newLoudness * glowMultiplier;
            // Loudness rises at once but falls halfway per tick: from 0.8 with a new reading of
            // 0.2, it becomes 0.5.
            if (newLoudness >= loudness)
            {
                loudness = newLoudness;
            }
            else
            {
                loudness = Mathf.Lerp(loudness, newLoudness, 0.5f);
            }

            glowMaterial.color = new Color(origGlowColor.r, origGlowColor.g, origGlowColor.b, loudness);
        }
    }
}
