// Stand-in for the Unity engine: Collider and its shapes (box, sphere, capsule, mesh) with world bounds, ray tests and closest points.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class PhysicMaterial : Object {
        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    public partial class Collider : Component {
        static readonly List<Collider> registry = new List<Collider>();
        internal static Collider[] All() { lock (registry) return registry.ToArray(); }
        internal override void Attach(GameObject g) { base.Attach(g); lock (registry) registry.Add(this); }
        internal override void DestroyNow() { lock (registry) registry.Remove(this); base.DestroyNow(); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        /// <summary>
        /// When a material is set, this returns that shared object itself, so changing it changes
        /// every collider that shares it; Unity instead gives this collider its own copy on first
        /// read.
        /// </summary>
        public PhysicMaterial material { get { return sharedMaterial ?? (sharedMaterial = new PhysicMaterial("Default (Instance)")); } set { sharedMaterial = value; } }

        /// <summary>The shape's box in the transform's local space (false for a shape with none, such as a mesh collider without a mesh).</summary>
        internal virtual bool LocalBox(out Vector3 min, out Vector3 max) { min = max = Vector3.zero; return false; }

        /// <summary>The world-space axis-aligned box around the shape.</summary>
        public Bounds bounds { get { return WorldBounds(); } }
        internal virtual Bounds WorldBounds() {
            if (!LocalBox(out Vector3 mn, out Vector3 mx)) return new Bounds(transform.position, Vector3.zero);
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 c = m.MultiplyPoint3x4((mn + mx) * 0.5f), e = (mx - mn) * 0.5f, we = Vector3.zero;
            for (int i = 0; i < 3; i++)
                we[i] = Mathf.Abs(m[i, 0]) * e.x + Mathf.Abs(m[i, 1]) * e.y + Mathf.Abs(m[i, 2]) * e.z;
            return new Bounds(c, we * 2f);
        }

        /// <summary>The point of the shape nearest to position (position itself when inside).</summary>
        public virtual Vector3 ClosestPoint(Vector3 position) {
            if (!LocalBox(out Vector3 mn, out Vector3 mx)) return transform.position;
            Vector3 p = transform.worldToLocalMatrix.MultiplyPoint3x4(position);
            p = new Vector3(Mathf.Clamp(p.x, mn.x, mx.x), Mathf.Clamp(p.y, mn.y, mx.y), Mathf.Clamp(p.z, mn.z, mx.z));
            return transform.localToWorldMatrix.MultiplyPoint3x4(p);
        }

        /// <summary>A ray against this collider alone (it need not be in a layer mask), as Collider.Raycast.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            hitInfo = default(RaycastHit);
            if (!enabled || ray.direction.sqrMagnitude == 0f) return false;
            return RaycastShape(new Ray(ray.origin, ray.direction.normalized), maxDistance, out hitInfo);
        }

        /// <summary>The shape's ray test; the ray's direction is unit length. A ray starting inside a solid shape hits nothing, as in Unity.</summary>
        internal virtual bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit) {
            hit = default(RaycastHit);
            if (!LocalBox(out Vector3 mn, out Vector3 mx)) return false;
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 o = w2l.MultiplyPoint3x4(ray.origin), d = w2l.MultiplyVector(ray.direction);
            if (!SlabTest(mn, mx, o, d, out float t, out int axis) || t < 0f || t > maxDistance) return false;
            // the face normal in world space: the matching row of the world-to-local matrix (inverse transpose)
            float sign = d[axis] > 0f ? -1f : 1f;
            Vector3 n = new Vector3(w2l[axis, 0], w2l[axis, 1], w2l[axis, 2]) * sign;
            hit = new RaycastHit { col = this, distance = t, point = ray.GetPoint(t), normal = n.normalized };
            return true;
        }

        /// <summary>Ray (o + t d) against the box [mn, mx]: the entry parameter (negative when o is inside) and the axis of the entry face.</summary>
        internal static bool SlabTest(Vector3 mn, Vector3 mx, Vector3 o, Vector3 d, out float tEnter, out int axis) {
            tEnter = float.NegativeInfinity; axis = 0;
            float tExit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++) {
                if (Mathf.Abs(d[i]) < 1e-12f) {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tEnter) { tEnter = t1; axis = i; }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            return tExit >= 0f;
        }

        /// <summary>The mesh bounds of a MeshFilter on the same object, which Unity fits a newly added collider to.</summary>
        internal Bounds? MeshBounds() {
            MeshFilter f = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
            Mesh m = f != null ? f.sharedMesh : null;
            return m != null ? m.bounds : (Bounds?)null;
        }
    }

    public class BoxCollider : Collider {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;
        internal override void Attach(GameObject g) {
            base.Attach(g);
            Bounds? b = MeshBounds();
            if (b.HasValue) { center = b.Value.center; size = b.Value.size; }
        }
        internal override bool LocalBox(out Vector3 min, out Vector3 max) {
            Vector3 h = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)) * 0.5f;
            min = center - h; max = center + h;
            return true;
        }
    }

    public class SphereCollider : Collider {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        internal override void Attach(GameObject g) {
            base.Attach(g);
            Bounds? b = MeshBounds();
            if (b.HasValue) { center = b.Value.center; Vector3 e = b.Value.extents; radius = Mathf.Max(e.x, Mathf.Max(e.y, e.z)); }
        }
        internal Vector3 WorldCenter { get { return transform.TransformPoint(center); } }
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return Mathf.Abs(radius) * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
        internal override bool LocalBox(out Vector3 min, out Vector3 max) {
            Vector3 h = Vector3.one * Mathf.Abs(radius);
            min = center - h; max = center + h;
            return true;
        }
        internal override Bounds WorldBounds() { return new Bounds(WorldCenter, Vector3.one * WorldRadius * 2f); }
        public override Vector3 ClosestPoint(Vector3 position) {
            Vector3 c = WorldCenter, d = position - c;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
        }
        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit) {
            hit = default(RaycastHit);
            Vector3 c = WorldCenter, oc = ray.origin - c;
            float r = WorldRadius, b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r;
            if (q < 0f) return false;
            float disc = b * b - q;
            if (disc < 0f) return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f || t > maxDistance) return false;
            Vector3 p = ray.GetPoint(t);
            hit = new RaycastHit { col = this, distance = t, point = p, normal = (p - c).normalized };
            return true;
        }
    }

    public class CapsuleCollider : Collider {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get; set; } = 1;
        internal override void Attach(GameObject g) {
            base.Attach(g);
            Bounds? b = MeshBounds();
            if (b.HasValue) { Vector3 e = b.Value.extents; center = b.Value.center; height = e.y * 2f; radius = Mathf.Max(e.x, e.z); }
        }
        /// <summary>
        /// Rays and closest points for a capsule use this box, which is the base class's test, so a
        /// ray can hit the box's corners beside the rounded ends; Unity tests the capsule's own
        /// rounded shape.
        /// </summary>
        internal override bool LocalBox(out Vector3 min, out Vector3 max) {
            Vector3 h = Vector3.one * Mathf.Abs(radius);
            h[direction] = Mathf.Max(Mathf.Abs(radius), Mathf.Abs(height) * 0.5f);
            min = center - h; max = center + h;
            return true;
        }
    }

    public enum MeshColliderCookingOptions { None = 0, CookForFasterSimulation = 2, EnableMeshCleaning = 4, WeldColocatedVertices = 8, UseFastMidphase = 16 }

    /// <summary>Rays are tested against the mesh's triangles (front faces only), giving the triangle index, barycentric coordinate and uv; other queries use its box.</summary>
    public class MeshCollider : Collider {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Only stored: rays still test the mesh's triangles, unlike Unity, which tests the convex
        /// hull of a convex mesh collider.
        /// </summary>
        public bool convex { get; set; }
        public float skinWidth { get; set; } = 0.01f;
        internal override void Attach(GameObject g) {
            base.Attach(g);
            MeshFilter f = g.GetComponent<MeshFilter>();
            if (f != null) sharedMesh = f.sharedMesh;
        }
        internal override bool LocalBox(out Vector3 min, out Vector3 max) {
            if (sharedMesh == null) { min = max = Vector3.zero; return false; }
            Bounds b = sharedMesh.bounds;
            min = b.min; max = b.max;
            return true;
        }
        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit) {
            hit = default(RaycastHit);
            if (!LocalBox(out Vector3 mn, out Vector3 mx)) return false;
            Matrix4x4 w2l = transform.worldToLocalMatrix;
            Vector3 o = w2l.MultiplyPoint3x4(ray.origin), d = w2l.MultiplyVector(ray.direction);
            if (!SlabTest(mn, mx, o, d, out float tb, out _) || tb > maxDistance) return false;
            Vector3[] v = sharedMesh.vertices;
            int[] tri = sharedMesh.triangles;
            if (v == null || v.Length == 0 || tri == null || tri.Length < 3) return base.RaycastShape(ray, maxDistance, out hit);
            // in local space the faces keep their sides; a negative scale only flips the world normal computed from world edges
            Vector3 ls = transform.lossyScale;
            float mirror = ls.x * ls.y * ls.z < 0f ? -1f : 1f;
            float best = maxDistance; int bestTri = -1; float bu = 0, bv = 0;
            for (int i = 0; i + 2 < tri.Length; i += 3) {
                Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
                Vector3 p = Vector3.Cross(d, e2);
                float det = Vector3.Dot(e1, p);
                // front faces are clockwise: their normal Cross(e1, e2) faces against the ray, where det > 0 in this form
                if (Mathf.Abs(det) < 1e-12f || (!queriesBackfaces && det < 0f)) continue;
                float inv = 1f / det;
                Vector3 s = o - a;
                float u = Vector3.Dot(s, p) * inv;
                if (u < 0f || u > 1f) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float w = Vector3.Dot(d, q) * inv;
                if (w < 0f || u + w > 1f) continue;
                float t = Vector3.Dot(e2, q) * inv;
                if (t < 0f || t > best) continue;
                best = t; bestTri = i; bu = u; bv = w;
            }
            if (bestTri < 0) return false;
            Matrix4x4 l2w = transform.localToWorldMatrix;
            Vector3 wa = l2w.MultiplyPoint3x4(v[tri[bestTri]]), wb = l2w.MultiplyPoint3x4(v[tri[bestTri + 1]]), wc = l2w.MultiplyPoint3x4(v[tri[bestTri + 2]]);
            Vector3 n = Vector3.Cross(wb - wa, wc - wa).normalized * mirror;
            var bary = new Vector3(1f - bu - bv, bu, bv);
            hit = new RaycastHit { col = this, distance = best, point = ray.GetPoint(best), normal = n, triangleIndex = bestTri / 3, barycentricCoordinate = bary };
            hit.textureCoord = Interpolate(sharedMesh.uv, tri, bestTri, bary);
            hit.textureCoord2 = Interpolate(sharedMesh.uv2, tri, bestTri, bary);
            return true;
        }
        static bool queriesBackfaces { get { return Physics.queriesHitBackfaces; } }
        static Vector2 Interpolate(Vector2[] uv, int[] tri, int i, Vector3 b) {
            if (uv == null || uv.Length == 0) return Vector2.zero;
            int a = tri[i], c = tri[i + 1], e = tri[i + 2];
            if (a >= uv.Length || c >= uv.Length || e >= uv.Length) return Vector2.zero;
            return uv[a] * b.x + uv[c] * b.y + uv[e] * b.z;
        }
    }
}
