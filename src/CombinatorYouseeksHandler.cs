/*
 * Combines the ingredients into a custom Youseeks ball. The primary object is cloned for its
 * YouseeksBallController, and the secondary object is cloned as the hands model, stripped with the
 * hands whitelist and handed to the ball. If the ball clone lacks the controller, an error naming
 * both items is logged and null is returned.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorYouseeksHandler: CombinatorCombinationHandler {
	[SerializeField]
	private CombinatorTypeWhiteList youseeksHandsWhiteList;

	public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
		YouseeksBallController youseekszBallController	= GameObject.Instantiate(ingredientInfo.primaryGameObject).GetComponent<YouseeksBallController>();
		GameObject youseeksHandsModel					= GameObject.Instantiate(ingredientInfo.secondaryGameObject);

		if(youseekszBallController != null && youseeksHandsModel != null) {
			combinator.RemoveComponents(youseeksHandsModel, youseeksHandsWhiteList);
			youseekszBallController.SetYouseeksHandObject(youseeksHandsModel);

			return youseekszBallController.gameObject;
		} else {
			Debug.LogError("Attempted to make custom Youseeks combining " + ingredientInfo.primaryWorldItemData.ItemName + 
				" and " + ingredientInfo.secondaryWorldItemData.ItemName + " but something went wrong. Tell Jordan if you see this error");
			return null;
		}
	}
}
