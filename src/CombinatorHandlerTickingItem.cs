/*
 * Copies the secondary ingredient and adds a child at its origin holding a TickingItem, set up
 * with the copy's first GrabbableItem and the tick clip.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorHandlerTickingItem : CombinatorCombinationHandler {

    [SerializeField]
    AudioClip tick;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        GameObject instantiatedObject = GameObject.Instantiate(ingredientInfo.secondaryGameObject);
       
        GameObject tickingBehaviour = new GameObject();
        // With worldPositionStays false, the child's transform is taken relative to the copy.
        tickingBehaviour.transform.SetParent(instantiatedObject.transform, false);
        tickingBehaviour.transform.localPosition = Vector3.zero;

        TickingItem tickingItem =  tickingBehaviour.AddComponent<TickingItem>();
        GrabbableItem itemToTick = instantiatedObject.GetComponentInChildren<GrabbableItem>();
        tickingItem.Init(itemToTick, tick);


        return instantiatedObject;
    }
}
