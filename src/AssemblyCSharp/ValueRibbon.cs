/*
 * Draws an asset's recent path as a tube mesh coloured by value. Update requests the path history
 * for AssetID from the server's trackobject API, NewHistoryData parses the reply into DataPoints,
 * and Redraw turns those into Points and then into a mesh on a separate Base object. Each point's
 * value goes into the U coordinate and its relative age into V, and a _Transition material value
 * is swept over four seconds after a full rebuild. Movements of the transform past
 * MovementThreshold append points and trim old ones, while time-control and display-mode callbacks
 * tear down the mesh, queue refetches and pass the view range to the material.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.Text.RegularExpressions;
using System;
using System.Text;

public class ValueRibbon : DisplayComplexData
{
    /// <summary>
    /// One ring of the tube: a Unity-space position, the sample value and Age in seconds since the
    /// first record.
    /// </summary>
    public class MovementPoint
    {
        public Vector3 Position;
        public float Value;
        public float Age;

        public MovementPoint() { }

        public MovementPoint(Vector3 V)
        {
            Position = V;
        }
    }

    public class SRecord
    {
        public DateTime DT;
        public float Value;
        public Vector3 Position = Vector3.zero;

        public SRecord(Vector3 P, DateTime D, float V)
        {
            Position = P;
            Value = V;
            DT = D;
        }

        /// <summary>
        /// Fields are read in the order date, x, y, z and an optional value; a missing value
        /// becomes 0, and a malformed number or date throws, which NewHistoryData catches to skip
        /// the line.
        /// </summary>
        public SRecord(string[] Data)
        {
            Position = new Vector3(float.Parse(Data[1]), float.Parse(Data[2]), float.Parse(Data[3]));
            if (Data.Length > 4)
            {
                Value = float.Parse(Data[4]);
            } else
            {
                Value = 0;
            }
            DT = DateTime.Parse(Data[0]);
        }
    }

    public float Value = 0f;
    /// <summary>
    /// Age of the newest point at the last Redraw; points appended on movement take this age.
    /// </summary>
    float CurrentMaxAge = 0;
    DateTime LoadTime = new DateTime();
    /// <summary>
    /// Length of the requested history window in seconds, used to trim appended points.
    /// </summary>
    float TimeDifference = 0;
    public Material TrailMaterial;

    
    /// <summary>
    /// Time at which the fade-in sweep ends, or -1 when no sweep is running.
    /// </summary>
    float Animation = -1;

    public Transform TrackPoint;
    [HideInInspector]
    public List<MovementPoint> Points;
    private MeshFilter Filt = null;
    private MeshRenderer Rend = null;
    private GameObject Base = null;
    float TotalLength = 0f;
    Vector3 CurrentPosition = Vector3.zero;
    /// <summary>
    /// Clock in the same units as Age: set to the newest age on a full rebuild and advanced by
    /// frame time in Update.
    /// </summary>
    float OverallTime;
    DisplayModeBase DM;


    public float Size = 1f;

    [HideInInspector]
    public GameObject Beacon = null;

    void Start()
    {
        Base = new GameObject();
        DM = DataCore.GetCore().GetComponent<DisplayModeBase>();
        Base.name = gameObject.name + " Value Ribbon";
        Base.transform.position = Vector3.zero;
        Base.transform.rotation = Quaternion.identity;
        Filt = Base.GetComponent<MeshFilter>();
        Rend = Base.GetComponent<MeshRenderer>();
        if (Filt == null)
            Filt = Base.AddComponent<MeshFilter>();
        if (Filt.mesh == null)
            Filt.mesh = new Mesh();
        if (Rend == null)
        {
            Rend = Base.AddComponent<MeshRenderer>();
            Rend.material = TrailMaterial;
        }

        DM.AddComplexObject(this, Rend);
        // DataPoints is normally still empty here, so Sync only queues a redraw; the ribbon
        // appears once the history request answers.
        Sync();
        CurrentPosition = transform.position;

        TimeControlUI.RegisterAwareObject(gameObject);

        ARDIServer AS = DataCore.GetCore().GetComponent<ARDIServer>();
        string BlankPropValue = "";
        // A matching ARDI property adds one blank entry to PropertiesAvailable and ends the
        // search.
        foreach (ARDIServer.Prop P in AS.ARDIProperties)
        {
            if (P.ID == ExtraProperty)
            {
                PropertiesAvailable.Add(BlankPropValue);
                return;
            }
        }
    }

    private void OnDestroy()
    {
        TimeControlUI.UnregisterAwareObject(gameObject);
    }

    public int AssetID = 17;
    public int ExtraProperty = -1;
    public int Timespan = 21600;
    public int SampleCount = 100;
    public string FixedDateStart = "";
    public string FixedDateEnd = "";
    /// <summary>
    /// True requests a history fetch on the next Update; OnEnable and TimeUpdated set it.
    /// </summary>
    bool Reenabled = true;

    public List<SRecord> DataPoints = new List<SRecord>();

    /// <summary>
    /// Replaces DataPoints with one record per line that splits into more than one tab field and
    /// parses; other lines are dropped without notice, and the redraw is deferred to the next
    /// Update.
    /// </summary>
    private void NewHistoryData(String Content)
    {
        DataPoints = new List<SRecord>();
        Debug.Log("New history data obtained!");
        String[] AllLines = Regex.Split(Content, "\r\n|\r|\n");
        String[] Splits = null;
        foreach (String S in AllLines)
        {
            Splits = S.Split('\t');
            if (Splits.Length > 1)
            {
                try
                {
                    DataPoints.Add(new SRecord(Splits));
                }
                catch (Exception E) { }
            }
        }
        Debug.Log("Finished processing - " + DataPoints.Count + " records downloaded.");
        RedrawNext = true;
    }

    public delegate void DataCallback(string Content);

    /// <summary>
    /// Coroutine that posts Params as form fields to the signed API URL, shows a notice while
    /// waiting, and hands the callback the response text, or null when the request reports an
    /// error.
    /// </summary>
    IEnumerator FetchAPI(string URL, Dictionary<string, string> Params, DataCallback CB)
    {
        ARDIServer AS = DataCore.GetCore().GetComponent<ARDIServer>();
        string URI = AS.Sign(AS.FullURL + "/api/" + URL);
        StringBuilder FullParams = new StringBuilder("");
        WWWForm Form = new WWWForm();
        foreach (KeyValuePair<string, string> KVP in Params)
        {
            Form.AddField(KVP.Key, KVP.Value);
            FullParams.Append(KVP.Key + " = " + KVP.Value);
        }

        Debug.LogWarning("Requesting API Function - " + URL + " with parameters " + FullParams.ToString());

        int ID = NoticeManager.Add("Downloading Additional Data", "Downloading", "");
        WWW www = new WWW(URI, Form);

        yield return www;

        NoticeManager.Remove(ID);

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("API Request on " + URL + " Failed - " + www.error);
            CB.Invoke(null);
            yield break;
        }
        else
        {
            CB.Invoke(www.text);
            yield break;
        }
    }

    void OnEnable()
    {
        Reenabled = true;
    }

    /// <summary>
    /// Destroying Base removes the visible ribbon; Redraw builds a new one when it next runs.
    /// </summary>
    void OnDisable()
    {
        if (Base != null)
        {
            Destroy(Base);
            Base = null;
        }
        Filt = null;
        Rend = null;
    }

    void Sync()
    {
        ApplyPoints();
        ChangedPoints();
    }

    #region Points Control

    /// <summary>
    /// Ages are seconds after the first record: records at 12:00:00 and 12:00:30 give ages 0 and
    /// 30. Positions are converted from ARDI to Unity space.
    /// </summary>
    void ApplyPoints()
    {
        Points = new List<MovementPoint>();
        Points.Clear();
        if (DataPoints.Count == 0)
        {
            Debug.Log("Unable to generate ribbon - no data points available.");
            return;
        }
        Debug.Log("Generating ribbon.");
        SRecord First = DataPoints[0];
        long Start = First.DT.Ticks;
        foreach (SRecord S in DataPoints)
        {
            MovementPoint M = new MovementPoint(EnvironmentConstraints.ARDIToUnity(S.Position));
            M.Age = (S.DT.Ticks - Start) / (float)TimeSpan.TicksPerSecond;
            M.Value = S.Value;
            Points.Add(M);
        }
    }

    public void ChangedPoints()
    {
        RedrawNext = true;
    }
    #endregion

    bool RedrawNext = false;

    bool AnimatedIn = false;

    /// <summary>
    /// Rebuilds the whole mesh from Points, re-reading DataPoints first unless a sweep has already
    /// been started; at least two points are needed.
    /// </summary>
    public void Redraw()
    {
        RedrawNext = false;
        if (!AnimatedIn)
        {
            ApplyPoints();
        }
        if (Points.Count <= 1)
        {
            return;
        }

        if (TrackPoint == null)
            TrackPoint = gameObject.transform;

        MinValue = 99999f;
        MaxValue = -99999f;

        List<Vector3> verts = new List<Vector3>();
        List<Vector2> uvs = new List<Vector2>();
        List<int> tris = new List<int>();


        Vector3 Up = transform.up;
        int Index = 0;

        Vector3 Scale = new Vector3(1, 1, 1) * Size;
        Vector3 CD = Vector3.zero;

        Quaternion LastRot = Quaternion.identity;
        Quaternion Rot = Quaternion.identity;
        float TimeRange = Points[Points.Count - 1].Age - Points[0].Age;
        CurrentMaxAge = Points[Points.Count - 1].Age;
        // The first ring faces along the first non-zero offset between point 0 and a later point,
        // so repeated leading positions still give it a direction.
        CD = Points[0].Position - Points[1].Position;

        if (CD.magnitude == 0f)
        {

            for (int TPI = 0; TPI < Points.Count; TPI++)
            {
                CD = Points[0].Position - Points[TPI].Position;
                if (CD.magnitude > 0f)
                    break;
            }
        }

        LastRot = Quaternion.LookRotation(CD, transform.up);
        Matrix4x4 TRS = Matrix4x4.TRS(Points[0].Position, LastRot, Scale);
        float MVAL = Points[0].Value;
        float Age = 0f;
        // Each ring is a 0.2 by 0.2 square, scaled by Size, lying across the travel direction,
        // with corners in the order bottom-left, bottom-right, top-right, top-left.
        verts.Add(TRS.MultiplyPoint(new Vector3(-0.1f, -0.1f, 0f)));
        verts.Add(TRS.MultiplyPoint(new Vector3(0.1f, -0.1f, 0f)));
        verts.Add(TRS.MultiplyPoint(new Vector3(0.1f, 0.1f, 0f)));
        verts.Add(TRS.MultiplyPoint(new Vector3(-0.1f, 0.1f, 0f)));
        uvs.Add(new Vector2(MVAL, Age));
        uvs.Add(new Vector2(MVAL, Age));
        uvs.Add(new Vector2(MVAL, Age));
        uvs.Add(new Vector2(MVAL, Age));

        Vector3 A = Points[0].Position;
        Vector3 B;

        for (int I = 1; I < Points.Count; I++)
        {
            A = Points[I - 1].Position;
            B = Points[I].Position;
            MVAL = Points[I].Value;
            if (MVAL > MaxValue)
                MaxValue = MVAL;
            if (MVAL < MinValue)
                MinValue = MVAL;


            CD = B - A;
            CD.Normalize();
            // V is the age as a fraction of the whole time range scaled into 0 to 0.8: with a 100
            // s range, a point 50 s in gets 0.4.
            Age = Points[I].Age - Points[0].Age;
            Age /= TimeRange;
            Age = Age * 0.8f + 0f;
            // A zero-length step from a repeated position keeps the previous orientation.
            if (CD.magnitude == 0f)
            {
                Rot = LastRot;
            } else
            {
                Rot = Quaternion.LookRotation(CD, transform.up);
            }
            TRS = Matrix4x4.TRS(B, Rot, Scale);
            LastRot = Rot;
            int AdvanceIndex = verts.Count;
            verts.Add(TRS.MultiplyPoint(new Vector3(-0.1f, -0.1f, 0f)));
            verts.Add(TRS.MultiplyPoint(new Vector3(0.1f, -0.1f, 0f)));
            verts.Add(TRS.MultiplyPoint(new Vector3(0.1f, 0.1f, 0f)));
            verts.Add(TRS.MultiplyPoint(new Vector3(-0.1f, 0.1f, 0f)));
            uvs.Add(new Vector2(MVAL, Age));
            uvs.Add(new Vector2(MVAL, Age));
            uvs.Add(new Vector2(MVAL, Age));
            uvs.Add(new Vector2(MVAL, Age));

            // Eight triangles, two per side, join each corner of the previous ring at Index to the
            // matching and next corners of the new ring at AdvanceIndex, wrapping from corner 3
            // back to corner 0.
            tris.Add(Index);
            tris.Add(Index + 1);
            tris.Add(AdvanceIndex);

            tris.Add(Index + 1);
            tris.Add(AdvanceIndex + 1);
            tris.Add(AdvanceIndex);

            tris.Add(Index + 1);
            tris.Add(Index + 2);
            tris.Add(AdvanceIndex + 1);

            tris.Add(Index + 2);
            tris.Add(AdvanceIndex + 2);
            tris.Add(AdvanceIndex + 1);

            tris.Add(Index + 2);
            tris.Add(Index + 3);
            tris.Add(AdvanceIndex + 2);

            tris.Add(Index + 3);
            tris.Add(AdvanceIndex + 3);
            tris.Add(AdvanceIndex + 2);

            tris.Add(Index + 3);
            tris.Add(Index);
            tris.Add(AdvanceIndex + 3);

            tris.Add(Index);
            tris.Add(AdvanceIndex);
            tris.Add(AdvanceIndex + 3);

            Index = AdvanceIndex;
        }
        // Base may have been destroyed by OnDisable or TimeUpdated, so it is rebuilt with a new
        // filter and renderer.
        if (Base == null)
        {
            Base = new GameObject();
            Base.name = gameObject.name + " Value Ribbon";
            Base.transform.position = Vector3.zero;
            Base.transform.rotation = Quaternion.identity;
            Filt = Base.GetComponent<MeshFilter>();
            Rend = Base.GetComponent<MeshRenderer>();

            if (Filt == null)
                Filt = Base.AddComponent<MeshFilter>();
            if (Filt.mesh == null)
                Filt.mesh = new Mesh();
            if (Rend == null)
            {
                Rend = Base.AddComponent<MeshRenderer>();
                Rend.material = TrailMaterial;
            }
        }

        Mesh Mesh = Filt.mesh;

        if (Mesh == null)
            Mesh = new Mesh();
        Mesh.Clear();

        Mesh.vertices = verts.ToArray();


        Mesh.uv = uvs.ToArray();
        Mesh.SetTriangles(tris.ToArray(), 0);
        Mesh.RecalculateBounds();
        Mesh.RecalculateNormals();

        Rend.enabled = true;


        // After a rebuild from DataPoints, the clock is set to the newest age and a four-second
        // sweep is started.
        if (!AnimatedIn)
        {
            OverallTime = Points[Points.Count - 1].Age;
            Animation = Time.time + 4;
        }

        AnimatedIn = true;

        InternalMin = MinValue;
        InternalMax = MaxValue;
    }

    private void Update()
    {
        if (Reenabled)
        {
            // In live mode the fixed dates are cleared so the request uses a rolling span;
            // otherwise the window ends at the playback view time and starts SpanLength seconds
            // earlier in range mode or Timespan seconds earlier otherwise, both formatted in UTC.
            if (TimeControlUI.Instance.ARDIPlaybackEngine.Status == ARDIHistoryPlayback.HistorianStatus.live)
            {
                FixedDateStart = "";
                FixedDateEnd = "";
            }
            else
            {


                if (TimeControlUI.Instance.ARDIPlaybackEngine.Mode == ARDIHistoryPlayback.HistorianMode.range)
                {
                    FixedDateEnd = TimeControlUI.Instance.ARDIPlaybackEngine.CurrentViewTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
                    FixedDateStart = (TimeControlUI.Instance.ARDIPlaybackEngine.CurrentViewTime - new TimeSpan(0, 0, (int)TimeControlUI.Instance.SpanLength)).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }
                else
                {
                    FixedDateEnd = TimeControlUI.Instance.ARDIPlaybackEngine.CurrentViewTime.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
                    FixedDateStart = (TimeControlUI.Instance.ARDIPlaybackEngine.CurrentViewTime - new TimeSpan(0, 0, Timespan)).ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss");
                }
            }

            Reenabled = false;
            Dictionary<string, string> Params = new Dictionary<string, string>();
            Params.Add("id", AssetID.ToString());
            Params.Add("samples", SampleCount.ToString());
            Params.Add("extra", ExtraProperty.ToString());
            if (FixedDateStart != "")
            {
                Params.Add("start", FixedDateStart);
                Params.Add("end", FixedDateEnd);
                // With no fixed dates the default Timespan of 21600 gives a six-hour window.
                TimeDifference = (float)(DateTime.Parse(FixedDateEnd) - DateTime.Parse(FixedDateStart)).TotalSeconds;
            }
            else
            {
                Params.Add("span", Timespan.ToString());
                TimeDifference = Timespan;
            }
            Debug.Log("Sending History Request for Value Ribbon");
            StartCoroutine(FetchAPI("trackobject", Params, NewHistoryData));
        }
        if (RedrawNext)
        {
            Debug.Log("Attempting Redraw!");
            Redraw();
        }

        // A falls from 1 to 0 over four seconds and is mapped into -0.2 to 1.2, so _Transition
        // moves from 1.2 down to -0.2; one second in, A is 0.75 and the value is 0.85. Once the
        // end time passes, -0.2 is set and the sweep stops.
        if (Animation != -1)
        {
            float A = (Animation - Time.time) / 4f;
            if (Time.time > Animation)
                A = -0.2f;
            if (A <= 0f)
                Animation = -1;
            A = Mathf.Lerp(-0.2f, 1.2f, A);
            Rend.material.SetFloat("_Transition", A);
        }




        // Appends the current position only after the transform has moved more than
        // MovementThreshold from the last appended point.
        if (Base != null)
            if ((transform.position - CurrentPosition).magnitude > MovementThreshold)
            {
                CurrentPosition = transform.position;
                AddPointToMesh(CurrentPosition, Value);
            }

        OverallTime += Time.deltaTime;

        if (DM == null)
            DM = DataCore.GetCore().GetComponent<DisplayModeBase>();
    }

    /// <summary>
    /// New points share CurrentMaxAge, and points older than OverallTime minus the window are
    /// dropped from the front: OverallTime 21700 with a 21600 s window drops ages below 100. Redraw
    /// then uses Points as they stand, since AnimatedIn is already true.
    /// </summary>
    private void AddPointToMesh(Vector3 Pos, float Val)
    {
        MovementPoint M = new MovementPoint();
        M.Value = Val;
        M.Position = Pos;
        M.Age = CurrentMaxAge;
        Points.Add(M);
        float Threshold = OverallTime - TimeDifference;
        while (Points.Count > 0 && Points[0].Age < Threshold)
        {
            Points.RemoveAt(0);
        }
        Redraw();
    }

    /// <summary>
    /// Cubic Hermite curve from A at s = 0 to B at s = 1, with each end's tangent taken from that
    /// transform's local X axis scaled by AS or BS.
    /// </summary>
    private Vector3 SimpleSplineSolver(Transform A, float AS, Transform B, float BS, float s)
    {
        float h1 = 2 * (s * s * s) - 3 * (s * s) + 1;          // calculate basis function 1
        float h2 = -(2 * (s * s * s)) + 3 * (s * s);              // calculate basis function 2
        float h3 = s * s * s - 2 * (s * s) + s;          // calculate basis function 3
        float h4 = s * s * s - (s * s);              // calculate basis function 4
        Vector3 p1 = A.position;                    // first point
        Vector3 p2 = B.position;                    // second point
        Vector3 t1 = Matrix4x4.TRS(new Vector3(0, 0, 0), A.rotation, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1f, 0f, 0f)) * AS;
        Vector3 t2 = Matrix4x4.TRS(new Vector3(0, 0, 0), B.rotation, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1f, 0f, 0f)) * BS;
        return h1 * p1 + h2 * p2 + h3 * t1 + h4 * t2;
    }

    /// <summary>
    /// Same curve between plain points; the tangents are the world X axis, giving (AS, 0, 0) and
    /// (BS, 0, 0).
    /// </summary>
    private Vector3 SimpleSplineSolver(Vector3 A, float AS, Vector3 B, float BS, float s)
    {
        float h1 = 2 * (s * s * s) - 3 * (s * s) + 1;          // calculate basis function 1
        float h2 = -(2 * (s * s * s)) + 3 * (s * s);              // calculate basis function 2
        float h3 = s * s * s - 2 * (s * s) + s;          // calculate basis function 3
        float h4 = s * s * s - (s * s);              // calculate basis function 4
        Vector3 p1 = A;                    // first point
        Vector3 p2 = B;                    // second point
        Vector3 t1 = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1f, 0f, 0f)) * AS;
        Vector3 t2 = Matrix4x4.TRS(new Vector3(0, 0, 0), Quaternion.identity, new Vector3(1, 1, 1)).MultiplyPoint(new Vector3(1f, 0f, 0f)) * BS;
        return h1 * p1 + h2 * p2 + h3 * t1 + h4 * t2;
    }

    /// <summary>
    /// Catmull-Rom segment that returns p1 at t = 0 and p2 at t = 1, with p0 and p3 shaping the
    /// curve at its ends.
    /// </summary>
    private Vector3 SplineSolver(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float x = 0;
        float y = 0;
        float z = 0;
        float t2 = t * t;
        float t3 = t2 * t;
        x = 0.5f * ((2f * p1.x) + (-p0.x + p2.x) * t + (2 * p0.x - 5 * p1.x + 4 * p2.x - p3.x) * t2 + (-p0.x + 3 * p1.x - 3 * p2.x + p3.x) * t3);
        y = 0.5f * ((2f * p1.y) + (-p0.y + p2.y) * t + (2 * p0.y - 5 * p1.y + 4 * p2.y - p3.y) * t2 + (-p0.y + 3 * p1.y - 3 * p2.y + p3.y) * t3);
        z = 0.5f * ((2f * p1.z) + (-p0.z + p2.z) * t + (2 * p0.z - 5 * p1.z + 4 * p2.z - p3.z) * t2 + (-p0.z + 3 * p1.z - 3 * p2.z + p3.z) * t3);


        return new Vector3(x, y, z);
    }
    #region IUpdatable
    /// <summary>
    /// Passes the display mode's current view range to the material as _MinRange and _MaxRange.
    /// </summary>
    public override void UpdateRequired()
    {
        if (DM == null)
            DM = DataCore.GetCore().GetComponent<DisplayModeBase>();
        Vector2 Range = DM.ViewRange;
        Rend.material.SetFloat("_MinRange", Range.x);
        Rend.material.SetFloat("_MaxRange", Range.y);
    }

    /// <summary>
    /// Value range found by the last Redraw; before any redraw it is the pair 99999 and -99999.
    /// </summary>
    public override Vector2 GetRange()
    {
        return new Vector2(MinValue, MaxValue);
    }

    #endregion
    #region IDisplayModeAware

    float MinValue = 99999f;
    float MaxValue = -99999f;

    /// <summary>
    /// Changing enabled runs OnEnable, which queues a refetch, or OnDisable, which destroys the
    /// mesh object.
    /// </summary>
    public override void Activate()
    {
        Debug.Log("Activating Value Ribbon!");
        enabled = true;
    }
    public override void Deactivate()
    {
        enabled = false;
    }

    /// <summary>
    /// Any exception raised while setting the texture is swallowed.
    /// </summary>
    public override void SetResponseTexture(Texture2D Tex)
    {
        try
        {
            if (Rend != null)
                Rend.material.mainTexture = Tex;
        }
        catch { };
    }
    #endregion

    public float MovementThreshold = 1f;


    /// <summary>
    /// Clearing AnimatedIn makes the next Redraw rebuild from DataPoints and replay the sweep.
    /// While comparing, the mesh is torn down and nothing is refetched; otherwise, if this object
    /// is active, the mesh is torn down and a new history request is queued.
    /// </summary>
    public void TimeUpdated()
    {
        AnimatedIn = false;
        if (TimeControlUI.Instance.ARDIPlaybackEngine.Comparing)
        {
            if (Base != null)
            {
                Destroy(Base);
                Base = null;
            }
            Filt = null;
            Rend = null;
            return;
        }

        if (gameObject.activeSelf)
        {
            if (Base != null)
            {
                Destroy(Base);
                Base = null;
            }
            Filt = null;
            Rend = null;
            Reenabled = true;
        }
    }
}
