/*
 * Turns the secondary ingredient into a demon-possessed copy. A skull ingredient is swapped for
 * the dedicated demon skull prefab, and anything else is cloned as is. A DemonPossessedObject is
 * added and given the clips, the pickupable in the hierarchy and an audio preset parented under
 * the new object, which becomes its sound source.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorPossessedObjectHandler : CombinatorCombinationHandler {
	[SerializeField]
	private AudioClip[] demonClips;
	[SerializeField]
	private AudioClip endingClip;

	[SerializeField]
	private GameObject demonAudioPreset;

	[SerializeField]
	private WorldItemData skull;
	[SerializeField]
	private GameObject demonSkull;

	public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
		GameObject newObject;

		if(ingredientInfo.secondaryWorldItemData == skull){
			newObject = GameObject.Instantiate(demonSkull);
		}else{
			newObject = GameObject.Instantiate(ingredientInfo.secondaryGameObject);
		}

		DemonPossessedObject newDemon = newObject.AddComponent<DemonPossessedObject>();
		newDemon.DemonClips = demonClips;
		newDemon.EndingClip = endingClip;

		newDemon.Pickupable = newObject.GetComponentInChildren<PickupableItem>();

		GameObject audioPreset = GameObject.Instantiate(demonAudioPreset);
		audioPreset.transform.parent = newObject.transform;

		newDemon.AudioSourceHelper = audioPreset.GetComponent<LanlaLin.Audio.AudioSourceHelper>();
		newDemon.SoundLocation = audioPreset.transform;

		// AddComponent may already have run OnEnable before the fields above were assigned, so it
		// is called again here once they are.
		newDemon.OnEnable();

		return newObject;
	}
}
