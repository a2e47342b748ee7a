/*
 * Named group of item data toggled together by the shop server.
 */
using LanlaLin;

[System.Serializable]
public class ShoppingProductCollection
{
    public string CollectionID;
    public WorldItemData[] ProductItemDatas;
}
