/*
 * Serializable rule giving the outcome for one specific pair of world items. Its static key
 * builder is used by CombinatorDataMatrix both to index these rules and to look up a combination.
 */
using UnityEngine;

[System.Serializable]
public class CombinatorMatchPairData
{
    private const string WORLDITEM_VS_WORLDITEM = "0";

    [SerializeField] private LanlaLin.WorldItemData worldItemData1;

    [SerializeField] private LanlaLin.WorldItemData worldItemData2;

    [SerializeField] private CombinatorOutcomeData outcome;

    public LanlaLin.WorldItemData WorldItemData1
    {
        get { return worldItemData1; }
    }
    public LanlaLin.WorldItemData WorldItemData2
    {
        get { return worldItemData2; }
    }

    public CombinatorOutcomeData Outcome
    {
        get { return outcome; }
    }

    public string GetKey()
    {
        return CombinatorMatchPairData.GetKeyFromWorldItemVsWorldItem(worldItemData1, worldItemData2);
    }

    public static string GetKeyFromWorldItemVsWorldItem(LanlaLin.WorldItemData worldItemData1, LanlaLin.WorldItemData worldItemData2)
    {        
        // A null item maps to ID -1, so a pair with an empty slot still gets a key.
        int idw1 = CombinatorMatchPairData.GetIDFromWorldItem(worldItemData1);
        int idw2 = CombinatorMatchPairData.GetIDFromWorldItem(worldItemData2);

        //Double checking that the index for this will always have the smallest ID always be first. NO REPEAT (A B B A) KEYS
        if (idw2 < idw1)
        {
            int temp = idw1;
            idw1 = idw2;
            idw2 = temp;
        }

        // After the swap the smaller ID comes first, so IDs 500 and -20 give "0--20-500". The
        // leading "0" marks a pair key, and a negative ID produces a doubled dash.
        string retKey = CombinatorMatchPairData.WORLDITEM_VS_WORLDITEM + CombinatorDataMatrix.TYPE_SEPERATOR + idw1 + CombinatorDataMatrix.TYPE_SEPERATOR + idw2;

        return retKey;
    }

    public static int GetIDFromWorldItem(LanlaLin.WorldItemData worldItemData)
    {
        if (worldItemData == null)
        {
            return -1;
        }
        else
        {
            return worldItemData.GetInstanceID();
        }
    }
}
