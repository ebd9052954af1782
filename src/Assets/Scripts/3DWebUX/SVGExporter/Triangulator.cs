using System.Collections.Generic;
using UnityEngine;

// Splits a simple polygon (outline points in order, either winding) into triangles by ear clipping.
// Triangulate() returns indices into the points, three per triangle, in the polygon's own winding.
public class Triangulator
{
	List<Vector2> Points;

	public Triangulator(Vector2[] points)
	{
		Points = new List<Vector2>(points);
	}

	public int[] Triangulate()
	{
		List<int> Indices = new List<int>();
		int n = Points.Count;
		if (n < 3)
		{
			return Indices.ToArray();
		}

		// Work on a counter-clockwise list of vertex numbers.
		int[] V = new int[n];
		bool CCW = Area() > 0;
		for (int i = 0; i < n; i++)
		{
			V[i] = CCW ? i : (n - 1) - i;
		}

		int nv = n;
		int Tries = 2 * nv;
		for (int v = nv - 1; nv > 2;)
		{
			// No ear found in a whole round: the polygon is degenerate.
			if (Tries-- <= 0)
			{
				break;
			}

			int u = v;
			if (nv <= u) u = 0;
			v = u + 1;
			if (nv <= v) v = 0;
			int w = v + 1;
			if (nv <= w) w = 0;

			if (IsEar(u, v, w, nv, V))
			{
				if (CCW)
				{
					Indices.Add(V[u]);
					Indices.Add(V[v]);
					Indices.Add(V[w]);
				}
				else
				{
					Indices.Add(V[w]);
					Indices.Add(V[v]);
					Indices.Add(V[u]);
				}
				for (int s = v, t = v + 1; t < nv; s++, t++)
				{
					V[s] = V[t];
				}
				nv--;
				Tries = 2 * nv;
			}
		}

		return Indices.ToArray();
	}

	float Area()
	{
		float A = 0;
		for (int p = Points.Count - 1, q = 0; q < Points.Count; p = q++)
		{
			A += Points[p].x * Points[q].y - Points[q].x * Points[p].y;
		}
		return A * 0.5f;
	}

	bool IsEar(int u, int v, int w, int n, int[] V)
	{
		Vector2 A = Points[V[u]];
		Vector2 B = Points[V[v]];
		Vector2 C = Points[V[w]];
		// The corner at B must be convex (and not flat).
		if (((B.x - A.x) * (C.y - A.y)) - ((B.y - A.y) * (C.x - A.x)) <= Mathf.Epsilon)
		{
			return false;
		}
		// No other vertex may lie inside the triangle.
		for (int p = 0; p < n; p++)
		{
			if (p == u || p == v || p == w)
			{
				continue;
			}
			if (InsideTriangle(A, B, C, Points[V[p]]))
			{
				return false;
			}
		}
		return true;
	}

	static bool InsideTriangle(Vector2 A, Vector2 B, Vector2 C, Vector2 P)
	{
		float c1 = (C.x - B.x) * (P.y - B.y) - (C.y - B.y) * (P.x - B.x);
		float c2 = (A.x - C.x) * (P.y - C.y) - (A.y - C.y) * (P.x - C.x);
		float c3 = (B.x - A.x) * (P.y - A.y) - (B.y - A.y) * (P.x - A.x);
		return c1 >= 0 && c2 >= 0 && c3 >= 0;
	}
}
