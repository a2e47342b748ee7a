/*
 * Brain module that tweens the scene's directional light color and the global ambient light
 * together with Go. The colors present at the latest OnEnable are kept so they can be restored,
 * either by a tween or instantly. isFading lets only one tween run at a time, and it is cleared by
 * the directional light tween's completion.
 */
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_Lighting : BrainControlledModule
{
    [SerializeField]
    private Light sceneDirectionalLight;
    /// <summary>
    /// Captured in OnEnable, so a reset restores the values seen at the most recent enable.
    /// </summary>
    private Color originalSceneColor;
    private Color originalAmbientColor;

    /// <summary>
    /// Set when a fade starts and cleared only in the directional light tween's onComplete.
    /// </summary>
    private bool isFading;

    public Light SceneDirectionalLight
    {
        get { return sceneDirectionalLight; }
    }
    
    /// <summary>
    /// Wraps the global ambient color as a property on this object so Go can tween it by the name
    /// "ambientLight".
    /// </summary>
    public Color ambientLight
    {
        get { return RenderSettings.ambientLight; }
        set { RenderSettings.ambientLight = value; }
    }
    
    protected override void OnEnable()
    {
        originalSceneColor = sceneDirectionalLight.color;
        originalAmbientColor = RenderSettings.ambientLight;
    }
    
    // Slowly fade between directional light color and ambient light color
    public void SetSceneLightColor(BrainEffectInstance requestingEffect,
        float time,
        GoEaseType easeType, 
        Color directionalLightColor, 
        Color ambientLightColor)
    {
        // A request during a running fade is dropped; its effect still completes.
        if (isFading)
        {
            Complete(requestingEffect);
            return;
        }

        isFading = true;
        // The effect completes from the directional light tween; the ambient tween uses the same
        // time and easing but has no callback.
        Go.to(sceneDirectionalLight, time, new GoTweenConfig()
                .colorProp("color", directionalLightColor)
                .setEaseType(easeType)
                .onComplete(thisTween =>
				{
					isFading = false;
                    Complete(requestingEffect);
				}));
        Go.to(this, time, new GoTweenConfig()
                .colorProp("ambientLight", ambientLightColor)
                .setEaseType(easeType));
    }

    // Slowly fade to original directional light color + ambient light colors

    public void ResetSceneLightColor(BrainEffectInstance requestingEffect, float time, GoEaseType easeType)
    {
        if (isFading)
        {
            Complete(requestingEffect);
            return;
        }

        // Same as SetSceneLightColor, but the targets are the colors captured in OnEnable.
        isFading = true;
        Go.to(sceneDirectionalLight, time, new GoTweenConfig()
                .colorProp("color", originalSceneColor)
                .setEaseType(easeType)
                .onComplete(thisTween =>
				{
					isFading = false;
                    Complete(requestingEffect);
				}));
        Go.to(this, time, new GoTweenConfig()
                .colorProp("ambientLight", originalAmbientColor)
                .setEaseType(easeType));
    }

    // Set directional light color + ambient light color to original colors instantly
    public void ResetSceneLightColorInstant(BrainEffectInstance requestingEffect)
    {
        // Does not consult isFading, so it also runs while a fade is in progress.
        sceneDirectionalLight.color = originalSceneColor;
        ambientLight = originalAmbientColor;
        Complete(requestingEffect);
    }
}
