/*
 * Makes the deformed plumbus result by instantiating its prefab and tinting the first renderer
 * found in its hierarchy with the secondary ingredient's overall color.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorPlumbusHandler : CombinatorCombinationHandler {
	[SerializeField]
	private GameObject deformedPlumbus;

	public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator){
		GameObject plumbus = GameObject.Instantiate(deformedPlumbus);
		
		plumbus.GetComponentInChildren<Renderer>().material.color = ingredientInfo.secondaryWorldItemData.OverallColor;
		
		return plumbus;
	}
}
