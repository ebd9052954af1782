using System.Collections.Generic;
using System;
using System.Threading;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif
public class SurfaceGuidedVoxelSystem : DisplayComplexData {


    public VoxelDataSource Src;

    private int ValueIndex = 0;
    public float DepthScaling = 0.25f;
    public List<ColourMap> ClrMap = new List<ColourMap>();
    public Vector2 VisThreshold = new Vector2(-1.0f, 10000);
    public Vector2 XThreshold = new Vector2(-1.0f, 10000);
    public Vector2 YThreshold = new Vector2(-1.0f, 10000);
    public Vector2 ZThreshold = new Vector2(-1.0f, 10000);
    public float UVPadding = 0.0f;

    private Dictionary<int, Color> ColourMapping = new Dictionary<int, Color>();
    public bool Changed = false;
    public bool Reset = false;

    public bool Reloaded = false;
    public bool WaitForSourceMesh = false;
    public bool TopDown = false;
    public bool Flat;

    public string PropertyName = "Material";
    public string SecondaryProperty = "";
    public string LayerHeightProperty = "";
    public bool Smooth = true;
    private float ChangeQueued = -1; 

    private Mesh _Surface;
    public List<String> PendingPlanes = new List<string>();

    private Vector3[] Verts;
    private int[] Tris;
    private Vector2[] UVs;
    private Vector3[] Normals;

    private List<SurfaceGuidedVoxelChunk> Chunks = new List<SurfaceGuidedVoxelChunk>();
    public List<SurfaceGuidedVoxelMaskPlane> MaskingPlanes = new List<SurfaceGuidedVoxelMaskPlane>();
    private List<GameObject> ChildObjects = new List<GameObject>();
    private int NoticeID = -1;
    private List<SubmeshDetail> Meshes = new List<SubmeshDetail>();

    private ColourLookupTable ClrLookup;
    private ColourLookupTable DefaultClrLookup;
    private MeshRenderer BaseRenderer;
    private DisplayModeBase DMB;

    Vector2 OldXBounds = Vector2.zero;
    Vector2 OldYBounds = Vector2.zero;
    Vector2 OldZBounds = Vector2.zero;
    Vector2 OldValBounds = Vector2.zero;

    bool DiscreteMode = true;

    public bool UseMasks = true;

    private float RecheckTimer = -1;

    // Use this for initialization
    void Start () {

        OldXBounds = XThreshold;
        OldYBounds = YThreshold;
        OldZBounds = ZThreshold;
        OldValBounds = VisThreshold;

        WasSmooth = Smooth;
        WasFlat = Flat;
	}

	
    void OnDestroy()
    {
    }

    public bool FilterOnSecondary
    {
        get
        {
            if (ValueIndex == 0) return false;
            else return true;
        }
        set
        {
            if (!value) ValueIndex = 0;
            else ValueIndex = 1;
        }
    }

    private float Area(Vector2 p1, Vector2 p2, Vector2 p3)
    {
        Vector2 v1 = p1 - p3;
        Vector2 v2 = p2 - p3;

        return (v1.x * v2.y - v1.y * v2.x) / 2.0f;
    }

    /// <summary>
    /// Determines a position on the models surface by a given UV position
    /// </summary>
    /// <param name="uv">UV position to project from</param>
    /// <returns>The coordinate position of the underlying surface</returns>
    private Vector3 CalculateSurfacePoint(Vector2 uv, out Vector3 nml)
    {
        for (int i = 0; i < Tris.Length; i += 3)
        {
            Vector2 n1 = UVs[Tris[i]];
            Vector2 n2 = UVs[Tris[i + 1]];
            Vector3 n3 = UVs[Tris[i + 2]];

            float A = Area(n1, n2, n3);

            if(A != 0)
            { 
                float a1 = 0, a2 = 0, a3 = 0;
        
                a1 = Area(n2, n3, uv) / A;
            
                if (a1 >= 0)
                { 
                    a2 = Area(n3, n1, uv) / A;
            
                    if (a2 >= 0)
                    { 
                        a3 = Area(n1, n2, uv) / A;
                        if (a3 >= 0)
                        {
                            Vector3 result = a1 * Verts[Tris[i]] + a2 * Verts[Tris[i + 1]] + a3 * Verts[Tris[i + 2]];
                            nml = a1 * Normals[Tris[i]] + a2 * Normals[Tris[i + 1]] + a3 * Normals[Tris[i + 2]];
                            return result;
                        }
                    }
                }
            
            }
        }

        Vector2 displacement = new Vector2(0.5f, 0.5f) - uv;

        if(displacement.magnitude > 0.02f)
        {
            nml = Vector3.zero;
            displacement *= 0.025f;

            return CalculateSurfacePoint(uv + displacement,out nml);
        }

        nml = Vector3.zero;

        return new Vector3(-9999, -9999, -9999);
    }

    private bool Visible(int x, int y, int z, Voxel V)
    {
        if (x <= XThreshold.x || x >= XThreshold.y) return false;
        if (y <= YThreshold.x || y >= YThreshold.y) return false;
        if (z <= ZThreshold.x || z >= ZThreshold.y) return false;


        if (V.Contents[ValueIndex] <= VisThreshold.x || V.Contents[ValueIndex] >= VisThreshold.y) return false;

        if (V.Contents[ValueIndex] == -9998.4f) return false;

        if(UseMasks)
        for(int Plane = 0;Plane < MaskPlanes.Length; Plane++)
        {
            if (MaskPlanes[Plane].GetDistanceToPoint(V.Center) < 0) return false;
        }

        return true;
              
    }

    private DisplayModeInfo DispMode;
    public Vector3 DataScale
    {
        get { return Src.Scale; }
        set
        {
            if(Src.Scale.x != value.x || Src.Scale.y != value.y)
            {
                UnityEngine.Debug.LogError("Voxel System Resolution Changed - " + value + " vs " + Src.Scale);
                Src.Scale = value;
                Src.Reload();
                Changed = true;
                Reset = true;
                if (!Building) Meshes.Clear();

            }
        }
    }

    public int DataWidth { get { return Src.Width; } }
    public int DataHeight { get { return Src.Height; } }
    public int DataDepth { get { return Src.Depth; } }


    private Plane[] MaskPlanes = new Plane[0];


    [Serializable]
    public class ColourMap
    {
        public int Number;
        public Color Colour;
    }

    private class Voxel
    {
        public Vector3 Center = new Vector3(20f, 10f, 450f);

        public List<MeshVertexReference> Verts;


        public List<int> Contributions;

        public Vector3 Pos = Vector3.zero;
        public Vector2 Contents = Vector2.zero;

        public bool Removed = false;


        public void AddSharpVerts(int m,int x,float B = -1)
        {

            
            if (Verts == null) Verts = new List<MeshVertexReference>();
            Verts.Add(new MeshVertexReference((byte)m, (ushort)x));
            Verts.Add(new MeshVertexReference((byte)m, (ushort)(x + 1)));
            Verts.Add(new MeshVertexReference((byte)m, (ushort)(x + 2)));
            Verts.Add(new MeshVertexReference((byte)m, (ushort)(x + 3)));
    
        }


        public Vector3 AddSmoothVert(int m,int x,float B = -1)
        {
            if (Verts == null) Verts = new List<MeshVertexReference>();
            Verts.Add(new MeshVertexReference((byte)m, (ushort)x));

            if (B >= 0)
            {
                if (Contributions == null) Contributions = new List<int>();

                if(Contributions.Count == 0) Contributions.Add((int)B);
            }

            return Center;
        }

        public void Clear()
        {
            Verts = null;
            Contributions = null;
            Removed = false;
        }
    }

    private class MeshVertexReference
    {
        public MeshVertexReference(byte m, ushort vn)
        {
            MeshNumber = m;
            VertexNumber = vn;
        }
        public byte MeshNumber;
        public ushort VertexNumber;
        
    }

    private class SubmeshDetail
    {
        public List<Vector3> Vts = new List<Vector3>();
        public List<int> Tri = new List<int>();
        public List<Color> Colours = new List<Color>();
        public List<Vector2> UVSet = new List<Vector2>();
    }

    private Voxel[,,] Voxels;
    private Vector3[,] PointPoolPos;
    private Vector3[,] PointPoolNml;
    private float[,,] PointPoolZ;

    void Update () {

        if(RecheckTimer > 0)
        {
            RecheckTimer = -1;
            CheckForVisionChanges();
        }

		if(BaseRenderer == null)
        {
            BaseRenderer = gameObject.GetComponent<MeshRenderer>();
        }
		
        if(BaseRenderer != null)
        if(BaseRenderer.material.shader.name.Contains("SGVS") == false)
        {
            ReassignShaders();
        }

		
        Reloaded = false;

        if (Ready)
        {
            Ready = false;
            RegenerateMeshes();
            Reloaded = true;
        }

        if(WaitForSourceMesh)
        {
            if(Src.MeshIsReady)
            {
                WaitForSourceMesh = false;
                Reloaded = false;
                BuildVoxels();
            }
        }

        if(ChangeQueued != -1)
        {
            if(ChangeQueued < Time.time)
            {
                ChangeQueued = -1;
                Reloaded = false;
                if (Reset && !Building) { Voxels = null; Reset = false; }
                BuildVoxels();
            }
        }

        if(UseMasks)
        foreach(SurfaceGuidedVoxelMaskPlane MP in MaskingPlanes)
            {
                if(MP.MajorChanges)
                {
                    MP.MajorChanges = false;
                    if (IsPlaneRelevant(MP))
                    {
                        CheckForVisionChanges();
                    }       
                    else UnityEngine.Debug.Log("Plane Modification Not Relevant - Outside Bounnds");
                }
            }
        

        if(Changed)
        {
            ChangeQueued = Time.time + 0.25f;
            Changed = false;
        }

        if(Reset && !Building)
        {
            Voxels = null;
            Reloaded = false;
            BuildVoxels();
            Reset = false;
        }
	

        if(OldXBounds != XThreshold || OldYBounds != YThreshold || OldZBounds != ZThreshold || OldValBounds != VisThreshold)
        {
            OldXBounds = XThreshold;
            OldYBounds = YThreshold;
            OldZBounds = ZThreshold;
            OldValBounds = VisThreshold;
            CheckForVisionChanges();
        }

        if (Flat != WasFlat)
        {
            WasFlat = Flat;
            UnityEngine.Debug.Log("Flat State Changed!");
            Changed = true;
        }

        if(Smooth != WasSmooth)
        {
            WasSmooth = Smooth;
            UnityEngine.Debug.Log("Smooth State Changed!");
            Changed = true;
        }

    }

    private void CheckForVisionChanges()
    {
        bool Change = false;
        RecheckTimer = -1;
        if (FilterOnSecondary == false) //Prepare Mask Planes!
        {
            MaskPlanes = new Plane[MaskingPlanes.Count];
            for (int i = 0; i < MaskingPlanes.Count; i++)
            {
                Vector3 Nml = MaskingPlanes[i].ForwardVector();
                MaskPlanes[i] = new Plane(transform.InverseTransformVector(Nml), transform.InverseTransformPoint(MaskingPlanes[i].PlaneReference.transform.position));
            }
        }

        if (Voxels == null) return;

        try
        { 
        //Rapid evaluate if there are suble changes that might be missed!
        foreach (Voxel v in Voxels)
        {
            if (Visible((int)v.Pos.x, (int)v.Pos.y, (int)v.Pos.z, v) != !v.Removed) //changed state
            {
                Change = true;
                break;
            }
        }
        }
        catch
        {
            Change = false;
        }

        if (Change)
            ChangeQueued = Time.time + 0.50f;
    }
    /// <summary>
    /// Detects whether a given plane impacts the vision mode
    /// </summary>
    /// <param name="MP"></param>
    /// <returns></returns>
    private bool IsPlaneRelevant(SurfaceGuidedVoxelMaskPlane MP)
    {
        Vector3[] Points = { transform.TransformPoint(Boundary.min)
                            ,transform.TransformPoint(Boundary.max)
                            ,transform.TransformPoint(new Vector3(Boundary.min.x,Boundary.min.y,Boundary.max.z))
                            ,transform.TransformPoint(new Vector3(Boundary.min.x,Boundary.max.y,Boundary.max.z))
                            ,transform.TransformPoint(new Vector3(Boundary.max.x,Boundary.min.y,Boundary.max.z))
                            ,transform.TransformPoint(new Vector3(Boundary.max.x,Boundary.min.y,Boundary.min.z))
                            ,transform.TransformPoint(new Vector3(Boundary.min.x,Boundary.max.y,Boundary.min.z))
                            ,transform.TransformPoint(new Vector3(Boundary.max.x,Boundary.max.y,Boundary.min.z)) };//Voxel System Corners
        Plane P = new Plane(MP.ForwardVector(), MP.PlaneReference.transform.position);

        foreach(Vector3 Pt in Points)
        {
            if (P.GetDistanceToPoint(Pt) < 0) return true;
        }

        return false;
    }


    private Bounds Boundary = new Bounds();

    void BuildVoxels()
    {

        if(Building == false)
        {
            DisplayModeBase DMB = null;
            if (DMB == null) DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

            PropertiesAvailable.Clear();
            
            foreach(string s in Src.Channels)
            {
                PropertiesAvailable.Add(s);
                DisplayModeInfo DMI = new DisplayModeInfo();
                DMI.Name = s;
                DMI.MinRange = 0.5f;
                DMI.RangeStyle = DisplayModeInfo.RangeType.floating;
                DMI.Title = s;
                DMI.ReplaceOthers = false;
                DMI.DefaultRange = new Vector2(0.0f, 100.0f);
                DMI.Overlay = DisplayModeInfo.OverlayMode.scale;
                DMI.ScaleImage = (Texture2D)Resources.Load("Ixvolix/SGVS/virdis");
                DMI.Style = DisplayModeInfo.ViewStyle.plain;
                DMI.DifferentialScaleImage = DMB.DefaultDiffScale;

                bool Found = false;

                foreach (DisplayModeInfo DM in DMB.DisplayModes)
                {
                    if (DM.Name == s)
                    {
                        Found = true;
                        break;
                    }
                }

                foreach(VisionModeUI.OtherMode OM in DMB.UI.OtherModes)
                {
                    if(OM.Name == s)
                    {
                        Found = true;
                        break;
                    }
                }

                if(!Found) DMB.UI.OtherModes.Add(new VisionModeUI.OtherMode("Voxels", DMI,gameObject));

            }

            DMB.UI.RefreshList();

            if(_Surface == null)
            {
                _Surface = gameObject.GetComponent<MeshFilter>().sharedMesh;
            }

            NoticeID = NoticeManager.Add("Loading " + gameObject.name + " Voxels", "Processing", "");
            Tris = _Surface.triangles;
            Verts = _Surface.vertices;
            UVs = _Surface.uv;
            Normals = _Surface.normals;

            Building = true;
            Ready = false;

            if (UseMasks)
            { 
                MaskPlanes = new Plane[MaskingPlanes.Count];
                for (int i = 0; i < MaskingPlanes.Count; i++)
                {
                    Vector3 Nml = MaskingPlanes[i].ForwardVector();
                    MaskPlanes[i] = new Plane(transform.InverseTransformVector(Nml), transform.InverseTransformPoint(MaskingPlanes[i].PlaneReference.transform.position));
                }
            }
            else
            {
                MaskPlanes = new Plane[0];
            }

            if(DefaultClrLookup == null)
            { 
                ARDIServer Server = DataCore.GetCore().GetComponent<ARDIServer>();
                //Patch for ColourLookupTable
                foreach (DisplayModeInfo DMI in DMB.DisplayModes)
                {
                    if (DMI.Name == PropertyName)
                    {
                        if (DMI.ColourLookup != null)
                        {
                            UnityEngine.Debug.Log("Found Colour Lookup Details on " + PropertyName);
                            ClrLookup = DMI.ColourLookup;
                            DefaultClrLookup = DMI.ColourLookup;
                        }
                        DispMode = DMI;
                        UnityEngine.Debug.Log("Found Display Mode Info on " + PropertyName);
                        break;
                    }
                }
            }

            foreach (GameObject o in ChildObjects)
            {
                o.SetActive(false);
            }


            GetComponent<MeshRenderer>().enabled = false;

            ActiveThread = new Thread(Construct);
            ActiveThread.Start();
       }
    }

    static Thread ActiveThread;


    void Construct()
    {

        UnityEngine.Debug.LogWarning("Rebuilding Voxel System");
        Meshes.Clear();
        Changed = false;

        float[,,] Vals = Src.GetVoxelData(PropertyName);

        bool PrimaryFlat = Src.IsFlat(PropertyName);

        float[,,] SecondaryVals = new float[0, 0, 0];
        bool UsingSecondaryValues = false;
        bool SecondaryFlat = false;
        LayerHeightProperty = Src.LayerHeightChannel;

        if (this.SecondaryProperty == "") this.SecondaryProperty = LayerHeightProperty;
        if (this.SecondaryProperty == "") this.SecondaryProperty = this.PropertyName;

        if(this.SecondaryProperty != "")
        {
            UsingSecondaryValues = true;

            if (this.SecondaryProperty == this.PropertyName)
            {
                SecondaryVals = Vals;
            }
            else
            {
                SecondaryVals = Src.GetVoxelData(SecondaryProperty);
                SecondaryFlat = Src.IsFlat(SecondaryProperty);
            }
        }
        int d = Src.Depth;
        int h = Src.Height;
        int w = Src.Width;

        //Beware off by one on diminsion maximums
        int wLio = w - 1;
        int hLio = h - 1;
        int dLio = d - 1;

        //Padding Values
        int wdi = w;
        int ddi = d;
        int hei = h;

        if (Smooth)
        {
            if (d == 1) ddi = 2;
            if (h == 1) hei = 2;
            if (w == 1) wdi = 2;
        }

        int c = 0;

        if (Voxels == null)
        {
          
            float[,,] Vals2 = null;
            if(LayerHeightProperty != "")
            {
                if (LayerHeightProperty == SecondaryProperty) Vals2 = SecondaryVals;
                else Vals2 = Src.GetVoxelData(LayerHeightProperty);
            }

            UnityEngine.Debug.Log("Determining Voxel Surface Placement");
            Voxels = new Voxel[wdi, hei, ddi];

            UnityEngine.Debug.Log("Creating Voxel System @ " + wdi + " " + hei + " " + ddi);

            if (Smooth) UnityEngine.Debug.Log("  Smooth System");
            if (Flat) UnityEngine.Debug.Log("  Flat System");

            Vector3 tRp = Vector3.zero;
            Vector3 tRv = Vector3.zero;

            //w+1 / h+1 for vertex count

            PointPoolPos = new Vector3[w + 1, h + 1];

            PointPoolNml = new Vector3[w + 1, h + 1];


            PointPoolZ = new float[w + 1, h + 1, d + 1];

            int CWa = 0;
            int CHa = 0;
            int CDa = 0;

            float EscalationV = 1 - 2*UVPadding;


            float Xe = (EscalationV / (w + 1));

            float Ye = (EscalationV / (h + 1));

            UnityEngine.Debug.Log("Generating Surface Points...");
            for (int x = 0; x < w + 1; x++)
            {
            
                for (int y = 0; y < h + 1; y++)
                {

                    Vector3 dp;

                    dp = Src.CalculateSurfacePoint(new Vector2(UVPadding + ((float)x) * Xe , (UVPadding + (float)y * Ye)), out tRv);

                    PointPoolPos[x, y] = dp;
                    PointPoolNml[x, y] = tRv;

                    if (TopDown) PointPoolNml[x, y] = -tRv;

                }

                UnityEngine.Debug.Log("Completed Row " + x);

            }
            UnityEngine.Debug.Log("Calculated Surface Points");

            Vector3 Divvy = new Vector3(0.25f, 0.25f, 0.25f);

            byte[,,] ValuesCounted = new byte[w + 1, h + 1, d + 1];
        
           
            float zval_s = 0.0f;
            float zval = 0.0f;

            //Generate Voxel Centers
            for (int x = 0; x < wdi; x++) //+1 to catch max voxels
            {
                CWa = x;
                if (x >= w) CWa = w - 1;

                for (int y = 0; y < hei; y++)
                {
                    CHa = y;
                    if (y >= h) CHa = h - 1;

                    tRp = Vector3.Scale(((PointPoolPos[CWa, CHa] + PointPoolPos[CWa + 1, CHa] + PointPoolPos[CWa, CHa + 1] + PointPoolPos[CWa + 1, CHa + 1])), Divvy);
                    Vector3 nmlsum = Vector3.Scale(((PointPoolNml[CWa, CHa] + PointPoolNml[CWa + 1, CHa] + PointPoolNml[CWa, CHa + 1] + PointPoolNml[CWa + 1, CHa + 1])), Divvy);

                    tRv = nmlsum.normalized;

                    if (tRv == Vector3.zero) 
                    {
                        for (int z = 0; z < ddi; z++)
                        {
                            UnityEngine.Debug.Log("Failed to find suitable spot on mesh!");
                            CDa = z;
                            if (CDa >= d) CDa = d - 1;

                            zval = 0.0f;
                            if (UsingSecondaryValues)
                            {
                                try
                                {
                                    zval = SecondaryVals[x, y, z];
                                }
                                catch
                                {
                                    zval = -9998.4f;
                                }
                            }


                            Voxel Yp = new Voxel();

                            Yp.Center = Vector3.zero;

                            Yp.Pos = new Vector3(x, y, z); //For Creation of Triangles;

                            Yp.Contents = new Vector2(-1, zval);
                            Voxels[x, y, z] = Yp;

                        }
                        continue;
                    }

                    float addMult = 0.0f;

                    for (int z = 0; z < ddi; z++)
                    {
                        CDa = z;
                        if (CDa >= d) CDa = d - 1;

                        //Init Voxels
                        Voxel Yp = new Voxel();
                        Yp.Pos = new Vector3(x, y, z); //For Creation of Triangles;

                        zval_s = 0.0f;
                        zval = 0.0f;

                        try
                        {
                            if (PrimaryFlat) zval_s = Vals[CWa, CHa, 0];
                            else
                                zval_s = Vals[CWa, CHa, CDa];
                        }
                        catch
                        {
                            UnityEngine.Debug.Log("Can't Find " + x + ", " + y + ", " + CDa);
                            continue;
                        }

                        if (UsingSecondaryValues)
                        {
                            if (SecondaryFlat)
                            {
                                zval = SecondaryVals[CWa, CHa, 0];
                            }
                            else
                                zval = SecondaryVals[CWa, CHa, CDa];
                        }


                        if(Vals2 != null)
                        {
                            Yp.Center = tRp + tRv * DepthScaling * addMult;

                            if (CWa == wLio)
                            {
                                PointPoolZ[CWa + 1, CHa, CDa] += (addMult * tRv * DepthScaling).y;
                                ValuesCounted[CWa + 1, CHa, CDa]++;
                            }
                           
                            if (CHa == hLio)
                            {
                                PointPoolZ[CWa, CHa + 1, CDa] += (addMult * tRv * DepthScaling).y;
                                ValuesCounted[CWa, CHa + 1, CDa]++;
                            }

                            ValuesCounted[CWa, CHa, CDa]++;

                            PointPoolZ[CWa, CHa, CDa] += (addMult * tRv * DepthScaling).y;

                            addMult += Vals2[CWa, CHa, CDa];

                            if (CDa == dLio)
                            {
                                PointPoolZ[CWa, CHa, CDa + 1] += (addMult * tRv * DepthScaling).y;
                                ValuesCounted[CWa, CHa, CDa + 1]++;
                            }
                        }
                        else
                        {
                            Yp.Center = tRp + tRv * DepthScaling * (float)z;
                        }

                        Boundary.Encapsulate(Yp.Center);
                        if (Yp.Center.y < 0)
                        {
                            UnityEngine.Debug.Log("Got Bad Point: " + x + "x" + y + "x" + z + " = " + Yp.Center + " / " + tRv);
                        }
                        if (Yp.Center.y == float.NaN) UnityEngine.Debug.Log("Got NAN Point: " + x + "x" + y + "x" + z + " = " + Yp.Center + " / " + tRv);
                        if (Yp.Center.y == float.MinValue) UnityEngine.Debug.Log("Got NAN Point: " + x + "x" + y + "x" + z + " = " + Yp.Center + " / " + tRv);

                        Yp.Contents = new Vector2(zval_s, zval);

                        try
                        {
                            Voxels[x, y, z] = Yp;
                        }
                        catch
                        {
                            UnityEngine.Debug.Log("Failed To Access " + x + "x" + y + "x" + z);
                        }
                    }
                }

            }

            UnityEngine.Debug.Log("Calculated Voxel Cores");

            //Normalise Vertex Data

            for (int x = 0; x < w + 1; x++)
            {
                for (int y = 0; y < h + 1; y++)
                {
                    for (int z = 0; z < d + 1; z++)
                    {
                        if (ValuesCounted[x, y, z] > 0)
                        {
                            PointPoolZ[x, y, z] = PointPoolZ[x, y, z] / (float)ValuesCounted[x, y, z];
                        }
                        else
                        {
                            CWa = x;
                            CHa = y;
                            CDa = z;

                            if (z == d) CDa--;
                            if (x == w) CWa--;
                            if (y == h) CHa--;

                            if (z == 0) CDa++;
                            if (x == 0) CWa++;
                            if (y == 0) CHa++;

                            PointPoolZ[x, y, z] = PointPoolZ[CWa, CHa, CDa];
                        }
                    }
                }
            }

            //Fix out of bounds accesses

            for (int z = 0; z < d + 1; z++)
            {
                PointPoolZ[0, 0, z] = PointPoolZ[1, 1, z];
                PointPoolZ[w, h, z] = PointPoolZ[w - 1, h - 1, z];

                PointPoolZ[0, h, z] = PointPoolZ[1, h - 1, z];
                PointPoolZ[w, 0, z] = PointPoolZ[w - 1, 1, z];

            }
            ValuesCounted = null;
       
            UnityEngine.Debug.Log("Generated Voxel Positions.");

        }
        else
        {
            //Update Contents of Existing Voxel Cores

            bool SVF = Src.IsFlat(SecondaryProperty);

            int ZVal = 0;

            foreach (Voxel V in Voxels)
            {
                V.Clear(); //Reset Mesh Links

                if (UsingSecondaryValues)
                {
                    
                    ZVal = (int)V.Pos.z;
                    if (V.Pos.z >= d) ZVal = d - 1;

                    if (!SVF) V.Contents.y = SecondaryVals[(int)V.Pos.x, (int)V.Pos.y, ZVal];
                    else V.Contents.y = SecondaryVals[(int)V.Pos.x, (int)V.Pos.y, 0];
                }
                
            }
        }

        SubmeshDetail Buff = new SubmeshDetail();

        Vector3 A = Vector3.zero;
        Vector3 B = Vector3.zero;
        Vector3 C = Vector3.zero;
        Vector3 D = Vector3.zero;
        int CurrentMesh = 0;

        int v_depth = 0;

        if (dLio < 0) dLio = 0;
        if (hLio < 0) hLio = 0;
        if (wLio < 0) wLio = 0;

        Color VClr = Color.clear;

        bool Fill;

        UnityEngine.Debug.Log("Creating Voxel System Mesh");


        int wa = w;
        int ha = h;
        int da = d;

        if (Smooth)
        {
            wa -= 1;
            ha -= 1;
            da -= 1;

            wLio-=1;
            hLio -= 1;
            dLio -= 1;
        }

        int CD = 1;

        if(Flat)
        {
            da = 1;
            dLio = 0;
            CD = d;
            if (Smooth) CD -= 1;
        }


        for (int y = 0; y < ha;y++)
        {
            for(int x = 0;x<wa;x++)
            {
                for(int z = 0;z < da;z++)
                {
               
                    Voxel V = Voxels[x, y, z];

                    VClr = Color.black;

                    try
                    {
                        VClr = ClrLookup.Get((int)V.Contents.x);
                    }
                    catch
                    {
                    }
                    
                    v_depth = 0;

                    Fill = Visible(x, y, z, V);

                    if (UseMasks)
                    {
                        if (Fill)
                        {
                            if (!FilterOnSecondary)
                            {
                                //Filter based on Darkness/Surface Model

                                for (c = 0; c < MaskPlanes.Length; c++)
                                {
                                    if (MaskPlanes[c].GetDistanceToPoint(Voxels[x, y, z].Center) < 0) Fill = false;
                                }

                            }
                        }
                    }

                    if (Fill)
                    {
                        Voxels[x, y, z].Removed = false;
                        //Left Vert
                        if (x == 0) v_depth |= 1;
                        else
                        {
                                if (!Visible(x - 1, y, z, Voxels[x - 1, y, z])) v_depth |= 1;
                        }
                        //Right Vert
                        if (x == wLio) v_depth |= 2;
                        else
                        {
                                if (!Visible(x + 1, y, z, Voxels[x + 1, y, z])) v_depth |= 2;
                        }

                        //Bottom Vert
                        if (y == 0) v_depth |= 4;
                        else
                        {
                                if (!Visible(x, y - 1, z, Voxels[x, y - 1, z])) v_depth |= 4;
                        }
                        //Top Vert
                        if (y == hLio) v_depth |= 8;
                        else
                        {
                                if (!Visible(x, y + 1, z, Voxels[x, y + 1, z])) v_depth |= 8;
                        }

                        //Front Vert
                        if (z == 0) v_depth |= 16;
                        else
                        {
                                if (!Visible(x, y, z - 1, Voxels[x, y, z - 1])) v_depth |= 16;
                        }

                        //Back Vert
                        if (z == dLio) v_depth |= 32;
                        else
                        {
                                if (!Visible(x, y, z + 1, Voxels[x, y, z + 1])) v_depth |= 32;
                        }

                    }
                    else
                    {
                            Voxels[x, y, z].Removed = true;
                    }

                    //Build Mesh Verts And Triangles

                    if ((v_depth & 1) > 0)
                    {
                            int VVPointer = Buff.Vts.Count;

                            if (!Smooth)
                            {
                                A = PointPoolPos[x, y] + new Vector3(0, PointPoolZ[x, y, z], 0);
                                C = PointPoolPos[x, y + 1] + new Vector3(0, PointPoolZ[x, y + 1, z], 0);

                                D = PointPoolPos[x, y] + new Vector3(0, PointPoolZ[x, y, z + CD], 0);
                                B = PointPoolPos[x, y + 1] + new Vector3(0, PointPoolZ[x, y + 1, z + CD], 0);
                            }
                            else
                            {
                                A = Voxels[x, y, z].AddSmoothVert(CurrentMesh, VVPointer);
                                C = Voxels[x, y + 1, z].AddSmoothVert(CurrentMesh, VVPointer + 1, VVPointer);
                                D = Voxels[x, y, z + CD].AddSmoothVert(CurrentMesh, VVPointer + 2, VVPointer);
                                B = Voxels[x, y + 1, z + CD].AddSmoothVert(CurrentMesh, VVPointer + 3, VVPointer);
                            }

                            Voxels[x, y, z].AddSharpVerts(CurrentMesh, VVPointer);

                            Buff.Vts.Add(A);
                            Buff.Vts.Add(C);
                            Buff.Vts.Add(D);
                            Buff.Vts.Add(B);

                        if (!TopDown)
                        {
                            Buff.Tri.Add(VVPointer); //A
                            Buff.Tri.Add(VVPointer + 1); //C
                            Buff.Tri.Add(VVPointer + 2); //D

                            Buff.Tri.Add(VVPointer + 1); //C
                            Buff.Tri.Add(VVPointer + 3); //B
                            Buff.Tri.Add(VVPointer + 2); //D
                        }
                        else
                        {

                            Buff.Tri.Add(VVPointer); //A
                                Buff.Tri.Add(VVPointer + 2); //C
                                Buff.Tri.Add(VVPointer + 1); //D

                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 2); //B
                                Buff.Tri.Add(VVPointer + 3); //D
                            }


                        }


                        if ((v_depth & 2) > 0)
                    {
                            int VVPointer = Buff.Vts.Count;

                            if (!Smooth)
                            {
                                A = PointPoolPos[x + 1, y] + new Vector3(0, PointPoolZ[x + 1, y, z], 0);
                                C = PointPoolPos[x + 1, y + 1] + new Vector3(0, PointPoolZ[x + 1, y + 1, z], 0);

                                D = PointPoolPos[x + 1 , y] + new Vector3(0, PointPoolZ[x + 1, y, z + CD], 0);
                                B = PointPoolPos[x + 1, y + 1] + new Vector3(0, PointPoolZ[x + 1, y + 1, z + CD], 0);
                            }
                            else
                            {
                                A = Voxels[x + 1, y, z].AddSmoothVert(CurrentMesh, VVPointer);
                                C = Voxels[x + 1, y + 1, z].AddSmoothVert(CurrentMesh, VVPointer + 1, VVPointer);
                                D = Voxels[x + 1, y, z + CD].AddSmoothVert(CurrentMesh, VVPointer + 2, VVPointer);
                                B = Voxels[x + 1, y + 1, z + CD].AddSmoothVert(CurrentMesh, VVPointer + 3, VVPointer);
                            }

                            Voxels[x, y, z].AddSharpVerts(CurrentMesh, VVPointer);
                            Buff.Vts.Add(A);
                            Buff.Vts.Add(C);
                            Buff.Vts.Add(D);
                            Buff.Vts.Add(B);

                            if (TopDown)
                            {
                                //Reverse vertex order for top checkerboard section
                                Buff.Tri.Add(VVPointer); //A
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 2); //D
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 3); //B
                                Buff.Tri.Add(VVPointer + 2); //D
                            }
                            else
                            {
                                Buff.Tri.Add(VVPointer); //A
                                Buff.Tri.Add(VVPointer + 2); //C
                                Buff.Tri.Add(VVPointer + 1); //D
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 2); //B
                                Buff.Tri.Add(VVPointer + 3); //D
                            }

                        }


                        if ((v_depth & 4) > 0)
                    {
                            int VVPointer = Buff.Vts.Count;

                            if (!Smooth)
                            {
                                A = PointPoolPos[x, y] + new Vector3(0, PointPoolZ[x, y, z], 0);
                                C = PointPoolPos[x + 1, y] + new Vector3(0, PointPoolZ[x + 1, y, z], 0);

                                D = PointPoolPos[x, y] + new Vector3(0, PointPoolZ[x, y, z + CD], 0);
                                B = PointPoolPos[x  + 1, y] + new Vector3(0, PointPoolZ[x + 1, y, z + CD], 0);
                            }
                            else
                            {
                                A = Voxels[x, y, z].AddSmoothVert(CurrentMesh, VVPointer);
                                C = Voxels[x + 1, y, z].AddSmoothVert(CurrentMesh, VVPointer + 1, VVPointer);
                                D = Voxels[x, y, z + CD].AddSmoothVert(CurrentMesh, VVPointer + 2, VVPointer);
                                B = Voxels[x + 1, y, z + CD].AddSmoothVert(CurrentMesh, VVPointer + 3, VVPointer);
                            }

                            Voxels[x, y, z].AddSharpVerts(CurrentMesh, VVPointer);

                            Buff.Vts.Add(A);
                            Buff.Vts.Add(C);
                            Buff.Vts.Add(D);
                            Buff.Vts.Add(B);

                            if (!TopDown)
                            {
                                Buff.Tri.Add(VVPointer); //A
                                Buff.Tri.Add(VVPointer + 2); //C
                                Buff.Tri.Add(VVPointer + 1); //D
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 2); //B
                                Buff.Tri.Add(VVPointer + 3); //D
                            }
                            else
                            {
                                Buff.Tri.Add(VVPointer); //A
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 2); //D

                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 3); //B
                                Buff.Tri.Add(VVPointer + 2); //D
                            }

                        }

                        if ((v_depth & 8) > 0)
                        {
                            int VVPointer = Buff.Vts.Count;

                            if (!Smooth)
                            {
                                A = PointPoolPos[x, y + 1] + new Vector3(0, PointPoolZ[x, y + 1, z], 0);
                                C = PointPoolPos[x  + 1, y + 1] + new Vector3(0, PointPoolZ[x + 1, y + 1, z], 0);

                                D = PointPoolPos[x, y + 1] + new Vector3(0, PointPoolZ[x, y + 1, z + CD], 0);
                                B = PointPoolPos[x + 1, y + 1] + new Vector3(0, PointPoolZ[x + 1, y + 1, z + CD], 0);
                            }
                            else
                            {
                                A = Voxels[x, y + 1, z].AddSmoothVert(CurrentMesh, VVPointer);
                                C = Voxels[x + 1, y + 1, z].AddSmoothVert(CurrentMesh, VVPointer + 1, VVPointer);
                                D = Voxels[x, y + 1, z + CD].AddSmoothVert(CurrentMesh, VVPointer + 2, VVPointer);
                                B = Voxels[x + 1, y + 1, z + CD].AddSmoothVert(CurrentMesh, VVPointer + 3, VVPointer);
                            }

                            Voxels[x, y, z].AddSharpVerts(CurrentMesh, VVPointer);

                            Buff.Vts.Add(A);
                            Buff.Vts.Add(C);
                            Buff.Vts.Add(D);
                            Buff.Vts.Add(B);

                            if (!TopDown)
                            {
                                Buff.Tri.Add(VVPointer); //A
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 2); //D
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 3); //B
                                Buff.Tri.Add(VVPointer + 2); //D
                            }
                            else
                            {
                                Buff.Tri.Add(VVPointer); //A
                                Buff.Tri.Add(VVPointer + 2); //C
                                Buff.Tri.Add(VVPointer + 1); //D
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 2); //B
                                Buff.Tri.Add(VVPointer + 3); //D
                            }

                        }

                        //Construct Forward Face

                        if ((v_depth & 16) > 0)
                    {
                            int VVPointer = Buff.Vts.Count;

                            if (!Smooth)
                            {
                                A = PointPoolPos[x, y] + new Vector3(0, PointPoolZ[x, y, z], 0);
                                C = PointPoolPos[x + 1, y] + new Vector3(0, PointPoolZ[x + 1, y, z], 0);

                                D = PointPoolPos[x, y + 1] + new Vector3(0, PointPoolZ[x, y + 1, z], 0);
                                B = PointPoolPos[x + 1, y + 1] + new Vector3(0, PointPoolZ[x + 1, y + 1, z], 0);
                            }
                            else
                            {
                                A = Voxels[x, y, z].AddSmoothVert(CurrentMesh, VVPointer);
                                C = Voxels[x + 1, y, z].AddSmoothVert(CurrentMesh, VVPointer + 1, VVPointer);
                                D = Voxels[x, y + 1, z].AddSmoothVert(CurrentMesh, VVPointer + 2, VVPointer);
                                B = Voxels[x + 1, y + 1, z].AddSmoothVert(CurrentMesh, VVPointer + 3, VVPointer);
                            }

                            Voxels[x, y, z].AddSharpVerts(CurrentMesh, VVPointer);
                            Buff.Vts.Add(A);
                            Buff.Vts.Add(C);
                            Buff.Vts.Add(D);
                            Buff.Vts.Add(B);

                            if (!TopDown)
                            {
                                Buff.Tri.Add(VVPointer); //A
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 2); //D
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 3); //B
                                Buff.Tri.Add(VVPointer + 2); //D
                            }
                            else
                            {
                                Buff.Tri.Add(VVPointer); //A
                                Buff.Tri.Add(VVPointer + 2); //C
                                Buff.Tri.Add(VVPointer + 1); //D
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 2); //B
                                Buff.Tri.Add(VVPointer + 3); //D
                            }

                        }

                        //Construct Back Face
                        if ((v_depth & 32) > 0)
                    {
                            int VVPointer = Buff.Vts.Count;

                            if (!Smooth)
                            {
                                A = PointPoolPos[x, y] + new Vector3(0, PointPoolZ[x, y, z + CD], 0);
                                C = PointPoolPos[x + 1, y] + new Vector3(0, PointPoolZ[x + 1, y, z + CD], 0);

                                D = PointPoolPos[x, y + 1] + new Vector3(0, PointPoolZ[x, y + 1, z + CD], 0);
                                B = PointPoolPos[x + 1, y + 1] + new Vector3(0, PointPoolZ[x + 1, y + 1, z + CD], 0);
                            }
                            else
                            {
                                A = Voxels[x, y, z + CD].AddSmoothVert(CurrentMesh, VVPointer);
                                C = Voxels[x + 1, y, z + CD].AddSmoothVert(CurrentMesh, VVPointer + 1, VVPointer);
                                D = Voxels[x, y + 1, z + CD].AddSmoothVert(CurrentMesh, VVPointer + 2, VVPointer);
                                B = Voxels[x + 1, y + 1, z + CD].AddSmoothVert(CurrentMesh, VVPointer + 3, VVPointer);
                            }

                            Voxels[x, y, z].AddSharpVerts(CurrentMesh, VVPointer);
                            Buff.Vts.Add(A);
                            Buff.Vts.Add(C);
                            Buff.Vts.Add(D);
                            Buff.Vts.Add(B);

                            if (TopDown)
                            {
                                Buff.Tri.Add(VVPointer); //A
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 2); //D
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 3); //B
                                Buff.Tri.Add(VVPointer + 2); //D
                            }
                            else
                            {
                                Buff.Tri.Add(VVPointer); //A
                                Buff.Tri.Add(VVPointer + 2); //C
                                Buff.Tri.Add(VVPointer + 1); //D
                                Buff.Tri.Add(VVPointer + 1); //C
                                Buff.Tri.Add(VVPointer + 2); //B
                                Buff.Tri.Add(VVPointer + 3); //D
                            }

                        }

                        if (Buff.Vts.Count > 64000)
                    {
                        Meshes.Add(Buff);
                        CurrentMesh += 1;
                        Buff = new SubmeshDetail();
                    }

                }
            }
        }

        Meshes.Add(Buff);

        UnityEngine.Debug.Log("Adding Mesh Chunk - " + Buff.Vts.Count);

        foreach (SubmeshDetail sub in Meshes)
        {
            for (int i = 0; i < sub.Vts.Count; i++)
            {
                sub.UVSet.Add(Vector3.zero);
                sub.Colours.Add(Color.white);

            }
        }


        foreach (Voxel VX in Voxels)
        {
            Color Clr = Color.white;

            try
            {
                Clr = Clr = ClrLookup.Get((int)VX.Contents.x);
            }
            catch
            {

            }

            if (VX == null)
            {
                UnityEngine.Debug.Log("Empty Voxel?");
                continue;
            }

            if (VX.Verts != null)
                for (int iy = 0; iy < VX.Verts.Count; iy++)
                {

                    try
                    {
                        Meshes[VX.Verts[iy].MeshNumber].UVSet[VX.Verts[iy].VertexNumber] = new Vector2(0.0f, VX.Contents.y);
                        Meshes[VX.Verts[iy].MeshNumber].Colours[VX.Verts[iy].VertexNumber] = Clr;
                    }
                    catch
                    {
                    }
                }
        }

        Vector3 gvs = Vector3.zero;
        int sup = 0;

        foreach (Voxel I in Voxels)
        {

            gvs = Vector3.zero;
            if (I.Removed && I.Contributions != null && I.Contributions.Count > 0)
            { 
                try
                {
                    foreach (int i in I.Contributions)
                    {
                        gvs.x += Buff.Colours[i].r;
                        gvs.y += Buff.Colours[i].g;
                        gvs.z += Buff.Colours[i].b;
                    }
                }
                catch
                {

                }

                sup = I.Contributions.Count;

                Color AvgClr = new Color(gvs.x / sup, gvs.y / sup, gvs.z / sup);

                for (int ay = 0; ay < I.Verts.Count; ay++)
                {
                    Meshes[I.Verts[ay].MeshNumber].Colours[I.Verts[ay].VertexNumber] = AvgClr;
                }
            }
        }

        if (SecondaryProperty != "")
        {
            try
            {
                Vector2 InternalValues = GetPropertyRange();
                InternalMin = InternalValues.x;
                InternalMax = InternalValues.y;
            }
            catch
            {

            }
        }
        UnityEngine.Debug.Log("Updated Mesh Complete");
        Ready = true;


    }

    public Vector2 GetPropertyRange()
    {
        Vector2 ReturnSchema = Vector2.zero;
        ReturnSchema.x = float.MaxValue;
        ReturnSchema.y = float.MinValue;

        int depthData = Src.Depth;
        float[,,] SecondaryVals = Src.GetVoxelData(SecondaryProperty);

        if (Flat) depthData = 1;
        else if (Src.IsFlat(SecondaryProperty)) depthData = 1;

        for(int w = 0;w<Src.Width;w++)
        {
            for (int h = 0; h < Src.Height; h++)
            {
                for (int d = 0; d < depthData;d++)
                {
                    if (SecondaryVals[w, h, d] != -9998.4f)
                    {
                        if (ReturnSchema.x > SecondaryVals[w, h, d])
                            ReturnSchema.x = SecondaryVals[w, h, d];

                        if (ReturnSchema.y < SecondaryVals[w, h, d])
                            ReturnSchema.y = SecondaryVals[w, h, d];
                    }
                }
            }
        }

        return ReturnSchema;
    }

    bool WasFlat = false;
    bool WasSmooth = true;
    private void RegenerateMeshes()
    {

        Material master = AnalogueMaterial;
        if (master == null)
        {
            master = (Material)Resources.Load("Ixvolix/SGVS/SGVSNormal");
        }

        MeshRenderer ObjectRenderer = gameObject.GetComponent<MeshRenderer>();

        if (ObjectRenderer != null)
        {
            ObjectRenderer.enabled = true;
            ObjectRenderer.material = master;
            master = ObjectRenderer.material;
        }


        if (NoticeID >= 0) NoticeManager.Remove(NoticeID);

        foreach (GameObject o in ChildObjects)
        {
            Destroy(o);
        }

        ChildObjects.Clear();

        //Generating Meshes

        UnityEngine.Debug.Log("Regenerating " + Meshes.Count + " Meshes!");
        int count = -1;

        foreach (SubmeshDetail Buff in Meshes)
        {

            count++;

            Mesh m = new Mesh();

            m.SetVertices(Buff.Vts);

            m.SetTriangles(Buff.Tri, 0);

            m.SetColors(Buff.Colours);

            m.SetUVs(0, Buff.UVSet);

            m.RecalculateBounds();

            m.RecalculateNormals();

            m.RecalculateTangents();

            if (count == 0)
            {
                gameObject.tag = "Environment";

                gameObject.GetComponent<MeshFilter>().sharedMesh = m;

                MeshRenderer screenRenderer = GetComponent<MeshRenderer>();
                screenRenderer.enabled = true;
                screenRenderer.sharedMaterial = master;
            }
            else
            {
                GameObject VoxelPart = new GameObject("Submesh #" + count);
                VoxelPart.transform.SetParent(transform, false);
                VoxelPart.transform.localPosition = Vector3.zero;
                VoxelPart.transform.localScale = Vector3.one;
                VoxelPart.transform.localRotation = Quaternion.identity;

                VoxelPart.AddComponent<MeshFilter>().sharedMesh = m;
                VoxelPart.tag = "Environment";
                VoxelPart.AddComponent<SurfaceGuidedVoxelChunk>();
                MeshRenderer screenRenderer = VoxelPart.AddComponent<MeshRenderer>();
                screenRenderer.sharedMaterial = master;

                ChildObjects.Add(VoxelPart);

            }

        }

        UnityEngine.Debug.Log("Voxel System Center: " + GetCenter());
        UnityEngine.Debug.Log("Voxel System Size: " + GetSize());
        Building = false;
    }

    private bool VisionModeActive = false;


    public Vector3 GetSize()
    {
        Bounds B = new Bounds();

        foreach (GameObject o in ChildObjects)
        {
            B.Encapsulate(o.GetComponent<MeshRenderer>().bounds);
        }

        return B.size;
    }


    public Vector2 LoadSecondary(string name)
    {
        UnityEngine.Debug.Log("Loading Secondary Channel...");
        this.SecondaryProperty = name;

        bool SVF = false;

        float[,,] SecondaryVals = Src.GetVoxelData(this.SecondaryProperty);
        if (Src.IsFlat(this.SecondaryProperty)) SVF = true;

        float MinV = 99999.0f;
        float MaxV = -99999.0f;

        bool Changed = false;

        UnityEngine.Debug.Log("Updating UV Maps");

        Vector3 VCr = Vector3.zero;
        float zVal = 0;
        foreach (Voxel V in Voxels)
        {
            
            VCr = V.Pos;

            if(Src.Depth == 1 && V.Pos.z == 1.0f)
            {
                VCr.z = 0;
            }

            if (Src.Width == 1 && V.Pos.x == 1.0f)
            {
                VCr.x = 0;
            }

            if (Src.Height == 1 && V.Pos.y == 1.0f)
            {
                VCr.y = 0;
            }

            if (SVF == true) { zVal = SecondaryVals[(int)VCr.x, (int)VCr.y, 0]; }

            if (!SVF) zVal = SecondaryVals[(int)VCr.x, (int)VCr.y, (int)VCr.z];


            if (zVal == -9998.4f && V.Contents.y != -9998.4f)
            {
                //Diminsions Lost!
                Changed = true;
                break;
            }

            if(zVal != -9998.4f && V.Contents.y == -9998.4f)
            {
                Changed = true; break;
            }

            V.Contents.y = zVal;

            if(V.Verts != null)
            for (int d = 0; d < V.Verts.Count; d++)
            {
                    try
                    {
                        Meshes[V.Verts[d].MeshNumber].UVSet[V.Verts[d].VertexNumber] = new Vector2(0.0f, V.Contents.y);

                        if(MinV > V.Contents.y && V.Contents.y != -9998.4f)
                            MinV = V.Contents.y;

                        if (MaxV < V.Contents.y)
                            MaxV = V.Contents.y;
                    }catch
                    {

                    }
            }
        }

        if(Changed)
        {
            UnityEngine.Debug.Log("Voxel Visibility Changed - Rebuilding For " + name);
            BuildVoxels();
        }
        else
        {
            UnityEngine.Debug.Log("Reloaded Voxel System Data without Rebuild");
            RegenerateMeshes();
        }

        return new Vector2(MaxV, MinV);
    }

    /// <summary>
    /// Applys Shaders where it believes the voxel (or one of its chunks) is missing them.
    /// </summary>
    private void ReassignShaders()
    {
        UnityEngine.Debug.Log("Voxel Shaders Lost - Reassigning...");
        if (AnalogueMaterial != null)
        {
            foreach (MeshRenderer MB in gameObject.GetComponentsInChildren<MeshRenderer>())
            {
                MB.sharedMaterial = AnalogueMaterial;
            }
        }
        else
        {
            Material master = (Material)Resources.Load("Ixvolix/SGVS/SGVSNormal");

            BaseRenderer.material = master;
            master = BaseRenderer.material;

            foreach (MeshRenderer MB in gameObject.GetComponentsInChildren<MeshRenderer>())
            {
                MB.sharedMaterial = master;
            }
        }

    }

    bool Building = false;
    bool Ready = false;

    public Vector3 GetCenter()
    {
        Bounds B = new Bounds();

        foreach (GameObject o in ChildObjects)
        {
            B.Encapsulate(o.GetComponent<MeshRenderer>().bounds);
        }

        return B.center;
    }

    public void Recolour(string Property)
    {
        bool SVF = false;

        if (Src.IsFlat(Property)) SVF = true;
        if (Flat) SVF = true;

        ClrLookup.DebugList();

        float[,,] SecondaryVals = Src.GetVoxelData(Property);

        Color tr = Color.white;
        int CX;
        int CY;
        int CZ;
        int updatedvox = 0;

        foreach (Voxel V in Voxels)
        {
            //Get Contents of Property N

            CX = (int)V.Pos.x;
            CY = (int)V.Pos.y;
            CZ = (int)V.Pos.z;

            if (SVF) CZ = 0;

            if (CX >= Src.Width) CX = Src.Width - 1;
            if (CY >= Src.Height) CY = Src.Height - 1;
            if (CZ >= Src.Depth) CZ = Src.Depth - 1;

            try
            {
                V.Contents.x = SecondaryVals[CX, CY, CZ];
            }
            catch
            {
                UnityEngine.Debug.Log("Unable to Set Value!");
                continue;
            }

            //Search Colour Allocation for Match on Value

            try
            {
                tr = ClrLookup.Get((int)V.Contents.x);
            }catch
            {
                tr = Color.white;
            }

            if (V.Verts != null)
                foreach (MeshVertexReference mv in V.Verts)
            {
                    try
                    {
                        Meshes[mv.MeshNumber].Colours[mv.VertexNumber] = tr;
                        updatedvox++;
                    }
                    catch
                    {
                        UnityEngine.Debug.Log("Unable to Set Mesh Values!");
                    }
                }
        }

        UnityEngine.Debug.Log("Recolouring Complete - Corrected " + updatedvox + " colours!");

        RegenerateMeshes();
    }

    public override void UpdateRequired()
    {
        if (AnalogueMaterial != null)
        {
            Vector2 VR = DMB.ViewRange;

            AnalogueMaterial.SetFloat("_Minimum", VR.x);
            AnalogueMaterial.SetFloat("_Maximum", VR.y);
        }
    }

    public override Vector2 GetRange()
    {
        return this.GetPropertyRange();
    }

    private Material AnalogueMaterial = null;

    public override void Activate()
    {
        if (DMB == null) DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

        DisplayModeInfo DMI = DMB.GetModeInfo();

        if (DMI == null)
        {
            VisionModeActive = false;


            Material master = (Material)Resources.Load("Ixvolix/SGVS/SGVSNormal");

            MeshRenderer ObjectRenderer = gameObject.GetComponent<MeshRenderer>();
            ObjectRenderer.material = master;
            master = ObjectRenderer.material;

            foreach (MeshRenderer MB in gameObject.GetComponentsInChildren<MeshRenderer>())
            {
                MB.sharedMaterial = master;
            }

            AnalogueMaterial = null;

            Changed = true;
            this.FilterOnSecondary = false;
            this.UseMasks = true;
            this.ClrLookup = DefaultClrLookup;
            Flat = false;
            Smooth = false;

            try
            {
            this.Recolour(PropertyName);
            }catch
            {

            }

            return;
        }
        //Automatically Switch Modes Based on Display
        foreach(string S in Src.Channels)
        {
            if(S == DMI.Name)
            {
                Material Exec = null;

                AnalogueMaterial = null;

                bool WasFlat = Flat;

                if(Src.IsFlat(S))
                {
                    if (Voxels != null)
                        Flat = true;
                }
                else
                {
                    Flat = false;
                }

                if (Flat != WasFlat) Changed = true;

                if (DMI.ColourLookup != null)
                {
                    UnityEngine.Debug.Log("Discrete/Colourmapped Data Detected in Voxel Display");
                     Exec = (Material)Resources.Load("Ixvolix/SGVS/SGVSNormal");
                    AnalogueMaterial = null;
                    UseMasks = false;
                    ClrLookup = DMI.ColourLookup;
                    Smooth = false;

                        try
                        {
                            Recolour(S);
                        }
                        catch
                        {

                        }
                }
                else
                    {
                    UnityEngine.Debug.Log("Analogue/Continuous Data Detected in Voxel Display!");
                    Exec = (Material)Resources.Load("Ixvolix/SGVS/SGVSValue");
                    FilterOnSecondary = true;
                    UseMasks = false;
                    Smooth = true;
                }

                MeshRenderer screenRenderer = gameObject.GetComponent<MeshRenderer>();
                screenRenderer.material = Exec;
                Exec = screenRenderer.material;

                foreach (MeshRenderer MB in gameObject.GetComponentsInChildren<MeshRenderer>())
                {
                    MB.sharedMaterial = Exec;
                }

                if(DMI.ColourLookup == null)
                {
                    AnalogueMaterial = Exec;
                }

                VisionModeActive = true;

                if (S != SecondaryProperty)
                {
                    SecondaryProperty = S;
                    Changed = true;
                }
                else
                {
                    CheckForVisionChanges();
                }
            }
        }
    }

    public override void Deactivate()
    {
        VisionModeActive = false;

        UnityEngine.Debug.Log("Voxel System Special Shader Being Removed");

        Material master = (Material)Resources.Load("Ixvolix/SGVS/SGVSNormal");

        MeshRenderer screenRenderer = gameObject.GetComponent<MeshRenderer>();
        screenRenderer.material = master;
        master = screenRenderer.material;

        foreach (MeshRenderer MB in gameObject.GetComponentsInChildren<MeshRenderer>())
        {
            MB.sharedMaterial = master;
        }


        AnalogueMaterial = null;

        FilterOnSecondary = false;

        RecheckTimer = Time.time;
    }

    public override void SetResponseTexture(Texture2D Tex)
    {
        MeshRenderer[] m = gameObject.GetComponentsInChildren<MeshRenderer>();

        foreach (MeshRenderer s in m)
        {
            s.sharedMaterial.mainTexture = (Texture)Tex;
        }
    }
}
