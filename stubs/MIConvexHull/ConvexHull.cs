// Stand-in for MIConvexHull (the 3D convex hull library, old ConvexHull.Create API): a plain brute-force hull,
// each face a plane with every other point on its inner side, its polygon fanned into triangles wound outwards.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MIConvexHull
{
    public interface IVertex
    {
        double[] Position { get; }
    }

    /// <summary>
    /// MIConvexHull's faces also carry Adjacency, the neighbouring face across each edge, but this
    /// stub's faces have only Vertices and Normal.
    /// </summary>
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
        /// <summary>
        /// Every triple of points is tested against every point, so the work grows with the fourth
        /// power of the point count, far slower on large inputs than MIConvexHull. Only the first
        /// three coordinates of each Position are read, so hulls here are 3D only, where
        /// MIConvexHull builds them in any dimension.
        /// </summary>
        public static ConvexHull<TVertex, TFace> Create<TVertex, TFace>(IList<TVertex> data, double tolerance = 1e-10)
            where TVertex : IVertex where TFace : ConvexFace<TVertex, TFace>, new()
        {
            var faces = new List<TFace>();
            var used = new HashSet<int>();
            var planesDone = new HashSet<string>();
            int n = data.Count;
            for (int i = 0; i < n; i++)
                for (int j = i + 1; j < n; j++)
                    for (int k = j + 1; k < n; k++)
                    {
                        double[] a = data[i].Position, b = data[j].Position, c = data[k].Position;
                        double[] nrm = Cross(Sub(b, a), Sub(c, a));
                        double len = Math.Sqrt(Dot(nrm, nrm));
                        if (len <= tolerance) continue;
                        nrm = nrm.Select(x => x / len).ToArray();
                        int above = 0, below = 0;
                        var onPlane = new List<int>();
                        for (int m = 0; m < n; m++)
                        {
                            double d = Dot(nrm, Sub(data[m].Position, a));
                            if (d > tolerance) above++;
                            else if (d < -tolerance) below++;
                            else onPlane.Add(m);
                        }
                        if (above > 0 && below > 0) continue;
                        if (!planesDone.Add(string.Join(",", onPlane))) continue;
                        if (above > 0) nrm = nrm.Select(x => -x).ToArray();
                        // the face polygon: the hull of the points on this plane, wound anticlockwise about the outward normal
                        List<int> poly = PlaneHull(data, onPlane, nrm);
                        for (int t = 1; t + 1 < poly.Count; t++)
                            faces.Add(new TFace { Vertices = new[] { data[poly[0]], data[poly[t]], data[poly[t + 1]] }, Normal = nrm });
                        foreach (int v in poly) used.Add(v);
                    }
            return new ConvexHull<TVertex, TFace>
            {
                Points = used.OrderBy(x => x).Select(x => data[x]).ToList(),
                Faces = faces
            };
        }

        // Andrew's monotone chain over the plane's points, in a 2D basis (u, n x u) of the plane.
        static List<int> PlaneHull<TVertex>(IList<TVertex> data, List<int> idx, double[] nrm) where TVertex : IVertex
        {
            double[] o = data[idx[0]].Position;
            double[] u = Sub(data[idx[1]].Position, o);
            double ul = Math.Sqrt(Dot(u, u));
            u = u.Select(x => x / ul).ToArray();
            double[] w = Cross(nrm, u);
            var pts = idx.Select(m => new[] { m, Dot(Sub(data[m].Position, o), u), Dot(Sub(data[m].Position, o), w) })
                .OrderBy(p => p[1]).ThenBy(p => p[2]).ToList();
            var hull = new List<double[]>();
            for (int pass = 0; pass < 2; pass++)
            {
                int start = hull.Count;
                foreach (var p in pass == 0 ? pts : Enumerable.Reverse(pts))
                {
                    while (hull.Count >= start + 2)
                    {
                        double[] p1 = hull[hull.Count - 2], p2 = hull[hull.Count - 1];
                        if ((p2[1] - p1[1]) * (p[2] - p1[2]) - (p2[2] - p1[2]) * (p[1] - p1[1]) > 1e-12) break;
                        hull.RemoveAt(hull.Count - 1);
                    }
                    hull.Add(p);
                }
                hull.RemoveAt(hull.Count - 1);
            }
            return hull.Select(p => (int)p[0]).ToList();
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
