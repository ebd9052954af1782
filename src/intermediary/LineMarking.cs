/*
 * Builds a flat ribbon mesh of Width following Points, running in the editor as well through
 * ExecuteInEditMode. Start adds a MeshFilter, MeshRenderer and mesh when any is absent, then
 * Generate walks each pair of consecutive points. Each segment adds two vertices at its start and
 * two at its end, with u 0 or 1 across the ribbon and v equal to the distance travelled so far.
 * Triangles fill each segment and, from the second segment on, bridge the gap from the previous
 * segment's end.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable

 [ExecuteInEditMode]
public class LineMarking : MonoBehaviour 
{

    public Vector3[] Points;
    public float Width = 0.2f;
    public Vector3 EndFacing = new Vector3(1,0,0);

    private MeshFilter Flt;
    private MeshRenderer MR;
    private Mesh M;
    private LinearTimer Tmr;
 
	private void Start () 
	{

        Flt = GetComponent<MeshFilter> ();
        if (Flt == null) 
         {
                Flt = gameObject.AddComponent<MeshFilter>();
            }
        MR = GetComponent<MeshRenderer>();
        if (MR == null)
            {
                MR = gameObject.AddComponent<MeshRenderer>();
            }
       // An existing shared mesh is reused, so Generate's clear and refill reach every filter
       // using that mesh.
       M = Flt.sharedMesh;
        if (M == null) {
                M = new Mesh();
                M.name = "Generated Line Marking Mesh";
                Flt.sharedMesh = M;
            }
      
        Generate();

	}
	
    private void Generate() 
    {
         if (Points == null) { return; }
		// A ribbon needs at least two points.
		if (Points.Length <= 1) { return; }
                float HalfWidth = Width/2.0f;
                List<Vector3> vertices = new List<Vector3>();
                List<Vector2> uvs = new List<Vector2>();
                List<int> indices = new List<int>();
		// World up serves as the LookRotation hint, so local x, where the width offsets go, runs
		// sideways across each segment.
		Vector3 Facing = new Vector3(0,1,0);
		Matrix4x4 pos = Matrix4x4.identity;
        float LengthTravelled = 0;
		for (int i=1; i<Points.Length ; i++)
		{
			Vector3 Difference = Points[i] - Points[i-1];

			Vector3 DifferentialDirection = Difference;
			DifferentialDirection.Normalize();
			pos = Matrix4x4.identity;
			// Places a frame at the segment start with local z pointing toward the next point.
			pos = pos * Matrix4x4.TRS (Points[i-1], Quaternion.LookRotation(DifferentialDirection, Facing), new Vector3(1,1,1));
            vertices.Add(pos.MultiplyPoint(new Vector3(-(HalfWidth),0,0)));
            uvs.Add(new Vector2(0,LengthTravelled));

			vertices.Add (pos.MultiplyPoint(new Vector3((HalfWidth),0,0)));
            uvs.Add(new Vector2(1,LengthTravelled));

            // The previous end pair is Count-4 and Count-3 and the new start pair Count-2 and
            // Count-1; two triangles join them.
            if (i > 1)
            {
                indices.Add(vertices.Count-3);
                indices.Add(vertices.Count-4);
                indices.Add(vertices.Count-1);
                indices.Add(vertices.Count-2);
                indices.Add(vertices.Count-1);
                indices.Add(vertices.Count-4);
             }

			LengthTravelled += Difference.magnitude;
			// Moves the frame along local z by the segment length to reach Points[i]. For points
			// (0,0,0) and (0,0,2) with width 0.2, this gives four vertices at x of -0.1 and 0.1, z
			// of 0 and 2, v of 0 and 2, plus six indices.
			pos = pos * Matrix4x4.TRS(new Vector3(0,0,Difference.magnitude), Quaternion.identity, new Vector3(1,1,1));
			vertices.Add (pos.MultiplyPoint(new Vector3(-(HalfWidth),0,0)));
            uvs.Add(new Vector2(0,LengthTravelled));
			vertices.Add (pos.MultiplyPoint(new Vector3((HalfWidth),0,0)));
            uvs.Add(new Vector2(1,LengthTravelled));


            indices.Add(vertices.Count-3);
            indices.Add(vertices.Count-4);
            indices.Add(vertices.Count-1);
            indices.Add(vertices.Count-2);
            indices.Add(vertices.Count-1);
            indices.Add(vertices.Count-4);
		}

        // Clearing first keeps the old triangles from indexing past a shorter new vertex array.
        M.Clear();
        M.vertices = vertices.ToArray();
        M.uv = uvs.ToArray();
        M.SetTriangles(indices.ToArray(), 0);
        M.RecalculateNormals();
    }
 
    private void Update() 
    {
                
    }
}
