using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;


/// <summary>
/// Triggers deliveries to the varies depot teleporters.
/// </summary>
public class BrainControlledModule_PackageDeliveryTeleportSystem : BrainControlledModule
{
    /// <summary>
    /// Each method completes its effect in the same call that hands the request to the delivery
    /// system; nothing here waits for a package to arrive.
    /// </summary>
    [SerializeField]
    private PackageDeliveryTeleportSystem deliverySystem = null;
    
	/// <summary>
	/// Synchronous method to deliver a single item prefab package.
	/// </summary>
    public void DeliverItem(BrainEffectInstance requestingEffect, GameObject itemPrefab)
    {
        deliverySystem.DeliverItem(itemPrefab, true);
        Complete(requestingEffect);
    }

	/// <summary>
	/// Synchronous method to deliver a set of item prefab packages.
	/// </summary>
    public void DeliverItems(BrainEffectInstance requestingEffect, GameObject[] itemPrefabs)
    {
        deliverySystem.DeliverItems(itemPrefabs);
        Complete(requestingEffect);
    }
}
