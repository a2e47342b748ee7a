/*
 * Produces a cassette whose data is a copy of a randomly chosen base entry, with a voice clip
 * naming the secondary ingredient in a randomly chosen voice. Combining an item with itself gives
 * a special cassette prefab, except for one configured item, which never gets a name clip.
 */
using LanlaLin;
using UnityEngine;

public class CombinatorCassetteHandler : CombinatorCombinationHandler {

    [SerializeField]
    private CassetteData[] baseCassetteData;

    [SerializeField]
    private GameObject baseCassette;

    [SerializeField]
    private GameObject tapetapeCassette;

    [SerializeField]
    private WorldItemData tapetapetapeData;

    public override GameObject HandleCombination(CombinationIngredientInfo ingredientInfo, CombinatorController combinator) {
        // The chosen asset is instantiated so the per-cassette clip doesn't alter the shared base
        // data; integer Range excludes its upper bound, so every index can be picked.
        CassetteData dataToSet = Instantiate(baseCassetteData[UnityEngine.Random.Range(0, baseCassetteData.Length)]);

        string tag = UnityEngine.Random.Range(0, 2) == 0 ? "_male" : "_female";
        // For "Rubber Duck" and "_female" this loads "VO_WorldItemName/Rubber_Duck_female"; a
        // missing clip leaves null.
        string voName = ingredientInfo.secondaryWorldItemData.ItemFullName + tag;
        voName = voName.Replace(" ", "_");

        dataToSet.optionalNameClip = (AudioClip)Resources.Load("VO_WorldItemName/" + voName);

        GameObject instCassette;
        // When both ingredients are the configured item this test fails, and the else branch
        // clears the clip.
        if (ingredientInfo.primaryWorldItemData == ingredientInfo.secondaryWorldItemData && ingredientInfo.primaryWorldItemData != tapetapetapeData) {
            instCassette = Instantiate(tapetapeCassette);
        } else {
            instCassette = Instantiate(baseCassette);
            if (ingredientInfo.secondaryWorldItemData == tapetapetapeData) {
                dataToSet.optionalNameClip = null;
            }
        }

        CassetteDataContainer instCassetteContainer = instCassette.GetComponent<CassetteDataContainer>();
        instCassetteContainer.Init(dataToSet);
        return instCassette;
    }
}
