/*
 * Builds a tube mesh along a tree of pipe elements rooted at SuperBaseElement, recursing through
 * each element's Children list. Generate resets shared build buffers, lays a vertex ring at each
 * element, joins rings with quads, groups them into sections at forks and links, optionally caps
 * open ends and assigns the mesh to this object's MeshFilter. Update reruns Generate when
 * UpdateNeeded is set or PresMode changes, and the link methods set that flag after switching
 * links to show one route. Query methods find scene pipes by asset, measure asset-to-segment
 * distances and walk the tree to return a route of positions.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PipeSystem
{
    public class PipeSystem_Superpipe : MonoBehaviour
    {
        #region static

        /// <summary>
        /// Scans the pipes FindObjectsOfType returns, which are active objects only, and returns
        /// the first whose ConnectedAsset equals Asset, or null when none match. With several
        /// matches, the one returned depends on the order Unity gives back.
        /// </summary>
        public static PipeSystem_Superpipe GetFirstPipeFromAsset(GameObject Asset)
        {
            PipeSystem_Superpipe[] PSS = GameObject.FindObjectsOfType<PipeSystem_Superpipe>();
            foreach (PipeSystem_Superpipe PS in PSS)
            {
                if (PS.ConnectedAsset == Asset)
                    return PS;
            }
            return null;
        }

        /// <summary>
        /// Collects every pipe whose ConnectedAsset is Asset. With CheckChildren true, it also adds
        /// pipes where IsChildConnected finds Asset in the element tree rooted at the pipe's own
        /// game object. Returns an empty array, not null, when nothing matches.
        /// </summary>
        public static PipeSystem_Superpipe[] GetAllPipesFromAsset(GameObject Asset, bool CheckChildren = false)
        {
            PipeSystem_Superpipe[] PSS = GameObject.FindObjectsOfType<PipeSystem_Superpipe>();
            List<PipeSystem_Superpipe> Ret = new List<PipeSystem_Superpipe>();
            foreach (PipeSystem_Superpipe PS in PSS)
            {
                if (PS.ConnectedAsset == Asset)
                    Ret.Add(PS);

                if (CheckChildren == true)
                {
                    if (IsChildConnected(Asset, PS.gameObject) == true)
                        Ret.Add(PS);
                }
            }
            return Ret.ToArray();
        }

        /// <summary>
        /// Depth-first walk over the element tree. Returns true as soon as a node's
        /// ConnectedAssetID sits on Asset, and false when PipeNode has no element component or no
        /// branch reaches Asset. Unlike IsAssetInsidePipe, it does not match the element objects
        /// themselves.
        /// </summary>
        static bool IsChildConnected(GameObject Asset, GameObject PipeNode)
        {
            PipeSystem_SuperpipeElement PSE = PipeNode.GetComponent<PipeSystem_SuperpipeElement>();
            if (PSE == null)
                return false;

            if (PSE.ConnectedAssetID != null)
            {
                if (PSE.ConnectedAssetID.gameObject == Asset)
                {
                    return true;
                }
            }

            if (PSE.Children != null)
            {
                foreach (var p in PSE.Children)
                {
                    if (IsChildConnected(Asset, p) == true)
                        return true;
                }
            }
            return false;
        }
        #endregion


        /// <summary>
        /// Vertices per ring; GenerateCircle sizes the ring array at 2 when this is 1.
        /// </summary>
        public int Faces = 8;
        public float Radius = 0.5f;
        /// <summary>
        /// Multiplies every ring radius, so with Radius 0.5 the drawn radius is 0.5 × 0.75 = 0.375.
        /// </summary>
        public float RadiusModifier = 0.75f;

        public bool NegativeShader = false;

        public bool Capped = true;

        /// <summary>
        /// Set by ShowRouteTo, ShowAll or outside code to make the next Update rebuild the mesh;
        /// Update clears it after Generate.
        /// </summary>
        public bool UpdateNeeded = true;

        public string TotalFormat = "";

        public float MaximumValue = 50f;
        public float MinimumValue = 0f;
        public VarScaleMode ValueScaleMode = VarScaleMode.auto;

        public PresentationMode PresMode = PresentationMode.flat;
        /// <summary>
        /// Presentation mode of the last build; a differing PresMode triggers a rebuild in Update.
        /// </summary>
        PresentationMode PreviousPres;

        public float MinimumSpan = 5f;

        public bool LockToAsset = false;

        /// <summary>
        /// Root of the element tree used by DrawChildren, the gizmos, the link walks, the enable
        /// and disable handling, and the collider.
        /// </summary>
        public PipeSystem_SuperpipeElement SuperBaseElement = null;
        /// <summary>
        /// Set by Generate to the first child of the element component on this object; its position
        /// orients the base ring.
        /// </summary>
        public GameObject FirstChild = null;
        public GameObject PipeEnd = null;

        public Mesh TerminationPoint = null;
        public Mesh OriginPoint = null;

        public string Relationship = "";

        /// <summary>
        /// Instance of Indicator, created once by Generate and parented to the base element.
        /// </summary>
        GameObject SourceIndicator = null;

        public GameObject Indicator;

        /// <summary>
        /// TextMesh found under SourceIndicator by the child name "Value".
        /// </summary>
        TextMesh ValueMesh = null;

        [HideInInspector]
        public bool ValueUpdateNeeded = false;

        [HideInInspector]
        public string ActivePropertyName = "";

        MeshCollider MC = null;

        /// <summary>
        /// Rebuilt on each Generate: a "Base" section at depth 0, plus one section per fork branch
        /// and per link. OnDisable reads their Links to hide link objects.
        /// </summary>
        List<GeoSection> Sections = new List<GeoSection>();

        /// <summary>
        /// Current ring of vertex offsets on the local XY plane; rebuilt for each radius and set to
        /// null at the end of Generate.
        /// </summary>
        Vector3[] Circle;
        /// <summary>
        /// Open pipe ends still to be capped; filled during Generate and released afterwards.
        /// </summary>
        List<EndPointInfo> EPI;

        /// <summary>
        /// One record per drawn segment, holding the cumulative start and end distance along the
        /// walk and the two objects the segment joins.
        /// </summary>
        public List<LengthRecord> Lengths = new List<LengthRecord>();
        GameObject PrevChild = null;

        /// <summary>
        /// Describes one open end for capping. Matrix places the cap ring and its centre, and
        /// Vertex picks the triangle winding in Generate, where zero gives the reversed fan order.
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

        public Vector3 Offset = Vector3.zero;
        public Vector3 OffsetDir = Vector3.zero;
        public float OffsetDistance = 0f;

        public GameObject ConnectedAsset = null;

        /// <summary>
        /// Distance range from FromDistance to ToDistance covered by the segment from CP1 to CP2,
        /// measured cumulatively from the start of the walk.
        /// </summary>
        public class LengthRecord
        {
            public GameObject CP1, CP2;
            public float FromDistance, ToDistance;
            public LengthRecord(float from, float to, GameObject CPA, GameObject CPB)
            {
                CP1 = CPA;
                CP2 = CPB;
                FromDistance = from;
                ToDistance = to;
            }
        }

        /// <summary>
        /// Resets Lengths and records the current presentation mode before the first build, so the
        /// mode comparison in Update starts from the current value.
        /// </summary>
        void Start()
        {
            Lengths = new List<LengthRecord>();
            PreviousPres = PresMode;
            Generate();
        }

        /// <summary>
        /// Records the direction from this pipe to ConnectedAsset as a unit vector in the asset's
        /// local space, plus the world distance, so UpdateFromOffset can restore the relative
        /// placement. ConnectedAsset must be set. Example: a pipe at (0,0,0) and an unrotated asset
        /// at (0,0,4) give OffsetDir (0,0,1) and OffsetDistance 4.
        /// </summary>
        public void OffsetUpdate()
        {
            OffsetDir = ConnectedAsset.transform.position - transform.position;
            OffsetDir.Normalize();
            OffsetDir = ConnectedAsset.transform.InverseTransformDirection(OffsetDir);

            OffsetDistance = Vector3.Distance(transform.position, ConnectedAsset.transform.position);


        }

        /// <summary>
        /// Converts the stored local direction back to world space and flips it to point from the
        /// asset to the pipe, then places the pipe OffsetDistance along it. Continuing the example,
        /// the pipe returns to (0,0,4) + (0,0,-1) × 4 = (0,0,0). If the asset has turned 90° about
        /// Y, the pipe lands at (-4,0,4). OffsetUpdate must be called first.
        /// </summary>
        public void UpdateFromOffset()
        {
            Vector3 NewDir = ConnectedAsset.transform.TransformDirection(OffsetDir);
            NewDir = -NewDir;

            transform.position = ConnectedAsset.transform.position + NewDir * OffsetDistance;
        }

        /// <summary>
        /// Rebuilds at most once per frame, when flagged or when PresMode differs from the last
        /// built mode.
        /// </summary>
        void Update()
        {
            if (UpdateNeeded == true || PreviousPres != PresMode)
            {
                Generate();
                UpdateNeeded = false;
                PreviousPres = PresMode;
            }

            if (ValueUpdateNeeded == true)
            {
                ValueUpdateNeeded = false;
            }
        }

        #region // Factory Methods

        /// <summary>
        /// Fills Circle with evenly spaced points on a circle of radius NewRadius × RadiusModifier
        /// in the XY plane, starting on +X. With Faces 8, Radius 0.5 and modifier 0.75, the step is
        /// π/4, point 0 is (0.375,0,0) and point 2 is (0,0.375,0). The length depends only on
        /// Faces, so rings of different radii share the same index arithmetic.
        /// </summary>
        void GenerateCircle(float NewRadius)
        {
            int F = Faces;
            if (Faces == 1)
                F = 2;


            Circle = new Vector3[F];
            float step = (2 * Mathf.PI) / F;
            for (int i = 0; i < Faces; i++)
            {
                float angle = step * i;
                float X = NewRadius * RadiusModifier * Mathf.Cos(angle);
                float Y = NewRadius * RadiusModifier * Mathf.Sin(angle);
                Circle[i] = new Vector3(X, Y, 0f);
            }
        }

        /// <summary>
        /// Returns the first transform child of PC; throws if PC has no children.
        /// </summary>
        public GameObject GetPipelineChild(GameObject PC)
        {
            return PC.transform.GetChild(0).gameObject;
        }
        #endregion

        #region // Gizmo methods

        /// <summary>
        /// Draws the element tree in the Scene view starting at SuperBaseElement.
        /// </summary>
        private void OnDrawGizmos()
        {
            DrawGizmoLines(SuperBaseElement);
        }

        /// <summary>
        /// For each element, draws a yellow one-unit line along its forward axis, then a blue line
        /// to each child before recursing into that child. Recursion stops at elements whose
        /// Children is null.
        /// </summary>
        private void DrawGizmoLines(PipeSystem_SuperpipeElement E)
        {
            Gizmos.color = new Color(1f, 1f, 0f, 0.5f);
            Gizmos.DrawLine(E.transform.position, E.transform.position + E.transform.forward * 1f);

            Gizmos.color = new Color(0f, 0f, 1f, 0.8f);

            if (E.Children == null) return;

            for (int i = 0; i < E.Children.Count; i++)
            {
                Gizmos.DrawLine(E.transform.position, E.Children[i].transform.position);
                DrawGizmoLines(E.Children[i].GetComponent<PipeSystem_SuperpipeElement>());
            }
        }
        #endregion

        #region // Debug Methods

        /// <summary>
        /// Logs the element name indented by two dashes per level, so depth 2 prefixes "----", then
        /// recurses into each child with Depth + 1.
        /// </summary>
        void DebugElement(PipeSystem_SuperpipeElement E, int Depth)
        {
            string Q = "";
            for (int i = 0; i < Depth; i++)
                Q += "--";

            Debug.Log(Q + E.name);

            if (E.Children != null && E.Children.Count > 0)
            {
                for (int i = 0; i < E.Children.Count; i++)
                {
                    DebugElement(E.Children[i].GetComponent<PipeSystem_SuperpipeElement>(), Depth + 1);
                }
            }
        }

        /// <summary>
        /// Logs the whole tree from SuperBaseElement, followed by a separator line.
        /// </summary>
        public void DebugOutput()
        {
            DebugElement(SuperBaseElement, 0);
            Debug.Log("------------");
        }
        #endregion

        /// <summary>
        /// Groups the vertices and link components of one run of pipe. Because this is a struct
        /// holding list references, every copy shares the same Vertices and Links lists. Additions
        /// made through Section, S1 or a recursive call therefore land in the entry stored in
        /// Sections.
        /// </summary>
        struct GeoSection
        {
            public string Name;
            public List<int> Vertices;
            public List<PipeSystem_SuperpipeLink> Links;
            public int Depth;
            public float Total;
        }

        /// <summary>
        /// Build buffers shared by Generate and DrawChildren during one build; Generate nulls
        /// Vertices and UVs afterwards.
        /// </summary>
        List<Vector3> Vertices;
        List<Vector2> UVs;
        List<Vector2> UV2s;
        List<int> Indexes;

        /// <summary>
        /// Matrix of the most recent end ring; DrawChildren records it when capping a leaf.
        /// </summary>
        Matrix4x4 Mat;

        #region // Rendering Methods

        /// <summary>
        /// Running length along the walk, written into UV2 x and Lengths. Generate resets it to 0,
        /// but it is not reset between branches, so a second branch continues counting from where
        /// the first subtree ended.
        /// </summary>
        float TotalDistance = 0;

        /// <summary>
        /// When non-empty, DrawChildren draws only the children listed here.
        /// </summary>
        List<GameObject> Route = new List<GameObject>();
        /// <summary>
        /// Links switched off by DisableLinkItems, kept so EnableLinks can switch them back on.
        /// </summary>
        List<PipeSystem_SuperpipeLink> DisabledLinks = new List<PipeSystem_SuperpipeLink>();

        /// <summary>
        /// Recursively emits geometry for each active child of Ele: a start ring at Ele oriented
        /// toward the child, an end ring at the child, quads between them, then the child's own
        /// subtree. It relies on the last Circle.Length vertices in the buffer being the ring to
        /// join to. A leaf adds an end-point for capping, using Mat left by its parent's pass.
        /// </summary>
        void DrawChildren(PipeSystem_SuperpipeElement Ele, GeoSection Section, float LastRadius)
        {
            bool First = true;

            // Depth of the incoming section, used to decide which sections inherit a link found
            // below.
            int OriginalDepth = Section.Depth;

            // Index of the first vertex of the ring just emitted. After the 8-vertex base ring,
            // Vertices.Count is 8 and LastV is 0.
            int LastV = Vertices.Count - Circle.Length;
            // Leaf: records the end ring for capping, using the matrix still held in Mat and the
            // current vertex count.
            if (Ele.Children == null || Ele.Children.Count == 0)
            {
                EPI.Add(new EndPointInfo(Vertices.Count, Mat));
                return;
            }


            GameObject Child = Ele.Children[0];
            Quaternion CRotation;
            Quaternion Rotation;
            Vector3 Segment;

            Vector3 UpwardsStart = Vector3.zero;


            for (int i = 0; i < Ele.Children.Count; i++)
            {
                Child = Ele.Children[i];

                // Inactive children, such as those hidden by OnDisable or AbleElement, get no
                // geometry.
                if (Child.active == false)
                    continue;

                // With a route set, children not on it are skipped together with their subtrees.
                if (Route.Count > 0)
                {
                    if (Route.Contains(Child) == false)
                    {
                        PrevChild = null;
                        continue;
                    }
                }

                // At a fork, each child starts its own section one level deeper, and Section is
                // rebound so the child's vertices go there.
                if (Ele.Children.Count > 1)
                {
                    GeoSection GS = new GeoSection();
                    GS.Depth = Section.Depth + 1;
                    GS.Links = new List<PipeSystem_SuperpipeLink>();
                    GS.Vertices = new List<int>();
                    GS.Name = "Branch: " + Child.name + " to " + Child.name;

                    Sections.Add(GS);
                    Section = GS;
                }

                // Children lacking an element component get one added and pointed back at this
                // pipe, so the radius read and the recursion below work.
                PipeSystem_SuperpipeElement E = Child.GetComponent<PipeSystem_SuperpipeElement>();
                if (E == null)
                {
                    E = Child.AddComponent<PipeSystem_SuperpipeElement>();
                    E.Pipe = this;
                }

                float NewRadius = E.Radius;

                // The first child's start ring keeps the incoming radius so it matches the ring it
                // joins; other children start at their own radius.
                if (i == 0)
                {
                    GenerateCircle(LastRadius);
                }
                else
                {
                    GenerateCircle(NewRadius);
                }

                // First end-point calculate
                if (Child.transform.position == transform.position)
                {
                    CRotation = Quaternion.identity;
                }
                else
                {

                    // Vector3.Scale multiplies component-wise, and the two cross products turn the
                    // result into a perpendicular vector that LookRotation uses as its up hint.
                    // The forward axis points from Ele to the child. A child sitting exactly at
                    // this pipe's position leaves the ring unrotated instead.
                    UpwardsStart = Vector3.Scale(Ele.gameObject.transform.forward, transform.InverseTransformDirection(transform.up));
                    Vector3 S1 = Vector3.Cross(UpwardsStart.normalized, Vector3.up);
                    UpwardsStart = Vector3.Cross(-UpwardsStart.normalized, S1);

                    Segment = Child.transform.position - Ele.gameObject.transform.position;
                    CRotation = Quaternion.LookRotation(Segment, UpwardsStart) * Quaternion.Euler(0, 0, 0);

                }

                // Places the start ring at Ele's position relative to this pipe. UV x runs from 0
                // to 1 around the ring, and UV2 x stores the distance reached so far.
                Matrix4x4 MA = Matrix4x4.TRS(Ele.gameObject.transform.position - transform.position, CRotation, new Vector3(1f, 1f, 1f));
                for (int j = 0; j < Circle.Length; j++)
                {
                    Vertices.Add(MA.MultiplyPoint(Circle[j]));
                    UVs.Add(new Vector2((float)j / (float)(Circle.Length - 1), 1f));
                    UV2s.Add(new Vector2(TotalDistance, 0));
                    Section.Vertices.Add(Vertices.Count - 1);
                }

                int S = LastV;
                int E1 = Vertices.Count - Circle.Length;

                // Only the first child actually drawn has its start ring joined to the previous
                // ring; skipped children do not clear First. Later siblings begin detached at the
                // fork.
                if (First == true)
                {
                    for (int j = 0; j < Circle.Length; j++)
                    {
                        int J2 = j + 1;
                        if (J2 == Circle.Length) J2 = 0;

                        // Each step adds two triangles forming the quad between ring S and ring
                        // E1. J2 wraps the last vertex to the first, so with 8 vertices j = 7
                        // pairs with 0.
                        Indexes.Add(S + j);
                        Indexes.Add(E1 + J2);
                        Indexes.Add(E1 + j);

                        Indexes.Add(S + j);
                        Indexes.Add(S + J2);
                        Indexes.Add(E1 + J2);
                    }
                }

                // The start ring just added becomes the lower ring for the segment body.
                S = Vertices.Count - Circle.Length;

                // The end ring uses the child's own radius.
                GenerateCircle(NewRadius);


                if (Child.transform.position == transform.position)
                {
                    Rotation = Quaternion.identity;
                }
                else
                {
                    UpwardsStart = Vector3.Scale(Ele.gameObject.transform.forward, transform.InverseTransformDirection(transform.up));
                    Vector3 S1 = Vector3.Cross(UpwardsStart.normalized, Vector3.up);
                    UpwardsStart = Vector3.Cross(-UpwardsStart.normalized, S1);

                    Rotation = Quaternion.LookRotation(Child.transform.position - Ele.gameObject.transform.position, UpwardsStart) * Quaternion.Euler(0, 0, 0);

                    PrevChild = Child;


                }
                // End-point calculate

                Mat = Matrix4x4.TRS(Child.transform.position - transform.position, Rotation, new Vector3(1f, 1f, 1f));

                // First index of the end ring about to be added.
                E1 = Vertices.Count;

                // Cumulative distance: with TotalDistance 3 and a 2-unit segment, the record
                // covers 3 to 5 and TotalDistance becomes 5.
                float Len = TotalDistance + (Ele.gameObject.transform.position - Child.transform.position).magnitude;

                Lengths.Add(new LengthRecord(TotalDistance, Len, Ele.gameObject, Child));
                TotalDistance = Len;

                for (int j = 0; j < Circle.Length; j++)
                {
                    Vertices.Add(Mat.MultiplyPoint(Circle[j]));
                    UVs.Add(new Vector2((float)j / (float)(Circle.Length - 1), 1f));
                    UV2s.Add(new Vector2(TotalDistance, 0));
                    Section.Vertices.Add(Vertices.Count - 1);
                }

                for (int j = 0; j < Circle.Length; j++)
                {
                    int J2 = j + 1;
                    if (J2 == Circle.Length) J2 = 0;

                    Indexes.Add(S + j);
                    Indexes.Add(E1 + J2);
                    Indexes.Add(E1 + j);

                    Indexes.Add(S + j);
                    Indexes.Add(S + J2);
                    Indexes.Add(E1 + J2);
                }

                // A link component on the child is added to every existing section at or above the
                // incoming depth and to the current section. The child's subtree then goes into a
                // new "Data Provider" section.
                PipeSystem_SuperpipeLink Link = Child.GetComponent<PipeSystem_SuperpipeLink>();
                if (Link != null)
                {
                    foreach (GeoSection S1 in Sections)
                    {
                        if (S1.Depth <= OriginalDepth)
                            S1.Links.Add(Link);
                    }
                    Section.Links.Add(Link);

                    GeoSection GS = new GeoSection();
                    GS.Depth = Section.Depth + 1;
                    GS.Links = new List<PipeSystem_SuperpipeLink>();
                    GS.Vertices = new List<int>();
                    GS.Name = "Data Provider @: " + Child.name;

                    Sections.Add(GS);
                    DrawChildren(E, GS, NewRadius);

                    // The recursive call filled GS through the shared list. A child with nothing
                    // below it leaves the list empty, and Remove matches the stored copy by field
                    // equality.
                    if (GS.Vertices.Count == 0)
                        Sections.Remove(GS);
                }
                else
                    DrawChildren(E, Section, NewRadius);

                First = false;
            }
        }
        #endregion

        #region // Link Handling

        /// <summary>
        /// Depth-first search: checks G's own link component first, then each transform child in
        /// order, and returns null when none exists anywhere below.
        /// </summary>
        private PipeSystem_SuperpipeLink GetLinkFromChildren(GameObject G)
        {
            PipeSystem_SuperpipeLink R = G.GetComponent<PipeSystem_SuperpipeLink>();
            if (R != null) return R;


            for (int i = 0; i < G.transform.childCount; i++)
            {
                R = GetLinkFromChildren(G.transform.GetChild(i).gameObject);
                if (R != null)
                    return R;

            }
            return null;
        }


        /// <summary>
        /// Finds the link on G or below it, warns and stops if there is none, reactivates it if
        /// needed, then switches off the other leaf links and flags a rebuild.
        /// </summary>
        public void ShowRouteTo(GameObject G)
        {
            if (Route.Count == 0)
            {
                DisabledLinks.Clear();
            }

            Route.Clear();
            PipeSystem_SuperpipeLink Link = GetLinkFromChildren(G);
            if (Link == null)
            {
                Debug.LogWarning("Unable To Locate Link Point On Object '" + G.name + "'");
                return;
            }

            // An inactive target link is recreated and dropped from DisabledLinks, so EnableLinks
            // will not touch it.
            if (Link.Active == false)
            {
                Link.CreateLink();
                DisabledLinks.Remove(Link);
            }
            DisableLinks(Link.gameObject);
            UpdateNeeded = true;
        }

        /// <summary>
        /// Clears the route filter, sets Active on every link switched off earlier, then flags a
        /// rebuild.
        /// </summary>
        public void ShowAll()
        {
            Route.Clear();
            EnableLinks();
            DisabledLinks.Clear();
            UpdateNeeded = true;

        }

        /// <summary>
        /// Walks children in list order down to the first leaf element, meaning one whose Children
        /// is null. If that leaf is not Exception, its link is recorded and removed when active,
        /// and the walk reports true. A leaf equal to Exception reports false, so the search moves
        /// on to the next sibling. Leaves reached here must carry a link component.
        /// </summary>
        bool DisableLinkItems(PipeSystem_SuperpipeElement E, GameObject Exception)
        {
            if (E.Children == null)
            {
                if (E.gameObject != Exception)
                {
                    PipeSystem_SuperpipeLink L = E.gameObject.GetComponent<PipeSystem_SuperpipeLink>();
                    if (L.Active == true)
                    {
                        DisabledLinks.Add(L);
                        L.Remove();
                    }
                    return true;
                }
            }
            else
            {
                for (int i = 0; i < E.Children.Count; i++)
                {
                    if (DisableLinkItems(E.Children[i].GetComponent<PipeSystem_SuperpipeElement>(), Exception) == true)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sets Active on each recorded link; unlike ShowRouteTo, it does not call CreateLink.
        /// </summary>
        void EnableLinks()
        {
            for (int i = 0; i < DisabledLinks.Count; i++)
            {
                DisabledLinks[i].Active = true;
            }
        }

        /// <summary>
        /// Repeats the leaf walk from SuperBaseElement until a pass reports false.
        /// </summary>
        void DisableLinks(GameObject Exception)
        {
            while (DisableLinkItems(SuperBaseElement, Exception) == true)
            {
            }
        }
        #endregion


        #region // Generate

        /// <summary>
        /// Rebuilds the whole mesh from scratch: fresh buffers, a base ring, the recursive tree
        /// walk, optional caps, then upload to this object's MeshFilter. It then sets up the origin
        /// marker, indicator and collider on the base element.
        /// </summary>
        public void Generate()
        {
            Mesh M = new Mesh();
            M.name = name + " Generated Mesh";

            GenerateCircle(Radius);
            TotalDistance = 0;

            Vertices = new List<Vector3>();
            UVs = new List<Vector2>();
            UV2s = new List<Vector2>();
            Indexes = new List<int>();

            EPI = new List<EndPointInfo>();

            Lengths = new List<LengthRecord>();

            // This object must carry an element component; its first child orients the base ring.
            PipeSystem_SuperpipeElement BaseElement = GetComponent<PipeSystem_SuperpipeElement>();

            if (BaseElement.Children != null && BaseElement.Children.Count > 0)
                FirstChild = BaseElement.Children[0];

            Sections.Clear();

            GeoSection GS = new GeoSection();
            GS.Links = new List<PipeSystem_SuperpipeLink>();
            GS.Vertices = new List<int>();
            GS.Name = "Base";
            GS.Depth = 0;

            Sections.Add(GS);
            // The base ring faces from the first child back toward this pipe, using this pipe's up
            // axis.
            Quaternion CRotation = FirstChild != null ? FirstChild.transform.rotation : Quaternion.identity;
            if (BaseElement.Children != null && BaseElement.Children.Count > 0)
            {
                CRotation = Quaternion.LookRotation(transform.position - FirstChild.transform.position, transform.up) * Quaternion.Euler(0, 0, 0);
            }

            // Zero scale collapses every base ring vertex onto the pipe's origin, so the first
            // joining quads run from that point. The base end-point below shares this matrix.
            Mat = Matrix4x4.TRS(Vector3.zero, CRotation.normalized, Vector3.zero);


            // The base end-point stores Circle.Length - 1 as its Vertex, which is 7 for 8 faces.
            EPI.Add(new EndPointInfo(Circle.Length - 1, Mat));

            for (int j = 0; j < Circle.Length; j++)
            {
                Vertices.Add(Mat.MultiplyPoint(Circle[j]));
                // The base ring uses UV y 0, while rings from the tree walk use 1.
                UVs.Add(new Vector2((float)j / (float)(Circle.Length - 1), 0f));
                UV2s.Add(new Vector2(0, 0));
            }

            if (SuperBaseElement != null)
            {
                DrawChildren(SuperBaseElement, GS, SuperBaseElement.Radius);
            }

            // Each open end gets a fresh copy of its ring plus a centre vertex, fanned into
            // triangles. Because the cap has its own vertices, RecalculateNormals gives them
            // normals separate from the tube side.
            if (Capped == true)
            {
                foreach (EndPointInfo EP in EPI)
                {

                    int V1 = Vertices.Count;
                    for (int j = 0; j < Circle.Length; j++)
                    {
                        Vertices.Add(EP.Matrix.MultiplyPoint(Circle[j]));
                        UVs.Add(new Vector2((float)j / (float)(Circle.Length - 1), 0f));
                        UV2s.Add(new Vector2(0, 0));
                    }

                    // V2 is one past the cap ring, and V3 is the centre vertex added next. With 32
                    // vertices before the cap and 8 faces, the ring is 32–39 and the centre is 40.
                    int V2 = Vertices.Count;
                    int V3 = Vertices.Count;

                    Vertices.Add(EP.Matrix.MultiplyPoint(Vector3.zero));
                    UVs.Add(new Vector2(0, 0));
                    UV2s.Add(new Vector2(0, 0));

                    for (int j = V1; j < V2; j++)
                    {
                        int J2 = j + 1;
                        // Wraps the last ring vertex back to V1.
                        if (J2 == V2) J2 = V1;
                        // The winding decides which side of the cap faces out; a zero Vertex uses
                        // the reversed order.
                        if (EP.Vertex == 0)
                        {
                            Indexes.Add(J2);
                            Indexes.Add(j);
                            Indexes.Add(V3);
                        }
                        else
                        {
                            Indexes.Add(V3);
                            Indexes.Add(j);
                            Indexes.Add(J2);
                        }
                    }
                }
            }

            M.vertices = Vertices.ToArray();
            M.uv = UVs.ToArray();

            // The second UV channel carries the along-pipe distance written in DrawChildren.
            M.SetUVs(1, UV2s);
            M.SetTriangles(Indexes.ToArray(), 0);
            M.RecalculateBounds();
            M.RecalculateNormals();

            // sharedMesh receives a new Mesh on every build.
            GetComponent<MeshFilter>().sharedMesh = M;
            // Drops the build buffers; Indexes and UV2s stay allocated until the next build.
            Vertices = null;
            UVs = null;
            EPI = null;

            Circle = null;


            GameObject BaseElementObj = SuperBaseElement != null ? SuperBaseElement.gameObject : null;

            // On the first build only, gives the base element a MeshFilter with OriginPoint, a
            // renderer using this pipe's material and a 0.1 scale. Later builds find the filter
            // and skip this.
            if (BaseElementObj != null)
            {
                MeshFilter EP = BaseElementObj.GetComponent<MeshFilter>();
                if (EP == null)
                {
                    EP = BaseElementObj.AddComponent<MeshFilter>();
                    MeshRenderer MR = BaseElementObj.AddComponent<MeshRenderer>();

                    EP.sharedMesh = OriginPoint;

                    MR.material = this.GetComponent<Renderer>().material;
                    BaseElementObj.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
                }

                // Indicator is instantiated once. Its "Name" child text becomes the base element's
                // name plus " Total", and its "Value" child is kept in ValueMesh.
                if (SourceIndicator == null)
                {
                    if (Indicator != null)
                    {
                        SourceIndicator = Instantiate(Indicator) as GameObject;
                        SourceIndicator.transform.parent = BaseElementObj.transform;
                        SourceIndicator.transform.localPosition = Vector3.zero;

                        for (int i = 0; i < SourceIndicator.transform.childCount; i++)
                        {
                            GameObject Child = SourceIndicator.transform.GetChild(i).gameObject;
                            if (Child.name == "Name")
                            {
                                TextMesh TM = Child.GetComponent<TextMesh>();
                                TM.text = BaseElementObj.name + " Total";
                            }
                            if (Child.name == "Value")
                            {
                                ValueMesh = Child.GetComponent<TextMesh>();
                            }
                        }
                    }
                }
                // The collider is refreshed on every build that has a base element.
                RefreshCollider();
            }
        }
        #endregion

        /// <summary>
        /// Sets active on G and on every transform descendant.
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
        /// Applies AbleObject to each element and recurses through Children, which need not be
        /// transform children. Any exception raised inside is caught and discarded.
        /// </summary>
        void AbleElement(PipeSystem_SuperpipeElement E, bool Active)
        {
            try
            {
                AbleObject(E.gameObject, Active);
                if (E.Children != null)
                {
                    foreach (GameObject C in E.Children)
                    {
                        AbleElement(C.GetComponent<PipeSystem_SuperpipeElement>(), Active);
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Link objects hidden by OnDisable, kept so OnEnable can show them again; null until the
        /// first disable.
        /// </summary>
        List<GameObject> DisabledIndicators = null;

        /// <summary>
        /// Hides the base element, every link object referenced by the current sections, and the
        /// whole element tree, remembering the link objects. Each step catches and ignores its own
        /// exceptions.
        /// </summary>
        void OnDisable()
        {
            DisabledIndicators = new List<GameObject>();
            try
            {
                SuperBaseElement.gameObject.active = false;
            }
            catch
            {

            }

            for (int i = 0; i < Sections.Count; i++)
            {
                for (int j = 0; j < Sections[i].Links.Count; j++)
                {
                    try
                    {
                        DisabledIndicators.Add(Sections[i].Links[j].gameObject);
                        Sections[i].Links[j].gameObject.active = false;
                    }
                    catch
                    {

                    }
                }
            }

            AbleElement(SuperBaseElement, false);
        }

        /// <summary>
        /// Reverses OnDisable: shows the base element and the tree, then the remembered link
        /// objects. On the first enable, which Unity runs before Start, the list is still null and
        /// is skipped.
        /// </summary>
        void OnEnable()
        {
            try
            {
                SuperBaseElement.gameObject.active = true;
            }
            catch
            {

            }
            AbleElement(SuperBaseElement, true);

            if (DisabledIndicators != null)
            {
                foreach (GameObject O in DisabledIndicators)
                {
                    O.active = true;
                }
            }
        }

        /// <summary>
        /// Ensures the base element has a MeshCollider and gives it the mesh from the base
        /// element's own MeshFilter rather than the generated pipe mesh. Requires SuperBaseElement
        /// and a MeshFilter on it.
        /// </summary>
        public void RefreshCollider()
        {
            MC = SuperBaseElement.GetComponent<MeshCollider>();

            if (MC == null)
                MC = SuperBaseElement.gameObject.AddComponent<MeshCollider>();

            MC.sharedMesh = SuperBaseElement.GetComponent<MeshFilter>().mesh;

        }

        /// <summary>
        /// Tears down the element tree rooted at this object's element component.
        /// </summary>
        void OnDestroy()
        {
            PipeSystem_SuperpipeElement BaseElement = this.GetComponent<PipeSystem_SuperpipeElement>();
            DestroyAllChildren(BaseElement);
        }

        /// <summary>
        /// Destroys each element object below this pipe, recursing through Children; this pipe's
        /// own object is left to Unity.
        /// </summary>
        void DestroyAllChildren(PipeSystem_SuperpipeElement SP)
        {
            if (SP.gameObject != this.gameObject)
                Object.Destroy(SP.gameObject);

            if (SP == null || SP.Children == null) return;

            foreach (var G in SP.Children)
            {
                DestroyAllChildren(G.GetComponent<PipeSystem_SuperpipeElement>());
            }
        }

        /// <summary>
        /// Returns true when G is E's object or the object of E's ConnectedAssetID, or either of
        /// those anywhere in E's subtree, searched depth-first.
        /// </summary>
        bool IsAssetInsidePipe(GameObject G, PipeSystem_SuperpipeElement E)
        {
            if (E.gameObject == G)
                return true;

            if (E.ConnectedAssetID != null)
            {
                if (E.ConnectedAssetID.gameObject == G)
                {
                    return true;
                }
            }

            if (E.Children != null)
            {
                foreach (var p in E.Children)
                {

                    if (IsAssetInsidePipe(G, p.GetComponent<PipeSystem_SuperpipeElement>()) == true)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Resolves the id to an object through OptimisedEnvBuild.Bob and measures from there;
        /// returns -2 when the id gives nothing.
        /// </summary>
        public float IsConnectedTo(int ARDIID)
        {
            GameObject A = OptimisedEnvBuild.Bob.GetGameObjectFromID(ARDIID);
            if (A != null)
            {
                return IsConnectedTo(A);
            }
            return -2;
        }

        /// <summary>
        /// Looks among pipes attached to either asset that share this pipe's Relationship. Returns
        /// 0 when one asset is found inside the other's pipe. Otherwise it returns the square root
        /// of the smallest squared distance from FindClosestPoint, or -2 when no pipe shares the
        /// relationship.
        /// </summary>
        public float IsConnectedTo(GameObject G)
        {
            float Nearest = 999f;

            // Pipes attached to this pipe's asset and to G, merged into one list in that order.
            PipeSystem_Superpipe[] PipesObjectA = GetAllPipesFromAsset(ConnectedAsset, false);
            PipeSystem_Superpipe[] PipesObjectB = GetAllPipesFromAsset(G, false);

            List<PipeSystem_Superpipe> All = new List<PipeSystem_Superpipe>();

            foreach (PipeSystem_Superpipe P in PipesObjectA)
                All.Add(P);

            foreach (PipeSystem_Superpipe P in PipesObjectB)
                All.Add(P);

            PipeSystem_Superpipe UseThis = null;

            foreach (PipeSystem_Superpipe P in All)
            {
                if (P.Relationship != Relationship)
                    continue;

                // Both checks may match across several pipes; any match fixes the answer at 0.
                if (P.ConnectedAsset == ConnectedAsset && IsAssetInsidePipe(G, P.SuperBaseElement) == true)
                {
                    UseThis = P;
                    Nearest = 0;
                }

                if (P.ConnectedAsset == G && IsAssetInsidePipe(ConnectedAsset, P.SuperBaseElement) == true)
                {
                    UseThis = P;
                    Nearest = 0;
                }
            }

            if (UseThis == null)
            {
                List<PointProximity> Scores = new List<PointProximity>();

                // WIdx counts every pipe, including skipped ones, so it stays a valid index into
                // All.
                int WIdx = -1;
                foreach (PipeSystem_Superpipe P in All)
                {
                    WIdx++;
                    if (P.Relationship != Relationship)
                        continue;

                    float Dst = float.MaxValue;

                    // A pipe attached to G is measured against this pipe's asset; any other pipe
                    // is measured against G.
                    if (P.ConnectedAsset == G)
                    {
                        Dst = FindClosestPoint(ConnectedAsset.transform, P.SuperBaseElement);
                    }
                    else
                    {
                        Dst = FindClosestPoint(G.transform, P.SuperBaseElement);
                    }
                    Scores.Add(new PointProximity(WIdx, Dst));
                }
                if (Scores.Count > 0)
                {
                    // An ascending sort by score puts the closest pipe first. For example, squared
                    // scores 9 and 25 give a result of 3.
                    Scores.Sort();
                    UseThis = All[Scores[0].Index];
                    Nearest = Mathf.Sqrt(Scores[0].Score);
                }
            }

            if (UseThis == null)
            {
                Debug.LogWarning("Unable to find pipework/connection between given points");
                return -2;
            }

            return Nearest;
        }



        /// <summary>
        /// Projects pnt onto the infinite line through linePnt, normalising lineDir first. For
        /// example, a line through the origin along (2,0,0) and the point (3,4,0) give (3,0,0).
        /// </summary>
        public static Vector3 NearestPointOnLine(Vector3 linePnt, Vector3 lineDir, Vector3 pnt)
        {
            lineDir.Normalize();
            var v = pnt - linePnt;
            var d = Vector3.Dot(v, lineDir);
            return linePnt + lineDir * d;
        }



        /// <summary>
        /// Breadth-first walk of the element tree from SuperBaseElement, with the queue read at
        /// SNL[0] and each node carrying copies of its ancestors. When a child's ConnectedAssetID
        /// is the target's Identity, the parent node becomes the answer; otherwise the leaf nearest
        /// the target is used. Returns positions from the root down to the chosen node, or an empty
        /// array. Target needs an Identity component.
        /// </summary>
        public Vector3[] FindRouteTo(GameObject Target)
        {
            Identity IIG = Target.GetComponent<Identity>();

            List<Vector3> Ret = new List<Vector3>();

            List<SearchNode> SNL = new List<SearchNode>();
            SearchNode SN = new SearchNode();
            SN.Element = SuperBaseElement;
            SN.TotalDistance = 0;
            SN.Upstream = false;
            SNL.Add(SN);

            SearchNode Final = null;
            SearchNode Nearest = null;
            float NDist = float.MaxValue;


            while (SNL.Count > 0)
            {
                SearchNode QN = SNL[0];
                SNL.RemoveAt(0);

                // Leaves, meaning elements whose Children is null, are scored by squared distance
                // to the target and kept when closer than the best so far.
                if (QN.Element.Children == null)
                {
                    Vector3 D = QN.Element.transform.position - IIG.gameObject.transform.position;
                    float K = D.sqrMagnitude;
                    if (K < NDist)
                    {
                        Nearest = QN;
                        NDist = K;
                    }

                    continue;
                }

                foreach (GameObject G in QN.Element.Children)
                {
                    PipeSystem_SuperpipeElement E = G.GetComponent<PipeSystem_SuperpipeElement>();
                    // break leaves only this foreach; the queue keeps draining, so a later match
                    // can replace Final.
                    if (E.ConnectedAssetID == IIG)
                    {
                        Final = QN;
                        Nearest = QN;
                        NDist = 0;
                        break;
                    }

                    SearchNode S = new SearchNode();
                    S.Element = E;
                    S.TotalDistance = S.TotalDistance + (G.transform.position - QN.Element.transform.position).sqrMagnitude;
                    S.Upstream = false;

                    // Each node gets its own history list: the parent's ancestors followed by the
                    // parent itself.
                    foreach (SearchNode SChild in QN.History)
                        S.History.Add(SChild);

                    S.History.Add(QN);
                    SNL.Add(S);
                }
            }

            SNL.Clear();

            // The route ends at the matched child's parent, not at the child.
            if (Final != null)
            {
                foreach (SearchNode N in Final.History)
                {
                    Ret.Add(N.Element.transform.position);
                }

                Ret.Add(Final.Element.transform.position);
                return Ret.ToArray();
            }

            if (Nearest != null)
            {
                foreach (SearchNode N in Nearest.History)
                {
                    Ret.Add(N.Element.transform.position);
                }

                Ret.Add(Nearest.Element.transform.position);
                return Ret.ToArray();
            }

            return Ret.ToArray();
        }

        /// <summary>
        /// Returns the smallest squared distance from T to the segments joining E to each direct
        /// child; deeper elements are not examined. Where the projection falls within a segment's x
        /// range, the perpendicular foot is used; otherwise the nearer endpoint. For segment
        /// (0,0,0)–(4,0,0), T at (2,3,0) scores 9, and T at (6,3,0) scores 13 against (4,0,0). No
        /// children leaves float.MaxValue.
        /// </summary>
        float FindClosestPoint(Transform T, PipeSystem_SuperpipeElement E)
        {
            Vector3 P1, P2, CP;

            float Score = float.MaxValue;

            if (E.Children != null)
            {
                foreach (var C in E.Children)
                {
                    P1 = C.transform.position;
                    P2 = E.transform.position;

                    CP = NearestPointOnLine(P2, (P1 - P2).normalized, T.position);
                    float DScore = float.MaxValue;

                    if (P1.x < P2.x)
                    {
                        if (CP.x >= P1.x && CP.x <= P2.x)
                        {
                            DScore = (CP - T.position).sqrMagnitude;
                        }
                    }
                    else
                    {
                        if (CP.x >= P2.x && CP.x <= P1.x)
                        {
                            DScore = (CP - T.position).sqrMagnitude;

                        }
                    }

                    if (DScore == float.MaxValue)
                    {
                        DScore = (P1 - T.position).sqrMagnitude;
                        if (DScore < Score)
                            Score = DScore;

                        DScore = (P2 - T.position).sqrMagnitude;
                        if (DScore < Score)
                            Score = DScore;
                    }
                    else if (DScore < Score)
                        Score = DScore;
                }
            }
            return Score;
        }

        /// <summary>
        /// Pairs an index into All with a squared distance; sorting orders entries by Score,
        /// ascending.
        /// </summary>
        private class PointProximity : System.IComparable<PointProximity>
        {
            public int Index;
            public float Score;

            public int CompareTo(PointProximity other)
            {
                return Score.CompareTo(other.Score);
            }

            public PointProximity(int i, float f)
            {
                Index = i;
                Score = f;
            }
        }

        private class Workload
        {
            public ShowLinkageSmooth.LinkagePoint P;
            public PipeSystem_SuperpipeElement Element;
        }

        /// <summary>
        /// Queue entry for FindRouteTo: the element reached and the chain of nodes that led to it.
        /// CompareTo orders entries by TotalDistance.
        /// </summary>
        private class SearchNode : System.IComparable<SearchNode>
        {
            public float TotalDistance;
            public PipeSystem_SuperpipeElement Element;
            public bool Upstream;

            public List<SearchNode> History = new List<SearchNode>();

            public int CompareTo(SearchNode other)
            {
                return TotalDistance.CompareTo(other.TotalDistance);
            }
        }

        /// <summary>
        /// Changing PresMode makes Update rebuild the mesh.
        /// </summary>
        public enum PresentationMode
        {
            additive = 0,
            flat = 1,
            maximum = 2
        }

        public enum VarScaleMode
        {
            auto = 0,
            maxconsumer = 1,
            manual = 2,
            none = 3
        }
    }
}
