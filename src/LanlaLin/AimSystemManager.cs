/*
 * Runs Calculate on each listed AimSystem that is active and enabled, once per frame in
 * LateUpdate. When a VisibilityEvents is assigned, this only happens while some camera sees the
 * object.
 */
using UnityEngine;

namespace LanlaLin
{
    [DisallowMultipleComponent]
    public class AimSystemManager : MonoBehaviour
    {
        [SerializeField]
        private AimSystem[] systems = null;

        [SerializeField]
        private VisibilityEvents optionalVisibilityEvents;

        private bool cachedHasVisibilityEvents = false;

        private void Awake()
        {
            // The null check is cached once, so assigning the field after Awake is never noticed.
            cachedHasVisibilityEvents = optionalVisibilityEvents != null;
        }

        private void LateUpdate()
        {
            if (!cachedHasVisibilityEvents || optionalVisibilityEvents.IsVisibleByAnyCamera)
            {
                int count = systems.Length;
                for (int i = 0; i < count; i++)
                {
                    if (systems[i].isActiveAndEnabled)
                    {
                        systems[i].Calculate();
                    }
                }
            }
        }
    }
}
