// Stand-in for the Unity engine: Mesh (real vertices, indices per submesh, normals, uv, colours; normals, tangents and bounds recalculated).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering {
    public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
}

namespace UnityEngine {
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    /// <summary>
    /// Only mesh and transform exist here; Unity's struct also carries subMeshIndex and lightmap
    /// scale and offset.
    /// </summary>
    public struct CombineInstance {
        public Mesh mesh { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public struct BoneWeight {
        public float weight0 { get; set; } public float weight1 { get; set; } public float weight2 { get; set; } public float weight3 { get; set; }
        public int boneIndex0 { get; set; } public int boneIndex1 { get; set; } public int boneIndex2 { get; set; } public int boneIndex3 { get; set; }
    }

    public sealed class Mesh : Object {
        Vector3[] verts = new Vector3[0];
        Vector3[] norms = new Vector3[0];
        Vector4[] tans = new Vector4[0];
        Color[] cols = new Color[0];
        /// <summary>
        /// Only four UV channels exist here, so SetUVs or GetUVs with a channel above 3 throws
        /// IndexOutOfRangeException, whereas Unity accepts channels 0 to 7.
        /// </summary>
        Vector2[][] uvs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
        List<int[]> subIndices = new List<int[]> { new int[0] };
        List<MeshTopology> subTopology = new List<MeshTopology> { MeshTopology.Triangles };
        Bounds meshBounds;

        public Mesh() { name = ""; }

        internal override Object CloneAsset() {
            var m = (Mesh)base.CloneAsset();
            m.verts = (Vector3[])verts.Clone(); m.norms = (Vector3[])norms.Clone(); m.tans = (Vector4[])tans.Clone(); m.cols = (Color[])cols.Clone();
            m.uvs = uvs.Select(u => (Vector2[])u.Clone()).ToArray();
            m.subIndices = subIndices.Select(s => (int[])s.Clone()).ToList();
            m.subTopology = new List<MeshTopology>(subTopology);
            m.bindposes = (Matrix4x4[])bindposes.Clone(); m.boneWeights = (BoneWeight[])boneWeights.Clone();
            return m;
        }

        public int vertexCount { get { return verts.Length; } }
        /// <summary>
        /// Always true here; in Unity it turns false after UploadMeshData(true) or for meshes
        /// imported without read and write access.
        /// </summary>
        public bool isReadable { get; private set; } = true;
        public Bounds bounds { get { return meshBounds; } set { meshBounds = value; } }
        /// <summary>
        /// Nothing here checks the vertex count against this format, whereas Unity refuses more
        /// than 65535 vertices while it is UInt16.
        /// </summary>
        public IndexFormat indexFormat { get; set; }
        public Matrix4x4[] bindposes { get; set; } = new Matrix4x4[0];
        public BoneWeight[] boneWeights { get; set; } = new BoneWeight[0];

        // ---- vertex channels (getters return copies, as Unity's do) ----
        public Vector3[] vertices {
            get { return (Vector3[])verts.Clone(); }
            // A shorter array is accepted here even when existing indices point past its end;
            // Unity logs an error and keeps the old vertices in that case.
            set {
                Vector3[] v = value ?? new Vector3[0];
                if (v.Length != verts.Length) {
                    norms = Resize(norms, v.Length); tans = Resize(tans, v.Length); cols = Resize(cols, v.Length);
                    for (int i = 0; i < uvs.Length; i++) uvs[i] = Resize(uvs[i], v.Length);
                }
                verts = (Vector3[])v.Clone();
                if (subIndices.All(s => s.Length == 0)) RecalculateBounds();
            }
        }
        static T[] Resize<T>(T[] a, int n) { if (a.Length == 0) return a; Array.Resize(ref a, n); return a; }

        T[] Channel<T>(T[] value, string what) {
            if (value == null || value.Length == 0) return new T[0];
            if (value.Length != verts.Length) {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return null;
            }
            return (T[])value.Clone();
        }
        public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = Channel(value, "normals") ?? norms; } }
        public Vector4[] tangents { get { return (Vector4[])tans.Clone(); } set { tans = Channel(value, "tangents") ?? tans; } }
        public Color[] colors { get { return (Color[])cols.Clone(); } set { cols = Channel(value, "colors") ?? cols; } }
        public Color32[] colors32 {
            get { return cols.Select(c => (Color32)c).ToArray(); }
            set { cols = Channel(value?.Select(c => (Color)c).ToArray(), "colors32") ?? cols; }
        }
        public Vector2[] uv { get { return GetUV(0); } set { SetUV(0, value); } }
        public Vector2[] uv2 { get { return GetUV(1); } set { SetUV(1, value); } }
        [Obsolete] public Vector2[] uv1 { get { return uv2; } set { uv2 = value; } }
        Vector2[] GetUV(int ch) { return (Vector2[])uvs[ch].Clone(); }
        void SetUV(int ch, Vector2[] v) { uvs[ch] = Channel(v, "uv") ?? uvs[ch]; }

        public void SetVertices(List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
        public void SetVertices(Vector3[] inVertices) { vertices = inVertices; }
        public void SetNormals(List<Vector3> inNormals) { normals = inNormals.ToArray(); }
        public void SetNormals(Vector3[] inNormals) { normals = inNormals; }
        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }
        public void SetColors(Color[] inColors) { colors = inColors; }
        public void SetColors(Color32[] inColors) { colors32 = inColors; }
        public void SetUVs(int channel, List<Vector2> inUVs) { SetUV(channel, inUVs.ToArray()); }
        public void SetUVs(int channel, Vector2[] inUVs) { SetUV(channel, inUVs); }
        /// <summary>
        /// The z and w components are dropped here, so the channel keeps two components per vertex;
        /// Unity stores all three or four.
        /// </summary>
        public void SetUVs(int channel, List<Vector3> inUVs) { SetUV(channel, inUVs.Select(v => new Vector2(v.x, v.y)).ToArray()); }
        public void SetUVs(int channel, List<Vector4> inUVs) { SetUV(channel, inUVs.Select(v => new Vector2(v.x, v.y)).ToArray()); }
        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(verts); }
        public void GetUVs(int channel, List<Vector2> result) { result.Clear(); result.AddRange(uvs[channel]); }

        // ---- indices ----
        public int subMeshCount {
            get { return subIndices.Count; }
            set {
                if (value < 0) throw new ArgumentException("subMeshCount");
                while (subIndices.Count > value) { subIndices.RemoveAt(subIndices.Count - 1); subTopology.RemoveAt(subTopology.Count - 1); }
                while (subIndices.Count < value) { subIndices.Add(new int[0]); subTopology.Add(MeshTopology.Triangles); }
            }
        }
        public int[] triangles {
            get { return subIndices.Where((s, i) => subTopology[i] == MeshTopology.Triangles).SelectMany(s => s).ToArray(); }
            set {
                if (value != null && value.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
                if (!CheckIndices(value, "triangles")) return;
                subIndices = new List<int[]> { (int[])value.Clone() };
                subTopology = new List<MeshTopology> { MeshTopology.Triangles };
                RecalculateBounds();
            }
        }
        bool CheckIndices(int[] idx, string what) {
            if (idx == null) throw new ArgumentNullException(what);
            foreach (int i in idx)
                if (i < 0 || i >= verts.Length) { Debug.LogError("Failed setting " + what + ". Some indices are referencing out of bounds vertices. IndexCount: " + idx.Length + ", VertexCount: " + verts.Length); return false; }
            return true;
        }
        void CheckSubmesh(int submesh) {
            if (submesh < 0 || submesh >= subIndices.Count) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
        }
        public void SetTriangles(int[] triangles, int submesh) { SetTriangles(triangles, submesh, true); }
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) { SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds); }
        public void SetTriangles(List<int> triangles, int submesh) { SetTriangles(triangles.ToArray(), submesh, true); }
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) { SetTriangles(triangles.ToArray(), submesh, calculateBounds); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) { SetIndices(indices, topology, submesh, true); }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh) { SetIndices(indices.ToArray(), topology, submesh, true); }
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) {
            CheckSubmesh(submesh);
            if (topology == MeshTopology.Triangles && indices.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
            if (!CheckIndices(indices, "triangles")) return;
            subIndices[submesh] = (int[])indices.Clone();
            subTopology[submesh] = topology;
            if (calculateBounds) RecalculateBounds();
        }
        public int[] GetTriangles(int submesh) { CheckSubmesh(submesh); return subTopology[submesh] == MeshTopology.Triangles ? (int[])subIndices[submesh].Clone() : new int[0]; }
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(GetTriangles(submesh)); }

        // ---- whole mesh ----
        public void Clear() { Clear(true); }
        /// <summary>
        /// The argument is ignored here, so both forms empty every channel and leave one empty
        /// triangle submesh.
        /// </summary>
        public void Clear(bool keepVertexLayout) {
            verts = new Vector3[0]; norms = new Vector3[0]; tans = new Vector4[0]; cols = new Color[0];
            uvs = new[] { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
            subIndices = new List<int[]> { new int[0] }; subTopology = new List<MeshTopology> { MeshTopology.Triangles };
            meshBounds = new Bounds();
        }

        public void RecalculateBounds() {
            if (verts.Length == 0) { meshBounds = new Bounds(); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (Vector3 v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            meshBounds = new Bounds((min + max) * 0.5f, max - min);
        }

        IEnumerable<int[]> Triangles() {
            for (int s = 0; s < subIndices.Count; s++) {
                if (subTopology[s] != MeshTopology.Triangles) continue;
                int[] idx = subIndices[s];
                for (int i = 0; i + 2 < idx.Length; i += 3) yield return new[] { idx[i], idx[i + 1], idx[i + 2] };
            }
        }

        /// <summary>Each vertex gets the sum of the normals of the triangles that use it, weighted by their area (unit length).</summary>
        public void RecalculateNormals() {
            var n = new Vector3[verts.Length];
            foreach (int[] t in Triangles()) {
                Vector3 face = Vector3.Cross(verts[t[1]] - verts[t[0]], verts[t[2]] - verts[t[0]]);
                n[t[0]] += face; n[t[1]] += face; n[t[2]] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = n;
        }

        public void RecalculateTangents() {
            if (uvs[0].Length != verts.Length || verts.Length == 0) { tans = new Vector4[verts.Length]; return; }
            if (norms.Length != verts.Length) RecalculateNormals();
            var tan = new Vector3[verts.Length]; var bit = new Vector3[verts.Length];
            Vector2[] uv0 = uvs[0];
            foreach (int[] t in Triangles()) {
                Vector3 e1 = verts[t[1]] - verts[t[0]], e2 = verts[t[2]] - verts[t[0]];
                Vector2 d1 = uv0[t[1]] - uv0[t[0]], d2 = uv0[t[2]] - uv0[t[0]];
                float det = d1.x * d2.y - d2.x * d1.y;
                float r = Mathf.Abs(det) < 1e-12f ? 0f : 1f / det;
                Vector3 sdir = (e1 * d2.y - e2 * d1.y) * r, tdir = (e2 * d1.x - e1 * d2.x) * r;
                foreach (int i in t) { tan[i] += sdir; bit[i] += tdir; }
            }
            tans = new Vector4[verts.Length];
            for (int i = 0; i < verts.Length; i++) {
                Vector3 nrm = norms[i];
                Vector3 tg = (tan[i] - nrm * Vector3.Dot(nrm, tan[i])).normalized;
                if (tg == Vector3.zero) tg = Vector3.Cross(nrm, Mathf.Abs(nrm.y) < 0.99f ? Vector3.up : Vector3.right).normalized;
                float w = Vector3.Dot(Vector3.Cross(nrm, tg), bit[i]) < 0f ? -1f : 1f;
                tans[i] = new Vector4(tg.x, tg.y, tg.z, w);
            }
        }

        /// <summary>
        /// Does nothing here; Unity reorders the vertex and index buffers for the GPU cache, so
        /// vertex order can change there.
        /// </summary>
        public void Optimize() { }
    }
}
