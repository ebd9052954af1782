// Stand-in for MIConvexHull (the 3D convex hull library, old ConvexHull.Create API): a plain brute-force hull,
// each face a triangle of input points with every other point on its inner side, wound outwards.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public interface IVertex
    {
        double[] Position { get; }
    }

    public abstract class ConvexFace<TVertex, TFace> where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>
    {
        public TVertex[] Vertices { get; set; }
        public double[] Normal { get; set; }
    }

    public class ConvexHull<TVertex, TFace> where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>, new()
    {
        public IEnumerable<TVertex> Points { get; internal set; }
        public IEnumerable<TFace> Faces { get; internal set; }
    }

    public static class ConvexHull
    {
        public static ConvexHull<TVertex, TFace> Create<TVertex, TFace>(IList<TVertex> data, double tolerance = 1e-10)
            where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>, new()
        {
            var faces = new List<TFace>();
            var used = new HashSet<int>();
            int n = data.Count;
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                    for (int k = j + 1; k < n; k++)
                    {
                        double[] a = data[i].Position, b = data[j].Position, c = data[k].Position;
                        double[] nrm = Cross(Sub(b, a), Sub(c, a));
                        double len = Math.Sqrt(Dot(nrm, nrm));
                        if (len <= tolerance) continue;
                        int above = 0, below = 0, onPlane = 0;
                        for (int m = 0; m < n; m++)
                        {
                            if (m == i || m == j || m == k) continue;
                            double d = Dot(nrm, Sub(data[m].Position, a)) / len;
                            if (d > tolerance) above++;
                            else if (d < -tolerance) below++;
                            else onPlane++;
                        }
                        if (above > 0 && below > 0) continue;
                        // a face plane holding more points: keep only triangles no other point lies inside
                        if (onPlane > 0 && HasPointInside(data, i, j, k, nrm, tolerance)) continue;
                        var verts = above > 0 ? new[] { data[i], data[k], data[j] } : new[] { data[i], data[j], data[k] };
                        if (above > 0) nrm = new[] { -nrm[0], -nrm[1], -nrm[2] };
                        faces.Add(new TFace { Vertices = verts, Normal = nrm.Select(x => x / len).ToArray() });
                        used.Add(i); used.Add(j); used.Add(k);
                    }
            return new ConvexHull<TVertex, TFace>
            {
                Points = used.OrderBy(x => x).Select(x => data[x]).ToList(),
                Faces = faces
            };
        }

        static bool HasPointInside<TVertex>(IList<TVertex> data, int i, int j, int k, double[] nrm, double tol) where TVertex : IVertex
        {
            double[] a = data[i].Position, b = data[j].Position, c = data[k].Position;
            double len = Math.Sqrt(Dot(nrm, nrm));
            for (int m = 0; m < data.Count; m++)
            {
                if (m == i || m == j || m == k) continue;
                double[] p = data[m].Position;
                if (Math.Abs(Dot(nrm, Sub(p, a)) / len) > tol) continue;
                double s1 = Dot(nrm, Cross(Sub(b, a), Sub(p, a)));
                double s2 = Dot(nrm, Cross(Sub(c, b), Sub(p, b)));
                double s3 = Dot(nrm, Cross(Sub(a, c), Sub(p, c)));
                if (s1 >= 0 && s2 >= 0 && s3 >= 0) return true;
            }
            return false;
        }

        static double[] Sub(double[] a, double[] b) => new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] };
        static double Dot(double[] a, double[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];
        static double[] Cross(double[] a, double[] b) => new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] };
    }
}

namespace MIConvexHull
{
    /// <summary>A cell of a Delaunay triangulation (declared by callers; no triangulation is built here).</summary>
    public abstract class TriangulationCell<TVertex, TCell> : ConvexFace<TVertex, TCell> where TVertex : IVertex where TCell : ConvexFace<TVertex, TCell>
    {
    }
}
