/*
 * Brain module for the hatch: it unlocks the hatch for grabbing, spawns items for the hatch to
 * throw out, and loads or clears the hatch's requested-item layout. Each call completes its effect
 * immediately.
 */
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_HatchMonster : BrainControlledModule
{
    [SerializeField]
    private HatchController hatch;

    [SerializeField]
    private GameObject postit;
    [SerializeField]
    private GrabbableItem hatchGrabbable;

    public void UnlockHatch(BrainEffectInstance requestingEffect)
    {
        // Unlocking only enables grabbing; nothing here locks it again.
        hatchGrabbable.enabled = true;
        Complete(requestingEffect);
    }

    public void ThrowItemOut(BrainEffectInstance requestingEffect, GameObject prefab)
    {
        // A fresh copy of the prefab is made for each call; the effect completes whatever the
        // hatch does with it.
        hatch.TryToThrowItem(Instantiate(prefab));
        Complete(requestingEffect);
    }

    public void SetRequestedItemLayout(BrainEffectInstance requestingEffect, HatchRequestedItemLayout itemLayout)
    {
        hatch.LoadRequestedItemLayout(itemLayout);
        Complete(requestingEffect);
    }

    public void ClearRequestedItemLayout(BrainEffectInstance requestingEffect)
    {
        hatch.ClearCurrRequestedItemList();
        Complete(requestingEffect);
    }

}
