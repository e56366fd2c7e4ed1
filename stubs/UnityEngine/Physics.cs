// Stand-in for UnityEngine.Physics (the engine is not available here): gravity, the queries the game calls, against the
// enabled box colliders of active objects in the scene, and the fixed step that the engine loop runs (PhysicsStep).
// As in Unity, a layer mask selects the colliders by their object's layer, triggers are hit too, a ray or a sphere
// cast misses a collider it starts inside of, and DefaultRaycastLayers leaves out layer 2 (Ignore Raycast).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = -1;

        private static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);

        public static Vector3 gravity { get; set; } = DefaultGravity;
        public static int solverIterationCount { get; set; } = 6;

        public static bool Raycast(Ray ray, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit hit;
            return Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, null, out hit);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask, null, out hitInfo);
        }

        // The sphere moves from origin along direction; distance is how far it moved, point where it touches the collider.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, direction, Mathf.Max(0f, radius), maxDistance, layerMask, null, out hitInfo);
        }

        // One hit per collider on the ray, nearest first.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            RaycastHit nearest;
            Cast(origin, direction, 0f, maxDistance, layerMask, hits, out nearest);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        // The colliders that touch or are inside the sphere.
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var found = new List<Collider>();
            foreach (Collider c in SceneColliders(layerMask))
            {
                PhysicsBox box = c.WorldBox();
                if ((box.ClosestPoint(position) - position).sqrMagnitude <= radius * radius)
                    found.Add(c);
            }
            return found.ToArray();
        }

        // One fixed step, run by the engine loop after the FixedUpdate messages.
        internal static void Simulate(float dt)
        {
            PhysicsStep.Run(dt);
        }

        // For EngineHost.Reset: default gravity, no contacts remembered.
        internal static void Reset()
        {
            gravity = DefaultGravity;
            solverIterationCount = 6;
            PhysicsStep.Forget();
        }

        internal static IEnumerable<Collider> SceneColliders(int layerMask)
        {
            foreach (GameObject go in EngineHost.objects)
            {
                if ((layerMask & (1 << go.layer)) == 0 || go.destroyed || go.isAsset)
                    continue;
                foreach (Component component in go.components)
                {
                    var c = component as Collider;
                    if (c != null && c.InScene)
                        yield return c;
                }
            }
        }

        // A ray (radius 0) or a sphere cast: the nearest hit, and every hit when `all` is given.
        private static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, List<RaycastHit> all, out RaycastHit nearest)
        {
            nearest = new RaycastHit();
            direction = direction.normalized;
            if (direction == Vector3.zero || maxDistance < 0f)
                return false;
            bool found = false;
            foreach (Collider c in SceneColliders(layerMask))
            {
                RaycastHit hit;
                if (!CastAt(c, origin, direction, radius, maxDistance, out hit))
                    continue;
                if (all != null)
                    all.Add(hit);
                if (!found || hit.distance < nearest.distance)
                {
                    nearest = hit;
                    found = true;
                }
            }
            return found;
        }

        private static bool CastAt(Collider c, Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            PhysicsBox box = c.WorldBox();
            float enter;
            Vector3 normal;
            if (!box.Raycast(origin, direction, radius, out enter, out normal) || enter > maxDistance)
                return false;
            if (radius <= 0f)
            {
                if (enter < 0f)
                    return false;
                hit = new RaycastHit { point = origin + direction * enter, normal = normal, distance = enter, collider = c };
                return true;
            }
            if ((box.ClosestPoint(origin) - origin).sqrMagnitude <= radius * radius)
                return false;
            // The sphere reaches the grown box first; near its edges and corners it moves on until it touches the box.
            float t = Mathf.Max(0f, enter);
            for (int i = 0; i < 64; i++)
            {
                Vector3 at = origin + direction * t;
                Vector3 closest = box.ClosestPoint(at);
                float gap = (closest - at).magnitude - radius;
                if (gap <= 1e-4f)
                {
                    Vector3 outward = (at - closest).normalized;
                    hit = new RaycastHit { point = closest, normal = outward == Vector3.zero ? normal : outward, distance = t, collider = c };
                    return true;
                }
                t += gap;
                if (t > maxDistance)
                    return false;
            }
            return false;
        }
    }
}
