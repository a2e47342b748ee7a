/*
 * Asset that stands for one combination outcome; code compares outcomes by asset reference, and
 * OutcomeName is just the asset's name.
 */
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(menuName = "Tools/CombinatorOutcomeData")]
public class CombinatorOutcomeData : ScriptableObject
{
    public string OutcomeName
    {
        get { return this.name; }
    }
}
