/*
 * Records on an item which combinations produced it, with each entry naming the combinator outcome
 * and the primary and secondary ingredient data. Combinators append entries, HasCombination
 * searches them with optional ingredient filters, and GetCombinationHistory flattens them into a
 * list of item data that starts with the item itself.
 */
using UnityEngine;
using LanlaLin;
using System.Collections.Generic;
using System.Linq;

public class CombinatedItemController : MonoBehaviour
{
    [SerializeField]
    private List<CombinatedItemInfo> combinationInfos = new List<CombinatedItemInfo>();

    /// <summary>
    /// Both directions copy: the getter returns a new array and the setter builds a new list, so
    /// callers can't change the stored list through either.
    /// </summary>
    public CombinatedItemInfo[] CombinationInfos
    {
        get
        {
            return combinationInfos.ToArray();
        }
        set
        {
            combinationInfos = value.ToList();
        }
    }

    public void AddCombination(CombinatorOutcomeData outcomeData, WorldItemData primaryWID,
        WorldItemData secondaryWID)
    {
        combinationInfos.Add(new CombinatedItemInfo(outcomeData, primaryWID, secondaryWID));
    }

    public void AddCombination(CombinatedItemInfo itemInfo)
    {
        combinationInfos.Add(itemInfo);
    }

    public void AddCombination(CombinatedItemInfo[] itemInfos)
    {
        combinationInfos.AddRange(itemInfos);
    }

    /// <summary>
    /// An entry matches when its outcome is the same and each non-null ingredient in the query
    /// equals the entry's; a null ingredient matches anything. Querying (outcome A, null, B) finds
    /// an entry (A, X, B) but not (A, X, C). Returns true at the first match.
    /// </summary>
    public bool HasCombination(CombinatedItemInfo combinatedItemInfo)
    {
        bool foundCombo = false;
        for (int i = 0; i < combinationInfos.Count; ++i)
        {
            if (combinationInfos[i].combinationOutcomeData == combinatedItemInfo.combinationOutcomeData)
            {
                foundCombo = true;

                if (combinatedItemInfo.primaryWorldItemData != null)
                {
                    if (combinationInfos[i].primaryWorldItemData !=
                        combinatedItemInfo.primaryWorldItemData)
                    {
                        foundCombo = false;
                    }
                }

                if (combinatedItemInfo.secondaryWorldItemData != null)
                {
                    if (combinationInfos[i].secondaryWorldItemData !=
                        combinatedItemInfo.secondaryWorldItemData)
                    {
                        foundCombo = false;
                    }
                }
            }

            if (foundCombo)
            {
                return foundCombo;
            }
        }

        return false;
    }

    /// <summary>
    /// Needs a WorldItem on the same object, whose data comes first. Then each entry adds its
    /// primary and secondary data in order, skipping nulls and keeping duplicates.
    /// </summary>
    public List<WorldItemData> GetCombinationHistory()
    {
        List<WorldItemData> combinationHistory = new List<WorldItemData>();

        WorldItem worldItem = GetComponent<WorldItem>();
        combinationHistory.Add(worldItem.Data);

        for (int i = 0; i < combinationInfos.Count; ++i)
        {
            if (combinationInfos[i].primaryWorldItemData != null)
            {
                combinationHistory.Add(combinationInfos[i].primaryWorldItemData);
            }

            if (combinationInfos[i].secondaryWorldItemData != null)
            {
                combinationHistory.Add(combinationInfos[i].secondaryWorldItemData);
            }
        }

        return combinationHistory;
    }
}

[System.Serializable]
public class CombinatedItemInfo
{
    public CombinatorOutcomeData combinationOutcomeData;
    public WorldItemData primaryWorldItemData;
    public WorldItemData secondaryWorldItemData;

    public CombinatedItemInfo(CombinatorOutcomeData outcomeData, WorldItemData pWID, WorldItemData sWID)
    {
        combinationOutcomeData = outcomeData;
        primaryWorldItemData = pWID;
        secondaryWorldItemData = sWID;
    }
}
