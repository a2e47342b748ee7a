/*
 * Copies the primary ingredient at uniform scale 2, replacing its own local scale rather than
 * multiplying it.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorDuplicateOfItemHandler : CombinatorCombinationHandler {

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        GameObject instantiatedObject = GameObject.Instantiate(ingredientInfo.primaryGameObject);
        instantiatedObject.transform.localScale = Vector3.one * 2;

        return instantiatedObject;
    }
}
