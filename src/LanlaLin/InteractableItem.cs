using System;
using UnityEngine;

namespace LanlaLin
{
    // The interactable side of an item: its identity (the WorldItem on the same object) and whether a hand is
    // pointing at it, which drives the outline highlight.
    public class InteractableItem : MonoBehaviour
    {
        private WorldItem worldItem;

        public event Action<InteractableItem> OnSelected;
        public event Action<InteractableItem> OnDeselected;

        public bool IsSelected { get; private set; }

        public WorldItem WorldItem
        {
            get { return worldItem != null ? worldItem : (worldItem = GetComponent<WorldItem>()); }
        }

        // Null for an interactable that is no world item, e.g. a door hinge.
        public WorldItemData WorldItemData
        {
            get { return WorldItem != null ? WorldItem.Data : null; }
        }

        // Set by a hand when it starts or stops hovering the item; raises OnSelected or OnDeselected on a change.
        public void SetSelected(bool selected)
        {
            if (selected == IsSelected)
            {
                return;
            }
            IsSelected = selected;
            Action<InteractableItem> handler = selected ? OnSelected : OnDeselected;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
