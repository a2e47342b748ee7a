/*
 * Clones the secondary ingredient and attaches a bubbles effect at its origin, with the particle
 * start color set to the ingredient's color; the clone is returned.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorBubblesHandler : CombinatorCombinationHandler
{
    [SerializeField]
    private GameObject bubblesPrefab;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator)
    {
        GameObject newObject = Instantiate(ingredientInfo.secondaryGameObject);
        GameObject bubbles = Instantiate(bubblesPrefab);
        // Parenting first means the zeroed local pose centers the bubbles on the clone.
        bubbles.transform.parent = newObject.transform;
        bubbles.transform.localPosition = Vector3.zero;
        bubbles.transform.localRotation = Quaternion.identity;
        bubbles.GetComponent<ParticleSystem>().startColor = ingredientInfo.secondaryWorldItemData.OverallColor;

        return newObject;
    }
}
