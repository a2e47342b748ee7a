/*
 * Spawns the fried egg prefab and tints every renderer under it, inactive ones included, with the
 * secondary ingredient's overall color.
 */
using UnityEngine;

public class CombinatorFriedEggHandler : CombinatorCombinationHandler {

    [SerializeField]
    private GameObject friedEggPrefab;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        GameObject instantiatedObject = GameObject.Instantiate(friedEggPrefab);
        Renderer[] rendererChildren = instantiatedObject.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < rendererChildren.Length; i++) {
            rendererChildren[i].material.color = ingredientInfo.secondaryWorldItemData.OverallColor;
        }
        return instantiatedObject;
    }
}
