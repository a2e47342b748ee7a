/*
 * Works out what happens when two world items are combined, using designer-edited lists of exact
 * pair rules and single-item "vs anything" rules. Init indexes both serialized lists into
 * string-keyed dictionaries, and OnEnable calls it, so lookups work once the asset is loaded. It
 * must run again if the lists change at runtime. GetCombinatorResult tries the exact pair first.
 * Failing that, it falls back to whichever item's anything-rule sits earlier in its list, and
 * wraps the choice in a CombinatorResult that names the outcome and the primary item.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Tools/CombinatorDataMatrix")]
public class CombinatorDataMatrix : ScriptableObject
{
    /// <summary>
    /// Joins the parts of every lookup key built by CombinatorMatchData and
    /// CombinatorMatchPairData.
    /// </summary>
    public const string TYPE_SEPERATOR = "-";
    [SerializeField] private List<CombinatorMatchPairData> combinatorMatchPairCollection;

    [SerializeField] private List<CombinatorMatchData> combinatorMatchAnythingCollection;

    public List<CombinatorMatchPairData> CombinatorMatchPairCollection
    {
        get { return combinatorMatchPairCollection; }
    }

    public List<CombinatorMatchData> CombinatorMatchAnythingCollection
    {
        get { return combinatorMatchAnythingCollection; }
    }

    /// <summary>
    /// Init builds this from the serialized pair list with GetKeyFromWorldItemVsWorldItem keys, so
    /// an A+B entry and a B+A entry collide.
    /// </summary>
    private Dictionary<string, CombinatorMatchPairData> combinatorMatchPairDictionary;

    /// <summary>
    /// Maps each item's anything-key to its rule plus its index in the list; when both items have a
    /// rule, the lower index wins.
    /// </summary>
    private Dictionary<string, CombinatorMatchDataRank> combinatorMatchAnythingDictionary;

    private void OnEnable()
    {
        Init();
    }

    public void Init()
    {
        // Both dictionaries are rebuilt from scratch on each call, so running Init twice doesn't
        // raise duplicate errors from the previous run.
        combinatorMatchPairDictionary = new Dictionary<string, CombinatorMatchPairData>();
        combinatorMatchAnythingDictionary = new Dictionary<string, CombinatorMatchDataRank>();

        // Lists that were never serialized are replaced with empty ones, so neither the loops
        // below nor the public getters see null.
        if (combinatorMatchPairCollection == null)
        {
            combinatorMatchPairCollection = new List<CombinatorMatchPairData>();
        }
        
        if (combinatorMatchAnythingCollection == null)
        {
            combinatorMatchAnythingCollection = new List<CombinatorMatchData>();
        }

        for (int i = 0; i < CombinatorMatchPairCollection.Count; i++)
        {
            // On a duplicate, the first entry in list order stays and each later one is logged and
            // skipped.
            if (combinatorMatchPairDictionary.ContainsKey(combinatorMatchPairCollection[i].GetKey()))
            {
                Debug.LogError("Duplicate key found for these world item datas: " + combinatorMatchPairCollection[i].WorldItemData1.name + " and " + combinatorMatchPairCollection[i].WorldItemData2.name + ". This entry will not be added to the dictionary for safety.", this);
            }
            else
            {
                combinatorMatchPairDictionary.Add(CombinatorMatchPairCollection[i].GetKey(), CombinatorMatchPairCollection[i]);
            }
        }

        for (int i = 0; i < combinatorMatchAnythingCollection.Count; i++)
        {
            if (combinatorMatchAnythingDictionary.ContainsKey(combinatorMatchAnythingCollection[i].GetKey()))
            {
                Debug.LogError("Duplicate key found for this world item data: " + combinatorMatchAnythingCollection[i].WorldItemData1.name + ". This entry will not be added to the dictionary for safety.", this);
            }
            else
            {
                // The rank is the list index i, counted before duplicates are skipped, so a
                // skipped entry leaves a gap but keeps the relative order.
                combinatorMatchAnythingDictionary.Add(combinatorMatchAnythingCollection[i].GetKey(), new CombinatorMatchDataRank(combinatorMatchAnythingCollection[i], i));
            }
        }
    }

    /// <summary>
    /// Returns null if either item is null. getSecondOption only affects the anything fallback,
    /// because an exact pair always wins.
    /// </summary>
    public CombinatorResult GetCombinatorResult(LanlaLin.WorldItemData worldItemData1, LanlaLin.WorldItemData worldItemData2, bool getSecondOption = false)
    {
        if (worldItemData1 != null && worldItemData2 != null)
        {
            CombinatorMatchPairData matchPair;
            // The key ignores argument order, so (A, B) and (B, A) find the same entry. The result
            // lists the items in the order stored in that entry, not in argument order.
            string key = CombinatorMatchPairData.GetKeyFromWorldItemVsWorldItem(worldItemData1, worldItemData2);

            if (combinatorMatchPairDictionary.TryGetValue(key, out matchPair))
            {
                return new CombinatorResult(matchPair.Outcome, matchPair.WorldItemData1, matchPair.WorldItemData2);
            }
            else
            {
                CombinatorMatchDataRank matchAnythingDataRank1;
                CombinatorMatchDataRank matchAnythingDataRank2;
                string worldItem1VsAnythingKey = CombinatorMatchData.GetKeyFromWorldItemVsAnything(worldItemData1);
                string worldItem2VsAnythingKey = CombinatorMatchData.GetKeyFromWorldItemVsAnything(worldItemData2);

                // int.MaxValue means the item has no anything-rule, so any real rank compares
                // lower.
                int matchAnythingDataRank1Value = int.MaxValue;
                int matchAnythingDataRank2Value = int.MaxValue;

                if (combinatorMatchAnythingDictionary.TryGetValue(worldItem1VsAnythingKey, out matchAnythingDataRank1))
                {
                    matchAnythingDataRank1Value = matchAnythingDataRank1.rank;
                }

                if (combinatorMatchAnythingDictionary.TryGetValue(worldItem2VsAnythingKey, out matchAnythingDataRank2))
                {
                    matchAnythingDataRank2Value = matchAnythingDataRank2.rank;
                }

                // Without getSecondOption the lower rank wins, so ranks 2 and 5 pick item1's rule.
                // With it, a sole rule is still used, but when both items have one the higher rank
                // wins, so 2 and 5 pick item2's rule.
                if ((matchAnythingDataRank1Value < matchAnythingDataRank2Value && !getSecondOption) ||
                    (getSecondOption && matchAnythingDataRank1Value != int.MaxValue && (matchAnythingDataRank2Value < matchAnythingDataRank1Value || matchAnythingDataRank2Value == int.MaxValue)))
                {
                    // The rule's own item becomes primary and the other argument becomes
                    // secondary.
                    return new CombinatorResult(matchAnythingDataRank1.data.Outcome, matchAnythingDataRank1.data.WorldItemData1, GetWorldItemDataThatIsNotThis(matchAnythingDataRank1.data.WorldItemData1, worldItemData1, worldItemData2));
                }
                else if ((matchAnythingDataRank2Value < matchAnythingDataRank1Value && !getSecondOption) ||
                    (getSecondOption && matchAnythingDataRank2Value != int.MaxValue && (matchAnythingDataRank1Value < matchAnythingDataRank2Value || matchAnythingDataRank1Value == int.MaxValue)))
                {
                    return new CombinatorResult(matchAnythingDataRank2.data.Outcome, matchAnythingDataRank2.data.WorldItemData1, GetWorldItemDataThatIsNotThis(matchAnythingDataRank2.data.WorldItemData1, worldItemData1, worldItemData2));
                }
                else
                {
                    // Reaching here means the ranks are equal. Either both are int.MaxValue, or
                    // both lookups hit the same entry because both arguments are the same object.
                    if (matchAnythingDataRank1Value == int.MaxValue)
                    {
                        //It's currently combining one item that has no effect, so just return the same item that was selected. 
                        return new CombinatorResult(null, worldItemData1, worldItemData2);
                    }
                    else
                    {
                        //If you're getting this warning for your pair of items, create an additional specialized CombinatorMatchPairData for reach instance and overwrite this default behavior.
                        Debug.LogWarning("Found two items of the same rank, recommend creating a custom case for this:" + worldItemData1 + "," + worldItemData2);
                        return new CombinatorResult(matchAnythingDataRank1.data.Outcome, matchAnythingDataRank1.data.WorldItemData1, GetWorldItemDataThatIsNotThis(matchAnythingDataRank1.data.WorldItemData1, worldItemData1, worldItemData2));
                    }
                }
            }
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Uses Unity's overloaded != operator; when both arguments are the same object, it returns
    /// worldItemData2.
    /// </summary>
    private LanlaLin.WorldItemData GetWorldItemDataThatIsNotThis(LanlaLin.WorldItemData check, LanlaLin.WorldItemData worldItemData1, LanlaLin.WorldItemData worldItemData2)
    {
        if (worldItemData1 != check)
        {
            return worldItemData1;
        }
        else
        {
            return worldItemData2;
        }
    }
}

/// <summary>
/// Pairs an anything-rule with its position in the serialized list, which serves as its priority.
/// </summary>
public class CombinatorMatchDataRank
{
    public CombinatorMatchData data;
    public int rank;

    public CombinatorMatchDataRank(CombinatorMatchData data, int rank)
    {
        this.data = data;
        this.rank = rank;
    }
}

/// <summary>
/// outcome is null when neither item has any rule; primary and secondary are then the two arguments
/// as passed.
/// </summary>
public class CombinatorResult
{
    public CombinatorOutcomeData outcome;
    public LanlaLin.WorldItemData worldItemPrimary;
    public LanlaLin.WorldItemData worldItemSecondary;

    public CombinatorResult(CombinatorOutcomeData outcome, LanlaLin.WorldItemData worldItemPrimary, LanlaLin.WorldItemData worldItemSecondary)
    {
        this.outcome = outcome;
        this.worldItemPrimary = worldItemPrimary;
        this.worldItemSecondary = worldItemSecondary;
    }
}
