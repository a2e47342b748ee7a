/*
 * Asset holding a list of requested items, a reward prefab and a tutorial-image flag.
 */
using UnityEngine;
using System;
using LanlaLin;

[CreateAssetMenu(menuName = "Tools/HatchRequestedItemLayout")]
[Serializable]
public class HatchRequestedItemLayout : ScriptableObject 
{
    public HatchRequestedItem[] requestedItemList;
    public GameObject rewardPrefab;
    public bool showTutorialImage;
}
