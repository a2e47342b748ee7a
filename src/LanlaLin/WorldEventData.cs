using UnityEngine;

namespace LanlaLin
{
    // The identity asset of a world-event verb (e.g. ACTIVATED); Brain causes name their event with it.
    [CreateAssetMenu(menuName = "LanlaLin/WorldEventData")]
    public class WorldEventData : ScriptableObject
    {
        // Which WorldEventsManager call raises the event; BrainInstructionsEvent marks events the Brain raises itself.
        public enum FormatTypes
        {
            SingleItem,
            ItemAppliedToItem,
            NoItem,
            SingleItemWithAmount,
            BrainInstructionsEvent
        }

        [SerializeField]
        private string worldEventName;
        [SerializeField]
        private FormatTypes formatType;

        // The verb string the game raises; an asset without one goes by its asset name.
        public string WorldEventName { get { return string.IsNullOrEmpty(worldEventName) ? name : worldEventName; } }

        public FormatTypes FormatType { get { return formatType; } }
    }
}
