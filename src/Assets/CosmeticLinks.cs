/*
 * Builds a tube mesh along the Points polyline and assigns it to this object's MeshFilter and
 * MeshRenderer. Generate places a six-vertex ring at each segment end, and adds a start ring only
 * where the direction changes. It converts the rings from world to local space, and MatchVerts
 * stitches each new ring to the one before it. Rings beside a bend are shifted along the segment
 * by an amount derived from the turn angle. OnDrawGizmos draws the path and each segment's
 * orientation in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

public class CosmeticLinks : MonoBehaviour {

	/// <summary>
	/// The path is read as world positions; Generate treats each consecutive pair as one tube
	/// segment.
	/// </summary>
	public List<Vector3> Points = new List<Vector3>();

	public float Diameter = 1.0f;

	/// <summary>
	/// CreateVerticies clears this flag when the ring has four or fewer vertices.
	/// </summary>
	bool SmoothShaded = true;

	public enum LinkStyle {
		pipe,
		cable,
		ducting,
		invisible
	}

	public LinkStyle Style = LinkStyle.pipe;

	public Material MaterialToUse;

	/// <summary>
	/// A single point yields an empty mesh, since Generate's loop needs at least two.
	/// </summary>
	void Start () {
		if(Points.Count > 0) {
			Generate();
		}
	}

	/// <summary>
	/// Ring of Vertexes points with radius Diameter/2 in the local XY plane; with 6 vertices and
	/// Diameter 1 the step is 60°, giving (0.5,0,0), then (0.25,0.433,0), and so on.
	/// </summary>
	Vector3[] CreateVerticies() {

		int Vertexes = 6;

		List<Vector3> V = new List<Vector3>();

		int Segments = Vertexes;
		if(Vertexes == 1) {
			Segments = 2;
		}

		float StepSize = (2 * Mathf.PI) / Segments;

		for(int i = 0; i < Vertexes; ++i) {
			float angle = StepSize * i;

			float p1 = Diameter * 0.5f * Mathf.Cos(angle);
			float p2 = Diameter * 0.5f * Mathf.Sin(angle);

			V.Add(new Vector3(p1,p2,0.0f));
		}

		if(V.Count <= 4) SmoothShaded = false;

		return V.ToArray();
	}

	/// <summary>
	/// Stitches the last two rings in Verts, each VCount long. It finds the closest pair across
	/// them and uses their index difference Diff to pair vertex v of the older ring with v+Diff of
	/// the newer one, wrapping within the newer ring. It then emits two triangles per side.
	/// </summary>
	int[] MatchVerts(ref List<Vector3> Verts, int VCount) {

		List<int> I = new List<int>();

		int VPOffset = Verts.Count - (VCount*2);

		int VertexIndex = VPOffset + VCount;

		int VertexMax = Verts.Count;


		//Loop once to find closest
		int IndexI1 = -1;
		int IndexI2 = -1;

		float MinDist = float.MaxValue;

		for(int I1 = 0; I1 < VCount; ++I1) {
			for(int I2 = 0; I2 < VCount; ++I2) {
				float D = (Verts[VPOffset + I1] - Verts[VPOffset + VCount + I2]).sqrMagnitude;
				if(D < MinDist) {
					MinDist = D;
					IndexI1 = I1;
					IndexI2 = I2;
				}
			}
		}

		//Find diff - how much to offset the second traversal
		int Diff = IndexI2 - IndexI1;

		//Loop again to find second pair
		int indexII1 = IndexI1;
		int indexII2 = IndexI2;

		MinDist = float.MaxValue;

		int AltIndexI1 = -1;
		int AltIndexI2 = -1;

		for(int I1 = 0; I1 < VCount; ++I1) {
			if(I1 != indexII1) {
				for(int I2 = 0; I2 < VCount; ++I2) {
					if(I2 != indexII2) {

						float D = (Verts[VPOffset + I1] - Verts[VPOffset + VCount + I2]).sqrMagnitude;
						if(D < MinDist) {
							MinDist = D;
							AltIndexI1 = I1;
							AltIndexI2 = I2;
						}
					}
				}
			}
		}

		if(AltIndexI1 == 0 && IndexI1 == VCount-1) {
			AltIndexI1 = VCount;
		}
		if(AltIndexI2 == 0 && IndexI2 == VCount-1) {
			AltIndexI2 = VCount;
		}

		// Example with VCount 6, 12 vertices, Diff 0 and v 5: addI wraps to 0, Ca is 11, and Cb
		// wraps from 12 to 6, giving triangles (11,5,6) and (6,5,0).
		for(int v = 0; v < VCount; ++v) {

			int addI = VPOffset + v + 1;
			if(v == VCount-1) addI -= VCount;

			int Ca = VertexIndex + v + (Diff);
			
			if(Ca >= VertexMax) Ca -= VCount;
			
			if(Ca < VertexIndex) Ca += VCount;
			
			int Cb = Ca + 1;
			if(Cb >= VertexMax) Cb -= VCount;

			if(Ca < VertexIndex) Ca += VCount;
			
			I.Add(Ca);
			I.Add(VPOffset + v);
			I.Add(Cb);

			I.Add(Cb);
			I.Add(VPOffset + v);
			I.Add(addI);

		}
		

		return I.ToArray();
	}

	/// <summary>
	/// Adds a MeshFilter and MeshRenderer when either is missing, and replaces the shared mesh on
	/// every call.
	/// </summary>
	public void Generate() {
		MeshFilter MF = this.gameObject.GetComponent<MeshFilter>();
		if(MF == null) {
			MF = this.gameObject.AddComponent<MeshFilter>();
		}

		MeshRenderer MR = this.gameObject.GetComponent<MeshRenderer>();

		if(MR == null) {
			MR = this.gameObject.AddComponent<MeshRenderer>();
		}

		List<Vector3> Verticies = new List<Vector3>();
		List<int> Triangles = new List<int>();

		List<Vector2> UVs = new List<Vector2>();

		Mesh M = new Mesh();

		Vector3[] CircleVerticies = CreateVerticies();

		Vector3 LastDir = Vector3.zero;
		Quaternion LastDirE = Quaternion.identity;

		int PCount = Points.Count;
		for(int Point = 1; Point < PCount; ++Point) {

			
			Vector3 V = Points[Point] - Points[Point-1];
			
			Vector3 ThisDir =  V.normalized;
			Quaternion ThisEulerDir = Quaternion.LookRotation(ThisDir, Vector3.up);

			Vector3 LengthCorrection = Vector3.zero;

			if(Point > 1) {

				// Quaternion.Dot of unit rotations is the cosine of half the turn, so Acos gives
				// half the turn angle. A 90° bend gives 0.785 rad, which with Diameter 1 pushes
				// the ring about 0.39 along the segment. Rounding can put Dot just above 1, making
				// Acos NaN, which is skipped.
				float PosOffset = Mathf.Acos(Quaternion.Dot(ThisEulerDir, LastDirE));
				if(!float.IsNaN(PosOffset)) {
					PosOffset = (PosOffset * Diameter) / 2.0f;
					LengthCorrection = ThisDir * PosOffset;
				}
				
			}

			Matrix4x4 B = Matrix4x4.TRS(Points[Point-1] + LengthCorrection, ThisEulerDir, Vector3.one);
			
			

			// On a straight run no start ring is added, and the previous end ring serves as this
			// segment's start.
			if(ThisDir != LastDir) {
				B = Matrix4x4.TRS(Points[Point-1] + LengthCorrection, ThisEulerDir, Vector3.one);

				foreach(Vector3 C in CircleVerticies) {
					Verticies.Add(this.transform.InverseTransformPoint(B.MultiplyPoint(C)));
				}
			}
			
			
			

			// At a bend, the previous end ring is stitched to the new start ring, closing the
			// elbow.
			if(Point > 1 && LastDir != ThisDir) {

				int[] T = MatchVerts(ref Verticies, CircleVerticies.Length);
				foreach(int I in T) {
					Triangles.Add(I);
				}
			}

			LengthCorrection = Vector3.zero;

			// The end ring is pulled back by the turn toward the next segment, mirroring the push
			// at the start.
			if(Point < PCount-1) {
				//Correct for truncated pipes
				V = Points[Point+1] - Points[Point];

				Quaternion Equa = Quaternion.LookRotation(V.normalized);

				float PosOffset = Mathf.Acos(Quaternion.Dot(Equa, ThisEulerDir));
				if(!float.IsNaN(PosOffset)) {
					PosOffset = (PosOffset * Diameter) / 2.0f;
					LengthCorrection = ThisDir * PosOffset;
				}
			}

			// B places the ring in world space, and InverseTransformPoint converts it to this
			// object's local space.
			B = Matrix4x4.TRS(Points[Point] - LengthCorrection, ThisEulerDir, Vector3.one);
			foreach(Vector3 C in CircleVerticies) {
				Verticies.Add(this.transform.InverseTransformPoint(B.MultiplyPoint(C)));
			}
			
			
			int[] T2 = MatchVerts(ref Verticies, CircleVerticies.Length);
			foreach(int I in T2) {
				Triangles.Add(I);
			}

			LastDir = ThisDir;
			LastDirE = ThisEulerDir;

		}

		M.name = this.gameObject.name + " Mesh";
		
		M.SetVertices(Verticies);
		M.SetTriangles(Triangles, 0);
		M.SetUVs(0, UVs);
		
		M.RecalculateBounds();
		M.RecalculateNormals();
		M.RecalculateTangents();

		MF.sharedMesh = M;

		MR.materials = new Material[]{MaterialToUse};

	}

	/// <summary>
	/// Draws a yellow line per segment, a green unit line along its direction, and a red unit line
	/// along the ring's up axis at the segment start.
	/// </summary>
	private void OnDrawGizmos() {
		int pCount = Points.Count;
		for(int Point = 1; Point < pCount; ++Point) {

			Vector3 Dir =  (Points[Point] - Points[Point-1]).normalized;
			Quaternion EulerDir = Quaternion.LookRotation(Dir);

			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(Points[Point-1], Points[Point]);

			Gizmos.color = Color.green;
			Gizmos.DrawLine(Points[Point-1], Points[Point-1] + Dir);

			Gizmos.color = Color.red;

			Matrix4x4 B = Matrix4x4.TRS(Points[Point-1], EulerDir, Vector3.one);

			Vector3 LOCAL = B.MultiplyPoint(Vector3.zero);
			Vector3 LOCALLine = B.MultiplyPoint(Vector3.up);

			Gizmos.DrawLine(LOCAL, LOCALLine);
			

		}

	}
}
