using UnityEngine;

namespace LanlaLin
{
    // Physics calls that skip what the engine would reject.
    public static class PhysicsSafe
    {
        // The engine refuses colliders that are missing, disabled or on inactive objects; those pairs
        // are left alone (the engine forgets a pair's ignore state when a collider is deactivated
        // anyway).
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (IsUsable(collider1) && IsUsable(collider2))
            {
                Physics.IgnoreCollision(collider1, collider2, ignore);
            }
        }

        private static bool IsUsable(Collider collider)
        {
            return collider != null && collider.enabled && collider.gameObject.activeInHierarchy;
        }
    }
}
