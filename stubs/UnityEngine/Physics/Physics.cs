// Stand-in for the Unity engine: Physics queries (rays, lines and spheres tested against the enabled colliders' shapes), RaycastHit, Collision.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public struct RaycastHit {
        internal Collider col;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; internal set; }
        public Vector2 textureCoord2 { get; internal set; }
        public Vector3 barycentricCoordinate { get; set; }
        public int triangleIndex { get; internal set; }
        public Collider collider { get { return col; } }
        public Transform transform { get { return col != null ? col.transform : null; } }
    }

    public struct ContactPoint {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float separation { get; internal set; }
    }

    /// <summary>Collision details; the stand-in simulates no contacts, so the engine never sends one, but scripts may build and pass them.</summary>
    public class Collision {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public static class Physics {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        /// <summary>
        /// The body is empty, so a step changes nothing here, while Unity advances the physics
        /// simulation by the given step.
        /// </summary>
        public static void Simulate(float step) { }

        /// <summary>The colliders a query can see: enabled, on an active object of a layer in the mask, triggers as asked.</summary>
        internal static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q) {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider c in Collider.All())
                if (!c.destroyed && c.enabled && (triggers || !c.isTrigger) && c.gameObject != null && (layerMask & (1 << c.gameObject.layer)) != 0 && c.gameObject.activeInHierarchy)
                    yield return c;
        }

        static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) {
            var hits = new List<RaycastHit>();
            Vector3 dir = ray.direction;
            if (dir.sqrMagnitude == 0f || float.IsNaN(maxDistance) || maxDistance < 0f) return hits;
            ray = new Ray(ray.origin, dir.normalized);
            foreach (Collider c in Candidates(layerMask, q))
                if (c.RaycastShape(ray, maxDistance, out RaycastHit h)) hits.Add(h);
            // Sorting here makes RaycastAll return hits nearest first, an order that Unity does
            // not promise for RaycastAll.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        // ---- Raycast ----
        public static bool Raycast(Vector3 origin, Vector3 direction) { return Raycast(new Ray(origin, direction), out _, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { return Raycast(new Ray(origin, direction), out _, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) { return Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, q); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(new Ray(origin, direction), out hitInfo, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q); }
        public static bool Raycast(Ray ray) { return Raycast(ray, out _, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Ray ray, float maxDistance) { return Raycast(ray, out _, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) { return Raycast(ray, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) { return Raycast(ray, out _, maxDistance, layerMask, q); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(ray, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) {
            List<RaycastHit> hits = Cast(ray, maxDistance, layerMask, q);
            hitInfo = hits.Count > 0 ? hits[0] : default(RaycastHit);
            return hits.Count > 0;
        }

        // ---- RaycastAll (one hit per collider, nearest first) ----
        public static RaycastHit[] RaycastAll(Ray ray) { return Cast(ray, Mathf.Infinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal).ToArray(); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return Cast(ray, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal).ToArray(); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return Cast(ray, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal).ToArray(); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q) { return Cast(ray, maxDistance, layerMask, q).ToArray(); }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) { return RaycastAll(new Ray(origin, direction)); }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) { return RaycastAll(new Ray(origin, direction), maxDistance); }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return RaycastAll(new Ray(origin, direction), maxDistance, layerMask); }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q) { return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, q); }

        // ---- spheres ----
        public static Collider[] OverlapSphere(Vector3 position, float radius) { return OverlapSphere(position, radius, AllLayers, QueryTriggerInteraction.UseGlobal); }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) { return OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal); }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q) {
            return Candidates(layerMask, q).Where(c => (c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();
        }
        /// <summary>A swept sphere, approximated by testing the ray against each collider's shape grown by the radius (its world bounds).</summary>
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) {
            hitInfo = default(RaycastHit);
            bool found = false;
            Vector3 dir = ray.direction.normalized;
            foreach (Collider c in Candidates(layerMask, QueryTriggerInteraction.UseGlobal)) {
                Bounds b = c.bounds;
                // Bounds.Expand grows the size, so adding twice the radius pushes each face out by
                // one radius. The box corners reach past a true swept sphere's rounded reach, so
                // rays near edges and corners can report hits that Unity, sweeping an exact
                // sphere, would miss or would place farther along.
                b.Expand(radius * 2f);
                if (!Collider.SlabTest(b.min, b.max, ray.origin, dir, out float t, out int axis) || t > maxDistance) continue;
                if (found && t >= hitInfo.distance) continue;
                Vector3 centre = ray.origin + dir * t;
                Vector3 p = c.ClosestPoint(centre);
                Vector3 n = centre - p;
                // The point is the collider's closest point to the sphere centre at the box entry
                // distance, which can differ from the touching point Unity reports. The distance
                // is that box entry distance.
                hitInfo = new RaycastHit { col = c, distance = t, point = p, normal = n.sqrMagnitude > 0 ? n.normalized : -dir };
                found = true;
            }
            return found;
        }
        public static bool SphereCast(Ray ray, float radius) { return SphereCast(ray, radius, out _, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo) { return SphereCast(ray, radius, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance) { return SphereCast(ray, radius, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return SphereCast(new Ray(origin, direction), radius, out hitInfo, maxDistance, layerMask); }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return SphereCast(new Ray(origin, direction), radius, out hitInfo, maxDistance, DefaultRaycastLayers); }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo) { return SphereCast(new Ray(origin, direction), radius, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
    }
}
