/*
 * Brain effects use these methods to act on the player rig: dropping held items, clearing worn
 * head items, toggling invincibility and opening a wrist. Each finds the rig through
 * LanlaLinStorage at call time and completes its effect before returning.
 */
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

/// <summary>
/// Use this to do player-specific, non-Rick or item related stuff.
/// </summary>
public class BrainControlledModule_Player : BrainControlledModule
{
    /// <summary>
    /// Identifies the smart watch so OpenWrist can find which hand currently wears it.
    /// </summary>
    [SerializeField]
    private UniqueObjectData smartWatch = null;
    
    public void DropHeldItems(BrainEffectInstance requestingEffect)
    {
        DropItems(true, false);
        Complete(requestingEffect);
    }
    
    public void DropWornItems(BrainEffectInstance requestingEffect)
    {
        DropItems(false, true);
        Complete(requestingEffect);
    }


    /// <summary>
    /// Sets a shared flag on DeathController, so the player stays in that state until another call
    /// changes it.
    /// </summary>
    public void ToggleInvincibility(BrainEffectInstance requestingEffect, bool state)
    {
        DeathController.Instance.PlayerInvincible = state;
        Complete(requestingEffect);
    }

    public void DropHeldAndWornItems(BrainEffectInstance requestingEffect)
    {
        DropItems(true, true);
        Complete(requestingEffect);
    }

    /// <summary>
    /// Hands 0 and 1 both release whatever they hold, and the head's Cleanup removes what is worn;
    /// every caller passes both flags explicitly.
    /// </summary>
    private void DropItems(bool itemsInHands = true, bool itemsOnHead = true)
    {

        if (itemsInHands)
        {
            LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].ReleaseAnythingInHand();
            LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[1].ReleaseAnythingInHand();
        }

        if (itemsOnHead)
        {
            LanlaLinStorage.Instance.MasterHMDAndInputController.Head.Cleanup();
        }
    }

    public void OpenWrist(BrainEffectInstance requestingEffect)
    {
        // Opens the wrist opposite the watch: a watch on Hands[1], or on no hand, means Hands[0]
        // opens; a watch on any other hand means Hands[1] opens.
        InteractionHandController hand = UniqueObjectManager.Instance.GetComponentByUniqueObjectData<SmartWatchController>(smartWatch).AttachedHand;

        if (hand == null)
        {
            LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].GetComponent<WristOpener>().OpenWrist();
        }
        else if (hand == LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[1].InteractionHandController)
        {
            LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[0].GetComponent<WristOpener>().OpenWrist();
        }
        else
        {
            LanlaLinStorage.Instance.MasterHMDAndInputController.Hands[1].GetComponent<WristOpener>().OpenWrist();
        }

        Complete(requestingEffect);
    }


}
