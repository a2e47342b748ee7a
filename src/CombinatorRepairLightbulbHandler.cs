/*
 * Makes the repaired lightbulb by instantiating its prefab, completing achievement 13 each time,
 * and returning the new object.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorRepairLightbulbHandler : CombinatorCombinationHandler {
	[SerializeField]
	private GameObject lightbulbPrefab;

	public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator){
		GameObject lightBulb = GameObject.Instantiate(lightbulbPrefab);

		AchievementManager.CompleteAchievement(13);

		return lightBulb;
	}
}
