/*
 * Serializable rule that pairs one world item with an outcome applying whatever it is combined
 * with, plus the static key builder the data matrix uses to find such rules.
 */
using UnityEngine;

[System.Serializable]
public class CombinatorMatchData
{
    public const string WORLDITEM_VS_ANYTHING = "1";

    [SerializeField] private LanlaLin.WorldItemData worldItemData1;

    [SerializeField] private CombinatorOutcomeData outcome;

    public CombinatorOutcomeData Outcome
    {
        get { return outcome; }
    }

    public LanlaLin.WorldItemData WorldItemData1
    {
        get { return worldItemData1; }
    }

    public string GetKey()
    {
        return CombinatorMatchData.GetKeyFromWorldItemVsAnything(worldItemData1);
    }

    public static string GetKeyFromWorldItemVsAnything(LanlaLin.WorldItemData worldItemData1)
    {
        int idw1 = CombinatorMatchData.GetIDFromWorldItem(worldItemData1);

        // The key is the "1" kind marker, the separator and the item's instance ID; for example,
        // ID 1234 gives "1-1234".
        string retKey = CombinatorMatchData.WORLDITEM_VS_ANYTHING + CombinatorDataMatrix.TYPE_SEPERATOR + idw1;

        return retKey;
    }

    public static int GetIDFromWorldItem(LanlaLin.WorldItemData worldItemData)
    {
        return worldItemData.GetInstanceID();
    }
}
