/*
 * Makes a burnt, burning copy of the secondary ingredient: active renderers get the burnt color,
 * and a fire particle object is attached at the copy's origin.
 */
using UnityEngine;

public class CombinatorOnFireHandler : CombinatorCombinationHandler {

    [SerializeField]
    private GameObject fireParticlePrefab;

    [SerializeField]
    private Color burntColor;

    [SerializeField]
    private AudioClip burningSFX;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        GameObject instantiatedObject = GameObject.Instantiate(ingredientInfo.secondaryGameObject);

        // Apply the burnt color
        Renderer[] renderers = instantiatedObject.GetComponentsInChildren<Renderer>();
        // Without the include-inactive flag, renderers on inactive objects keep their color.
        for(int i = 0; i < renderers.Length; i++) {
            renderers[i].material.color = burntColor;
        }

        // Add fire
        GameObject particleObj = GameObject.Instantiate(fireParticlePrefab);
        // After parenting, local position and rotation are zeroed, so the fire sits at the copy's
        // pivot and turns with it.
        particleObj.transform.parent = instantiatedObject.transform;
        particleObj.transform.localPosition = Vector3.zero;
        particleObj.transform.localRotation = Quaternion.identity;

        return instantiatedObject;
    }
}
