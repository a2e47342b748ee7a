using UnityEngine;

namespace LanlaLin
{
    // The identity asset of one kind of item; events, zones and recipes compare it by reference.
    [CreateAssetMenu(menuName = "LanlaLin/WorldItemData")]
    public class WorldItemData : ScriptableObject
    {
        [SerializeField]
        private string itemName;
        [SerializeField]
        private string itemFullName;
        [SerializeField]
        private Color overallColor = Color.white;

        // An unnamed asset goes by its asset name.
        public string ItemName { get { return string.IsNullOrEmpty(itemName) ? name : itemName; } }

        // The display name, e.g. "Old Lamp"; falls back to ItemName.
        public string ItemFullName { get { return string.IsNullOrEmpty(itemFullName) ? ItemName : itemFullName; } }

        public Color OverallColor { get { return overallColor; } }
    }
}
