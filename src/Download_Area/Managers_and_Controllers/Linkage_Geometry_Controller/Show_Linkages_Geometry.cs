/*
 * Builds one tube mesh that follows a tree of Linkage nodes starting at BaseElement. Generate
 * places a ring at the base, then DrawChildren walks the tree depth-first, adding a ring at each
 * parent and child position and joining each pair with quads; when Capped, each recorded end is
 * closed with a fan. The working lists, Circle, TDistance and Mat are shared state that Generate
 * sets up before DrawChildren uses them. ShowRouteTo and ShowAll fill or clear Route, which limits
 * the walk to one path, and set UpdateNeeded so Update rebuilds the mesh. Update also scrolls the
 * texture and animates the material's _Travel value after each rebuild.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowLinkages : MonoBehaviour
{
    /// <summary>
    /// One run of tube between branch points: Vertices holds indices into the mesh vertex list, and
    /// Depth counts branchings from the base section, which is 0.
    /// </summary>
    struct GeoSection
    {
        public string Name;
        public List<int> Vertices;
        public List<SuperpipeLink> Links;
        public int Depth;
        public float Total;
    }

    /// <summary>
    /// Marks a tube end to be capped: Vertex is the vertex count when the end was recorded, where 0
    /// singles out the base end, and Matrix places the cap ring.
    /// </summary>
    public class EndPointInfo
    {
        public int Vertex;
        public Matrix4x4 Matrix;

        public EndPointInfo(int V, Matrix4x4 M)
        {
            Vertex = V;
            Matrix = M;
        }
    }

    public int Faces = 8;
    public float Radius = 0.5f;
    public Linkage BaseElement;
    public Mesh TerminationPoint;
    public Mesh OriginPoint;
    public bool Capped = true;
    public bool UpdateNeeded = true;
    [HideInInspector]
    public Vector3 Offset = Vector3.zero;
    [HideInInspector]
    public bool Label = true;
    public GameObject Indicator;
    public Material PointMaterial;
    public bool ReverseDirection;
    public float TexOffset;

    private NavRoute FRoute;
    private GameObject FirstEndPoint;
    private List<GeoSection> Sections = new List<GeoSection>();
    /// <summary>
    /// Elements on the chosen path, from the target link up to the root; an empty list means the
    /// whole tree is drawn.
    /// </summary>
    private List<GameObject> Route = new List<GameObject>();
    /// <summary>
    /// Links switched off by ShowRouteTo, kept so ShowAll can set them active again.
    /// </summary>
    private List<SuperpipeLink> DisabledLinks = new List<SuperpipeLink>();
    private float TotalLength;
    /// <summary>
    /// Ring template on the XY plane, rebuilt by every Generate and set to null at its end.
    /// </summary>
    private Vector3[] Circle;
    private List<EndPointInfo> EPI;
    /// <summary>
    /// Running total of segment lengths over the whole walk, sibling branches included; e.g. two
    /// branches of 3 and 4 units from the base give 7.
    /// </summary>
    private float TDistance;
    private List<Vector3> Vertices;
    private List<Vector2> UVs;
    private List<int> Indexes;
    /// <summary>
    /// Matrix of the most recently placed child ring; DrawChildren reads it when it records a leaf
    /// as an end point.
    /// </summary>
    private Matrix4x4 Mat;
    /// <summary>
    /// -1 means no _Travel animation is running.
    /// </summary>
    private float CreationTime = -1f;
    private List<GameObject> DisabledIndicators = new List<GameObject>();

    void Start()
    {
        Generate();
    }

    /// <summary>
    /// Because UpdateNeeded starts true, the first Update rebuilds the mesh once more after Start.
    /// </summary>
    void Update()
    {
        if (UpdateNeeded)
        {
            Generate();
            UpdateNeeded = false;
        }
        // Scrolls the texture along u by one unit per second; only values above 1 are wrapped back
        // by one.
        if (ReverseDirection) TexOffset -= 1 * Time.deltaTime;
        else TexOffset += 1 * Time.deltaTime;
        GetComponent<Renderer>().material.SetTextureOffset("_MainTex", new Vector2(TexOffset, 0));
        if (TexOffset > 1) TexOffset--;
        // For one second after Generate, _Travel falls linearly from TDistance to 0; e.g. with
        // TDistance 10, 0.25 s later it is 7.5. After that it is set to 0 and the timer stops.
        if (CreationTime != -1)
        {
            float LifeTime = Time.time - CreationTime;
            if (LifeTime > 1f)
            {
                CreationTime = -1;
                GetComponent<Renderer>().material.SetFloat("_Travel", 0f);
            }
            else GetComponent<Renderer>().material.SetFloat("_Travel", TDistance * (1f - LifeTime));
        }
    }

    /// <summary>
    /// Places Faces points evenly round a circle of Radius, starting on +X; with 8 faces the step
    /// is 45 degrees. Each ring is later posed by a matrix, which turns this plane across the
    /// segment.
    /// </summary>
    void GenerateCircle() //Automatically positioned on XY plane
    {
        int RealFaces = Faces;
        if (Faces == 1) RealFaces = 2; //Hack.
        Circle = new Vector3[RealFaces];
        float Increment = Mathf.PI * 2f / RealFaces;
        for (int i = 0; i < Faces; i++)
        {
            float Angle = Increment * i;
            float X = Radius * Mathf.Cos(Angle);
            float Y = Radius * Mathf.Sin(Angle);
            Circle[i] = new Vector3(X, Y, 0f);
        }
    }
    
    public GameObject GetPipelineChild(GameObject PC)
    {
        return PC.transform.GetChild(0).gameObject;
    }

    void OnDrawGizmosSelected() //These are just for debug purposes, you can't see them in-game.
    {
        DrawGizmoLines(BaseElement);
    }

    /// <summary>
    /// Draws a one-unit yellow line along each element's forward axis and blue lines to its
    /// children, recursing through the tree; each call leaves the colour blue, so every child line
    /// is blue.
    /// </summary>
    void DrawGizmoLines(Linkage E)
    {
        Gizmos.color = new Color(1f, 1f, 0f, 0.5f);
        Gizmos.DrawLine(E.Element.transform.position, E.Element.transform.position + (E.Element.transform.forward * 1));
        Gizmos.color = new Color(0f, 0f, 1f, 0.8f);
        if (E.Children == null) return;
        for (int i = 0; i < E.Children.Length; i++)
        {
            Gizmos.DrawLine(E.Element.transform.position, E.Children[i].Element.transform.position);
            DrawGizmoLines(E.Children[i]);
        }
    }

    void RefreshSections()
    {
    }

    /// <summary>
    /// Logs each element name prefixed with two dashes per depth, e.g. depth 2 gives "----Name".
    /// </summary>
    void DebugElement(Linkage E, int Depth)
    {
        string r = "";
        for (int i = 0; i < Depth; i++) r += "--";
        Debug.Log(r + E.Element.name);
        if (E.Children != null && E.Children.Length > 0) for (int i = 0; i < E.Children.Length; i++) DebugElement(E.Children[i], Depth + 1);
    }

    public void DebugOutput()
    {
        DebugElement(BaseElement, 0);
        Debug.Log("------------");
    }

    void DrawChildren(Linkage Ele, GeoSection Section)
    {
        bool First = true;
        Vector3 O;
        // The ring added just before this call: the end ring of the segment that led to Ele, or
        // the base ring for the root.
        int LastChildVertex = Vertices.Count - Circle.Length;
        bool Found = false;
        // Puts an Alerter label, named from the Identity component, on each drawn element that has
        // one.
        if (Label)
        {
            Identity IDE = Ele.Element.GetComponent<Identity>();
            if (IDE != null)
            {
                Alerter Alert = Ele.Element.GetComponent<Alerter>();
                if (Alert == null) Alert = Ele.Element.AddComponent<Alerter>();
                if (Found) Alert.Colour = new Color(0f, 0f, 1f, 0.9f);
                else Alert.Colour = new Color(0.25f, 0.25f, 1f, 0.5f);
                Alert.Name = IDE.Name;
                Alert.State = Alerter.AlertState.Active;
                Alert.PreviousAngle = 0;
            }
        }
        if (Ele.Children == null) return;
        for (int i = 0; i < Ele.Children.Length; i++)
        {
            Linkage Child = Ele.Children[i];
            GameObject ThisEle = Child.Element;
            O = Child.Offset;
            Child.Parent = Ele;
            // With a route set, children off it are skipped, so an element whose children are all
            // skipped becomes an end point.
            if (Route.Count > 0 && !Route.Contains(Child.Element)) continue;
            // Each child of a branching element starts its own section one level deeper; Section
            // is replaced so the recursion below fills the new one.
            if (Ele.Children.Length > 1) //Branching point.
            {
                GeoSection SectionX;
                SectionX = new GeoSection();
                SectionX.Depth = Section.Depth + 1;
                SectionX.Links = new List<SuperpipeLink>();
                SectionX.Vertices = new List<int>();
                SectionX.Name = "Branch: " + Ele.Element.name + " to " + Child.Element.name;
                Sections.Add(SectionX);
                Section = SectionX;
            }
            Found = true;
            if (ThisEle.GetComponent<LinkagePoint>() == null)
            {
                LinkagePoint LP = ThisEle.AddComponent<LinkagePoint>();
                LP.Link = this;
            }
            Quaternion Rotation;
            // Equal positions would give a zero look direction, so the ring keeps no rotation.
            // Otherwise LookRotation faces from child to parent, and the extra 180 degrees about Y
            // turns the ring to face the child.
            if (Ele.Element.transform.position == ThisEle.transform.position) Rotation = Quaternion.identity;
            else Rotation = Quaternion.LookRotation((Ele.Element.transform.position + Ele.Offset) - (ThisEle.transform.position + O), transform.up) * Quaternion.Euler(new Vector3(0f, 180f, 0f));
            // The start ring sits at Ele's position plus its offset, made relative to this object
            // and shifted by Offset.
            Matrix4x4 M = Matrix4x4.TRS((Ele.Element.transform.position + Ele.Offset) - transform.position + Offset, Rotation, new Vector3(1f, 1f, 1f));
            // Child.Parent is Ele, so both offsets are Ele.Offset and cancel, and this adds the
            // plain distance between the two elements.
            TDistance += ((Child.Element.transform.position + Ele.Offset) - (Child.Parent.Element.transform.position + Child.Parent.Offset)).magnitude;
            for (int j = 0; j < Circle.Length; j++)
            {
                Vertices.Add(M.MultiplyPoint(Circle[j]));
                // v runs from 0 to 1 round the ring, with the last point at 1; with 8 points, j=7
                // gives 7/7. The start ring's u is the running TDistance.
                UVs.Add(new Vector2(TDistance, (float)j / (float)(Circle.Length - 1)));
                Section.Vertices.Add(Vertices.Count - 1);
            }
            int CurrentID = LastChildVertex;
            int LastID = Vertices.Count - Circle.Length;
            // Only the first child's start ring is joined to the ring that led into Ele; later
            // siblings begin at an unjoined ring in the same place.
            if (First)
            {
                for (int j = 0; j < Circle.Length; j++)
                {
                    // Each step adds one quad as two triangles between ring a and ring b: (a_j,
                    // b_j+1, b_j) and (a_j, a_j+1, b_j+1); ID2 wraps the last point back to 0 so
                    // the tube closes.
                    int ID2 = j + 1;
                    if (ID2 == Circle.Length) ID2 = 0;
                    Indexes.Add(CurrentID + j);
                    Indexes.Add(LastID + ID2);
                    Indexes.Add(LastID + j);
                    Indexes.Add(CurrentID + j);
                    Indexes.Add(CurrentID + ID2);
                    Indexes.Add(LastID + ID2);
                }
            }
            // From here LastChildVertex is the start ring just added, and the end ring below is
            // joined to it.
            LastChildVertex = Vertices.Count - Circle.Length;
            Quaternion Rot;
            if (Ele.Element.transform.position == ThisEle.transform.position) Rot = Quaternion.identity;
            else Rot = Quaternion.LookRotation((Ele.Element.transform.position + Ele.Offset) - (ThisEle.transform.position + O), transform.up) * Quaternion.Euler(new Vector3(0f, 180f, 0f));
            // The end ring's matrix is kept in the shared Mat, so a leaf reached by the recursion
            // can use it for its cap.
            Mat = Matrix4x4.TRS((ThisEle.transform.position + O) - transform.position + Offset, Rot, new Vector3(1f, 1f, 1f));
            LastID = Vertices.Count;
            for (int j = 0; j < Circle.Length; j++)
            {
                Vertices.Add(Mat.MultiplyPoint(Circle[j]));
                // End rings get u = 1 whatever the distance.
                UVs.Add(new Vector2(1f, (float)j / (float)(Circle.Length - 1)));
                Section.Vertices.Add(Vertices.Count - 1);
            }
            for (int j = 0; j < Circle.Length; j++)
            {
                int ID2 = j + 1;
                if (ID2 == Circle.Length) ID2 = 0;
                Indexes.Add(LastChildVertex + j);
                Indexes.Add(LastID + ID2);
                Indexes.Add(LastID + j);
                Indexes.Add(LastChildVertex + j);
                Indexes.Add(LastChildVertex + ID2);
                Indexes.Add(LastID + ID2);
            }
            DrawChildren(Child, Section);
            First = false;
        }
        // No child was drawn, so Ele ends a tube and its cap uses the last stored Mat. If
        // TerminationPoint is set and Ele has no MeshFilter yet, a marker scaled by 2.2 times
        // Radius is attached; FirstEndPoint keeps the first leaf met in walk order.
        if (!Found)
        {
            EPI.Add(new EndPointInfo(Vertices.Count, Mat));
            if (TerminationPoint != null)
            {
                MeshFilter MF = Ele.Element.GetComponent<MeshFilter>();
                if (MF == null)
                {
                    MF = Ele.Element.AddComponent<MeshFilter>();
                    MeshRenderer MR = Ele.Element.AddComponent<MeshRenderer>();
                    MF.sharedMesh = TerminationPoint;
                    MR.material = PointMaterial;
                    MR.castShadows = false;
                    MR.receiveShadows = false;
                    Ele.Element.transform.localScale = new Vector3(Radius * 2.2f, Radius * 2.2f, Radius * 2.2f);
                }
            }
            if (FirstEndPoint == null) FirstEndPoint = Ele.Element;
        }
    }

    /// <summary>
    /// Depth-first search for a SuperpipeLink, checking G itself first and then each child subtree
    /// in order; returns the first one found, or null.
    /// </summary>
    SuperpipeLink GetLinkFromChildren(GameObject G)
    {
        SuperpipeLink SP = G.GetComponent<SuperpipeLink>();
        if (SP != null) return SP;
        for (int i = 0; i < G.transform.childCount; i++)
        {
            SP = GetLinkFromChildren(G.transform.GetChild(i).gameObject);
            if (SP != null) return SP;
        }
        return null;
    }

    /// <summary>
    /// Limits drawing to the path from G's link up to the root. If no route was shown, old disabled
    /// links are forgotten first. The target link is recreated if inactive, other leaf links are
    /// removed through DisableLinks, and the Parent chain fills Route before a rebuild is
    /// requested.
    /// </summary>
    public void ShowRouteTo(GameObject G)
    {
        if (Route.Count == 0) DisabledLinks.Clear();
        Route.Clear();
        SuperpipeLink SP = GetLinkFromChildren(G);
        if (SP == null)
        {
            Debug.LogWarning("Unable To Locate Link Point On Object '" + G.name + "'");
            return;
        }
        if (!SP.Active)
        {
            SP.CreateLink();
            DisabledLinks.Remove(SP);
        }
        DisableLinks(SP.gameObject);
        PipeElement Link = SP.Element;
        while (Link != null)
        {
            Route.Add(Link.Element);
            Link = Link.Parent;
        }
        UpdateNeeded = true;
    }

    /// <summary>
    /// EnableLinks reads DisabledLinks, so the list is cleared only after it runs.
    /// </summary>
    public void ShowAll()
    {
        Route.Clear();
        EnableLinks();
        DisabledLinks.Clear();
        UpdateNeeded = true;
    }

    /// <summary>
    /// Walks depth-first to the first leaf other than Exception, removes its link if active and
    /// saves it, then returns true at that leaf; false means no such leaf was found.
    /// </summary>
    bool DisableLinkItems(Linkage E, GameObject Exception)
    {
        if (E.Children == null)
        {
            if (E.Element != Exception)
            {
                SuperpipeLink MyLink = E.Element.GetComponent<SuperpipeLink>();
                if (MyLink.Active)
                {
                    DisabledLinks.Add(MyLink);
                    MyLink.Remove();
                }
                return true;
            }
        }
        else for (int i = 0; i < E.Children.Length; i++)
            {
                if (DisableLinkItems(E.Children[i], Exception)) return true;
            }
        return false;
    }

    void EnableLinks()
    {
        for (int i = 0; i < DisabledLinks.Count; i++) DisabledLinks[i].Active = true;
    }

    /// <summary>
    /// Repeats the tree walk while DisableLinkItems reports a leaf, one leaf per pass.
    /// </summary>
    void DisableLinks(GameObject Exception)
    {
        bool Disabled;
        do
        {
            Disabled = DisableLinkItems(BaseElement, Exception);
        }
        while (Disabled);
    }

    /// <summary>
    /// Rebuilds the whole mesh from scratch: the circle and working lists must exist before
    /// DrawChildren runs, and they are dropped once the mesh is assigned.
    /// </summary>
    public void Generate()
    {
        TDistance = 0;
        Mesh NewMesh = new Mesh();
        NewMesh.name = name + " Generated Mesh";
        GenerateCircle();
        Vertices = new List<Vector3>();
        UVs = new List<Vector2>();
        Indexes = new List<int>();
        EPI = new List<EndPointInfo>();

        GameObject R = BaseElement.Element;
        Sections.Clear();
        GeoSection SectionA;
        SectionA = new GeoSection();
        SectionA.Links = new List<SuperpipeLink>();
        SectionA.Vertices = new List<int>();
        SectionA.Name = "Base";
        SectionA.Depth = 0;
        Sections.Add(SectionA);
        // Turned like the child rings, the base ring faces its first transform child. With no
        // transform child it keeps R's rotation, and a zero gap gives no rotation.
        Quaternion Rotation = R.transform.rotation;
        if (R.transform.childCount > 0)
        {
            if ((R.transform.position + BaseElement.Offset - R.transform.GetChild(0).position).magnitude == 0) Rotation = Quaternion.identity;
            else Rotation = Quaternion.LookRotation((R.transform.position + BaseElement.Offset) - R.transform.GetChild(0).position, transform.up) * Quaternion.Euler(new Vector3(0f, 180f, 0f));
        }
        // Unlike child rings, the base ring uses R's localScale; the OriginPoint step below may
        // set that scale to 2.2 times Radius for later runs.
        Mat = Matrix4x4.TRS((R.transform.position + BaseElement.Offset) - transform.position + Offset, Rotation, R.transform.localScale);
        // Vertex 0 marks this as the base end, whose cap is wound the other way.
        EPI.Add(new EndPointInfo(0, Mat));
        for (int i = 0; i < Circle.Length; i++)
        {
            Vertices.Add(Mat.MultiplyPoint(Circle[i]));
            UVs.Add(new Vector2(0f, (float)i / (float)(Circle.Length - 1)));
        }
        DrawChildren(BaseElement, SectionA);
        // TotalLength takes the largest second UV component, the v value round the ring.
        float MaxX = 0f;
        for (int i = 0; i < UVs.Count; i++) if (UVs[i][1] > MaxX) MaxX = UVs[i][1];
        TotalLength = MaxX;
        if (Label)
        {
            Identity IDE = BaseElement.Element.GetComponent<Identity>();
            if (IDE != null)
            {
                Alerter Alert = BaseElement.Element.GetComponent<Alerter>();
                if (Alert == null) Alert = BaseElement.Element.AddComponent<Alerter>();
                Alert.Colour = new Color(0.5f, 0.5f, 1f, 0.9f);
                Alert.Name = IDE.Name;
                Alert.State = Alerter.AlertState.Active;
                Alert.DefaultUpwards = true;
                Alert.PreviousAngle = 2;
            }
        }
        // Each end gets a fresh ring copy plus a centre vertex, joined as a fan; with 8 faces that
        // is 9 vertices and 8 triangles. The base cap's winding is reversed so it faces away from
        // the far caps.
        if (Capped)
        {
            foreach (EndPointInfo EPInfo in EPI)
            {
                int StartCircle = Vertices.Count;
                for (int i = 0; i < Circle.Length; i++)
                {
                    Vertices.Add(EPInfo.Matrix.MultiplyPoint(Circle[i]));
                    UVs.Add(new Vector2(1f, (float)i / (float)(Circle.Length - 1)));
                }
                int EndCircle = Vertices.Count;
                int ID2 = Vertices.Count;
                Vertices.Add(EPInfo.Matrix.MultiplyPoint(Vector3.zero));
                UVs.Add(new Vector2(1f, 0f));
                for (int i = StartCircle; i < EndCircle; i++)
                {
                    int LastID = i + 1;
                    if (LastID == EndCircle) LastID = StartCircle;
                    if (EPInfo.Vertex == 0)
                    {
                        Indexes.Add(LastID);
                        Indexes.Add(i);
                        Indexes.Add(ID2);
                    }
                    else
                    {
                        Indexes.Add(ID2);
                        Indexes.Add(i);
                        Indexes.Add(LastID);
                    }
                }
            }
        }
        NewMesh.vertices = Vertices.ToArray();
        NewMesh.uv = UVs.ToArray();
        // Triangles are set after the vertices so their indices are in range, and normals are
        // computed from the final triangles.
        NewMesh.SetTriangles(Indexes.ToArray(), 0);
        NewMesh.RecalculateBounds();
        NewMesh.RecalculateNormals();
        GetComponent<MeshFilter>().sharedMesh = NewMesh;
        Vertices = null;
        UVs = null;
        EPI = null;
        Circle = null;
        // The base element gets the OriginPoint marker only while it has no MeshFilter.
        GameObject StartPoint = BaseElement.Element;
        if (StartPoint != null)
        {
            MeshFilter MF = StartPoint.GetComponent<MeshFilter>();
            if (MF == null)
            {
                MF = StartPoint.AddComponent<MeshFilter>();
                MeshRenderer MR = StartPoint.AddComponent<MeshRenderer>();
                MF.sharedMesh = OriginPoint;
                MR.material = PointMaterial;
                MR.castShadows = false;
                MR.receiveShadows = false;
                StartPoint.transform.localScale = new Vector3(Radius * 2.2f, Radius * 2.2f, Radius * 2.2f);
            }
        }
        RefreshSections();
        // Starts the one-second _Travel animation that Update runs, beginning at the full
        // TDistance.
        CreationTime = Time.time;
        GetComponent<Renderer>().material.SetFloat("_Travel", TDistance);
    }

    /// <summary>
    /// Sets the active flag on G and all its descendants.
    /// </summary>
    void AbleObject(GameObject G, bool Active)
    {
        G.active = Active;
        for (int i = 0; i < G.transform.childCount; i++) AbleObject(G.transform.GetChild(i).gameObject, Active);
    }

    /// <summary>
    /// Applies AbleObject to each element of the tree. Each call catches its own exceptions, so a
    /// failure skips the rest of that element's subtree while its siblings still run.
    /// </summary>
    void AbleElement(Linkage E, bool Active)
    {
        try {
            AbleObject(E.Element, Active);
            if (E.Children != null) foreach (Linkage Child in E.Children) AbleElement(Child, Active);
        } catch { }
    }

    void OnDisable()
    {
    }

    void OnEnable()
    {
    }
}
