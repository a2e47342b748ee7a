/*
 * Re-skins a clone of the secondary ingredient as the surface type chosen by the combination
 * outcome. The outcome is looked up in typeMatches, and the matching entry supplies the material,
 * tint, transparency, shatter settings, component whitelist and resulting item data. Attachable
 * highlight materials are saved before the swap and restored after it, and fluid-shader and
 * particle renderers are skipped. Fluid containers then show or hide their sides to suit
 * transparency. With no matching outcome, an error is logged and null is returned.
 */
using LanlaLin;
using UnityEngine;
using System.Collections.Generic;

public class CombinatorSurfaceTypeSwapHandler : CombinatorCombinationHandler {
	private const string FLUID_SHADER_NAME = "LanlaLin/Container Fluid";

	[SerializeField]
	private GameObject shadowPrefab;
	[SerializeField]
	private OutcomeToSurfaceTypeMatch[] typeMatches;

	public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {

		OutcomeToSurfaceTypeMatch typeMatch = GetMatchByIngredientInfo(ingredientInfo);
		
		if(typeMatch != null){
			GameObject newObject = GameObject.Instantiate(ingredientInfo.secondaryGameObject);

			// Highlight renderers of all attachable points, inactive ones included, keyed to their
			// current material so the swap can be undone for them; a renderer shared by several
			// points is stored only once.
			Dictionary<Renderer, Material> attachableRendererBackups = new Dictionary<Renderer, Material>();

			AttachablePoint[] attachables = newObject.GetComponentsInChildren<AttachablePoint>(true);
			for(int j = 0; j < attachables.Length; j++) {
				for(int k = 0; k < attachables[j].highlight.Length; k++) {
					Renderer highlight = attachables[j].highlight[k];
					if(highlight != null && !attachableRendererBackups.ContainsKey(highlight))
						attachableRendererBackups.Add(highlight, highlight.material);
				}
			}

			Renderer[] newRenderers = newObject.GetComponentsInChildren<Renderer>(true);

			Renderer rend;
			for(int i = 0; i < newRenderers.Length; i++){
				rend = newRenderers[i];
				//containerFluid are left alone as they're seen as unique and irremovable
				if(rend != null && rend.material != null && rend.material.shader.name == FLUID_SHADER_NAME)
					continue;


				// Particle system renderers keep their own materials.
				if(newRenderers[i].GetComponent<ParticleSystem>() == null){
					newRenderers[i].material = typeMatch.material;
					if(typeMatch.tintMaterial)
						newRenderers[i].material.SetColor("_Color", ingredientInfo.secondaryWorldItemData.OverallColor);

					// Transparent surfaces get a shadow object placed at each mesh and given the
					// same mesh. Meshes already on the shadow prefab's layer are skipped so they
					// don't get a shadow of their own.
					if(typeMatch.transparent) {

						MeshFilter meshFilter = newRenderers[i].GetComponent<MeshFilter>();
						if(meshFilter != null && meshFilter.mesh != null && meshFilter.gameObject.layer != shadowPrefab.layer) {
							GameObject newGrabShadow = GameObject.Instantiate(shadowPrefab, meshFilter.transform.position, meshFilter.transform.rotation, meshFilter.transform) as GameObject;
							newGrabShadow.GetComponent<MeshFilter>().mesh = meshFilter.mesh;
						}
					}
				}
			}

			// Puts the saved highlight materials back, undoing the swap above for attachable
			// highlights.
			Renderer[] attachableRenderers = new Renderer[attachableRendererBackups.Count];
			attachableRendererBackups.Keys.CopyTo(attachableRenderers, 0);

			for(int i = 0; i < attachableRendererBackups.Count; i++) {
				attachableRenderers[i].material = attachableRendererBackups[attachableRenderers[i]];
			}

			combinator.RemoveComponents(newObject, typeMatch.whiteList);


			// Needs a WorldItem on the clone's root, or this call throws.
			WorldItem worldItem = newObject.GetComponent<WorldItem>();
			worldItem.ManualSetData(typeMatch.resultWorldItemData);

			// Each pickupable in the clone, inactive ones included, gets a ShatterOnCollision with
			// the entry's sounds and effect. Every WorldItem in the clone, not just the root one,
			// then takes the result data.
			if(typeMatch.shatterable){
				PickupableItem[] pickupables = newObject.GetComponentsInChildren<PickupableItem>(true);

				for(int i = 0; i < pickupables.Length; i++){
					ShatterOnCollision shatter = pickupables[i].gameObject.AddComponent<ShatterOnCollision>();
					shatter.breakSoundEffect = typeMatch.shatterSounds;
					shatter.breakPrefab = typeMatch.shatterEffect.gameObject;
					shatter.Pickupable = pickupables[i];

					// Since like, cap can be a secondary GO, it may not be descendent of pickupable
					AttachablePoint capAttachPoint = pickupables[i].gameObject.GetComponentInChildren<AttachablePoint>(true);
					if(capAttachPoint != null){
						shatter.CapAttachPoint = capAttachPoint;
					}
				}

				WorldItem[] worldItems = newObject.GetComponentsInChildren<WorldItem>(true);
				for(int i = 0; i < worldItems.Length; i++){
					worldItems[i].ManualSetData(typeMatch.resultWorldItemData);
				}
			}

			// Transparent results show the container's sides and bottom, and opaque ones hide
			// both.
			FluidContainerController[] fluidContainers = newObject.GetComponentsInChildren<FluidContainerController>(true);

			for(int i = 0; i < fluidContainers.Length; i++){
				if(typeMatch.transparent){
					fluidContainers[i].ShowSidesAndBottom(true, true);
				} else {
					fluidContainers[i].ShowSidesAndBottom(false, false);
				}
			}

			return newObject;
		}
		Debug.LogError("Error in CombinatorSurfaceTypeSwapHandler: TypeMatch not found");
		
		return null;
	}
	
	/// <summary>
	/// Returns the first entry whose outcome data equals the ingredient's outcome, or null if none
	/// does; with duplicate outcomes, the earlier entry wins.
	/// </summary>
	private OutcomeToSurfaceTypeMatch GetMatchByIngredientInfo(CombinationIngredientInfo info){
		for(int i = 0; i < typeMatches.Length; i++){
			if(info.combinationOutcomeData == typeMatches[i].outcomeData){
				return typeMatches[i];
			}
		}

		return null;
	}
}
/// <summary>
/// One row of the swap table: the outcome it serves and how the result looks, breaks and is
/// identified.
/// </summary>
[System.Serializable]
public class OutcomeToSurfaceTypeMatch{
	public CombinatorOutcomeData outcomeData;
	public Material material;
	public WorldItemData resultWorldItemData;
	public CombinatorTypeWhiteList whiteList;
	public bool tintMaterial;
	public bool shatterable;
	public bool transparent;
	public ParticleSystem shatterEffect;
	public AudioClip[] shatterSounds;
}
