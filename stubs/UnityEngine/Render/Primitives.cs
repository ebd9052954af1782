// Stand-in for the Unity engine: PrimitiveType and GameObject.CreatePrimitive (real cube, sphere, capsule, cylinder, plane and quad meshes).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed partial class GameObject {
        /// <summary>A game object with the primitive's shared mesh, a MeshRenderer with the default material, and the matching collider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type) {
            var g = new GameObject(type.ToString());
            Mesh mesh = Primitives.Get(type);
            g.AddComponent<MeshFilter>().sharedMesh = mesh;
            g.AddComponent<MeshRenderer>().sharedMaterial = Primitives.DefaultMaterial;
            switch (type) {
                case PrimitiveType.Cube: g.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: g.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: g.AddComponent<CapsuleCollider>(); break;
                default: g.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
            return g;
        }
    }

    /// <summary>Stand-in only: the built-in meshes, made once and shared, as Unity's are.</summary>
    internal static class Primitives {
        static readonly Dictionary<PrimitiveType, Mesh> meshes = new Dictionary<PrimitiveType, Mesh>();
        static Material defaultMaterial;

        public static Material DefaultMaterial {
            get { if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" }; return defaultMaterial; }
        }

        public static Mesh Get(PrimitiveType type) {
            lock (meshes) {
                if (meshes.TryGetValue(type, out Mesh m) && m != null) return m;
                var b = new Builder();
                switch (type) {
                    case PrimitiveType.Cube:
                        foreach (Vector3 n in new[] { Vector3.forward, Vector3.back, Vector3.up, Vector3.down, Vector3.left, Vector3.right })
                            b.Face(n * 0.5f, n, Mathf.Abs(n.y) > 0.5f ? Vector3.forward : Vector3.up, 1f, 1f, 1);
                        break;
                    case PrimitiveType.Quad: b.Face(Vector3.zero, Vector3.back, Vector3.up, 1f, 1f, 1); break;
                    case PrimitiveType.Plane: b.Face(Vector3.zero, Vector3.up, Vector3.forward, 10f, 10f, 10); break;
                    // The round shapes here are latitude and longitude grids (24 segments by 16
                    // rings, or 20 sides for the cylinder), so their vertex and triangle counts
                    // differ from those of Unity's built-in meshes.
                    case PrimitiveType.Sphere: b.Round(0.5f, 0f, 0f, 24, 16); break;
                    case PrimitiveType.Capsule: b.Round(0.5f, 0.5f, -0.5f, 24, 16); break;
                    case PrimitiveType.Cylinder: b.Cylinder(0.5f, 1f, 20); break;
                }
                m = b.Build(type.ToString());
                meshes[type] = m;
                return m;
            }
        }

        sealed class Builder {
            readonly List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            readonly List<Vector2> uv = new List<Vector2>();
            readonly List<int> tri = new List<int>();

            int Add(Vector3 p, Vector3 normal, Vector2 t) { v.Add(p); n.Add(normal); uv.Add(t); return v.Count - 1; }

            // Adds a triangle facing along the vertices' normals (Unity's front faces wind clockwise seen from the front); degenerate ones are dropped.
            void Tri(int a, int b, int c) {
                Vector3 face = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                if (face.sqrMagnitude < 1e-12f) return;
                if (Vector3.Dot(face, n[a] + n[b] + n[c]) < 0f) { int t = b; b = c; c = t; }
                tri.Add(a); tri.Add(b); tri.Add(c);
            }
            void Quad(int a, int b, int c, int d) { Tri(a, c, d); Tri(a, d, b); } // a-b along u, c-d the next row

            /// <summary>A flat grid of size (sizeU x sizeV) centred at c, facing normal; "up" is the v direction, u = normal x up.</summary>
            public void Face(Vector3 c, Vector3 normal, Vector3 up, float sizeU, float sizeV, int cells) {
                Vector3 u = Vector3.Cross(normal, up);
                int start = v.Count;
                for (int j = 0; j <= cells; j++)
                    for (int i = 0; i <= cells; i++) {
                        float s = (float)i / cells, t = (float)j / cells;
                        Add(c + u * ((s - 0.5f) * sizeU) + up * ((t - 0.5f) * sizeV), normal, new Vector2(s, t));
                    }
                for (int j = 0; j < cells; j++)
                    for (int i = 0; i < cells; i++) {
                        int a = start + j * (cells + 1) + i;
                        Quad(a, a + 1, a + cells + 1, a + cells + 2);
                    }
            }

            /// <summary>A sphere of the radius, its upper half raised by top and lower half moved by bottom (a capsule when they differ).</summary>
            public void Round(float radius, float top, float bottom, int segments, int rings) {
                var ringStarts = new List<int>();
                var lats = new List<(float theta, float offset)>();
                for (int k = 0; k <= rings / 2; k++) lats.Add((Mathf.PI * k / rings, top));
                for (int k = rings / 2; k <= rings; k++) if (k > rings / 2 || top != bottom) lats.Add((Mathf.PI * k / rings, bottom));
                float height = 2f * radius + top - bottom;
                foreach (var (theta, off) in lats) {
                    ringStarts.Add(v.Count);
                    for (int i = 0; i <= segments; i++) {
                        float phi = 2f * Mathf.PI * i / segments;
                        var dir = new Vector3(Mathf.Sin(theta) * Mathf.Cos(phi), Mathf.Cos(theta), Mathf.Sin(theta) * Mathf.Sin(phi));
                        Vector3 p = dir * radius + new Vector3(0f, off, 0f);
                        Add(p, dir, new Vector2(1f - (float)i / segments, (p.y - bottom + radius) / height));
                    }
                }
                for (int r = 0; r + 1 < ringStarts.Count; r++)
                    for (int i = 0; i < segments; i++) Quad(ringStarts[r] + i, ringStarts[r] + i + 1, ringStarts[r + 1] + i, ringStarts[r + 1] + i + 1);
            }

            public void Cylinder(float radius, float halfHeight, int segments) {
                int bottomRow = v.Count;
                for (int row = 0; row < 2; row++)
                    for (int i = 0; i <= segments; i++) {
                        float phi = 2f * Mathf.PI * i / segments;
                        var dir = new Vector3(Mathf.Cos(phi), 0f, Mathf.Sin(phi));
                        Add(dir * radius + new Vector3(0f, row == 0 ? -halfHeight : halfHeight, 0f), dir, new Vector2((float)i / segments, row));
                    }
                for (int i = 0; i < segments; i++) Quad(bottomRow + i, bottomRow + i + 1, bottomRow + segments + 1 + i, bottomRow + segments + 2 + i);
                foreach (float y in new[] { -halfHeight, halfHeight }) {
                    Vector3 normal = new Vector3(0f, Mathf.Sign(y), 0f);
                    int centre = Add(new Vector3(0f, y, 0f), normal, new Vector2(0.5f, 0.5f));
                    for (int i = 0; i <= segments; i++) {
                        float phi = 2f * Mathf.PI * i / segments;
                        Add(new Vector3(Mathf.Cos(phi) * radius, y, Mathf.Sin(phi) * radius), normal, new Vector2(0.5f + Mathf.Cos(phi) * 0.5f, 0.5f + Mathf.Sin(phi) * 0.5f));
                    }
                    for (int i = 0; i < segments; i++) Tri(centre, centre + 1 + i, centre + 2 + i);
                }
            }

            public Mesh Build(string name) {
                var m = new Mesh { name = name };
                m.vertices = v.ToArray();
                m.normals = n.ToArray();
                m.uv = uv.ToArray();
                m.triangles = tri.ToArray();
                m.RecalculateTangents();
                m.RecalculateBounds();
                return m;
            }
        }
    }
}
