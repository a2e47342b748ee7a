using System;
using UnityEngine;

namespace LanlaLin
{
    // Runs the Morty mech build. The Brain asks for a number of parts of one surface type; once the
    // build zone (the head zone in head mode) holds that many, ACTIVATED is raised for the builder and
    // the request is cleared. A request for None asks for nothing.
    public class MortyMechBuilderController : MonoBehaviour
    {
        [Serializable]
        private class PartSurface
        {
            public WorldItemData part;
            public MortyMechSurfaceType surfaceType;
        }

        [SerializeField]
        private ItemCollectionZone bodyZone;
        [SerializeField]
        private ItemCollectionZone headZone;
        [SerializeField]
        private PartSurface[] partSurfaces;
        [SerializeField]
        private WorldItemData builderData;

        private MortyMechSurfaceType requiredSurfaceType = MortyMechSurfaceType.None;
        private int requiredCount;

        public bool IsHeadMode { get; set; }

        private void OnEnable()
        {
            bodyZone.OnItemsInCollectionAdded += ItemAdded;
            headZone.OnItemsInCollectionAdded += ItemAdded;
        }

        private void OnDisable()
        {
            bodyZone.OnItemsInCollectionAdded -= ItemAdded;
            headZone.OnItemsInCollectionAdded -= ItemAdded;
        }

        public void SetRequiredSurfaceType(MortyMechSurfaceType surfaceType, int count)
        {
            requiredSurfaceType = surfaceType;
            requiredCount = count;
            CheckRequest();
        }

        private void ItemAdded(ItemCollectionZone zone, PickupableItem item)
        {
            CheckRequest();
        }

        private void CheckRequest()
        {
            if (requiredSurfaceType == MortyMechSurfaceType.None)
            {
                return;
            }
            int count = 0;
            foreach (PickupableItem item in (IsHeadMode ? headZone : bodyZone).ItemsInCollection)
            {
                if (SurfaceTypeOf(item.InteractableItem.WorldItemData) == requiredSurfaceType)
                {
                    count++;
                }
            }
            if (count >= requiredCount)
            {
                requiredSurfaceType = MortyMechSurfaceType.None;
                WorldEventsManager.Instance.EventOccurredSingleItem(builderData, WorldEvents.ACTIVATED);
            }
        }

        // Parts not listed have no surface type (None).
        private MortyMechSurfaceType SurfaceTypeOf(WorldItemData data)
        {
            for (int i = 0; i < partSurfaces.Length; i++)
            {
                if (partSurfaces[i].part == data)
                {
                    return partSurfaces[i].surfaceType;
                }
            }
            return MortyMechSurfaceType.None;
        }
    }
}
