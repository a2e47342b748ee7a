using UnityEngine;

namespace LanlaLin
{
    // Whether this object's renderer is seen by any camera, from the engine's OnBecameVisible/OnBecameInvisible messages.
    public class VisibilityEvents : MonoBehaviour
    {
        public bool IsVisibleByAnyCamera { get; private set; }

        private void OnBecameVisible()
        {
            IsVisibleByAnyCamera = true;
        }

        private void OnBecameInvisible()
        {
            IsVisibleByAnyCamera = false;
        }
    }
}
