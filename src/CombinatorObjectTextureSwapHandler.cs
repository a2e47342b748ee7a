/*
 * Copies the primary ingredient and gives its swap controller an image loaded by the secondary's
 * asset name, falling back to a fixed image when none exists. The controller also replaces the
 * copy's item data.
 */
using UnityEngine;

public class CombinatorObjectTextureSwapHandler : CombinatorCombinationHandler {

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        
        GameObject instantiatedObject = GameObject.Instantiate(ingredientInfo.primaryGameObject);
        Texture image = Resources.Load("ObjectImages/" + ingredientInfo.secondaryWorldItemData.name) as Texture;
        if (image == null)
        {
            image = Resources.Load("ObjectImages/MortyN14") as Texture;
        }

        CombinatorObjectTextureSwapController controller = instantiatedObject.GetComponent<CombinatorObjectTextureSwapController>();

        if (controller != null)
        {
            controller.SetImage(image);
            controller.ReplaceWorldItemData();
        } else
        {
            // Without the controller the copy is still returned, with no image set.
            Debug.LogError("CombinatorObjectTextureSwapHandler requires prefabs with the component CombinatorObjectTextureSwapController");
        }
        return instantiatedObject;
    }
}
