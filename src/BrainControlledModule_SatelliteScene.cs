/*
 * Clears pickupable objects from a trigger volume for a brain effect, first forcing every hand to
 * let go.
 */
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_SatelliteScene : BrainControlledModule 
{
    [SerializeField]
    private RigidbodyEnterExitTriggerEvents rigidbodyEnterExitTrigger = null;

    public void ClearLooseObjectsInScene(BrainEffectInstance requestingEffect)
    {
        var hands = LanlaLinStorage.Instance.MasterHMDAndInputController.Hands;
        // Runs before the disabling loop so no hand still grips an object when it is switched off.
        for (int i = 0; i < hands.Count; ++i)
        {
            hands[i].ReleaseAnythingInHand();
        }

        var rigidbodies = rigidbodyEnterExitTrigger.ActiveRigidbodiesTriggerInfo;
        for (int i = 0; i < rigidbodies.Count; ++i)
        {
            // Only objects with a PickupableItem on the Rigidbody's own GameObject are disabled.
            if (rigidbodies[i].Rigidbody.GetComponent<PickupableItem>() != null)
            {
                rigidbodies[i].Rigidbody.gameObject.SetActive(false);
            }
        }

        Complete(requestingEffect);
    }
    
}
