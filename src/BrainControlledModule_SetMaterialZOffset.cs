using LanlaLin.Brain;
using UnityEngine;
public class BrainControlledModule_SetMaterialZOffset : BrainControlledModule
{
    [SerializeField]
    private float defaultScale;

    [SerializeField]
    private float defaultBias;

    [SerializeField]
    private Material material;

    public override void Awake()
    {
        base.Awake();
        // The material is reset in Awake and again in OnDisable. This keeps an override from
        // outliving this module, since every renderer sharing the material sees the change.
        SetZOffset(defaultScale, defaultBias);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        SetZOffset(defaultScale, defaultBias);
    }

	/// <summary>
	/// Resets the z-offest bias to the default bias.
	/// </summary>
    public void ResetToDefaultBias(BrainEffectInstance requestingEffect)
    {
        SetZOffset(defaultScale, defaultBias);
        Complete(requestingEffect);
    }

	/// <summary>
	/// Sets the material z-offset to some value.
	/// </summary>
    public void OverrideZOffset(BrainEffectInstance requestingEffect, float scale, float bias)
    {
        SetZOffset(scale, bias);
        Complete(requestingEffect);
    }

	/// <summary>
	/// Fancy bit of shader math to toggle material properties that achieve z-fighting behavior.
	/// </summary>
    private void SetZOffset(float scale, float bias)
    {
        // With no material assigned, nothing changes, but the calling effects still complete.
        if (material != null)
        {
            // Note: this hard-coded material property names may or may not work, depending on the material this is applied to.
            material.SetFloat("_ZOffsetScale", scale);
            material.SetFloat("_ZOffsetBias", bias);
        }
    }
}
