/*
 * Builds a trail mesh that follows this object as it moves. Start slices the object's own mesh
 * along `axis` into a cross-section outline, unless `ShowPreview` is set, in which case it only
 * builds a one-off extruded sample under this object. While tracking, Update records a timestamped
 * position each time the object has moved and the sample interval has passed, then calls Refresh.
 * Refresh rebuilds the whole mesh from every stored position and places it on a separate object at
 * the world origin. Positions flagged Broken leave a gap in the trail. OnEnable and OnDisable
 * reset the recorded history.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Slicing;

public class Trailer : MonoBehaviour
{
    /// <summary>
    /// Used both as the slicing axis passed to ModelSlice and as the direction the preview is
    /// extruded along.
    /// </summary>
    public Vector3 axis = new Vector3(0, 1.0f, 0);
    public float Extrude = 2;
    /// <summary>
    /// Passed to ModelSlice as Percentage, so it chooses where along `axis` the cross-section is
    /// taken.
    /// </summary>
    public float cut=0.5f;

    /// <summary>
    /// Samples per second: a new position is taken only once (Time.time - LastSample) * SampleRate
    /// exceeds 1. For example, 4 means more than 0.25 seconds must pass between samples.
    /// </summary>
    public float SampleRate = 1;
    /// <summary>
    /// While false, Update records nothing and sets Broken, so the first sample after tracking
    /// resumes opens a gap.
    /// </summary>
    public bool Tracking = true;
    public Color Colour = new Color(0.0f,0.8f,0.0f,0.5f);
    public bool ShowPreview = false;
    Vector3 LastPosition;
    Vector3 InitialPosition;
    Vector3 InitialUpPosition;

    Slicing.Outline Out;
    GameObject G;
    float StartTime = -1;
    float InitialTime;
    Quaternion InitialRotation = Quaternion.identity;
    float LastSample = -1;

    public Material FancyMaterial;

    /// <summary>
    /// Copied onto the next recorded Position, then cleared. It is also cleared whenever the object
    /// stays still in a frame.
    /// </summary>
    public bool Broken = false;

    /// <summary>
    /// One recorded sample: the time it was taken, the world position and rotation of the ring, and
    /// whether faces joining it to the previous ring are skipped.
    /// </summary>
    class Position
    {
        public float Tm;
        public Vector3 Pos;

        public bool Broken = false;
        public Quaternion Rotation = Quaternion.identity;

        public Position(float T, Vector3 P)
        {
            Pos = P;
            Tm = T;
        }
        public Position(float T, Vector3 P,Quaternion Q)
        {
            Pos = P;
            Tm = T;
            Rotation = Q;
        }
    }
    /// <summary>
    /// Grows by one entry per sample and is cleared only by OnEnable or OnDisable, so Refresh's
    /// work grows with the trail's length.
    /// </summary>
    List<Position> Positions = new List<Position>();
    /// <summary>
    /// The Start sequence is: remember the start position and time, then either build the preview
    /// and stop, or slice the outline and record the first sample.
    /// </summary>
    void Start()
    {
       InitialUpPosition = transform.up;
       LastPosition = transform.position;
       InitialUpPosition = transform.position;
       StartTime = Time.time;

        if (ShowPreview)
        {

            Preview();
            return;
        }

        MeshRenderer r =  GetComponent<MeshRenderer>();
        MeshFilter f = GetComponent<MeshFilter>();
        ModelSlice B = new ModelSlice();
        B.mesh = f.sharedMesh;
        B.Percentage = cut;
        
        B.Axis = axis;
        B.Smoothing = false;
        // Refresh turns every stored position into a copy of this outline. It relies on Start
        // having set it, which the preview path skips.
        Out = B.GetOutline();
        LastSample = Time.time;
        InitialRotation = transform.rotation;
        Positions.Add(new Position(LastSample, transform.position,transform.rotation));
  
    }

      
 /// <summary>
 /// Destroying the trail object makes the next Refresh create a new one.
 /// </summary>
 void OnDisable()
        {
        if (G != null)
        {
            Debug.LogWarning("Disabling Trailer Functions");

            GameObject.Destroy(G);

            Positions.Clear();
        }
    }
    /// <summary>
    /// Unity calls OnEnable before Start, so on the first enable InitialRotation is still identity
    /// for this seed position. Start then appends its own sample.
    /// </summary>
    void OnEnable()
    {
        Debug.LogWarning("Enabling Trailer Functions");


        StartTime = Time.time;
        Positions.Clear();

        Positions.Add(new Position(Time.time, transform.position,InitialRotation));

        InitialTime = Time.time;
        LastPosition = transform.position;
    }

    /// <summary>
    /// Each ring is the outline transformed by one stored position. Faces join each ring to the one
    /// before it, and the result is written into G's mesh.
    /// </summary>
    void Refresh()
    {
        if (G == null)
        {
            G = new GameObject();
            G.transform.position = Vector3.zero;
            G.transform.localRotation = Quaternion.identity;
            G.transform.localScale = Vector3.one;
        }

        MeshRenderer r = G.GetComponent<MeshRenderer>();
        MeshFilter f = G.GetComponent<MeshFilter>();
        if (r == null)
        {
            r = G.AddComponent<MeshRenderer>();
        }
        if (f == null)
        {
            f = G.AddComponent<MeshFilter>();
        }

        List<Vector3> Vectors = new List<Vector3>();
        List<int> Indexes = new List<int>();


        List<Vector2> VX = new List<Vector2>();

        Vector3 Center = Vector3.zero;

        Vector3 Scale = G.transform.lossyScale;

        Vector3 Off = Vector3.zero;
        if (axis.x != 0) { Off.x = Extrude / (axis.x * Scale.x); }
        if (axis.y != 0) { Off.y = Extrude / (axis.y * Scale.y); }
        if (axis.z != 0) { Off.z = Extrude / (axis.z * Scale.z); }
        float OffTotal = Off.magnitude;
        float add = Out.OffsetLength;

        foreach (Vector3 V in Out.Vectors)
        {
            Center += V;
        }

        // Spreads the V texture coordinate evenly over the outline vertices. With 4 vertices, they
        // get V = 0, 0.25, 0.5 and 0.75.
        float step = 1.0f / (Out.Vectors.Length);
        Center /= Out.Vectors.Length;
        // The number of vertices per ring, which is also the index offset from a vertex to its
        // twin in the next ring.
        int indexstart = Out.Vectors.Length;
        int EdgeCount = 0;

        // Elapsed time since StartTime. It normalises each sample's time into the U coordinate.
        float ts = Time.time - StartTime;

        Position lastposition = Positions.Last();
        foreach (Position p in Positions)
        {
            // Places the outline at the sample's position and rotation, after scaling it by this
            // object's current lossyScale.
            Matrix4x4 M = Matrix4x4.TRS(p.Pos,p.Rotation, Vector3.one) * Matrix4x4.TRS(Vector3.zero,Quaternion.identity,transform.lossyScale);
            int u = 0;
            // For example, with StartTime 10, now 14 and a sample at 12, U is 0.5. The newest ring
            // is forced to U 0 below.
            float time = (p.Tm - StartTime) / (ts);

            if (p == lastposition)
            {
                time = 0;
            }
            foreach (Vector3 V in Out.Vectors)
            {
                Vectors.Add(M.MultiplyPoint(V));
                VX.Add(new Vector2(time, u * step));
                u++;
            }

            // True from the second ring on. EdgeCount points at the previous ring, and EdgeCount +
            // indexstart points at the ring just added.
            if (Vectors.Count > indexstart)
            {
                // Advancing EdgeCount without adding triangles leaves this ring unconnected to the
                // previous one.
                if (p.Broken)
                {
                    EdgeCount += indexstart;
                    continue;
                }
                foreach (Vector2 edges in Out.Edges)
                {
                    if (edges.x != -1 && edges.y != -1)
                    {
                        // N runs along the outline edge and M1 runs toward the next ring. Their
                        // cross product W is a candidate face normal.
                        Vector3 N = Vectors[(int)edges.y + EdgeCount] - Vectors[(int)edges.x + EdgeCount];
                        Vector3 M1 = Vectors[(int)edges.x + indexstart + EdgeCount] - Vectors[(int)edges.x + EdgeCount];
                        Vector3 W = Vector3.Cross(N, M1);


                        // Checks whether W points away from the ring's transformed centre. The
                        // triangle winding is chosen so that faces point outward.
                        if ((Vectors[(int)edges.x + EdgeCount] + W - M.MultiplyPoint(Center)).sqrMagnitude > (Vectors[(int)edges.x + EdgeCount] - M.MultiplyPoint(Center)).sqrMagnitude)
                        {
                         
                            // With 4-vertex rings and edge (0,1) on the first pair, this emits
                            // triangles 0,1,4 and 1,5,4.
                            Indexes.Add((int)edges.x + EdgeCount);
                            Indexes.Add((int)edges.y + EdgeCount);

                            Indexes.Add((int)edges.x + indexstart + EdgeCount);

                            Indexes.Add((int)edges.y + EdgeCount);

                            Indexes.Add((int)edges.y + indexstart + EdgeCount);
                            Indexes.Add((int)edges.x + indexstart + EdgeCount);

                        }
                        else
                        {

                            Indexes.Add((int)edges.y + EdgeCount);
                            Indexes.Add((int)edges.x + EdgeCount);

                            Indexes.Add((int)edges.x + indexstart + EdgeCount);

                            Indexes.Add((int)edges.y + EdgeCount);

                            Indexes.Add((int)edges.x + indexstart + EdgeCount);

                            Indexes.Add((int)edges.y + indexstart + EdgeCount);
                        }

                    }
                }
                // Moves the base to the ring just processed, so the next ring connects to it.
                EdgeCount += indexstart;
            }
        }
            Mesh M2;
        
        if (f.sharedMesh == null)
        {
            M2 = new Mesh();
        }
        else
        {
            M2 = f.sharedMesh;
        }

        // Sixteen-bit indices can address only 65536 vertices, so larger trails switch to 32-bit
        // indices.
        if (Vectors.Count > 65535)
        {
            M2.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        }
        M2.vertices = Vectors.ToArray();
        M2.SetTriangles(Indexes.ToArray(),0);
        M2.uv = VX.ToArray();
      
        M2.RecalculateBounds();
        M2.RecalculateNormals();

        M2.name = gameObject.name + " Trail";
        if (f.sharedMesh == null)
        {
            f.sharedMesh = M2;
        }


        if (FancyMaterial == null)
        {
            FancyMaterial = Resources.Load("Materials/Trail") as Material;
        }
        if (FancyMaterial != null)
        {
            r.sharedMaterials = new Material[] { FancyMaterial };
            // The tint goes through a property block, so the shared material is used without being
            // instanced.
            MaterialPropertyBlock Block = new MaterialPropertyBlock();
            Block.SetColor("_TintColor", Colour);
            r.SetPropertyBlock(Block);

        }

    }
    /// <summary>
    /// Builds a single extruded slab from the outline under a child object. It has two rings, the
    /// original outline and a copy shifted along `axis`, joined with the same outward-winding test
    /// as Refresh.
    /// </summary>
    void Preview()
    {
        MeshRenderer r = GetComponent<MeshRenderer>();
        MeshFilter f = GetComponent<MeshFilter>();
        ModelSlice B = new ModelSlice();
        B.mesh = f.sharedMesh;
        B.Percentage = cut;
        B.Axis = axis;
        B.Smoothing = false;

        GameObject Temporary = new GameObject();
        Temporary.transform.SetParent(transform);
        Temporary.transform.localPosition = Vector3.zero;
        Temporary.transform.localRotation = Quaternion.identity;
        Temporary.transform.localScale = Vector3.one;
        MeshRenderer R = Temporary.AddComponent<MeshRenderer>();
        MeshFilter F = Temporary.AddComponent<MeshFilter>();

        Outline O = B.GetOutline();

      

        Mesh M = new Mesh();




        List<Vector3> Vectors = new List<Vector3>();
        List<int> Tries = new List<int>();
        Vector3 Center = Vector3.zero;

        Vector3 Scale = Temporary.transform.lossyScale;

        Vector3 Off = Vector3.zero;
        // Divides by scale so the extrusion is measured in world units. With axis (0,1,0), Extrude
        // 2 and scale y 2, Off.y is 1.
        if (axis.x != 0) { Off.x = Extrude / (axis.x * Scale.x); }
        if (axis.y != 0) { Off.y = Extrude / (axis.y * Scale.y); }
        if (axis.z != 0) { Off.z = Extrude / (axis.z * Scale.z); }

       float OffTotal = Off.magnitude;
        OffTotal += O.OffsetLength;
        foreach (Vector3 V in O.Vectors)
        {
            Vectors.Add(V);
            Center += V;
        }
        Center /= O.Vectors.Length;
        int indexstart = Vectors.Count;


        foreach (Vector3 V in O.Vectors)
        {
            Vectors.Add(V + (axis * OffTotal));
        }
        
        foreach (Vector2 edges in O.Edges)
        {
     
                Vector3 N = Vectors[(int)edges.y] - Vectors[(int)edges.x];
                Vector3 M1 = Vectors[(int)edges.x+indexstart] - Vectors[(int)edges.x];
                Vector3 W = Vector3.Cross(N, M1);


            if ((Vectors[(int)edges.x] + W - Center).sqrMagnitude > (Vectors[(int)edges.x] - Center).sqrMagnitude)
            {
                Tries.Add((int)edges.x);
                Tries.Add((int)edges.y);

                Tries.Add((int)edges.x + indexstart);

                Tries.Add((int)edges.y);

                Tries.Add((int)edges.y + indexstart);
                Tries.Add((int)edges.x + indexstart);

            } else
            {

                Tries.Add((int)edges.y);
                Tries.Add((int)edges.x);

                Tries.Add((int)edges.x + indexstart );

                Tries.Add((int)edges.y);

                Tries.Add((int)edges.x + indexstart);

                Tries.Add((int)edges.y + indexstart);
            } 
        }
        
        M.vertices = Vectors.ToArray();
        M.SetTriangles(Tries.ToArray(), 0);
        M.RecalculateBounds();
        M.RecalculateNormals();

        M.name = "Extruded Split Sample";
        F.sharedMesh = M;
        if (FancyMaterial != null)
        {
            R.material = FancyMaterial;

        }
    }
    /// <summary>
    /// Update only samples when the object has moved since the last recorded sample and the sample
    /// interval has passed.
    /// </summary>
    void Update()
    {
        if (ShowPreview)
        {
            return;
        }







        if (!Tracking)
        {
            Broken = true;
            return;
        }
        






        if (transform.position != LastPosition)
        {

            if ((Time.time - LastSample) * SampleRate > 1 / (1))
            { 
            // Uses InitialRotation rather than the current rotation, so every ring keeps the
            // orientation it had at start.
            Position P = new Position(Time.time, transform.position,InitialRotation);

                P.Broken = Broken;

            Positions.Add(P);

            Refresh();
            LastSample = Time.time;
            LastPosition = transform.position;

                Broken = false;
            }
        } else
        {
            // If the object did not move this frame, any pending gap is dropped and the next
            // sample connects normally.
            if (Broken)
            {
                Broken = false;

            }
        }
    }
}
