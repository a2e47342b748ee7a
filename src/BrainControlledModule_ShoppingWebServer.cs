/*
 * Forwards product availability changes from brain effects to the shopping web server, by single
 * product, by collection id, or for every product, and completes each effect once the call
 * returns.
 */
using LanlaLin;
using LanlaLin.Brain;
using UnityEngine;

public class BrainControlledModule_ShoppingWebServer : BrainControlledModule 
{
    [SerializeField]
    private ShoppingWebServer shoppingWebServer = null;

    public void SetProductAvailability(BrainEffectInstance requestingEffect, WorldItemData productData, bool isAvailable)
    {
        // The third argument is always true from this entry point.
        shoppingWebServer.SetProductAvailability(productData, isAvailable, true);
        Complete(requestingEffect);
    }

    public void SetProductCollectionAvailability(BrainEffectInstance requestingEffect, string collectionId, bool isAvailable)
    {
        shoppingWebServer.SetProductCollectionAvailability(collectionId, isAvailable);
        Complete(requestingEffect);
    }

    public void SetAllProductsAvailable(BrainEffectInstance requestingEffect)
    {
        shoppingWebServer.SetAllProductsAvailable();
        Complete(requestingEffect);
    }
}
