using System;
using UnityEngine;

namespace LanlaLin
{
    // Where a recycled item respawns (a unique object) and how it is placed there.
    [Serializable]
    public class RecycleSpawnLocation
    {
        public enum LocationSpawnTypes
        {
            LookForAttachpoint,
            DropAtPositionOnlyIfClear,
            AlwaysDropAtPosition
        }

        [SerializeField]
        private UniqueObjectData uniqueObjectData;
        [SerializeField]
        private bool isDefault;
        [SerializeField]
        private LocationSpawnTypes spawnType;

        // For deserialization.
        private RecycleSpawnLocation()
        {
        }

        public RecycleSpawnLocation(UniqueObjectData uniqueObjectData, bool isDefault)
        {
            this.uniqueObjectData = uniqueObjectData;
            this.isDefault = isDefault;
        }

        public UniqueObjectData UniqueObjectData { get { return uniqueObjectData; } }
        public bool IsDefault { get { return isDefault; } }
        public LocationSpawnTypes SpawnType { get { return spawnType; } }
    }
}
