/*
 * Clones the secondary ingredient at half size on every axis, then resets the joint of each
 * LimitedIndirectGrabbableController in the clone.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorScaleHandler : CombinatorCombinationHandler {
	public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
		
		float randomScale = 0.5f;
		
		GameObject newScaleObject = GameObject.Instantiate(ingredientInfo.secondaryGameObject);
		newScaleObject.transform.localScale = (Vector3.one * randomScale);

		LimitedIndirectGrabbableController[] limitedInds = newScaleObject.GetComponentsInChildren<LimitedIndirectGrabbableController>();
		for(int i = 0; i < limitedInds.Length; i++){
			limitedInds[i].ResetJoint();
		}
		
		return newScaleObject;
	}
	
	/// <summary>
	/// Draws a scale between 0.5 and 2, redrawing while it falls between 0.9 and 1.1 so the change
	/// is always noticeable.
	/// </summary>
	private float GenerateRandomScale(){
		float random = Random.Range(0.5f, 2f);
		if(random > 0.9f && random < 1.1f){
			random = GenerateRandomScale();
		}
		return random;
	}
}
