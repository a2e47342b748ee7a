/*
 * Builds a render-texture result. The primary ingredient's data is searched for in the
 * alternate-prefab table: a match instantiates that entry's prefab, and otherwise the primary
 * object is cloned. The result's CombinatorRenderTextureItem is set up with the secondary
 * ingredient's data; if that component is absent, an error naming both items is logged but the
 * object is still returned.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorRenderTextureHandler : CombinatorCombinationHandler {
	[SerializeField]
	private WIDPrefabMatch[] useAlternatePrefab;

	public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
		GameObject renderTextureItem = null;

		for(int i = 0; i < useAlternatePrefab.Length; i++){
			for(int j = 0; j < useAlternatePrefab[i].worldItemDatas.Length; j++){
				if(ingredientInfo.primaryWorldItemData == useAlternatePrefab[i].worldItemDatas[j]){
					renderTextureItem = GameObject.Instantiate(useAlternatePrefab[i].prefab);
					break;
				}
			}
		}
		
		if(renderTextureItem == null){
			renderTextureItem = GameObject.Instantiate(ingredientInfo.primaryGameObject);
		}


		CombinatorRenderTextureItem rtComp = renderTextureItem.GetComponent<CombinatorRenderTextureItem>();
		if(rtComp != null){
			rtComp.Setup(ingredientInfo.secondaryWorldItemData);
		}else{
			Debug.LogError("Attempted to setup RenderTextureItem combining " + ingredientInfo.primaryWorldItemData.ItemName + 
				" and " + ingredientInfo.secondaryWorldItemData.ItemName + " but something went wrong. Tell Jordan if you see this error");
		}

		return renderTextureItem;
	}
}

/// <summary>
/// Table row that links several item datas to one replacement prefab.
/// </summary>
[System.Serializable]
internal class WIDPrefabMatch {
	public WorldItemData[] worldItemDatas;
	public GameObject prefab;

	public WIDPrefabMatch(WorldItemData[] datas, GameObject newPrefab){
		worldItemDatas = datas;
		prefab = newPrefab;
	}
}
