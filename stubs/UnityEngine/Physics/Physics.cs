// Stand-in for the engine's Physics: gravity, ignored pairs and layers, and rays, casts and overlaps tested against collider bounds.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        static readonly Vector3 defaultGravity = new Vector3(0f, -9.81f, 0f);
        static readonly HashSet<long> ignoredPairs = new HashSet<long>();
        static readonly int[] ignoredLayers = new int[32];

        public static Vector3 gravity { get; set; } = defaultGravity;

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredPairs.Add(PairKey(collider1, collider2));
            }
            else
            {
                ignoredPairs.Remove(PairKey(collider1, collider2));
            }
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                ignoredLayers[layer1] |= 1 << layer2;
                ignoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                ignoredLayers[layer1] &= ~(1 << layer2);
                ignoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (ignoredLayers[layer1] & (1 << layer2)) != 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hit;
            return Raycast(origin, direction, out hit, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return First(Sweep(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction, true), out hitInfo);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Hits come back sorted nearest first here, while Unity leaves the order of RaycastAll
            // results undefined.
            return Sweep(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(Sweep(ray.origin, Vector3.zero, ray.direction, maxDistance, layerMask, queryTriggerInteraction, true), results);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // The sphere is swept as a cube with half size radius, so its corners reach farther
            // than Unity's true sphere cast.
            return First(Sweep(origin, Vector3.one * radius, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // The capsule becomes the axis-aligned box around both end spheres, unlike Unity,
            // which sweeps the capsule shape; points (0,0,0) and (0,2,0) with radius 0.5 give
            // center (0,1,0) and half extents (0.5,1.5,0.5).
            Vector3 half = (point2 - point1) * 0.5f;
            Vector3 extents = new Vector3(Mathf.Abs(half.x), Mathf.Abs(half.y), Mathf.Abs(half.z)) + Vector3.one * radius;
            return Sweep(point1 + half, extents, direction, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
        }

        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // The rotated box is swept as the axis-aligned box that encloses it, unlike Unity,
            // which sweeps the oriented box.
            Vector3 x = orientation * new Vector3(halfExtents.x, 0f, 0f);
            Vector3 y = orientation * new Vector3(0f, halfExtents.y, 0f);
            Vector3 z = orientation * new Vector3(0f, 0f, halfExtents.z);
            Vector3 extents = new Vector3(
                Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y),
                Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z));
            return Fill(Sweep(center, extents, direction, maxDistance, layerMask, queryTriggerInteraction, false), results);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Distance is measured to each collider's world bounds box rather than to its real
            // shape as in Unity, so a collider whose box corner lies within the radius is
            // included.
            return Candidates(layerMask, queryTriggerInteraction).Where(c => SqrDistance(c.bounds, position) <= radius * radius).ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Candidates(layerMask, queryTriggerInteraction).Any(c => SqrDistance(c.bounds, position) <= radius * radius);
        }

        internal static long PairKey(Object a, Object b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? ((long)x << 32) | (uint)y : ((long)y << 32) | (uint)x;
        }

        internal static bool Ignores(Collider a, Collider b)
        {
            return ignoredPairs.Contains(PairKey(a, b)) || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer);
        }

        internal static void ResetState()
        {
            gravity = defaultGravity;
            ignoredPairs.Clear();
            System.Array.Clear(ignoredLayers, 0, ignoredLayers.Length);
        }

        // The enabled colliders of active objects.
        internal static List<Collider> ActiveColliders()
        {
            List<Collider> found = new List<Collider>();
            foreach (GameObject go in EngineLoop.LiveGameObjects())
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }
                foreach (Component c in go.components)
                {
                    Collider collider = c as Collider;
                    if (collider != null && collider.enabled && !collider.isDestroyed)
                    {
                        found.Add(collider);
                    }
                }
            }
            return found;
        }

        // The colliders a query may meet; like the engine's default (UseGlobal), triggers are included unless told to ignore them.
        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return ActiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore));
        }

        static float SqrDistance(Bounds b, Vector3 point)
        {
            return (Vector3.Max(b.min, Vector3.Min(point, b.max)) - point).sqrMagnitude;
        }

        // Moves a box of the given half extents (zero for a ray) from center along direction and returns each collider
        // box it meets, nearest first. A ray ignores colliders it starts inside; a cast reports them at distance 0.
        static List<RaycastHit> Sweep(Vector3 center, Vector3 halfExtents, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction, bool isRay)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f)
            {
                return hits;
            }
            Vector3 dir = direction.normalized;
            foreach (Collider collider in Candidates(layerMask, queryTriggerInteraction))
            {
                // Each collider is tested as its world axis-aligned bounds box, widened by the
                // swept box, rather than its real shape as in Unity, so a hit entered from outside
                // has its normal along a world axis.
                Bounds b = collider.bounds;
                Vector3 lo = b.min - halfExtents, hi = b.max + halfExtents;
                float enter = 0f, exit = maxDistance;
                int axis = -1;
                bool miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    if (Mathf.Abs(dir[i]) < 1e-8f)
                    {
                        miss = center[i] < lo[i] || center[i] > hi[i];
                        continue;
                    }
                    float t1 = (lo[i] - center[i]) / dir[i], t2 = (hi[i] - center[i]) / dir[i];
                    if (t1 > t2)
                    {
                        float swap = t1;
                        t1 = t2;
                        t2 = swap;
                    }
                    if (t1 > enter)
                    {
                        enter = t1;
                        axis = i;
                    }
                    exit = Mathf.Min(exit, t2);
                    miss = enter > exit;
                }
                if (miss || (axis < 0 && isRay))
                {
                    continue;
                }
                RaycastHit hit = new RaycastHit { m_Collider = collider, distance = enter };
                if (axis < 0)
                {
                    hit.normal = -dir;
                    hit.point = Vector3.zero;
                }
                else
                {
                    Vector3 normal = Vector3.zero;
                    normal[axis] = dir[axis] > 0f ? -1f : 1f;
                    hit.normal = normal;
                    hit.point = center + dir * enter - normal * halfExtents[axis];
                }
                hits.Add(hit);
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool First(List<RaycastHit> hits, out RaycastHit hitInfo)
        {
            hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
            return hits.Count > 0;
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int count = System.Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, count);
            return count;
        }
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }
}
