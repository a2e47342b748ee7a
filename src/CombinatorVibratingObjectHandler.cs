/*
 * Makes a vibrating copy of the secondary ingredient. It adds an ElectricRazorController, points
 * it at a pickupable, and gives it a new AudioSourceHelper playing the primary ingredient's clip.
 * OnEnable is then called by hand once these are set.
 */
using LanlaLin;
using LanlaLin.Audio;
using UnityEngine;

public class CombinatorVibratingObjectHandler : CombinatorCombinationHandler {
	public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
		GameObject vibrateObject = GameObject.Instantiate(ingredientInfo.secondaryGameObject);

		ElectricRazorController electricRazorController = vibrateObject.AddComponent<ElectricRazorController>();

		if(electricRazorController.Pickupable == null){
			electricRazorController.Pickupable = vibrateObject.GetComponent<PickupableItem>();
			if(electricRazorController.Pickupable == null){
				electricRazorController.Pickupable = vibrateObject.GetComponentInChildren<PickupableItem>();
			}
		}
		
		electricRazorController.AudioHelper = vibrateObject.AddComponent<AudioSourceHelper>();
		// The primary object must carry an AudioSourceHelper on its root for the clip to be
		// copied.
		electricRazorController.AudioHelper.Clip = ingredientInfo.primaryGameObject.GetComponent<AudioSourceHelper>().Clip;

		electricRazorController.OnEnable();

		return vibrateObject;
	}
}
