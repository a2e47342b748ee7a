/*
 * Always spawns the configured demon skull prefab; the ingredients play no part in the result.
 */
using UnityEngine;

public class CombinatorDemonSkullHandler : CombinatorCombinationHandler {

    [SerializeField]
    private GameObject demonSkullPrefab;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        GameObject instantiatedObject = GameObject.Instantiate(demonSkullPrefab);
        return instantiatedObject;
    }
}
