/*
 * Serializable catalogue entry whose rating, item data and name are computed on each read.
 */
using System.Collections.Generic;
using UnityEngine;
using LanlaLin;

[System.Serializable]
public class ShoppingProduct
{
    #region Fields

    public GameObject Prefab;
    public float Price;
    public Sprite Photo;
    public List<ShoppingProductReview> Reviews;
    public bool IsAvailable;

    #endregion

    #region Properties

    public float AverageRating
    {
        get
        {
            // With no reviews the average is NaN rather than a division by zero, so callers must
            // test float.IsNaN. Ratings 3 and 4 give 3.5.
            if (Reviews.Count == 0)
            {
                return float.NaN;
            }
            
            float avg = 0.0f;
            for (int i = 0; i < Reviews.Count; ++i)
            {
                avg += Reviews[i].Rating;
            }
            return avg / Reviews.Count;
        }
    }

    public WorldItemData WorldItemData
    {
        get
        {
            WorldItem item = Prefab.GetComponent<WorldItem>();
            if (item != null)
            {
                return item.Data;
            }
            
            // This is the fallback when the prefab itself has no WorldItem. The prefab must then
            // carry a MonoBehaviourPrefabIniter, whose own prefab is searched.
            MonoBehaviourPrefabIniter init = Prefab.GetComponent<MonoBehaviourPrefabIniter>();
            item = init.GetPrefab().GetComponent<WorldItem>();
            if (item != null)
            {
                return item.Data;
            }

            return null;
        }
    }

    public string FullName
    {
        get
        {
            WorldItemData data = WorldItemData;
            // Null when neither prefab yields item data.
            return data != null ? data.ItemFullName : null;
        }
    }

    #endregion
}
