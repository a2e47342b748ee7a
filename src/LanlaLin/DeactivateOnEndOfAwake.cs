using UnityEngine;

namespace LanlaLin
{
    // Pre-warms an instance: it is switched off once every component added with this one has run
    // Awake, before any of them runs Start, and waits inactive until something activates it.
    public class DeactivateOnEndOfAwake : MonoBehaviour
    {
        private void Start()
        {
            gameObject.SetActive(false);
        }
    }
}
