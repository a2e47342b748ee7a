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
            // The fallback is taken when no listed location fits, so the item is simply put there.
            if (isDefault)
            {
                spawnType = LocationSpawnTypes.AlwaysDropAtPosition;
            }
        }

        public UniqueObjectData UniqueObjectData { get { return uniqueObjectData; } }
        public bool IsDefault { get { return isDefault; } }
        public LocationSpawnTypes SpawnType { get { return spawnType; } }
    }
}
