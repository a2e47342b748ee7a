/*
 * Points a character's head at the player's headset or at a part of another character, through an
 * AimSystem target and a fixed local head angle per look mode. Both look methods share one rule:
 * NoLook, or a set muteLook flag, clears the aim target and resets the head to the direct angles.
 * MuteLook only changes the flag, so it takes effect from the next look call onward.
 */
using UnityEngine;
using LanlaLin;

public class BrainControlledModule_CharacterHeadLook : LanlaLin.Brain.BrainControlledModule
{

	#region SerializeFields

	[SerializeField]
	private Transform headOrient;

    /// <summary>
    /// Local Euler angles applied to headOrient in Direct mode, and whenever the look is cleared.
    /// </summary>
    [SerializeField]
    private Vector3 directHeadOrientAngles;

    /// <summary>
    /// Local Euler angles applied to headOrient in Inspect mode.
    /// </summary>
    [SerializeField]
    private Vector3 inspectHeadOrientAngles;

    [SerializeField]
    private AimSystem lookAimSystem;

    /// <summary>
    /// When true, every look call falls through to the clearing branch whatever mode it is given.
    /// </summary>
    [SerializeField]
    private bool muteLook;

	#endregion SerializeFields

    #region Methods

    public void LookAtPlayer(LanlaLin.Brain.BrainEffectInstance requestingEffect, CharacterLookMode lookMode)
    {

        if (lookMode != CharacterLookMode.NoLook && !muteLook)
        {
            // The target is the master headset's head transform, taken from the shared storage
            // singleton.
            lookAimSystem.SetTarget(LanlaLinStorage.Instance.MasterHMDAndInputController.Head.transform);

            if (lookMode == CharacterLookMode.Direct) headOrient.localEulerAngles = directHeadOrientAngles;
            else if (lookMode == CharacterLookMode.Inspect) headOrient.localEulerAngles = inspectHeadOrientAngles;
        }
        else
        {
            lookAimSystem.SetTarget(null);
            headOrient.localEulerAngles = directHeadOrientAngles;
        }
    

		this.Complete(requestingEffect);

	}

    /// <summary>
    /// Looks up the character through the unique object manager, then aims at the requested part.
    /// It falls back to the character's root transform when there is no parts listing or GetPart
    /// returns null.
    /// </summary>
    public void LookAtCharacter(LanlaLin.Brain.BrainEffectInstance requestingEffect, UniqueObjectData characterData, CharacterPartID partId, CharacterLookMode lookMode)
    {

        if (lookMode != CharacterLookMode.NoLook && !muteLook)
        {
            Transform lookTarget = null;

            UniqueObject character = UniqueObjectManager.Instance.GetObjectByUniqueObjectData(characterData);
            CharacterPartsListing partsListing = character.GetComponent<CharacterPartsListing>();
            if (partsListing != null) lookTarget = partsListing.GetPart(partId) ?? character.transform;
            else lookTarget = character.transform;

            lookAimSystem.SetTarget(lookTarget);


            if (lookMode == CharacterLookMode.Direct) headOrient.localEulerAngles = directHeadOrientAngles;
            else if (lookMode == CharacterLookMode.Inspect) headOrient.localEulerAngles = inspectHeadOrientAngles;
        }
        else
        {
            lookAimSystem.SetTarget(null);
            headOrient.localEulerAngles = directHeadOrientAngles;
        }


        this.Complete(requestingEffect);

    }

    /// <summary>
    /// Does not clear a target that is already set; the aim stays until the next LookAt call.
    /// </summary>
    public void MuteLook(LanlaLin.Brain.BrainEffectInstance requestingEffect, bool muteState)
    {
        muteLook = muteState;

        Complete(requestingEffect);
    }

    #endregion Methods

    public enum CharacterLookMode
    {
        NoLook,
        Direct,
        Inspect
    }
}
