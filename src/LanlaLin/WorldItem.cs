using UnityEngine;

namespace LanlaLin
{
    // Tags a GameObject with its item kind; WorldItemTrackingManager counts the live ones of each kind.
    public class WorldItem : MonoBehaviour
    {
        [SerializeField]
        private WorldItemData data;

        private bool isTracked;

        public WorldItemData Data { get { return data; } }

        private void Awake()
        {
            WorldItemTrackingManager.Instance.ItemCreated(data);
            isTracked = true;
        }

        private void OnDestroy()
        {
            // Skipped when the manager is already gone, e.g. while the program quits.
            if (isTracked && WorldItemTrackingManager.InstanceNoCreate != null)
            {
                WorldItemTrackingManager.InstanceNoCreate.ItemDestroyed(data);
            }
        }

        // Changes the kind, e.g. after a combination; the count moves from the old kind to the new one.
        public void ManualSetData(WorldItemData newData)
        {
            if (isTracked)
            {
                WorldItemTrackingManager.Instance.ItemDataChanged(data, newData);
            }
            data = newData;
        }
    }
}
