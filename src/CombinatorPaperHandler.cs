/*
 * Makes a book titled with the secondary ingredient's full name. The illustrated prefab is used
 * when an image exists under that item's asset name, the plain prefab otherwise.
 */
using UnityEngine;

public class CombinatorPaperHandler : CombinatorCombinationHandler {
    [SerializeField]
    private GameObject bookWithImagePrefab;

    [SerializeField]
    private GameObject bookNoImagePrefab;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {

        GameObject instantiatedObject;
        Texture imageSelected = Resources.Load("ObjectImages/" + ingredientInfo.secondaryWorldItemData.name) as Texture;

        if (imageSelected != null)
        {
            instantiatedObject = GameObject.Instantiate(bookWithImagePrefab);
        } else
        {
            instantiatedObject = GameObject.Instantiate(bookNoImagePrefab);
        }

        CombinatorPaperBookController controller = instantiatedObject.GetComponent<CombinatorPaperBookController>();

        if (controller != null)
        {
            controller.SetTitle(ingredientInfo.secondaryWorldItemData.ItemFullName);
            // The image is null in the plain-book case.
            controller.SetImage(imageSelected);
        }
        else
        {
            Debug.LogError("CombinatorPaperHandler requires prefabs with the component CombinatorPaperBookController");
        }

        return instantiatedObject;
    }
}
