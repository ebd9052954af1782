/*
 * Builds a tube-shaped trail mesh through a time-stamped history of positions and shows it on a
 * separate object. Callers append records with AddPoint. Regenerate then turns them into Points,
 * shifted by Offset and timed in seconds since the first record, and flags a redraw. Update
 * performs the flagged Redraw, which follows each span with a Catmull-Rom curve, places square
 * rings along it, joins them with triangles and makes older parts more transparent through vertex
 * alpha. The mesh object is created in Start under a shared root found by name, and is destroyed
 * with this component.
 */
using UnityEngine;
using System.Collections.Generic;
public class MovementTraceFromHistory : MonoBehaviour
{
    public GameObject BeaconPrefab;
    // should be attached to the actual object that has a trail
    private MeshFilter Filt;
    private MeshRenderer Rend;
    /// <summary>
    /// Holds the trail mesh under the shared root instead of under this object, so the trail does
    /// not move with this object.
    /// </summary>
    private GameObject Base;
    public Material TrailMaterial;
    [HideInInspector]
    public List<MovementPoint> Points; // pre-smoothed points, with times
    /// <summary>
    /// Added to positions when Points are built, so a change takes effect only after Regenerate.
    /// </summary>
    public Vector3 Offset = Vector3.zero;

    /// <summary>
    /// Added to every ring and to the beacon at draw time.
    /// </summary>
    public Vector3 TrackStart;

    private float TotalLength;
    /// <summary>
    /// Rings generated per span between two points; 1/Divisions is also how far past its step each
    /// ring samples the curve.
    /// </summary>
    public float Divisions = 5;
    public float Scaling = 1f;
    [HideInInspector]
    public GameObject Beacon;
    private List<SRecord> DataPoints = new List<SRecord>();
    /// <summary>
    /// Set by Regenerate and cleared by Redraw, so the mesh is rebuilt at most once per frame.
    /// </summary>
    private bool RedrawNext = true;


    private class SRecord
    {
        public System.DateTime DT;
        public Vector3 Position = Vector3.zero;
        public Quaternion Rotation = Quaternion.identity;
    }
    public class MovementPoint
    {
        public Vector3 Position;
        public float TimeOffset;
        public MovementPoint()
        {
        }

        public MovementPoint(Vector3 V)
        {
            Position = V;
        }
    }
    void Start()
    {
        // All trails share one root found by name, created at the world origin if absent.
        GameObject BaseObject = GameObject.Find("TrailBaseObject");
        if (BaseObject == null)
        {
            BaseObject = new GameObject();
            BaseObject.name = "TrailBaseObject";
            BaseObject.transform.position = Vector3.zero;
            BaseObject.transform.rotation = Quaternion.identity;
        }
        Base = new GameObject();
        Base.name = name + "Trail Renderer";
        Base.transform.position = Vector3.zero;
        Base.transform.rotation = Quaternion.identity;
        // parented to the shared trail base object
        Base.transform.parent = BaseObject.transform;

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

        // Applies records added before Start; the mesh itself is built on the next Update.
        Regenerate();

    }
    /// <summary>
    /// Only the raw records are cleared; Points and the mesh keep their content until Regenerate.
    /// </summary>
    public void ClearPoints()
    {
        DataPoints.Clear();
    }
    // make sure D is set to UTC! use System.DateTime.UtcNow
    public void AddPoint(System.DateTime D, Vector3 Pos)
    {
        SRecord R = new SRecord();
        R.DT = D; R.Position = Pos; R.Rotation = Quaternion.identity;
        DataPoints.Add(R);
    }
    public void Regenerate()
    {
        ApplyPoints();
        ChangedPoints();
    }
    /// <summary>
    /// Records are used in insertion order with no sorting, so the first added one is time zero.
    /// Ticks count 100 ns, so records 2.5 s apart get TimeOffset 0 and 2.5.
    /// </summary>
    private void ApplyPoints()
    {
        Points = new List<MovementPoint>();
        Points.Clear();
        if (DataPoints.Count == 0)
        {
            return;
        }
        long First = DataPoints[0].DT.Ticks;
        foreach (SRecord S in DataPoints)
        {
            MovementPoint P = new MovementPoint(S.Position + Offset);
            P.TimeOffset = (float)((S.DT.Ticks - First) / 10000000.0);
            Points.Add(P);
        }

    }
    void OnDestroy()
    {
        if (Base != null)
        {
            Destroy(Base);
            Base = null;
        }
    }
    void ChangedPoints()
    {
        RedrawNext = true;
    }
    void Redraw()
    { // generate mesh!
        RedrawNext = false;
        // With fewer than two points the previous mesh stays, and because the flag is already
        // cleared, only another Regenerate retries.
        if (Points.Count <= 1)
        {
            return;
        }
        List<Vector3> verts = new List<Vector3>();
        List<Vector2> uv = new List<Vector2>();
        List<int> triangles = new List<int>();
        List<Color> colors = new List<Color>();

        int last = 0;
        Vector3 S = new Vector3(Scaling, Scaling, Scaling);
        float Size = 1f / Divisions;
        float TotalLength = Points[Points.Count - 1].TimeOffset - Points[0].TimeOffset;

        float MinOpacity = 0.5f;
        float OpacityWindow = 1f - MinOpacity;

        // The first ring sits at the first point, faces away from the second point and takes its
        // roll from this object's up. It has MinOpacity alpha, corners at ±0.1, u values 0 to 0.75
        // and v always 0.
        Vector3 Dir = Points[0].Position - Points[1].Position;
        Vector3 P = Points[0].Position;
        Matrix4x4 M = Matrix4x4.TRS(P + TrackStart, Quaternion.LookRotation(Dir, transform.up), S);
        verts.Add(M.MultiplyPoint(new Vector3(-0.1f, -0.1f, 0)));
        verts.Add(M.MultiplyPoint(new Vector3(0.1f, -0.1f, 0)));
        verts.Add(M.MultiplyPoint(new Vector3(0.1f, 0.1f, 0)));
        verts.Add(M.MultiplyPoint(new Vector3(-0.1f, 0.1f, 0)));
        uv.Add(new Vector2(0f, 0f));
        uv.Add(new Vector2(0.25f, 0f));
        uv.Add(new Vector2(0.5f, 0f));
        uv.Add(new Vector2(0.75f, 0f));
        colors.Add(new Color(1f, 1f, 1f, MinOpacity));
        colors.Add(new Color(1f, 1f, 1f, MinOpacity));
        colors.Add(new Color(1f, 1f, 1f, MinOpacity));
        colors.Add(new Color(1f, 1f, 1f, MinOpacity));

        // With Divisions 5, the first loop fills indices 0 to 2 and the second fills 2 to 4, so
        // index 2 ends as sqrt(0.4). Steps is then about 0.106, 0.225, 0.632, 0.775 and 0.894.
        float[] Steps = new float[(int)Divisions];
        for (int i = 0; i < Divisions / 2; i++)
        {
            Steps[i] = 1f - Mathf.Sqrt((Divisions - (i + 1)) / Divisions);
        }
        for (int i = (int)Divisions / 2; i < Divisions; i++)
        {
            Steps[i] = Mathf.Sqrt((float)i / Divisions);
        }

        // Each span runs from Points[i-1] to Points[i]. PosN and PosP are the outer neighbours the
        // curve needs, and at the first and last span they repeat the span's own ends.
        for (int i = 1; i < Points.Count; i++)
        {
            Vector3 PosN, PosP;
            if (i < Points.Count - 1)
            {
                PosP = Points[i + 1].Position;
            }
            else
            {
                PosP = Points[i].Position;
            }
            if (i > 1)
            {
                PosN = Points[i - 2].Position;
            }
            else
            {
                PosN = Points[0].Position;
            }
            for (int j = 0; j < Divisions; j++)
            {
                float step = Steps[j];
                Vector3 P1 = Points[i - 1].Position;
                Vector3 P2 = Points[i].Position;
                // Each ring is placed at the curve point Size past its step and faces along the
                // chord from the step point to it. Steps at or outside 0 and 1 use the span's
                // straight endpoints instead.
                if (step > 0 && step < 1)
                {
                    P1 = SplineSolver(PosN, Points[i - 1].Position, Points[i].Position, PosP, step);
                    P2 = SplineSolver(PosN, Points[i - 1].Position, Points[i].Position, PosP, step + Size);
                }
                Dir = P2 - P1;
                Dir.Normalize();
                // Opacity is the ring's time as a fraction of the whole history, mapped to 0.2..1
                // and then to alpha 0.5 plus half of that. Example: halfway through gives 0.6, so
                // alpha is 0.8. If all records share one time, every ring gets alpha 0.6.
                float Opacity = Mathf.Lerp(Points[i - 1].TimeOffset, Points[i].TimeOffset, step) - Points[0].TimeOffset;
                if (TotalLength > 0f) Opacity /= TotalLength;
                Opacity = Opacity * 0.8f + 0.2f;

                M = Matrix4x4.TRS(P2 + TrackStart, Quaternion.LookRotation(Dir), S);
                // Last is the new ring's first vertex index and last is the previous ring's. Each
                // of the four sides joins corner k to corner k+1 (3 wraps to 0) across both rings
                // with two triangles.
                int Last = verts.Count;
                verts.Add(M.MultiplyPoint(new Vector3(-0.1f, -0.1f, 0)));
                verts.Add(M.MultiplyPoint(new Vector3(0.1f, -0.1f, 0)));
                verts.Add(M.MultiplyPoint(new Vector3(0.1f, 0.1f, 0)));
                verts.Add(M.MultiplyPoint(new Vector3(-0.1f, 0.1f, 0)));
                uv.Add(new Vector2(0f, 0f));
                uv.Add(new Vector2(0.25f, 0f));
                uv.Add(new Vector2(0.5f, 0f));
                uv.Add(new Vector2(0.75f, 0f));
                float Inv = MinOpacity + Opacity * OpacityWindow;
                colors.Add(new Color(1f, 1f, 1f, Inv));
                colors.Add(new Color(1f, 1f, 1f, Inv));
                colors.Add(new Color(1f, 1f, 1f, Inv));
                colors.Add(new Color(1f, 1f, 1f, Inv));

                // add new points
                triangles.Add(last);
                triangles.Add(last + 1);
                triangles.Add(Last);

                triangles.Add(last + 1);
                triangles.Add(Last + 1);
                triangles.Add(Last);


                triangles.Add(last + 1);
                triangles.Add(last + 2);
                triangles.Add(Last + 1);

                triangles.Add(last + 2);
                triangles.Add(Last + 2);
                triangles.Add(Last + 1);


                triangles.Add(last + 2);
                triangles.Add(last + 3);
                triangles.Add(Last + 2);

                triangles.Add(last + 3);
                triangles.Add(Last + 3);
                triangles.Add(Last + 2);

                triangles.Add(last + 3);
                triangles.Add(last);
                triangles.Add(Last + 3);

                triangles.Add(last);
                triangles.Add(Last);
                triangles.Add(Last + 3);

                last = Last;
            }
        }
        // Created once at the newest point; later redraws leave it where it is.
        if (Beacon == null && BeaconPrefab != null)
        {
            Beacon = Instantiate(BeaconPrefab);
            Beacon.transform.parent = Filt.gameObject.transform;
            Beacon.transform.position = Points[Points.Count - 1].Position + TrackStart;

        }

        // Clearing first and assigning vertices before triangles keeps the old or new indices from
        // pointing past the vertex array when the ring count changes.
        Mesh M2 = Filt.mesh;
        M2.Clear();
        M2.vertices = verts.ToArray();
        M2.uv = uv.ToArray();
        M2.SetTriangles(triangles.ToArray(), 0);
        M2.colors = colors.ToArray();
        M2.RecalculateBounds();
        M2.RecalculateNormals();
        Rend.enabled = true;
    }
    void Update()
    {
        if (RedrawNext)
        {
            Redraw();
        }
    }
    /// <summary>
    /// Cubic Hermite curve from A to B as s goes 0 to 1. Each end's tangent is its transform's
    /// local +X axis scaled by AS or BS.
    /// </summary>
    Vector3 SimpleSplineSolver(Transform A, float AS, Transform B, float BS, float s)
    {//AS and BS are Scalar values from object to object
        float h1 = 2f * (s * s * s) - 3f * (s * s) + 1;
        float h2 = -(2f * (s * s * s)) + 3f * (s * s);
        float h3 = s * s * s - 2f * (s * s) + s;
        float h4 = (s * s * s) - (s * s);
        Vector3 p0 = A.position;
        Vector3 p1 = B.position;

        Vector3 t0 = (Matrix4x4.TRS(new Vector3(0, 0, 0), A.rotation, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0))) * AS;
        Vector3 t1 = (Matrix4x4.TRS(new Vector3(0, 0, 0), B.rotation, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0))) * BS;

        return h1 * p0 + h2 * p1 + h3 * t0 + h4 * t1;
    }
    /// <summary>
    /// Same Hermite curve, but both tangents lie along world +X, scaled by AS and BS.
    /// </summary>
    Vector3 SimpleSplineSolver(Vector3 A, float AS, Vector3 B, float BS, float s)
    {//AS and BS are Scalar values from object to object
        float h1 = 2f * (s * s * s) - 3f * (s * s) + 1;
        float h2 = -(2f * (s * s * s)) + 3f * (s * s);
        float h3 = s * s * s - 2f * (s * s) + s;
        float h4 = (s * s * s) - (s * s);
        Vector3 p0 = A;
        Vector3 p1 = B;

        Vector3 t0 = (Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0))) * AS;
        Vector3 t1 = (Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1, 0, 0))) * BS;

        return h1 * p0 + h2 * p1 + h3 * t0 + h4 * t1;

    }
    // Catmull-Rom spline: point b expected from 1 to 2, 0 and 3 used for influence
    Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float px = 0;
        float py = 0;
        float pz = 0;

        float t2 = t * t;
        float t3 = t2 * t;

        px = 0.5f * ((2.0f * p1.x) + (-p0.x + p2.x) * t + (2.0f * p0.x - 5.0f * p1.x + 4 * p2.x - p3.x) * t2 + (-p0.x + 3.0f * p1.x - 3.0f * p2.x + p3.x) * t3);
        py = 0.5f * ((2.0f * p1.y) + (-p0.y + p2.y) * t + (2.0f * p0.y - 5.0f * p1.y + 4 * p2.y - p3.y) * t2 + (-p0.y + 3.0f * p1.y - 3.0f * p2.y + p3.y) * t3);
        pz = 0.5f * ((2.0f * p1.z) + (-p0.z + p2.z) * t + (2.0f * p0.z - 5.0f * p1.z + 4 * p2.z - p3.z) * t2 + (-p0.z + 3.0f * p1.z - 3.0f * p2.z + p3.z) * t3);

        return new Vector3(px, py, pz);
    }
}
