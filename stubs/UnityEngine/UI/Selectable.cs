// Stand-in for the engine's UI Selectable: the base of the controls; keeps the interactable flag.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }
}
