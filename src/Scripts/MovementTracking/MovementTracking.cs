/*
 * Draws a trail through a list of points as a square tube mesh on a separate renderer object.
 * Start finds or creates a shared "TrailBaseObject" parent, adds a child object with a MeshFilter
 * and MeshRenderer, and draws once. Update rebuilds the whole mesh when the number of points
 * changes. Redraw samples a Hermite curve between neighbouring points and places a four-vertex
 * ring at each sample. It then joins consecutive rings with quads and fades alpha from 0 at the
 * first point toward 1 along the trail.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovementTracking : MonoBehaviour
{
    /// <summary>
    /// Sets the number of rings generated per segment between two points, and also sizes the STEPS
    /// table.
    /// </summary>
    public float Divisions = 5;
    public Material TrailMaterial;
    /// <summary>
    /// Points are offsets from this transform, and every ring vertex is placed at point plus
    /// TrackPoint.position.
    /// </summary>
    public Transform TrackPoint;
    public List<Vector3> Points;

    private MeshFilter Filt;
    private MeshRenderer Rend;
    private GameObject Base;
    private bool RedrawNext = true;
    private int LastPointCount = 0;
    private float TotalLength = 0;

    void Start()
    {
        // All trail objects share one parent found by name, so several trackers reuse the same
        // container.
        GameObject Storage = GameObject.Find("TrailBaseObject");
        if (Storage == null)
        {
            // No storage => Create storage
            Storage = new GameObject();
            Storage.name = "TrailBaseObject";
            Storage.transform.position = Vector3.zero;
            Storage.transform.rotation = Quaternion.identity;

        }

        // Create a new object
        Base = new GameObject();
        Base.name = gameObject.name + "Trail Renderer" ;
        Base.transform.position = Vector3.zero;
        Base.transform.rotation = Quaternion.identity;
        Base.transform.parent = Storage.transform;

        // Create the mesh amd rendering components if they do not already exist
        Filt = Base.GetComponent<MeshFilter>();
        Rend = Base.GetComponent<MeshRenderer>();

        if (Filt == null)
        {
            Filt = Base.AddComponent<MeshFilter>();
        }
        if (Filt.mesh == null)
        {
            Filt.mesh = new Mesh();
        }

        if (Rend == null)
        {
            Rend = Base.AddComponent<MeshRenderer>();
            // Base was just created, so this branch always runs and the material is always
            // assigned.
            Rend.material = TrailMaterial;
        }

        // Draw
        Redraw();
    }

    private void ChangedPoints()
    {
        RedrawNext = true;
    }

    void Redraw()
    {
        RedrawNext = false;

        // With fewer than two points, the previous mesh is left as it was.
        if (Points.Count <= 1)
        {
            return;
        }

        // Data to use in mesh redraw
        List<Vector3> Verts = new List<Vector3>();
        List<Vector2> UV = new List<Vector2>();
        List<int> Triangles = new List<int>();
        List<Color> Cols = new List<Color>();
        int PreviousBase = 0;

        Vector3 Scalar = new Vector3(1, 1, 1);
        Vector3 Direction;

        float FactoredStep = 1 / Divisions;
        float TotalLen = 0;
        // TotalLen is the straight-line length of the point polyline and is the denominator of the
        // alpha fade.
        for (int i1 = 1; i1 < Points.Count; i1++)
        {
            TotalLen += (Points[i1] - Points[i1 - 1]).magnitude;
        }

        // The first ring sits on Points[0] facing away from Points[1]. Each ring is a 0.2 by 0.2
        // square in its local XY plane, turned by LookRotation so that its normal follows the
        // trail.
        Direction = Points[0] - Points[1];
        Matrix4x4 m = Matrix4x4.TRS(Points[0] + TrackPoint.position, Quaternion.LookRotation(Direction, transform.up), Scalar);
        Verts.Add( m.MultiplyPoint(new Vector3(-0.1f,-0.1f  , 0)) );
        Verts.Add( m.MultiplyPoint(new Vector3(0.1f, -0.1f  , 0)) );
        Verts.Add( m.MultiplyPoint(new Vector3(0.1f, 0.1f   , 0)) );
        Verts.Add( m.MultiplyPoint(new Vector3(-0.1f, 0.1f  , 0)) );
        UV.Add(new Vector2(0, 0));
        UV.Add(new Vector2(0.25f, 0));
        UV.Add(new Vector2(0.5f, 0));
        UV.Add(new Vector2(0.75f, 0));
        Cols.Add(new Color(1, 1, 1, 0));
        Cols.Add(new Color(1, 1, 1, 0));
        Cols.Add(new Color(1, 1, 1, 0));
        Cols.Add(new Color(1, 1, 1, 0));

        float AccumulatedLength = 0;
        Vector3 LastPoint = Points[0];

        // STEPS holds the unevenly spaced curve parameters at which rings are sampled. For
        // Divisions = 5, the first loop fills indices 0 to 2 and the second overwrites index 2,
        // giving about 0.106, 0.225, 0.632, 0.775 and 0.894.
        float [] STEPS = new float[(int)Divisions];
        for (int i1 = 0; i1 < Divisions / 2; i1++)
        {
            STEPS[i1] = 1- Mathf.Sqrt( (Divisions-(i1+1)) / Divisions);

        }
        for (int i1 = (int)Divisions / 2; i1 < Divisions; i1++)
        {
            STEPS[i1] = Mathf.Sqrt(i1 / Divisions);

        }

        float LastNormal = 0;

        for (int i1=1;i1<Points.Count;i1++)
        {
            // Control_2 is the tangent scale at the segment's end: the dot product of the incoming
            // and outgoing directions times 4. A straight run gives 4, a right angle gives 0 and a
            // reversal gives -4. The last segment has no outgoing direction, so it keeps the
            // previous value.
            float Control_2 = LastNormal;

            if (i1 < Points.Count - 1 && i1 > 0)
            {
                Vector3 Dir_A = (Points[i1 - 1] - Points[i1]).normalized;
                Vector3 Dir_B = (Points[i1] - Points[i1 + 1]).normalized;
                Control_2 = Vector3.Dot(Dir_A, Dir_B) * 4; // These equations normally have a 0.25 constant built in
            }


            for (int i2 = 0; i2 < Divisions; i2++)
            {
                float CurrentProgressFraction = STEPS[i2];
                Vector3 V1 = Points[i1 - 1];
                Vector3 V2 = Points[i1];
                if (CurrentProgressFraction > 0 && CurrentProgressFraction < 1)
                {
                    // V1 and V2 are samples one step apart, at s and s + 1/Divisions. The ring is
                    // placed at V2 and oriented along V2 - V1. With Divisions = 5, the final
                    // sample of each segment is taken at s = 1.094.
                    V1 = SplineSolver(Points[i1 - 1], LastNormal, Points[i1], Control_2, CurrentProgressFraction);
                    V2 = SplineSolver(Points[i1 - 1], LastNormal, Points[i1], Control_2, CurrentProgressFraction + FactoredStep);
                }

                Direction = V2 - V1;
                Direction.Normalize();

                // AccumulatedLength sums the distances between successive V1 samples, starting
                // from Points[0]. Dividing it by TotalLen gives the ring's alpha.
                AccumulatedLength += (V1 - LastPoint).magnitude;
                LastPoint = V1;

                m = Matrix4x4.TRS(V2 + TrackPoint.position, Quaternion.LookRotation(Direction, transform.up), Scalar);
                int PB = Verts.Count;
                Verts.Add(m.MultiplyPoint(new Vector3(-0.1f, -0.1f, 0)));
                Verts.Add(m.MultiplyPoint(new Vector3(0.1f, -0.1f, 0)));
                Verts.Add(m.MultiplyPoint(new Vector3(0.1f, 0.1f, 0)));
                Verts.Add(m.MultiplyPoint(new Vector3(-0.1f, 0.1f, 0)));
                UV.Add(new Vector2(0, 0));
                UV.Add(new Vector2(0.25f, 0));
                UV.Add(new Vector2(0.5f, 0));
                UV.Add(new Vector2(0.75f, 0));
                float SF = AccumulatedLength / TotalLen;
                Cols.Add(new Color(1, 1, 1, SF));
                Cols.Add(new Color(1, 1, 1, SF));
                Cols.Add(new Color(1, 1, 1, SF));
                Cols.Add(new Color(1, 1, 1, SF));
                // Eight triangles join the previous ring to this one. Side k uses vertices k and
                // k+1 of both rings, with side 3 wrapping back to 0. For 3 points and Divisions =
                // 5, this yields 4 + 40 vertices and 80 triangles.
                Triangles.Add(PreviousBase + 0);
                Triangles.Add(PreviousBase + 1);
                Triangles.Add(PB + 0);

                Triangles.Add(PreviousBase + 1);
                Triangles.Add(PB + 1);
                Triangles.Add(PB + 0);

                Triangles.Add(PreviousBase + 1);
                Triangles.Add(PreviousBase + 2);
                Triangles.Add(PB + 1);

                Triangles.Add(PreviousBase + 2);
                Triangles.Add(PB + 2);
                Triangles.Add(PB + 1);

                Triangles.Add(PreviousBase + 2);
                Triangles.Add(PreviousBase + 3);
                Triangles.Add(PB + 2);

                Triangles.Add(PreviousBase + 3);
                Triangles.Add(PB + 3);
                Triangles.Add(PB + 2);

                Triangles.Add(PreviousBase + 3);
                Triangles.Add(PreviousBase + 0);
                Triangles.Add(PB + 3);

                Triangles.Add(PreviousBase + 0);
                Triangles.Add(PB + 0);
                Triangles.Add(PB + 3);

                PreviousBase = PB;
            }
            // This segment's end scale becomes the next segment's start scale, so the tangent size
            // is shared across each point.
            LastNormal = Control_2;
        }

        Debug.Log("Construction Complete - Added " + Verts.Count + " Verticies!");
        Mesh mesh = Filt.mesh;
        // Clearing first drops the old triangle indices, which could otherwise point past the end
        // of a shorter new vertex array when vertices are assigned.
        mesh.Clear();
        mesh.vertices = Verts.ToArray();
        mesh.uv = UV.ToArray();
        mesh.SetTriangles(Triangles.ToArray(), 0);
        mesh.colors = Cols.ToArray();
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();

        Rend.enabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Only a change in the number of points triggers a rebuild; moving an existing point in
        // place does not.
        if (Points.Count != LastPointCount)
        {
            LastPointCount = Points.Count;
            ChangedPoints();
        }
        if (RedrawNext)
        {
            Redraw();
        }
    }

    /// <summary>
    /// This is cubic Hermite interpolation: h0 to h3 weight the two end positions and tangents,
    /// returning A at s = 0 and B at s = 1. In this overload the tangents run along each
    /// transform's local X axis, scaled by AS and BS.
    /// </summary>
    Vector3 SplineSolver(Transform A, float AS, Transform B, float BS, float s)
    {
        // Initial Vector Setting
        float h0 = 2*(s*s*s) - 3*(s*s) + 1;
        float h1 = -2*(s*s*s) + 3*(s*s);
        float h2 = s*s*s - 2*(s*s) + s;
        float h3 = s*s*s - s*s;

        Vector3 pA = A.position;
        Vector3 pB = B.position;
        Vector3 tA = Matrix4x4.TRS(new Vector3(0,0,0), A.rotation, new Vector3(1,1,1)).MultiplyPoint( new Vector3(1,0,0) ) * AS;
        Vector3 tB = Matrix4x4.TRS(new Vector3(0, 0, 0), B.rotation, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * BS;

        return h0 * pA + h1 * pB + h2 * tA + h3 * tB;
    }
    /// <summary>
    /// Uses the same Hermite form on plain positions. With identity rotation, both tangents point
    /// along world +X, scaled by AS and BS.
    /// </summary>
    Vector3 SplineSolver(Vector3 A, float AS, Vector3 B, float BS, float s)
    {
        // Initial Vector Setting
        float h0 = 2 * (s * s * s) - 3 * (s * s) + 1;
        float h1 = -2 * (s * s * s) + 3 * (s * s);
        float h2 = s * s * s - 2 * (s * s) + s;
        float h3 = s * s * s - s * s;

        Vector3 pA = A;
        Vector3 pB = B;
        Vector3 tA = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * AS;
        Vector3 tB = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * BS;

        return h0 * pA + h1 * pB + h2 * tA + h3 * tB;
    }
}
