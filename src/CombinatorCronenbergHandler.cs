/*
 * Always spawns the configured prefab, ignoring both ingredients and the combinator.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorCronenbergHandler : CombinatorCombinationHandler {

    [SerializeField]
    private GameObject cronenbergPrefab;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        GameObject instantiatedObject = GameObject.Instantiate(cronenbergPrefab);
        return instantiatedObject;
    }
}
