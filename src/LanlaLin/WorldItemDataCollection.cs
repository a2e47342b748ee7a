/*
 * Holds an inspector-edited list of item kinds as an asset; Collection hands out the list itself,
 * so callers editing it change the asset's list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // A reusable named set of item kinds.
    [CreateAssetMenu(menuName = "LanlaLin/WorldItemDataCollection")]
    public class WorldItemDataCollection : ScriptableObject
    {
        [SerializeField]
        private List<WorldItemData> collection = new List<WorldItemData>();

        public List<WorldItemData> Collection { get { return collection; } }
    }
}
