/*
 * Wraps a copy of the secondary ingredient's models in a cork prefab when the secondary has a
 * PickupableItem on its root, and returns null otherwise.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorCorkHandler : CombinatorCombinationHandler {

    [SerializeField]
    private Replica corkPrefab;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        PickupableItem pickupableItem = ingredientInfo.secondaryGameObject.GetComponent<PickupableItem>();
        if (pickupableItem != null) {
            Replica instantiatedObject = MakeCork(pickupableItem.transform, pickupableItem.transform);
            return instantiatedObject.gameObject;
        }

        return null;
    }

    /// <summary>
    /// Public so a cork can be made from any transform; the result lives under the transient scene
    /// root, and HandleCombination passes one transform as both model and base.
    /// </summary>
    public Replica MakeCork(Transform model, Transform modelBase) {
        Replica instantiatedObject = GameObject.Instantiate(corkPrefab);
        instantiatedObject.transform.SetParent(this.GetTransientSceneRoot());
        instantiatedObject.CopyModels(modelBase, new Transform[] { model });

        return instantiatedObject;
    }
}
