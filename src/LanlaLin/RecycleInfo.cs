/*
 * Holds one rule's settings as private serialized fields, set in the inspector and each exposed
 * through a read-only property, with no behavior of its own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // One restocking rule of a SceneRecyclingData: keep at least a number of the watched kinds in the
    // scene, respawning replacements at the given locations.
    [Serializable]
    public class RecycleInfo
    {
        public enum RespawnPrefabSelectionMode
        {
            Random,
            CycleInOrder
        }

        public enum RespawnLocationSelectionMode
        {
            Random,
            Ordered
        }

        /// <summary>
        /// Each list starts empty rather than null, so a new rule can be read without null checks.
        /// </summary>
        [SerializeField]
        private List<WorldItemData> worldItemsToMonitor = new List<WorldItemData>();
        /// <summary>
        /// A new rule starts enabled.
        /// </summary>
        [SerializeField]
        private bool enabledByDefault = true;
        [SerializeField]
        private int minimumQuantityToMaintainInScene;
        [SerializeField]
        private List<GameObject> prefabsToSpawnAsReplacement = new List<GameObject>();
        /// <summary>
        /// Without a serialized value this is Random, the enum's zero member; the same holds for
        /// locationSelectionMode.
        /// </summary>
        [SerializeField]
        private RespawnPrefabSelectionMode prefabSelectionMode;
        [SerializeField]
        private List<RecycleSpawnLocation> possibleSpawnLocations = new List<RecycleSpawnLocation>();
        [SerializeField]
        private RespawnLocationSelectionMode locationSelectionMode;

        /// <summary>
        /// The list properties hand out the stored lists themselves, so a caller that changes them
        /// changes this rule.
        /// </summary>
        public List<WorldItemData> WorldItemsToMonitor { get { return worldItemsToMonitor; } }
        public bool EnabledByDefault { get { return enabledByDefault; } }
        public int MinimumQuantityToMaintainInScene { get { return minimumQuantityToMaintainInScene; } }
        public List<GameObject> PrefabsToSpawnAsReplacement { get { return prefabsToSpawnAsReplacement; } }
        public RespawnPrefabSelectionMode PrefabSelectionMode { get { return prefabSelectionMode; } }
        public List<RecycleSpawnLocation> PossibleSpawnLocations { get { return possibleSpawnLocations; } }
        public RespawnLocationSelectionMode LocationSelectionMode { get { return locationSelectionMode; } }
    }
}
