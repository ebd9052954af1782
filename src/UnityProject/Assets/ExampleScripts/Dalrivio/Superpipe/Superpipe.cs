/*
 * Builds a tube mesh along a tree of scene objects and writes values read from link components
 * into its UVs, for a gradient shader. Generate walks the PipeElement tree through DrawChildren,
 * which adds a ring of vertices at each element and quads between rings. It also groups vertex
 * indices into sections, and each section's link list feeds RefreshSections. RefreshSections maps
 * each section's value into UV y. ShowRouteTo and ShowAll set or clear a route filter and flag
 * UpdateNeeded, so Update rebuilds on a later frame, while ValueUpdateNeeded only redoes UVs.
 * OnDisable and OnEnable hide and restore the element and link objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PipeElement
{
    public GameObject Element;

    public PipeElement[] Children;

    /// <summary>
    /// Filled in by DrawChildren on every build, so it is only set after a Generate; ShowRouteTo
    /// follows it back to the root.
    /// </summary>
    [HideInInspector]
    public PipeElement Parent;
};

public class Superpipe : MonoBehaviour
{
    public int Faces = 8;
    public float Radius = 0.5f;
    public bool Capped = true;

    public bool NegativeShader = false;     //When Shader Negative, gradient is -max to max. and Max Value is the largest positive or negative number
 
    /// <summary>
    /// In RefreshSections, auto and maxconsumer overwrite MinimumValue and MaximumValue, manual
    /// keeps them, and none sets every UV to (1,1) and hides the indicator.
    /// </summary>
    public enum VarScaleMode { auto, maxconsumer, manual, none }
    public VarScaleMode ValueScaleMode = VarScaleMode.auto;     //How should MinValue/MaxValue be calculated?  auto lets One Source/MaxConsumer, manual sets, none prevents any scaling

    /// <summary>
    /// Per-section value: additive sums the section's link Amounts, flat takes the first link's
    /// Amount (0 if there is none), maximum takes the largest.
    /// </summary>
    public enum PresentationMode { additive, flat, maximum };
    public PresentationMode PresMode = PresentationMode.additive;

    public PipeElement BaseElement;
    /// <summary>
    /// Rebuilt by Generate; index 0 is the base section, whose links RefreshSections uses for
    /// totals and scaling.
    /// </summary>
    List<GeoSection> Sections = new List<GeoSection>();
    /// <summary>
    /// Elements from a target up to the root; when it is non-empty, DrawChildren skips children not
    /// in it and RefreshSections sets all UVs to (1,1).
    /// </summary>
    List<GameObject> Route = new List<GameObject>();
    /// <summary>
    /// Links switched off by ShowRouteTo, switched back on by ShowAll.
    /// </summary>
    List<SuperpipeLink> DisabledLinks = new List<SuperpipeLink>();
    /// <summary>
    /// Stack of sections upstream of the element being drawn; each link found is added to all of
    /// them, so upstream sections total downstream amounts.
    /// </summary>
    List<GeoSection> SectionPath = new List<GeoSection>();
    
    /// <summary>
    /// Starts true, so the first Update rebuilds again after Start's build.
    /// </summary>
    public bool UpdateNeeded = true;

    public Mesh TerminationPoint;
    public Mesh OriginPoint;

    public GameObject Indicator;

    public string TotalFormat = "";  //String used to format total. {0} holds value. Can use HEX, #.00, etc

    GameObject SourceIndicator;
    TextMesh ValueMesh;

    public float MaximumValue = 50.0f;      //Maximum value that we will measure the gradient against
    public float MinimumValue = 0.0f;       //Minumum value the gradient can take. Should be zero for no validgame flow.
    public float MinimumSpan = 5.0f;        //Minimum difference between maxValue and MinValue

    [HideInInspector]
    public string ActivePropertyName = "";  //For use with PipelinePath
    [HideInInspector]
    public bool ValueUpdateNeeded = false;  

    PresentationMode PreviousPres;          //Used to detect mode change

    /// <summary>
    /// Scratch state for one Generate call. Vertices, UVs and EPI are nulled afterward, so
    /// DrawChildren only works when called from Generate. Mat carries the last ring matrix between
    /// calls.
    /// </summary>
    List<EndPointInfo> EPI;
    List<Vector3> Vertices;
    List<Vector2> UVs;
    List<int> Indexes;
    Matrix4x4 Mat;
    List<GameObject> DisabledIndicators;


    /// <summary>
    /// A place for a cap. Vertex 0 marks the origin cap, which Generate winds the opposite way; any
    /// other value marks an end.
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

    // Use this for initialization
    void Start ()
    {
        PreviousPres = PresMode;
        Generate();        
    }

    // Update is called once per frame
    void Update ()
    {
		// A PresMode change in the inspector also forces a full rebuild.
		if (UpdateNeeded || PreviousPres != PresMode)
        {
            Generate();
            UpdateNeeded = false;
            PreviousPres = PresMode;
        }

        // Changed values only need new UVs, not new geometry.
        if (ValueUpdateNeeded)
        {
            ValueUpdateNeeded = false;
            RefreshSections();
        }
	}

    /// <summary>
    /// Ring template built by GenerateCircle and nulled at the end of Generate.
    /// </summary>
    Vector3[] Circle;

    //Struct used by GenerateMesh to handle sections of the graphs and their depth
    struct GeoSection
    {
        /// <summary>
        /// A struct, but Links and Vertices are lists shared by every copy, so adding through
        /// SectionPath[i] or the Section parameter updates the entry kept in Sections.
        /// </summary>
        public string Name;
        public List<int> Vertices;
        public List<SuperpipeLink> Links;
        public int Depth;
        public float Total;
    }

    /// <summary>
    /// Builds a ring in the local XY plane around the Z axis. With Faces 8 and Radius 0.5, points
    /// are 45° apart at distance 0.5. With Faces 1 the array has 2 slots: one point at
    /// (Radius,0,0), and the second stays at the origin, giving a flat strip.
    /// </summary>
    void GenerateCircle()
    {

        int z = Faces;
        if (Faces == 1) z = 2;

        Circle = new Vector3[z];
        float d = Mathf.PI * 2 / (z);

        for (int ang = 0; ang < Faces; ang++)
        {
            float f = d * ang;
            float x = Radius * Mathf.Cos(f);
            float y = Radius * Mathf.Sin(f);

            Circle[ang] = new Vector3(x, y, 0.0f);
        }
    }

    /// <summary>
    /// Returns the first transform child; GetChild throws if there is none.
    /// </summary>
    public GameObject GetPipelineChild(GameObject PC)
    {
        return PC.transform.GetChild(0).gameObject;
    }

    void OnDrawGizmos()
    {
        DrawGizmoLines(BaseElement);
    }

    /// <summary>
    /// Draws a yellow 1-unit line along each element's forward axis and a blue line to each child,
    /// recursing through the whole tree.
    /// </summary>
    void DrawGizmoLines(PipeElement E)
    {
        Gizmos.color = new Color(1f, 1f, 0.0f, 0.5f);
        Gizmos.DrawLine(E.Element.transform.position, E.Element.transform.position + E.Element.transform.forward * 1.0f);

        Gizmos.color = new Color(0f, 0f, 1.0f, 0.8f); 
        if (E.Children == null)
        {
            return;
        }

        for (int i = 0; i < E.Children.Length; i++)
        {
            Gizmos.DrawLine(E.Element.transform.position, E.Children[i].Element.transform.position);
            DrawGizmoLines(E.Children[i]);
        }
    }

    /// <summary>
    /// Maps link amounts into UV y on the current shared mesh so the shader gradient shows them; it
    /// also sets the indicator text.
    /// </summary>
    void RefreshSections()
    {
        if (ValueScaleMode== VarScaleMode.none)
        {
            Mesh M = GetComponent<MeshFilter>().sharedMesh;
            Vector2 v = new Vector2(1.0f, 1.0f);
            Vector2[] UVs = new Vector2[M.vertexCount];
            for (int i = 0; i < M.vertexCount; i++)
            {
                UVs[i] = v;
            }
            if (Indicator != null)
            {
                SourceIndicator.active = false;
                ValueMesh.gameObject.active = false;
            }

            M.uv = UVs;
            return;
        }
       
        float largest = 0.0f;
        if (ValueScaleMode != VarScaleMode.manual) MinimumValue = 0.0f;

        float lastTotal = 0.0f;
        // Sums the Amount of every link recorded in the base section. In non-manual modes this
        // total becomes MaximumValue, and the indicator shows it except in maximum mode.
        foreach (SuperpipeLink G in Sections[0].Links)
        {
            lastTotal = lastTotal + G.Amount;

           
        }
        if (ValueScaleMode != VarScaleMode.manual) MaximumValue = lastTotal;
      
        largest += lastTotal;

        // Reset so the per-section loop below can find the largest section value instead.
        if (PresMode== PresentationMode.maximum)
        {
            largest = -9999.9f;
        }
        
        // Scales to the smallest and largest single link instead of the total: amounts 4, 9 and 2
        // give Min 2 and Max 9. Min is then lowered to 0 below unless NegativeShader is set.
        if (ValueScaleMode == VarScaleMode.maxconsumer)
        {
            MinimumValue = 9999.0f;
            MaximumValue = -9999.0f;
            foreach (SuperpipeLink G in Sections[0].Links)
            {
                if (G.Amount > MaximumValue)
                {
                    MaximumValue = G.Amount;
                }
                if (G.Amount < MinimumValue)
                {
                    MinimumValue = G.Amount;
                }
            }
        }

        if (Indicator != null)
        {
            SourceIndicator.active = true;
            ValueMesh.gameObject.active = true;
        }

        Mesh Msh = GetComponent<MeshFilter>().sharedMesh;
        // Starts as all (0,0); base ring and cap vertices are never listed in a section, so they
        // keep that value.
        Vector2[] V2 = new Vector2[Msh.vertexCount];
        if (NegativeShader)
        {
            // Makes the range symmetric: Min -3 and Max 5 become -5 to 5, and Min -8 with Max 5
            // sets Max to 8.
            if (Mathf.Abs(MinimumValue) > Mathf.Abs(MaximumValue))
            {
                MaximumValue = Mathf.Abs(MinimumValue);
            }
            else
            {
                MinimumValue = -MaximumValue;
            }
        }
        else
        {
            if (ValueScaleMode != VarScaleMode.manual)
            {
                if (MinimumValue > 0)
                    MinimumValue = 0.0f;
            }
        }

        // Applies in every mode. Max 3 and Min 0 with MinimumSpan 5 give a range of 0 to 5, or -5
        // to 5 with NegativeShader.
        if (MaximumValue - MinimumValue < MinimumSpan)
        {
            MaximumValue = MinimumSpan;
            if (NegativeShader)
            {
                MinimumValue = -MinimumSpan;
            }
            else
            {
                MinimumValue = 0.0f;
            }
        }

        if (Route.Count == 0)
        {
            float Range;
            Range = (MaximumValue - MinimumValue);

            // Links of 10 and 20 with a range of 0 to 30 give a UV y of 1.0; a downstream section
            // holding only the 10 gets about 0.33.
            if (PresMode == PresentationMode.additive)
            {
                foreach (GeoSection S in Sections)
                {
                    float damg = 0.0f;
                    foreach (SuperpipeLink G in S.Links)
                    {
                        damg = damg + G.Amount;
                    }
                    foreach (int i in S.Vertices)
                    {
                        V2[i] = new Vector2(1f, (damg - MinimumValue) / Range);
                    }
                }
            }
           

            // Also tracks the largest section value for the indicator text, starting from the
            // -9999.9 set above.
            if (PresMode == PresentationMode.maximum)
            {
                foreach (GeoSection S in Sections)
                {
                    float damg = -9999.0f;
                    foreach (SuperpipeLink G in S.Links)
                    {
                        if (G.Amount > damg)
                        {
                            damg = G.Amount;
                        }
                    }
                    if (damg > largest)
                    {
                        largest = damg;
                    }

                    foreach (int i in S.Vertices)
                    {
                        V2[i] = new Vector2(1f, (damg - MinimumValue) / Range);
                    }
                }
            }

            if (PresMode == PresentationMode.flat)
            {
                foreach (GeoSection S in Sections)
                {
                    float dmg = 0.0f;
                    if (S.Links.Count > 0)
                    {
                        dmg = S.Links[0].Amount;
                    }
                    foreach (int i in S.Vertices)
                    {
                        V2[i] = new Vector2(1f, (dmg - MinimumValue) / Range);
                    }
                }
            }
        }
        else
        {
            // While a route is shown, the whole pipe gets the top of the gradient.
            for (int i = 0; i < Msh.vertexCount; i++)
            {
                V2[i] = new Vector2(1f, 1f);
            }
        }

        if (ValueMesh != null)
        {
            ValueMesh.text = string.Format(TotalFormat, largest);
        }
        Msh.uv = V2;
    }

    /// <summary>
    /// Logs the tree one element per line, indented with two dashes per depth; DebugOutput starts
    /// it at the base and ends with a separator.
    /// </summary>
    void DebugElement (PipeElement E, int Depth)
    {
        string s = "";
        for (int i = 0; i < Depth; i++)
        {
            s = s + "--";
        }
        Debug.Log(s + E.Element.name);
        if (E.Children == null || E.Children.Length == 0)
        {
            return;
        }

        for (int i = 0; i < E.Children.Length; i++)
        {
            DebugElement(E.Children[i], Depth + 1);
        }
    }

    public void DebugOutput()
    {
        DebugElement(BaseElement, 0);
        Debug.Log("------------");
    }

    /// <summary>
    /// Recursively draws each kept child of Ele: a ring at Ele's position aimed at the child, a
    /// ring at the child, and quads between them, then descends. Section receives the new vertex
    /// indices, and branches and links open new sections.
    /// </summary>
    void DrawChildren(PipeElement Ele, GeoSection Section)
    {
        bool First = true;
        int Depth = Section.Depth;
        // Start of the last ring added before this call, which is the incoming ring at Ele. The
        // first child's start ring is stitched to it.
        int BaseVertex = Vertices.Count - Circle.Length;

        bool NoChildrenToDraw = false;

        Quaternion rotref;

        // A null Children array returns before the end check below, so no cap is recorded here.
        // Only an element with an empty array, or whose children were all skipped, gets one.
        if (Ele.Children == null)
        {
            return;
        }

        // At a branch, the current section goes on SectionPath so links in every branch count
        // toward it; it is popped after the loop.
        if (Ele.Children.Length > 1) SectionPath.Add(Section);

        for (int x = 0; x <Ele.Children.Length; x++)
        {
            PipeElement Child = Ele.Children[x];
            // <--
            GameObject G = Child.Element;
            // Set before the filters, so skipped children get a Parent too.
            Child.Parent = Ele;

            //Make Sure Gameobject Is Active First
            if (!G.active) continue;
            //Check Route If It Exists
            if (Route.Count > 0)
            {
                // With a route set, only children on it are drawn, which leaves the single path
                // from the root to the target.
                bool okay = false;

                if (Route.Contains(Child.Element)) okay = true;
               

                if (!okay)
                {
                    continue;
                }
            }

            //Brand New Section For Branches
            if (Ele.Children.Length > 1)
            {
                // Each branch child gets its own section one level deeper, so branches can show
                // different values.
                GeoSection New = new GeoSection();
                New.Depth = Depth + 1;
                New.Links = new List<SuperpipeLink>();
                New.Vertices = new List<int>();
                New.Name = "Branch: " + Ele.Element.name + " to " + Child.Element.name;
                Sections.Add(New);
                Section = New;
            }

            // Set once any child passes the filters; if it stays false, the element is an end and
            // gets a cap entry after the loop.
            NoChildrenToDraw = true;

            // Each drawn element gets one SuperpipeElement that points back at this pipe.
            if (G.GetComponent<SuperpipeElement>() == null)
            {
                SuperpipeElement SPE = G.AddComponent<SuperpipeElement>();
                SPE.Pipe = this;
            }

            Quaternion Rotation;
            // Coincident points would give LookRotation a zero vector, so identity is used.
            // Otherwise the 180° turn makes the ring face from Ele toward the child.
            if (Ele.Element.transform.position == G.transform.position)
            {
                Rotation = Quaternion.identity;
            }
            else
            {
                Rotation = Quaternion.LookRotation(Ele.Element.transform.position - G.transform.position, transform.up) * Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
            }

            // Positions are world positions minus this object's position, with no rotation or
            // scale applied.
            Matrix4x4 mre = Matrix4x4.TRS(Ele.Element.transform.position - transform.position, Rotation, new Vector3(1f, 1f, 1f));
         
            /* Draw From Ele Start */
            for (int i = 0; i<Circle.Length; i++)
            {
                Vertices.Add(mre.MultiplyPoint(Circle[i]));
                UVs.Add(new Vector2((float)i / (float)(Circle.Length - 1), 1.0f));
                Section.Vertices.Add(Vertices.Count - 1);
            }

            int Start = BaseVertex;
            int End = Vertices.Count - Circle.Length;

            /* Draw Triangles If It Isn't An Endpoint Connector */
            if (First)
            {
                // Only the first drawn child joins the incoming ring to its start ring; later
                // siblings start unjoined at the branch point.
                for (int i = 0; i<Circle.Length; i++)
                {
                    int qr = i + 1;
                    if (qr == Circle.Length)
                        qr = 0;

                    Indexes.Add(Start + i);
                    Indexes.Add(End + qr);
                    Indexes.Add(End + i);

                    Indexes.Add(Start + i);
                    Indexes.Add(Start + qr);
                    Indexes.Add(End + qr);
                }
            }
            /* Draw From Ele End*/
            /***/
            /* Draw From Child Start */
            Start = Vertices.Count - Circle.Length;
            if (Ele.Element.transform.position == G.transform.position)
            {
                rotref = Quaternion.identity;
            }
            else
            {
                rotref = Quaternion.LookRotation(Ele.Element.transform.position - G.transform.position, transform.up) * Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
            }
            // Mat keeps this child-end matrix after the call; a child with nothing drawn below it
            // uses it for its end cap.
            Mat = Matrix4x4.TRS(G.transform.position - transform.position, rotref, Vector3.one);
            End = Vertices.Count;

            for (int i = 0; i < Circle.Length; i++)
            {
                Vertices.Add(Mat.MultiplyPoint(Circle[i]));
                UVs.Add(new Vector2((float)i / (float)(Circle.Length - 1), 1.0f));
                Section.Vertices.Add(Vertices.Count - 1);
            }
            /* Draw From Child End */
            /***/
            /* Draw From Ele Start */
            for (int i = 0; i < Circle.Length; i++)
            {
                int qr = i + 1;
                if (qr == Circle.Length) qr = 0;

                // Two triangles per face join ring Start to ring End. With 8 faces, i of 7 wraps
                // qr to 0, giving 16 triangles per segment.
                Indexes.Add(Start + i);
                Indexes.Add(End + qr);
                Indexes.Add(End + i);
                
                Indexes.Add(Start + i);
                Indexes.Add(Start + qr);
                Indexes.Add(End + qr);
                
            }

            // A link marks a data source: its Amount counts for this section and every section on
            // SectionPath, and everything past it goes into a new deeper section.
            SuperpipeLink Link = Child.Element.GetComponent<SuperpipeLink>();
          
            if (Link != null)
            {                
                for (int i= 0;i<SectionPath.Count;i++)
                {
                    SectionPath[i].Links.Add(Link);
                }
                Section.Links.Add(Link);

                GeoSection New = new GeoSection();
                New.Depth = Section.Depth + 1;
                New.Links = new List<SuperpipeLink>();
                New.Vertices = new List<int>();
                New.Name = "Data Provider @: " + Child.Element.name;
                Sections.Add(New);

                // Pushed during the descent so links further down also add to this section.
                SectionPath.Add(Section);
                DrawChildren(Child, New);
                SectionPath.RemoveAt(SectionPath.Count - 1);

                //Let's Remove Empty Sections. Doing EndPoint Stuff Later
                if (New.Vertices.Count ==0)
                {
                    // Sections.Remove finds New by struct field equality, which here means the
                    // same list instances.
                    Sections.Remove(New);
                }
            }
            else
            {
                DrawChildren(Child, Section);
            }
            First = false;
        } // Next Child -->
        if (Ele.Children.Length > 1) SectionPath.RemoveAt(SectionPath.Count - 1);
        // Nothing was drawn below, so this element is an end. Its vertex count is never 0, so it
        // gets the outward cap winding.
        if (!NoChildrenToDraw)
        {
            EPI.Add(new EndPointInfo(Vertices.Count, Mat));
        }
    }

    /// <summary>
    /// Depth-first search of G and its descendants; returns the first SuperpipeLink found, or null.
    /// </summary>
    SuperpipeLink GetLinkFromChildren (GameObject G)
    {
        SuperpipeLink SL = G.GetComponent<SuperpipeLink>();
        if (SL != null)
        {
            return (SL);
        }
        for (int i = 0; i< G.transform.childCount;i++)
        {
            SL = GetLinkFromChildren(G.transform.GetChild(i).gameObject);
            if (SL != null) return SL;
        }

        return null;
    }

    /// <summary>
    /// Limits the pipe to the path from the root to the link under G and switches off the other
    /// links. The geometry changes on the next Update, and it depends on Parent values from an
    /// earlier Generate.
    /// </summary>
    public void ShowRouteTo(GameObject G)
    {
        // A route started from the full view forgets older disabled links; switching between
        // routes keeps them, so ShowAll restores them all.
        if (Route.Count == 0)
        {
            DisabledLinks.Clear();
        }

        Route.Clear();

        SuperpipeLink SL = GetLinkFromChildren(G);
        if (SL == null)
        {
            Debug.LogWarning("Unable To Locate Link Point On Object '" + G.name + "'");
            return;
        }
        // A target link switched off by an earlier route is recreated and dropped from the
        // disabled list.
        if (!SL.Active)
        {
            SL.CreateLink();
            DisabledLinks.Remove(SL);
        }
        DisableLinks(SL.gameObject);

        PipeElement PE = SL.Element;
                                        
        // Collects the target element and each ancestor: the set DrawChildren tests children
        // against.
        while (PE != null)
        {
            Route.Add(PE.Element);
            PE = PE.Parent;
        }
        UpdateNeeded = true;

       
    }

    /// <summary>
    /// Clears the route, turns back on every link ShowRouteTo switched off, and flags a rebuild.
    /// </summary>
    public void ShowAll()
    {
        Route.Clear();
        EnableLinks();
        DisabledLinks.Clear();
        UpdateNeeded = true;
    }

    /// <summary>
    /// Finds the first leaf (null Children) whose object is not Exception, turns off its link if it
    /// is active, records it in DisabledLinks, and returns true. It returns false when no such leaf
    /// exists.
    /// </summary>
    bool DisableLinkItems(PipeElement E, GameObject Exception)
    {
        if (E.Children == null)
        {
            if (E.Element != Exception)
            {
                SuperpipeLink SL = E.Element.GetComponent<SuperpipeLink>();
                if (SL.Active)
                {
                    DisabledLinks.Add(SL);
                    SL.Remove();
                }
                
                return true;
            }
        }
        else
        {
            for (int i = 0; i< E.Children.Length;i++)
            {
                if (DisableLinkItems(E.Children[i], Exception)) return true;
            }
        }

        return false;
    }

    void EnableLinks()
    {
        for (int i = 0; i<DisabledLinks.Count;i++)
        {
            DisabledLinks[i].Active = true;
        }
    }

    /// <summary>
    /// Repeats whole-tree passes until one finds no leaf besides Exception; each pass handles at
    /// most one leaf.
    /// </summary>
    void DisableLinks(GameObject Exception)
    {
        while (DisableLinkItems(BaseElement, Exception))
        {

        }
    }


    /// <summary>
    /// Rebuilds from scratch in order: base ring at the root, DrawChildren for the tree, caps at
    /// the recorded ends, origin marker, indicator, and finally the UVs. Every call assigns a new
    /// Mesh to the MeshFilter.
    /// </summary>
    public void Generate()
    {
        Mesh M = new Mesh();
        M.name = name + " Generated Mesh";

        GenerateCircle();
        Vertices = new List<Vector3>();
        UVs = new List<Vector2>();
        Indexes = new List<int>();
        EPI = new List<EndPointInfo>();
                
        GameObject Root = BaseElement.Element;        
        
        Sections.Clear();
        GeoSection Base = new GeoSection();
        Base.Links = new List<SuperpipeLink>();
        Base.Vertices = new List<int>();
        Base.Name = "Base";
        Base.Depth = 0;
        
        Sections.Add(Base);

        //Draw Base
        Quaternion Rotation = Root.transform.rotation;
        // Aims at the root's first transform child, which need not be its first PipeElement child;
        // with no transform children, the root's own rotation is used.
        if (Root.transform.childCount > 0)
        {
            Rotation = Quaternion.LookRotation(Root.transform.position - Root.transform.GetChild(0).position, transform.up) * Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
        }
        Mat = Matrix4x4.TRS(Root.transform.position - transform.position, Rotation, Vector3.one);
        // Vertex 0 marks this entry as the origin cap.
        EPI.Add(new EndPointInfo(0, Mat));

        for (int i = 0; i < Circle.Length; i++)
        {
            Vertices.Add(Mat.MultiplyPoint(Circle[i]));
            UVs.Add(new Vector2((float)i / (float)(Circle.Length - 1), 0.0f));
        }

        DrawChildren(BaseElement, Base);
        
        // Each cap adds a new ring, a centre vertex and a fan of triangles; with 8 faces that is 9
        // vertices and 8 triangles.
        if (Capped)
        {

            foreach (EndPointInfo Point in EPI)
            {
                int Start = Vertices.Count;

                for (int i = 0; i < Circle.Length; i++)
                {
                    Vertices.Add(Point.Matrix.MultiplyPoint(Circle[i]));
                    UVs.Add(new Vector2((float)i / (float)(Circle.Length - 1), 0.0f));
                }
                int SecondEnd = Vertices.Count;

                int MidPoint = Vertices.Count;
                Vertices.Add(Point.Matrix.MultiplyPoint(Vector3.zero));
                UVs.Add(new Vector2(0.0f, 0.0f));

                for (int i = Start; i<SecondEnd; i++)
                {
                    int e2 = i + 1;
                    if (e2 == SecondEnd)
                        e2 = Start;
                    // The origin cap uses the reverse triangle order of the end caps, so it faces
                    // the opposite way.
                    if (Point.Vertex == 0)
                    {
                        Indexes.Add(e2);
                        Indexes.Add(i);
                        Indexes.Add(MidPoint);
                    }
                    else
                    {
                        Indexes.Add(MidPoint);
                        Indexes.Add(i);
                        Indexes.Add(e2);
                    }
                }
            }
        }

        M.vertices = Vertices.ToArray();
        M.uv = UVs.ToArray();
        M.SetTriangles(Indexes.ToArray(), 0);
        M.RecalculateBounds();
        M.RecalculateNormals();
        GetComponent<MeshFilter>().sharedMesh = M;

        // Circle is dropped too, so every build has to make a new one in GenerateCircle.
        Vertices = null;
        UVs = null;
        EPI = null;

        Circle = null;

        // Only the first time, when the root has no MeshFilter yet, the root gets an OriginPoint
        // marker mesh at one-tenth scale.
        GameObject BP = BaseElement.Element;
        if (BP != null)
        {
            MeshFilter MF = BP.GetComponent<MeshFilter>();

            if (MF == null)
            {
                MF = BP.AddComponent<MeshFilter>();
                MeshRenderer MR = BP.AddComponent<MeshRenderer>();
                MF.sharedMesh = OriginPoint;
                MR.material = GetComponent<Renderer>().material;
                BP.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            }

            // Created once under the root. Its child named Name gets the label, and its child
            // named Value becomes ValueMesh for the total.
            if (SourceIndicator == null && Indicator != null)
            {
                SourceIndicator = GameObject.Instantiate(Indicator);
                SourceIndicator.transform.parent = BP.transform;
                SourceIndicator.transform.localPosition = Vector3.zero;

                for (int i = 0; i < SourceIndicator.transform.childCount; i++)
                {
                    GameObject Child = SourceIndicator.transform.GetChild(i).gameObject;
                    if (Child.name == "Name")
                    {
                        Child.GetComponent<TextMesh>().text = BP.name + " Total";
                    }

                    if (Child.name == "Value")
                    {
                        ValueMesh = Child.GetComponent<TextMesh>();
                    }
                }
            }
        }
        // Replaces the placeholder UVs set above with real values.
        RefreshSections();
    }

    /// <summary>
    /// Recursively sets the active flag on G and all its descendants.
    /// </summary>
    void AbleObject(GameObject G, bool Active)
    {
        G.active = Active;
        for (int i = 0; i < G.transform.childCount; i++)
        {            
            AbleObject(G.transform.GetChild(i).gameObject, Active);
        }
    }

    /// <summary>
    /// Applies AbleObject to each element. An exception ends the walk of that element's subtree
    /// only, because every level has its own catch.
    /// </summary>
    void AbleElement(PipeElement E, bool Active)
    {
        try
        {
            AbleObject(E.Element, Active);

        if (E.Children != null)
        {
            foreach (PipeElement pe in E.Children)
            {
                AbleElement(pe, Active);
            }
        }
        }
        catch
        {

        }
        
    }

    /// <summary>
    /// Deactivates the root, every link object recorded in the sections (remembered in
    /// DisabledIndicators) and the whole element tree; failures on single objects are ignored.
    /// </summary>
    void OnDisable()
    {

        DisabledIndicators = new List<GameObject>();
        try
        {
            BaseElement.Element.active = false;
        }
        catch
        {

        }
        for (int i = 0; i< Sections.Count; i++)
        {
            for (int j = 0; j < Sections[i].Links.Count; j++)
            {
                try
                {DisabledIndicators.Add(Sections[i].Links[j].gameObject);
                    Sections[i].Links[j].gameObject.active = false;
                }
                catch
                {

                }
            }
        }
        AbleElement(BaseElement, false);
                
    }

    /// <summary>
    /// Reverses OnDisable. Unity also calls this before Start, when DisabledIndicators is still
    /// null, hence the check below.
    /// </summary>
    void OnEnable()
    {
        try
        { 
        BaseElement.Element.active = true;
        }
        catch
        {

        }
        AbleElement(BaseElement, true);

        if (DisabledIndicators != null)
        {
            foreach (GameObject G in DisabledIndicators)
            {
                G.active = true;
            }
        }
    }
};
