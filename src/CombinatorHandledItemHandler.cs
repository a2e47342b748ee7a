/*
 * Puts a copy of the secondary ingredient onto a handle prefab chosen by the combination's outcome
 * data. The pairs are searched in order; with no match an error is logged and null returned.
 */
using LanlaLin;
using UnityEngine;

/// <summary>
/// Inspector pair linking one outcome to the handle prefab instantiated for it.
/// </summary>
[System.Serializable]
public class OutcomeToHandlePrefabMatch {
    public CombinatorOutcomeData outcomeData;
    public GameObject handledItemPrefab;
}

public class CombinatorHandledItemHandler : CombinatorCombinationHandler {

    [SerializeField]
    private OutcomeToHandlePrefabMatch[] handlePrefabMatches;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {

        OutcomeToHandlePrefabMatch matchingPrefab = GetMatchByIngredientInfo(ingredientInfo);
        if (matchingPrefab != null) {
            GameObject instantiatedObject = GameObject.Instantiate(matchingPrefab.handledItemPrefab);

            // The secondary is instantiated again and handed to the handle's controller, which the
            // prefab must have on its root.
            instantiatedObject.GetComponent<HandledItemController>().AttachObject(GameObject.Instantiate(ingredientInfo.secondaryGameObject));

            // Only the first ShatterOnCollision found in the copy's hierarchy is removed.
            ShatterOnCollision shatterer = instantiatedObject.GetComponentInChildren<ShatterOnCollision>();
            if (shatterer != null) {
                GameObject.Destroy(shatterer);
            }

            CombinatedItemController controller = instantiatedObject.GetComponent<CombinatedItemController>();
            // When the handle prefab has no combination record, one is added and given the
            // secondary's CombinationInfos; if neither has one, the result has none.
            if (controller == null) {
                CombinatedItemController comboController = ingredientInfo.secondaryGameObject.GetComponent<CombinatedItemController>();
                if (comboController != null) {
                    instantiatedObject.AddComponent<CombinatedItemController>();
                    controller = instantiatedObject.GetComponent<CombinatedItemController>();
                    controller.CombinationInfos = comboController.CombinationInfos;
                }
            }
            return instantiatedObject;

        } else {
            Debug.LogError("Attempted to make Handled Object combining " + ingredientInfo.primaryWorldItemData.ItemName + " and " + ingredientInfo.secondaryWorldItemData.ItemName + " but something went wrong. Tell Dana if you see this error");
            return null;

        }
    }

    /// <summary>
    /// Linear search: the first pair with matching outcome data wins, so later duplicates are
    /// ignored.
    /// </summary>
    private OutcomeToHandlePrefabMatch GetMatchByIngredientInfo(CombinationIngredientInfo info)
    {
        for(int i = 0; i < handlePrefabMatches.Length; i++)
        {
            if (info.combinationOutcomeData == handlePrefabMatches[i].outcomeData) {
                return handlePrefabMatches[i];
            }
        }
        return null;
    }
}
