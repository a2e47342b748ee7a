/*
 * Makes either a pair of gloves or a tinted copy of the primary ingredient. Gloves come only when
 * both ingredients share the same data and the primary object's WorldItem holds different data
 * from that. Every other case copies the primary and tints all its renderers, inactive ones
 * included, with the secondary's overall color.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorGlovedHandHandler : CombinatorCombinationHandler {

    [SerializeField]
    private GameObject leftGlovePrefab;

    [SerializeField]
    private GameObject rightGlovePrefab;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        Debug.Log("made it");
        GameObject instantiatedObject = null;

        WorldItem primaryItem = ingredientInfo.primaryGameObject.GetComponent<WorldItem>();
        if (primaryItem != null && 
            primaryItem.Data != ingredientInfo.primaryWorldItemData && 
            ingredientInfo.primaryWorldItemData == ingredientInfo.secondaryWorldItemData) {

            // A new empty root holds both gloves, 0.075 units either side of it along local x and
            // unrotated.
            instantiatedObject = new GameObject("Job Gloves");

            GameObject leftGloveInstance = Instantiate(leftGlovePrefab, instantiatedObject.transform) as GameObject;
            GameObject rightGloveInstance = Instantiate(rightGlovePrefab, instantiatedObject.transform) as GameObject;

            leftGloveInstance.transform.localPosition = new Vector3(0.075f, 0.0f, 0.0f);
            leftGloveInstance.transform.localRotation = Quaternion.identity;
            rightGloveInstance.transform.localPosition = new Vector3(-0.075f, 0.0f, 0.0f);
            rightGloveInstance.transform.localRotation = Quaternion.identity;
            return instantiatedObject;
        }

        instantiatedObject = GameObject.Instantiate(ingredientInfo.primaryGameObject);
        if (instantiatedObject == null) {
            return null;
        }

        Renderer[] rendererChildren = instantiatedObject.GetComponentsInChildren<Renderer>(true);
        for (int i = 0; i < rendererChildren.Length; i++) {
            // Reading material gives each renderer its own instance, leaving the shared material
            // unchanged.
            rendererChildren[i].material.color = ingredientInfo.secondaryWorldItemData.OverallColor;
        }

        return instantiatedObject;
    }
}
