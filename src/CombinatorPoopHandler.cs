/*
 * Makes the poop emoji result by instantiating its prefab, completing achievement 9 on every such
 * combination, and returning the new object.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorPoopHandler : CombinatorCombinationHandler {
	[SerializeField]
	private GameObject poopEmojiPrefab;

	public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator){
		GameObject poopEmoji = GameObject.Instantiate(poopEmojiPrefab);

		AchievementManager.CompleteAchievement(9);

		return poopEmoji;
	}
}
