/*
 * Makes a squeaky copy of the secondary ingredient. It adds a RubberDuckController wired to the
 * clone's pickupable and the squeak clips, gives every non-trigger collider the configured physic
 * material, and calls OnEnable by hand once all of this is set.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorSqueakyHandler : CombinatorCombinationHandler {
	[SerializeField]
	private AudioClip[] squeakClips;
	[SerializeField]
	private PhysicMaterial physicsMaterial;

	public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
		GameObject squeakyObject = GameObject.Instantiate(ingredientInfo.secondaryGameObject);
		
		RubberDuckController squeakyController = squeakyObject.AddComponent<RubberDuckController>();
		squeakyController.Pickupable = squeakyObject.GetComponentInChildren<PickupableItem>();

		squeakyController.SqueakClip = squeakClips;
		Collider[] duckColliders = squeakyObject.GetComponentsInChildren<Collider>();
		for(int i = 0; i < duckColliders.Length; i++){
			if(!duckColliders[i].isTrigger){
				duckColliders[i].material = physicsMaterial;
			}
		}
		
		squeakyController.OnEnable();
		
		return squeakyObject;
	}
}
