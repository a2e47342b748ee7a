/*
 * Groups both ingredients under a new root with a cleanup component that lists them, placing the
 * secondary one unit above the primary.
 */
using UnityEngine;

public class CombinatorObjectInBinHandler : CombinatorCombinationHandler {

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator)
    {
        GameObject parent = new GameObject();

        // The primary object itself is moved into the group, not a copy.
        GameObject obj1 = ingredientInfo.primaryGameObject;
        GameObject obj2 = ingredientInfo.secondaryGameObject;

        // An object outside any loaded scene is a prefab asset, so it is instantiated before being
        // parented.
        if(!obj2.scene.IsValid()) {
            obj2 = Instantiate(obj2);
        }

        obj1.transform.parent = parent.transform;
        obj2.transform.parent = parent.transform;

        obj1.transform.localPosition = Vector3.zero;
        obj1.transform.rotation = Quaternion.identity;

        obj2.transform.rotation = Quaternion.identity;
        obj2.transform.localPosition = new Vector3(0, 1, 0);

        CombinatorBinCleanup cleanup = parent.AddComponent<CombinatorBinCleanup>();
        cleanup.children.Add(obj1.transform);
        cleanup.children.Add(obj2.transform);

        return parent;
    }
}
