/*
 * Builds a tube-shaped trail mesh from timestamped position records and keeps a beacon object at
 * the latest point. Start creates a renderer child under the shared "TrailBaseObject" and calls
 * Sync. Sync converts DataPoints into Points, with offsets in seconds, and sets a flag that Update
 * acts on by calling Redraw. Redraw interpolates each segment with a Catmull-Rom curve, places a
 * four-vertex ring at each sample and joins rings with quads. Alpha fades by elapsed time along
 * the trail rather than by distance.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovementTracking3D : MonoBehaviour
{
    /// <summary>
    /// A trail point derived from an SRecord; ApplyPoints fills in Offset.
    /// </summary>
    public class MovementPoint
    {
        public Vector3 Position;
        public float Offset; //Offset since first point in seconds
        
        public MovementPoint()
        {

        }
        public MovementPoint(Vector3 V)
        {
            Position = V;
        }    
    }
    /// <summary>
    /// A raw sample kept in DataPoints. Only Position and DT are read when Points is built.
    /// </summary>
    public class SRecord
    {
        public Vector3 Position = Vector3.zero;
        public Quaternion Rotation = Quaternion.identity;
        public System.DateTime DT;

        public SRecord(Vector3 P, Quaternion R, System.DateTime D)
        {
            Position = P;
            Rotation = R;
            DT = D;
        }
    }

    public float Divisions = 5;
    public GameObject BeaconPrefab;
    public Material TrailMaterial;
    public Transform TrackPoint;

    /// <summary>
    /// Rebuilt from DataPoints by ApplyPoints. Redraw reads only this list.
    /// </summary>
    [HideInInspector]
    public List<MovementPoint> Points;
    public List<SRecord> DataPoints = new List<SRecord>();
    private MeshFilter Filt;
    private MeshRenderer Rend;
    private GameObject Base;
    private bool RedrawNext = true;
    private float TotalLength = 0;

    /// <summary>
    /// Created by the first Redraw that has at least two points, then moved to the latest point on
    /// every redraw.
    /// </summary>
    [HideInInspector]
    public GameObject Beacon;

    void Start()
    {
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
        Base.name = gameObject.name + "Trail Renderer";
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
            Rend.material = TrailMaterial;
        }

        // Draw
        Sync();
    }

    /// <summary>
    /// Within this class only Start calls Sync, so records appended to DataPoints later reach
    /// Points only if ApplyPoints runs again.
    /// </summary>
    private void Sync()
    {
        ApplyPoints();
        ChangedPoints();
    }

    private void ApplyPoints()
    {
        Points = new List<MovementPoint>();
        Points.Clear();
        if (DataPoints.Count == 0)
        {
            return;
        }
        long Start = DataPoints[0].DT.Ticks;

        foreach (SRecord item in DataPoints)
        {
            MovementPoint P = new MovementPoint(item.Position);
            // DateTime ticks are 100-nanosecond units, so dividing by 10,000,000 gives seconds
            // since the first record. Records at 0 s, 0.5 s and 2 s give offsets 0, 0.5 and 2.0.
            P.Offset = (item.DT.Ticks - Start) / 10000000f;
            Points.Add(P);
        }
    
    }

    /// <summary>
    /// Only sets the flag, and the rebuild happens in the next Update, so several changes within
    /// one frame cost a single rebuild.
    /// </summary>
    public void ChangedPoints()
    {
        RedrawNext = true;
    }

    public void Redraw()
    {
        RedrawNext = false;

        // With fewer than two points, the old mesh and the beacon stay as they were.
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

        // TotalLen is the time span in seconds from the first point to the last, not a distance.
        // It normalizes the alpha fade.
        float TotalLen = Points[Points.Count-1].Offset - Points[0].Offset;

        Direction = Points[0].Position - Points[1].Position;
        Matrix4x4 m = Matrix4x4.TRS(Points[0].Position + TrackPoint.position, Quaternion.LookRotation(Direction, transform.up), Scalar);
        Verts.Add(m.MultiplyPoint(new Vector3(-0.1f, -0.1f, 0)));
        Verts.Add(m.MultiplyPoint(new Vector3(0.1f, -0.1f, 0)));
        Verts.Add(m.MultiplyPoint(new Vector3(0.1f, 0.1f, 0)));
        Verts.Add(m.MultiplyPoint(new Vector3(-0.1f, 0.1f, 0)));
        UV.Add(new Vector2(0, 0));
        UV.Add(new Vector2(0.25f, 0));
        UV.Add(new Vector2(0.5f, 0));
        UV.Add(new Vector2(0.75f, 0));
        Cols.Add(new Color(1, 1, 1, 0));
        Cols.Add(new Color(1, 1, 1, 0));
        Cols.Add(new Color(1, 1, 1, 0));
        Cols.Add(new Color(1, 1, 1, 0));

        // Uses the same uneven sampling table as the Hermite trail. For Divisions = 5 it holds
        // about 0.106, 0.225, 0.632, 0.775 and 0.894, and the second loop's value at index 2 is
        // the one kept.
        float[] STEPS = new float[(int)Divisions];
        for (int i1 = 0; i1 < Divisions / 2; i1++)
        {
            STEPS[i1] = 1 - Mathf.Sqrt((Divisions - (i1 + 1)) / Divisions);

        }
        for (int i1 = (int)Divisions / 2; i1 < Divisions; i1++)
        {
            STEPS[i1] = Mathf.Sqrt(i1 / Divisions);

        }

        for (int i1 = 1; i1 < Points.Count; i1++)
        {
            Vector3 PrevA;
            Vector3 NextB;
            // Catmull-Rom needs a neighbour on each side of the segment. Past the last point, a
            // ghost point is mirrored: for last two points (0,0,0) and (1,0,0), NextB is (2,0,0).
            if (i1 < Points.Count - 1)
            {
                NextB = Points[i1+1].Position;
            }
            else
            {
                NextB = Points[Points.Count - 1].Position + (Points[Points.Count - 1].Position - Points[Points.Count - 2].Position);

            }

            // Before the first point, the ghost is Points[1] mirrored through Points[0]. For
            // points (0,0,0) and (1,0,0), that is (-1,0,0).
            if (i1 > 1)
            {
                PrevA = Points[i1-2].Position;
            } else
            {
                PrevA = Points[0].Position + (Points[0].Position - Points[1].Position);
            }

            Matrix4x4 M;

            for (int i2 = 0; i2 < Divisions; i2++)
            {
                float CurrentProgressFraction = STEPS[i2];
                Vector3 V1 = Points[i1 - 1].Position;
                Vector3 V2 = Points[i1].Position;
                if (CurrentProgressFraction > 0 && CurrentProgressFraction < 1)
                {
                    // V1 and V2 are curve samples at s and s + 1/Divisions between Points[i1-1]
                    // and Points[i1]. The ring goes at V2 and faces along V2 - V1.
                    V1 = SplineSolver(PrevA, Points[i1 - 1].Position, Points[i1].Position, NextB, CurrentProgressFraction);
                    V2 = SplineSolver(PrevA, Points[i1 - 1].Position, Points[i1].Position, NextB, CurrentProgressFraction + FactoredStep);
                }

                Direction = V2 - V1;
                Direction.Normalize();



                // Alpha follows time: the timestamp is interpolated at s, normalized by TotalLen
                // and mapped into 0.2 to 1. With offsets 0, 0.5 and 2 and s = 0.632 on the first
                // segment, 0.316 / 2 = 0.158, then 0.158 * 0.8 + 0.2 ≈ 0.326. The first ring keeps
                // alpha 0.
                float SF = Mathf.Lerp(Points[i1 - 1].Offset,Points[i1].Offset, CurrentProgressFraction) - Points[0].Offset;
                SF = SF / TotalLen;
                SF = SF * 0.8f + 0.2f;
                

                // LookRotation without an up vector uses world up to fix each ring's roll.
                M = Matrix4x4.TRS(V2 + TrackPoint.position, Quaternion.LookRotation(Direction), Scalar);
                int PB = Verts.Count;
                Verts.Add(M.MultiplyPoint(new Vector3(-0.1f, -0.1f, 0)));
                Verts.Add(M.MultiplyPoint(new Vector3(0.1f, -0.1f, 0)));
                Verts.Add(M.MultiplyPoint(new Vector3(0.1f, 0.1f, 0)));
                Verts.Add(M.MultiplyPoint(new Vector3(-0.1f, 0.1f, 0)));
                UV.Add(new Vector2(0, 0));
                UV.Add(new Vector2(0.25f, 0));
                UV.Add(new Vector2(0.5f, 0));
                UV.Add(new Vector2(0.75f, 0));

                Cols.Add(new Color(1, 1, 1, SF));
                Cols.Add(new Color(1, 1, 1, SF));
                Cols.Add(new Color(1, 1, 1, SF));
                Cols.Add(new Color(1, 1, 1, SF));


                // Eight triangles stitch the previous ring to this one, two per side, with side 3
                // wrapping back to vertex 0.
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
        }

        // The beacon is parented to the trail object that holds Filt, so it lives alongside the
        // mesh rather than under this tracker.
        if (Beacon == null)
        {
            // Create
            Beacon = Instantiate(BeaconPrefab);
            Beacon.transform.parent = Filt.gameObject.transform;
        }

        // Points are relative to TrackPoint, so the beacon's position is offset by TrackPoint's
        // position.
        Beacon.transform.position = Points[Points.Count-1].Position + TrackPoint.transform.position;

        Mesh mesh = Filt.mesh;
        // Clearing first drops the old triangles, so a shorter vertex array can be assigned
        // without stale indices.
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
        // Rebuilds only when Sync or ChangedPoints has set the flag. Edits to Points alone are not
        // detected here.
        if (RedrawNext)
        {
            Redraw();
        }
    }

    /// <summary>
    /// Cubic Hermite interpolation between two transforms, with tangents along each transform's
    /// local X axis scaled by AS and BS. It returns A at s = 0 and B at s = 1.
    /// </summary>
    Vector3 SimpleSplineSolver(Transform A, float AS, Transform B, float BS, float s)
    {
        // Initial Vector Setting
        float h0 = 2 * (s * s * s) - 3 * (s * s) + 1;
        float h1 = -2 * (s * s * s) + 3 * (s * s);
        float h2 = s * s * s - 2 * (s * s) + s;
        float h3 = s * s * s - s * s;

        Vector3 pA = A.position;
        Vector3 pB = B.position;
        Vector3 tA = Matrix4x4.TRS(new Vector3(0, 0, 0), A.rotation, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * AS;
        Vector3 tB = Matrix4x4.TRS(new Vector3(0, 0, 0), B.rotation, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0)) * BS;

        return h0 * pA + h1 * pB + h2 * tA + h3 * tB;
    }
    /// <summary>
    /// The same Hermite form on plain positions, with both tangents along world +X.
    /// </summary>
    Vector3 SimpleSplineSolver(Vector3 A, float AS, Vector3 B, float BS, float s)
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
    /// <summary>
    /// Uniform Catmull-Rom, computed per axis: it returns p1 at t = 0 and p2 at t = 1, while p0 and
    /// p3 shape the tangents at those ends.
    /// </summary>
    Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float Y = 0;
        float Z = 0;

        float t2 = t * t;
        float t3 = t2 * t;

        float X = 0.5f * ((2.0f * p1.x) + (-p0.x + p2.x) * t + (2.0f * p0.x - 5.0f * p1.x + 4 * p2.x - p3.x) * t2 + (-p0.x + 3.0f * p1.x - 3.0f * p2.x + p3.x) * t3);
        Y = 0.5f * ((2.0f * p1.y) + (-p0.y + p2.y) * t + (2.0f * p0.y - 5.0f * p1.y + 4 * p2.y - p3.y) * t2 + (-p0.y + 3.0f * p1.y - 3.0f * p2.y + p3.y) * t3);
        Z = 0.5f * ((2.0f * p1.z) + (-p0.z + p2.z) * t + (2.0f * p0.z - 5.0f * p1.z + 4 * p2.z - p3.z) * t2 + (-p0.z + 3.0f * p1.z - 3.0f * p2.z + p3.z) * t3);

        return new Vector3(X, Y, Z);
    }
}
