/*
 * Serializable request data edited on layout assets. isComplete is changed at runtime by the
 * hatch. A substitute lets one expected entry be met by any item in its accepted list that appears
 * in a combination's history.
 */
using LanlaLin;
using UnityEngine;

[System.Serializable]
public class HatchRequestedItem
{
    public Texture itemImage;
    public string itemName;
    public WorldItemData[] requiredItemDatas;
    public bool isComplete;
    public HatchItemSubstitute[] substitutes;

    public HatchRequestedItem(WorldItemData[] datas, Texture image, string name)
    {
        requiredItemDatas = datas;
        itemImage = image;
        itemName = name;
    }
}

[System.Serializable]
public class HatchItemSubstitute
{
    [SerializeField] private LanlaLin.WorldItemData expectedItem;
    [SerializeField] private LanlaLin.WorldItemData[] acceptedSubstitutions;

    public LanlaLin.WorldItemData ExpectedItem { get { return expectedItem; } }

    public LanlaLin.WorldItemData[] AcceptedSubsitutions { get { return acceptedSubstitutions; } }
}
