/*
 * Awake takes each renderer's material and saves its emission colour, along with each light's
 * intensity. Update drives both from one cosine wave, and OnDisable puts the saved values back.
 * With no renderers assigned, it uses the Renderer components on this object.
 */
using UnityEngine;

namespace LanlaLin
{
    // While enabled, the emission of the renderers (and the intensity of the lights) pulses
    // smoothly between its low and high values; disabling restores the original look.
    public class EmissivePulseController : MonoBehaviour
    {
        [SerializeField]
        private Renderer[] renderers;

        [SerializeField]
        private Color emissionColor = Color.white;

        [SerializeField]
        private float minIntensity = 0f;

        [SerializeField]
        private float maxIntensity = 1f;

        [SerializeField]
        private float pulsesPerSecond = 1f;

        [SerializeField]
        private Light[] lights = new Light[0];

        [SerializeField]
        private float maxLightIntensity = 1f;

        private Material[] materials;
        private Color[] originalColors;
        private float[] originalLightIntensities;
        private float startTime;

        private void Awake()
        {
            if (renderers == null || renderers.Length == 0)
            {
                renderers = GetComponents<Renderer>();
            }
            materials = new Material[renderers.Length];
            originalColors = new Color[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                // renderer.material gives this renderer its own material instance, so the pulse
                // does not change other objects that share the material.
                materials[i] = renderers[i].material;
                originalColors[i] = materials[i].GetColor("_EmissionColor");
            }
            originalLightIntensities = new float[lights.Length];
            for (int i = 0; i < lights.Length; i++)
            {
                originalLightIntensities[i] = lights[i].intensity;
            }
        }

        private void OnEnable()
        {
            // Restarting the clock on each enable makes every pulse run start at the low value.
            startTime = Time.time;
        }

        // Starts at the low value and peaks half a period later.
        private void Update()
        {
            // With pulsesPerSecond 1, t is 0 at 0 s, 1 at 0.5 s and 0 again at 1 s. With min 0 and
            // max 1, the emission goes from black to emissionColor and back.
            float t = 0.5f - 0.5f * Mathf.Cos((Time.time - startTime) * pulsesPerSecond * 2f * Mathf.PI);
            Color color = emissionColor * Mathf.Lerp(minIntensity, maxIntensity, t);
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].SetColor("_EmissionColor", color);
            }
            for (int i = 0; i < lights.Length; i++)
            {
                // Lights swing from zero to maxLightIntensity. They ignore minIntensity,
                // maxIntensity and their own starting intensity, which only OnDisable restores.
                lights[i].intensity = maxLightIntensity * t;
            }
        }

        private void OnDisable()
        {
            for (int i = 0; i < materials.Length; i++)
            {
                materials[i].SetColor("_EmissionColor", originalColors[i]);
            }
            for (int i = 0; i < lights.Length; i++)
            {
                lights[i].intensity = originalLightIntensities[i];
            }
        }
    }
}
