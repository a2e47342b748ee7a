/*
 * Spawns a brain prefab and tints every renderer under it, inactive ones included, with the
 * secondary ingredient's color; each renderer gets its own material copy.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorBrainHandler : CombinatorCombinationHandler
{
    [SerializeField]
    private GameObject brainPrefab;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator)
    {
        GameObject newPooter = Instantiate(brainPrefab);
        Renderer[] renderers = newPooter.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < renderers.Length; ++i)
        {
            renderers[i].material.color = ingredientInfo.secondaryWorldItemData.OverallColor;
        }
        return newPooter;
    }
}
