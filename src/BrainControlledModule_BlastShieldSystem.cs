/*
 * Exposes blast shield system and profile operations as brain effects on the same GameObject. Most
 * effects forward to the sibling component and complete immediately. The two wait effects complete
 * only when the profile's target portal location becomes, or stops being, the given one.
 */
using LanlaLin;
using LanlaLin.Brain;
using System.Collections.Generic;
using LanlaLin.Teleportation;
using UnityEngine;

public class BrainControlledModule_BlastShieldSystem : BrainControlledModule
{
    private BlastShieldSystemController blastShieldSys;
    private BlastShieldProfileController blastShieldProfile;

    /// <summary>
    /// The sibling components are fetched before base.Awake runs.
    /// </summary>
    public override void Awake()
    { 
        blastShieldSys = GetComponent<BlastShieldSystemController>();
        blastShieldProfile = GetComponent<BlastShieldProfileController>();

        base.Awake();
    }

    public void SetAutoOpenPortal(BrainEffectInstance requestingEffect, bool autoOpen)
    {
        blastShieldSys.SetAutoOpenPortal(autoOpen);
        Complete(requestingEffect);
    }

    public void SetTargetPanelBehaviour(BrainEffectInstance requestingEffect, UniqueObjectData targetData, BlastShieldSystemController.TargetPanelBehaviour panelBehaviour)
    {
        blastShieldSys.SetTargetPanelBehaviour(targetData, panelBehaviour);
        Complete(requestingEffect);
    }

    public void SetSliderLocked(BrainEffectInstance requestingEffect, bool isLocked)
    {
        blastShieldSys.SetSliderLocked(isLocked);
        Complete(requestingEffect);
    }

    public void Reconfigure(BrainEffectInstance requestingEffect, BlastShieldSystemConfiguration config)
    {
        blastShieldSys.Reconfigure(config);
        Complete(requestingEffect);
    }

    /// <summary>
    /// The lever is tweened up only when its upper end is not locked. The effect completes either
    /// way.
    /// </summary>
    public void ResetLever(BrainEffectInstance requestingEffect)
    {
        if (!blastShieldSys.BlastShieldLever.IsUpperLocked)
        {
            blastShieldSys.BlastShieldLever.TweenToNormalizedAxisValue(1.0f, 0.5f, 0.0f, GoEaseType.BackOut);
        }

        Complete(requestingEffect);
    }

    public void AddAvailablePortalLocation(BrainEffectInstance requestingEffect, UniqueObjectData targetData, string displayName, string sceneName)
    {
        blastShieldProfile.AddNewPortalLocation(targetData, displayName, sceneName);
        Complete(requestingEffect);
    }

    public void RemoveAvailablePortalLocation(BrainEffectInstance requestingEffect, UniqueObjectData swirlyPortalData)
    {
        blastShieldProfile.RemoveAvailablePortalLocation(swirlyPortalData);
        Complete(requestingEffect);
    }

    public void AllowUserToChangePortalLocation(BrainEffectInstance requestingEffect, bool isChangeAllowed)
    {
        // Sets the profile's public field directly; the effect completes at once.
        blastShieldProfile.canChangePortalLocation = isChangeAllowed;
        Complete(requestingEffect);
    }

    /// <summary>
    /// The effect is not completed here; AsyncLocationWait completes it once the condition holds.
    /// </summary>
    public void WaitForLocationSelected(BrainEffectInstance requestingEffect, UniqueObjectData uniquePortalData)
    {
        StartCoroutine(AsyncLocationWait(requestingEffect, uniquePortalData, true));
    }

    public void WaitForLocationNotSelected(BrainEffectInstance requestingEffect, UniqueObjectData uniquePortalData)
    {
        StartCoroutine(AsyncLocationWait(requestingEffect, uniquePortalData, false));
    }

    /// <summary>
    /// Null data logs a warning naming the brain, node and effect index, then completes. Otherwise
    /// the target is polled once per frame until the match equals shouldLocationBeSelected.
    /// Example: waiting for selection of a location that is already the target skips the loop and
    /// completes in the same frame.
    /// </summary>
    System.Collections.IEnumerator AsyncLocationWait(BrainEffectInstance requestingEffect, UniqueObjectData uniquePortalData, bool shouldLocationBeSelected)
    {
        if (uniquePortalData == null)
        {
            Debug.LogWarning("No unique object data specified to use when waiting for portal data change in brain \"" + requestingEffect.ParentNodeStatus.ParentDataStatus.Data.name + "\" - node \"" + requestingEffect.ParentNodeStatus.Node.Name + "\" - effect #" + requestingEffect.ParentNodeStatus.Node.Effects.IndexOf(requestingEffect.Effect) + ". Stopping this effect and proceeding to next effect.", this);
            Complete(requestingEffect);
            yield break;
        }

        var profileData = blastShieldProfile.TargetPortalLocationData;
        Debug.Log("Current target: " + profileData.name + " | Desired target: " + uniquePortalData + " | Wait for: " + shouldLocationBeSelected);
        while ((uniquePortalData == profileData) != shouldLocationBeSelected)
        {
            yield return null;
            profileData = blastShieldProfile.TargetPortalLocationData;
        }

        if (requestingEffect != null)
        {
            Complete(requestingEffect);
        }
    }
}
