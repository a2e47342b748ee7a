/*
 * Copies the primary ingredient and tints every renderer under it, inactive ones included, with
 * the secondary ingredient's overall color.
 */
using UnityEngine;

public class CombinatorColorChangeHandler : CombinatorCombinationHandler {
    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        GameObject instantiatedObject = GameObject.Instantiate(ingredientInfo.primaryGameObject);
        Renderer[] rendererChildren = instantiatedObject.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < rendererChildren.Length; i++) {
            // Reading material gives each renderer its own instance, leaving the shared material
            // unchanged.
            rendererChildren[i].material.color = ingredientInfo.secondaryWorldItemData.OverallColor;
        }
        return instantiatedObject;
    }
}
