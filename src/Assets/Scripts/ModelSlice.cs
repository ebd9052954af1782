/*
 * Cuts a mesh with a plane across Axis, placed by Percentage between the lowest and highest vertex
 * along that axis. GetOutline collects the points where triangle edges cross the plane and joins
 * each triangle's two crossings into an edge. GetPartMesh clips every triangle to one side of the
 * plane and builds a new mesh from the pieces. Both methods read mesh, Axis and Percentage afresh
 * on each call, so mesh must be set before either is called.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Slicing
{
    //Where a plane across the axis cuts a mesh: the cut points (moved back along the axis to the origin's plane),
    //their outward normals and the edges joining them
    public class Outline
    {
        public Vector3[] Vectors;
        public Vector3[] Normals;
        //How far along the axis the cut lies from the mesh origin
        public float OffsetLength;
        //Pairs of indexes into Vectors
        public Vector2[] Edges;
    }

    //Cuts a mesh with a plane across Axis, Percentage of the way along the mesh
    public class ModelSlice
    {
        public Mesh mesh;
        public float Percentage = 0.5f;
        public Vector3 Axis = new Vector3(1, 0, 0);
        //Smoothing shares the cut points between faces (averaged normals); without it each face keeps its own
        public bool Smoothing;

        /// <summary>
        /// Projects every vertex on dir and blends between the smallest and largest projection,
        /// with Mathf.Lerp clamping Percentage to 0..1: vertices spanning -1 to 3 along the axis
        /// with Percentage 0.5 give a cut at 1.
        /// </summary>
        float CutDistance(Vector3 dir, Vector3[] V)
        {
            float min = float.MaxValue, max = float.MinValue;
            foreach (Vector3 v in V)
            {
                float d = Vector3.Dot(v, dir);
                min = Mathf.Min(min, d);
                max = Mathf.Max(max, d);
            }
            return Mathf.Lerp(min, max, Percentage);
        }

        public Outline GetOutline()
        {
            Vector3 dir = Axis.normalized;
            Vector3[] V = mesh.vertices;
            int[] T = mesh.triangles;
            float cut = CutDistance(dir, V);
            List<Vector3> points = new List<Vector3>();
            List<Vector3> normals = new List<Vector3>();
            List<Vector2> edges = new List<Vector2>();
            for (int t = 0; t + 2 < T.Length; t += 3)
            {
                Vector3 face = Vector3.Cross(V[T[t + 1]] - V[T[t]], V[T[t + 2]] - V[T[t]]);
                face = (face - dir * Vector3.Dot(face, dir)).normalized;
                List<int> found = new List<int>();
                for (int k = 0; k < 3; k++)
                {
                    Vector3 a = V[T[t + k]], b = V[T[t + (k + 1) % 3]];
                    float sa = Vector3.Dot(a, dir) - cut, sb = Vector3.Dot(b, dir) - cut;
                    if ((sa < 0) == (sb < 0))
                        continue;
                    // sa / (sa - sb) is where the signed distance reaches zero between a and b, so
                    // sa 0.5 and sb -1.5 give 0.25; subtracting dir * cut moves the point onto the
                    // parallel plane through the origin.
                    Vector3 p = Vector3.Lerp(a, b, sa / (sa - sb)) - dir * cut;
                    found.Add(PointIndex(points, normals, p, face));
                }
                // A crossing triangle gives two crossings, but with Smoothing both can merge into
                // one point when the cut only touches a vertex, and such a pair makes no edge.
                if (found.Count == 2 && found[0] != found[1])
                    edges.Add(new Vector2(found[0], found[1]));
            }
            Outline O = new Outline();
            O.Vectors = points.ToArray();
            O.Normals = new Vector3[normals.Count];
            for (int i = 0; i < normals.Count; i++)
                O.Normals[i] = normals[i].normalized;
            O.Edges = edges.ToArray();
            O.OffsetLength = cut;
            return O;
        }

        /// <summary>
        /// With Smoothing, reuses the first earlier point closer than 1e-4 (squared distance under
        /// 1e-8) and adds this face's normal to its sum; otherwise every crossing gets a new index.
        /// </summary>
        int PointIndex(List<Vector3> points, List<Vector3> normals, Vector3 p, Vector3 n)
        {
            if (Smoothing)
            {
                for (int i = 0; i < points.Count; i++)
                {
                    if ((points[i] - p).sqrMagnitude < 1e-8f)
                    {
                        normals[i] += n;
                        return i;
                    }
                }
            }
            points.Add(p);
            normals.Add(n);
            return points.Count - 1;
        }

        //The part of the mesh beyond the cut (end) or before it, triangles crossing the cut clipped at it
        public Mesh GetPartMesh(bool end)
        {
            Vector3 dir = Axis.normalized;
            Vector3[] V = mesh.vertices;
            Vector3[] N = mesh.normals;
            Vector2[] U = mesh.uv;
            int[] T = mesh.triangles;
            float cut = CutDistance(dir, V);
            float sign = end ? 1 : -1;
            List<Vector3> verts = new List<Vector3>();
            List<Vector3> norms = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<int> tris = new List<int>();
            for (int t = 0; t + 2 < T.Length; t += 3)
            {
                // Each triangle is clipped as a polygon: each edge keeps its start corner if it is
                // on the kept side and adds the crossing where it changes side, so one kept corner
                // gives a, ab, ca and two kept corners give four corners, in the original winding.
                int first = verts.Count;
                for (int k = 0; k < 3; k++)
                {
                    int a = T[t + k], b = T[t + (k + 1) % 3];
                    float sa = (Vector3.Dot(V[a], dir) - cut) * sign, sb = (Vector3.Dot(V[b], dir) - cut) * sign;
                    if (sa >= 0)
                        AddCorner(verts, norms, uvs, V, N, U, a, b, 0);
                    if ((sa >= 0) != (sb >= 0))
                        AddCorner(verts, norms, uvs, V, N, U, a, b, sa / (sa - sb));
                }
                // Fans the corners from the first, giving one triangle for three corners, two for
                // four and none for a triangle wholly cut away; corners are not shared between
                // triangles.
                for (int k = first + 1; k + 1 < verts.Count; k++)
                {
                    tris.Add(first);
                    tris.Add(k);
                    tris.Add(k + 1);
                }
            }
            Mesh M = new Mesh();
            M.name = mesh.name + (end ? " End" : " Front");
            M.vertices = verts.ToArray();
            // Normals and UVs are set only when the source has one per vertex, the same check
            // AddCorner uses to keep those lists in step with verts.
            if (N.Length == V.Length)
                M.SetNormals(norms);
            if (U.Length == V.Length)
                M.uv = uvs.ToArray();
            M.SetTriangles(tris.ToArray(), 0);
            M.RecalculateBounds();
            return M;
        }

        static void AddCorner(List<Vector3> verts, List<Vector3> norms, List<Vector2> uvs, Vector3[] V, Vector3[] N, Vector2[] U, int a, int b, float f)
        {
            verts.Add(Vector3.Lerp(V[a], V[b], f));
            if (N.Length == V.Length)
                norms.Add(Vector3.Lerp(N[a], N[b], f).normalized);
            if (U.Length == V.Length)
                uvs.Add(Vector2.Lerp(U[a], U[b], f));
        }
    }
}
