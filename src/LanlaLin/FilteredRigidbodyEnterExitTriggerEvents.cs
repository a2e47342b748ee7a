using System.Collections.Generic;
using UnityEngine;

namespace LanlaLin
{
    // Reports only the rigidbodies whose WorldItem kind is listed, or only those whose kind is not; without a filter,
    // all of them. A new filter applies at once to what is already inside.
    public class FilteredRigidbodyEnterExitTriggerEvents : RigidbodyEnterExitTriggerEvents
    {
        public enum FilterType
        {
            OnlyTrackSpecifiedItems,
            IgnoreSpecifiedItems
        }

        private HashSet<WorldItemData> filterItems;
        private FilterType filterType;

        public void SetupFilter(WorldItemData[] items, FilterType type)
        {
            filterItems = new HashSet<WorldItemData>(items);
            filterType = type;
            Refresh();
        }

        public void ClearFilter()
        {
            filterItems = null;
            Refresh();
        }

        protected override bool IsTracked(Rigidbody body)
        {
            if (filterItems == null)
            {
                return true;
            }
            WorldItem worldItem = body.GetComponent<WorldItem>();
            bool listed = worldItem != null && filterItems.Contains(worldItem.Data);
            return listed == (filterType == FilterType.OnlyTrackSpecifiedItems);
        }
    }
}
