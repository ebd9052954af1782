/*
 * Downloads relationship and tag data for an environment asset from the server and attaches it to
 * GameObjects that are already built. FetchRelationships parses its XML feed on a worker thread.
 * It finds each asset's object in Created, or in IDMapping if not there. It then records RelInfo
 * entries, lays out chain paths on the shared RelationshipPathCollection and adds isolation
 * components, and every way it can finish starts AddRelationships. LoadTags adds Tagged and
 * DependentVariable components and then reloads the SearchIndex. CopyProperties and
 * PrepareOriginalProperties attach Identity, FocusOn and ShowDashboard components and pass the
 * asset's XML values to ApplyGOValues. The coroutines add their name to Running when they start
 * and remove it when they end, and FetchRelationships also raises and lowers BGLoads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Threading;
using UnityEngine.UI;

using System;
using System.Linq;

public partial class OptimisedEnvBuild : MonoBehaviour
{
    public int AroundAsset = 1;
    public Color GroundColour = Color.grey;
    public bool EnableEffects = true;

    // Tracks running processes in the loader
    public List<string> Running = new List<String>();

    // Stores the last active server name for reloading.
    string LastServerName = "";

    /// <summary>
    /// Physical binding details keyed by an integer id; each entry keeps its position, rotation,
    /// scale and axis settings as raw strings.
    /// </summary>
    private Dictionary<int, PhysicalBinding> PhysicalBindings = new Dictionary<int, PhysicalBinding>();

    // True indicates the load script is still running. False indicates all loads are complete
    [HideInInspector]
    public bool IsLoading = true;

    // Indiates if the up axis for the world is up or down.
    string YAxis = "down";

    /// <summary>
    /// Static, so one value is shared by every instance of this component and by any code that
    /// reads it without an instance.
    /// </summary>
    [HideInInspector]
    public static bool InvertY = false;

    public string SkipLoading = "";

    // Stores created objects
    private List<ObjectIndex> Created = new List<ObjectIndex>();

    // Relationship specific active settings
    private List<RelationInfo> Relationships = new List<RelationInfo>();

    // Maps pre-loaded objects - allowing fragment loading
    public Dictionary<int, GameObject> IDMapping = new Dictionary<int, GameObject>();

    // Maps the asset ID to the name of the superceding asset.
    public Dictionary<int, string> ReferencedAssets = new Dictionary<int, string>();

    // True when all assets are loaded. Poll this when .Complete is true to 
    // check if all assets (including referenced assets) are loaded.
    public bool AllLoadingComplete = true;

    [HideInInspector]
    public string AutoScript = "";

    // Asset of the selected environment
    private int EnvironmentAsset = -1;
    /// <summary>
    /// Set together with EnvironmentAsset; LoadTags and FetchRelationships compare against or query
    /// with EnvironmentAsset, not this name.
    /// </summary>
    public string EnvironmentName = "";
    private Vector3 EnvironmentScaling = new Vector3( 1, 1, 1 );
    /// <summary>
    /// Objects that make up the environment; GetEnvironmentObjectBounds measures the renderers
    /// among them, and null entries are allowed.
    /// </summary>
    private List<GameObject> EnvironmentObjects = new List<GameObject>();
    private float HumanScaling = 1.8f;
    private string VEDetails = "";
    /// <summary>
    /// Loaded models keyed by model id, each with a flag for whether it came from an asset bundle
    /// and a scale to compensate with.
    /// </summary>
    private Dictionary<int, ModelCacheDetail> CachedModels = new Dictionary<int, ModelCacheDetail>();
    private List<RescaleInfo> RS = new List<RescaleInfo>();
    private string CacheFolder = "";
    /// <summary>
    /// These statics are shared by all instances, so a second loader in the scene would read and
    /// overwrite the same values.
    /// </summary>
    public static float WorldSize = 1;
    public static bool LowSpec = false;
    public static bool LQModels = false;
    public static Vector3 EnvBoundMin = Vector3.zero;
    public static Vector3 EnvBoundSize = Vector3.zero;

    public List<MaterialMapping> EnvironmentMaterials = new List<MaterialMapping>();

    private float VEFade = -1;
    private List<string> HiddenLevels = new List<string>();

    private List<ObjectDetail> ObjectsPresent = new List<ObjectDetail>();
    /// <summary>
    /// Assets that carry property bindings, each with the list of properties and their ranges,
    /// formats and references.
    /// </summary>
    private List<BindingAssetDetail> Assets = new List<BindingAssetDetail>();
    /// <summary>
    /// Binding instructions scanned by asset id in CopyProperties and
    /// BindLeftoverValuesToFirstRenderer to find which properties are already bound and whether the
    /// identity is copied from another asset.
    /// </summary>
    private List<BindingInstructions> ToBind = new List<BindingInstructions>();
    private List<BehaviourDetails> Behaviours = new List<BehaviourDetails>();

    private List<int> Occluders = new List<int>();

    private float LoadWaitTimeout = -1;
    public float SideToSideTiming = 30;

    bool PassOne = true;
    private List<LoadingIcon> LoadingIcons = new List<LoadingIcon>();

    List<PropertyInfo> PropertyList = new List<PropertyInfo>();
    /// <summary>
    /// Value ranges keyed by display mode name; LoadTags copies them into any display mode that has
    /// no default range of its own.
    /// </summary>
    Dictionary<string, Vector2> IncomingRange = new Dictionary<string, Vector2>();

    /// <summary>
    /// Holds a reference to a background thread.
    /// </summary>
    public class BGLoad
    {
        public System.Threading.Thread T;
    }

    public string DiagnosticAssetName = "";

    /// <summary>
    /// Serializable, so a list of name-to-material pairs can be filled in the Unity inspector.
    /// </summary>
    [Serializable]
    public class MaterialMapping
    {
        public string Name;
        public Material Mat;
    }

    public List<ImageLookup> Images = new List<ImageLookup>();

    Dictionary<string, List<GameObject>> SimpleTextures = new Dictionary<string, List<GameObject>>();

    /// <summary>
    /// Every relationship parsed by FetchRelationships is appended here, including the ones that
    /// also produced chain paths.
    /// </summary>
    private List<RelInfo> Relations = new List<RelInfo>();
    string LastSrvName = "";
    bool FirstFade = true;
    float DelayTimer = -1;
    public List<string> PropertiesPresent = new List<string>();

    /// <summary>
    /// TextureDetail entries grouped by skin id, filled by CopyProperties; an asset with no
    /// readable skin id goes into group 0.
    /// </summary>
    private Dictionary<int, List<TextureDetail>> TextureList = new Dictionary<int, List<TextureDetail>>();
    private Dictionary<string, Material> SkinMaterials = new Dictionary<string, Material>();
    int TexMax = 25;

    private List<UpdateQueueItem> UpdateQueue = new List<UpdateQueueItem>();
    /// <summary>
    /// Text the background reader parses; it must be set before ReaderThreadProc runs, because the
    /// thread reads it with no lock.
    /// </summary>
    private string XmlReaderContent = "";
    XmlDocument ThreadedReader = new XmlDocument();

    /// <summary>
    /// Coroutine that runs over several frames. It simplifies every created object, downloads the
    /// relationships of the given asset, and for each asset in the feed records its relationships,
    /// draws its chain paths, and adds energy and isolation components to the matching object.
    /// </summary>
    IEnumerator FetchRelationships( int ardiid )
    {
        Running.Add("FetchRelationships");

        BGLoads++;
        ConnectionDetails.SetMessage("Assigning Relationships");

        VEText.text = "Assigning Relationships";
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Optimising");
            VEText.text = "Optimising";
        }
        yield return null;

        // Every created object is simplified before any relationship lookups; the loops below find
        // objects by walking this same Created list.
        foreach (ObjectIndex o in Created)
        {
            SimplifyBundleObject(o.G);
        }

        // Fetch Relationships
        Debug.Log("Fetching Relationships...");
        if (!Reloaded)
        {
            ConnectionDetails.SetMessage("Downloading Connections");
            VEText.text = "Downloading Connections";
        }
        // A request for an asset other than the environment adds individual=true, so the server is
        // asked for that one asset's relationships rather than the whole environment's.
        string url = ServerName + "/api/getverelationships?id=" + ardiid;
        if (ardiid != EnvironmentAsset)
        {
            url += "&individual=true";
        }
        Debug.Log("Querying... " + url);
        // The coroutine is suspended until the download finishes or fails, so nothing below runs
        // on partial data.
        WWW www = new WWW(url);
        yield return www;

        // The path collection lives on the DataCore object and is created on first use, getting
        // the DrawnIn material only when it is made here.
        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        if (RPC == null)
        {
            RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
            RPC.PipeMaterial = DrawnIn;
        }

        // Process relationships against Created
        if (!string.IsNullOrEmpty( www.error ))
        {
            Debug.LogError( "Failed To Get Data" );
        }
        else
        {
            ConnectionDetails.SetMessage("Processing Connections");
            VEText.text = "Processing Connections";
            yield return null;

            XmlDocument Doc = new XmlDocument();

            // XML parsing runs on a worker thread so a large feed does not stall the frame, and
            // the result comes back through ProcessedXML.
            XmlProcessThread = new Thread( LoadXml );
            XmlProcessThread.Start(www.text);
            // Polls once per frame and ends only when XmlProcessThread becomes null; if that field
            // is never cleared, this coroutine never finishes.
            while (XmlProcessThread != null)
            {
                yield return false;
            }

            // A null result counts as a parse failure. That path still starts AddRelationships and
            // undoes the Running entry and the BGLoads count before it exits.
            Doc = ProcessedXML;
            if (Doc == null)
            {
                Debug.LogError( "Failed To Read XML Feed: " + www.text );
                StartCoroutine( AddRelationships() );
                Running.Remove( "FetchRelationships" );
                BGLoads--;
                yield break;
            }

            XmlNodeList l = Doc.GetElementsByTagName( "asset" );
            foreach (XmlNode n in l)
            {
                GameObject g = null;
                // A missing or non-numeric id attribute throws here, which ends the coroutine
                // without the cleanup at the end of this method.
                int id = int.Parse( n.Attributes["id"].Value );

                // Objects built in this load take priority, and IDMapping is only used when
                // Created has no entry with this id.
                foreach (ObjectIndex o in Created)
                {
                    if (o.ID == id)
                    {
                        g = o.G;
                        break;
                    }
                }
                if (g == null)
                {
                    if (IDMapping.ContainsKey( id ))
                    {
                        g = IDMapping[id];
                    }
                }

                // Stays false until this asset's first energy relationship, so each asset gets at
                // most one ShowIsolation from that loop.
                bool FoundEnergy = false;

                int inscnt = 0;
                int total = n.ChildNodes.Count;
                foreach (XmlNode o in n.ChildNodes)
                {
                    if (o.Name == "relationship")
                    {
                        RelInfo Rel = new RelInfo();

                        // A relationship with no "to" attribute points into this asset, so "from"
                        // comes from the attribute and "to" is this id; one with "to" points
                        // outward from this asset.
                        XmlAttribute Direction = o.Attributes["to"];

                        if (Direction == null)
                        {
                            Rel.from = int.Parse( o.Attributes["from"].Value );
                            Rel.to = id;
                            Rel.type = int.Parse( o.Attributes["rel"].Value );

                            if (o.ChildNodes.Count > 0)
                            {
                                foreach (XmlNode oc in o.ChildNodes)
                                {
                                    try
                                    {
                                        if (oc.Name == "chain")
                                        {
                                            int ncc = -1;
                                            // Collects the id of every link in the chain in order
                                            // so that Solidify can join them once all the points
                                            // are added.
                                            int[] ChainIDs = new int[oc.ChildNodes.Count];
                                            foreach (XmlNode onc in oc.ChildNodes)
                                            {
                                                ncc++;

                                                string anchor = onc.Attributes["anchor"].Value;
                                                GameObject newa = null;
                                                int nid = -1;
                                                Vector3 newp = new Vector3( 0, 0, 0 );
                                                int newid = int.Parse( onc.Attributes["id"].Value );
                                                ChainIDs[ncc] = newid;

                                                string Options = null;

                                                // Options are always read from the first link of the
                                                // chain, so all links of one chain share that first
                                                // link's options.
                                                XmlNode LineOptions = oc.ChildNodes[0].Attributes.GetNamedItem( "options" );
                                                if (LineOptions != null)
                                                {
                                                    Options = LineOptions.Value;
                                                }

                                                // An empty anchor means "pos" is already a world
                                                // position. An anchor such as "A:42" means "pos" is
                                                // local to object 42 and is turned into world space
                                                // with that object's TransformPoint.
                                                if (anchor.Trim() == "")
                                                {
                                                    newp = StrToVector( onc.Attributes["pos"].Value );

                                                }
                                                else
                                                {
                                                    string[] xref = anchor.Split( new[] { ':' } );
                                                    if (xref[0] == "A")
                                                    {
                                                        GameObject s = null;

                                                        nid = int.Parse( xref[1] );

                                                        // Identify the object in reference terms.
                                                        if (nid != id)
                                                        {
                                                            // When the anchor names this same asset, the object
                                                            // found for it above is used directly instead of
                                                            // scanning Created again.
                                                            foreach (ObjectIndex o2 in Created)
                                                            {
                                                                if (o2.ID == nid)
                                                                {
                                                                    s = o2.G;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            s = g;
                                                        }

                                                        // If the anchored object is not found, the point
                                                        // stays at the origin and newa is null, so a final
                                                        // link then becomes a plain point rather than an
                                                        // input.
                                                        if (s != null)
                                                        {
                                                            newp = s.transform.TransformPoint( StrToVector( onc.Attributes["pos"].Value ) );
                                                        }
                                                        else
                                                        {
                                                            Debug.LogError( "ERROR - Unable To Add Relative Chain Link - Parent Object ( " + xref[1] + " ) Not Found" );
                                                        }

                                                        newa = s;
                                                    }
                                                }

                                                // Each link is added with its own id plus the id of
                                                // the next link, which builds a linked list that
                                                // Solidify then joins.
                                                int thisnid = int.Parse( oc.ChildNodes[ncc].Attributes["id"].Value );

                                                // For ids 10, 11, 12 the calls are AddOutput(10 to
                                                // 11, from g), then AddPoint(11 to 12), then
                                                // AddInput(12) if its anchor was found, else
                                                // AddPoint(12 to 0). A chain with only one link
                                                // fails to read the next link here, and that failure
                                                // is logged.
                                                if (ncc == 0)
                                                {
                                                    try
                                                    {
                                                        // Add a new line
                                                        int newi = int.Parse( oc.ChildNodes[ncc + 1].Attributes["id"].Value );
                                                        RPC.AddOutput( thisnid, Rel.type, newp, newi, g, Options );
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        Debug.LogError( "Cound Not Add First Point - " + ex.Message + " / " + ex.StackTrace );
                                                        Debug.Log( oc.InnerXml );
                                                    }
                                                }
                                                else
                                                    if (ncc == oc.ChildNodes.Count - 1)
                                                {
                                                    if (newa != null)
                                                    {
                                                        RPC.AddInput( thisnid, Rel.type, newp, nid, newa, Options );
                                                    }
                                                    else
                                                    {
                                                        RPC.AddPoint( thisnid, Rel.type, newp, 0, Options );
                                                    }
                                                }
                                                else
                                                {
                                                    // A middle link points on to the next link's id; the
                                                    // last link passes 0 instead because there is no
                                                    // next link.
                                                    int newi = int.Parse( oc.ChildNodes[ncc + 1].Attributes["id"].Value );
                                                    RPC.AddPoint( thisnid, Rel.type, newp, newi, Options );
                                                }

                                            }
                                            // Any exception in one chain is swallowed by the empty
                                            // catch around it, so a bad chain is skipped and the
                                            // remaining chains and relationships are still read.
                                            RPC.Solidify( ChainIDs, "" );
                                        }
                                    }
                                    catch { }
                                }
                            }
                        }
                        else
                        {
                            Rel.from = id;
                            Rel.to = int.Parse( Direction.Value );
                            Rel.type = int.Parse( o.Attributes["rel"].Value );
                        }

                        // Recorded whether or not a matching object exists, so relationships
                        // between objects not loaded yet are still kept.
                        Relations.Add( Rel );

                        // A relationship type flagged Energy in Relationships marks the asset as
                        // an energy carrier and gives it a ShowIsolation action.
                        if (g != null && !FoundEnergy)
                        {
                            foreach (RelationInfo RI in Relationships)
                            {
                                if (RI.ID == Rel.type)
                                {
                                    if (RI.Energy)
                                    {
                                        ShowIsolation si = g.AddComponent<ShowIsolation>();
                                        si.Name = "Show Isolation Points";
                                        FoundEnergy = true;
                                    }
                                }
                            }
                        }
                    }

                    if (g != null)
                    {
                        if (o.Name == "isolationpoint")
                        {
                            foreach (XmlNode l2 in o.ChildNodes)
                            {
                                // One IsolationPoint is added for each child of the isolationpoint
                                // node. Its Relationship is the name of the relationship type
                                // whose id matches the child's text, and it stays empty if the
                                // text is not a number or has no match.
                                IsolationPoint ip = g.AddComponent<IsolationPoint>();
                                ip.Relationship = "";
                                try
                                {
                                    int val = int.Parse( l2.InnerText );
                                    foreach (RelationInfo ri in Relationships)
                                    {
                                        if (ri.ID == val)
                                        {
                                            ip.Relationship = ri.Name;
                                            break;
                                        }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                }
                inscnt++;
                if ((inscnt % 20) == 0)
                {
                    ConnectionDetails.SetPercentage( (float)inscnt / (float)total );
                    yield return null;
                }
            }
        }

        // Reached after a download error as well as after a full parse, so AddRelationships always
        // runs next and BGLoads returns to its earlier value.
        Running.Remove( "FetchRelationships" );

        StartCoroutine( AddRelationships() );
        BGLoads--;
    }

    /// <summary>
    /// Returns the MeshRenderer on the object itself, else on a direct child, else the first one
    /// found by searching each child's subtree in order; it returns null if the whole hierarchy has
    /// none.
    /// </summary>
    MeshRenderer FindFirstRenderer( GameObject G )
    {
        MeshRenderer m = G.GetComponent<MeshRenderer>();
        if (m != null)
        {
            return m;
        }

        // Direct children are checked before any deeper level, so a renderer one level down beats
        // one in a grandchild, even one under an earlier child.
        for (int f = 0; f < G.transform.childCount; f++)
        {
            m = G.transform.GetChild( f ).gameObject.GetComponent<MeshRenderer>();
            if (m != null)
            {
                return m;
            }
        }

        // The recursive call checks the child itself again, then its children, and depth-first
        // below that.
        for (int f = 0; f < G.transform.childCount; f++)
        {
            GameObject n = G.transform.GetChild( f ).gameObject;
            MeshRenderer o = FindFirstRenderer( n );
            if (o != null)
            {
                return o;
            }
        }

        return null;
    }

    /// <summary>
    /// Links an asset id to the GameObject built for it; FetchRelationships and LoadTags search a
    /// list of these in order, so the first entry for an id wins.
    /// </summary>
    class ObjectIndex
    {
        public int ID;
        public GameObject G;
        public bool Bound;
        
        /// <summary>
        /// The first two constructors copy the object's world position at construction; the third
        /// leaves this at zero.
        /// </summary>
        public Vector3 OriginalPosition = Vector3.zero;

        public List<DynamicBehaviour.Created> BehaviourChildren;
        public List<DynamicBehaviour> Behaviours;

        public ObjectIndex( int IDn, GameObject GO )
        {
            ID = IDn;
            G = GO;
            OriginalPosition = GO.transform.position;
        }

        public ObjectIndex( int IDn, GameObject GO, Vector3 Scl )
        {
            ID = IDn;
            G = GO;
            OriginalPosition = GO.transform.position;
        }

        /// <summary>
        /// A call with only an id and an object uses the first constructor, because C# prefers an
        /// overload that needs no default argument.
        /// </summary>
        public ObjectIndex( int IDn, GameObject GO, bool IsBound = false )
        {
            ID = IDn;
            G = GO;
            Bound = IsBound;
        }
    }

    /// <summary>
    /// Settings for one relationship type, matched against relationship "rel" ids; Name is used for
    /// isolation points and Energy makes FetchRelationships add ShowIsolation.
    /// </summary>
    class RelationInfo
    {
        public int ID;
        public string Name;
        public string UpName;
        public string DownName;
        /// <summary>
        /// The default colour is red with zero alpha.
        /// </summary>
        public Color Colour = new Color( 1f, 0f, 0f, 0f );
        public string Passes;
        public string TypeName;
        public bool Energy;
    }


    /// <summary>
    /// A cached model plus whether it came from an asset bundle; CompensatingScale starts at one,
    /// which means no correction.
    /// </summary>
    class ModelCacheDetail
    {
        public GameObject Model;
        public bool WasBundle;
        public Vector3 CompensatingScale = Vector3.one;

        public ModelCacheDetail( GameObject G, bool Bundle )
        {
            Model = G;
            WasBundle = Bundle;
        }
    }

    /// <summary>
    /// Pairs an object with a target scale.
    /// </summary>
    class RescaleInfo
    {
        public GameObject G;
        public Vector3 NewScale;

        public RescaleInfo( GameObject A, Vector3 V )
        {
            G = A;
            NewScale = V;
        }
    }

    class PhysicalBinding
    {
        public string Position;
        public string Rotation;
        public string Scale;
        public string X;
        public string Y;
        public string Z;
        public string Roll;
        public string Pitch;
        public string Yaw;
    }

    /// <summary>
    /// An asset read from the feed. Data keeps its XML node, which the property methods read for
    /// attributes and child values.
    /// </summary>
    class ObjectDetail
    {
        public string Name;
        public int ID;
        public int ModelID;
        public GameObject Temporary;
        public string ERN;
        public ObjectStyle Style;
        public XmlNode Data;

        /// <summary>
        /// How the object for an asset is produced: as a plain model, from an asset bundle, or
        /// bound to another asset.
        /// </summary>
        public enum ObjectStyle
        {
            plain = 0,
            assetbundle = 1,
            bound = 2
        }
    }

    /// <summary>
    /// One property of a bound asset, with its value, range, format, reference and secondary flag.
    /// </summary>
    class BindingAssetProperty
    {
        public int ID;
        public string Value;
        public Vector2 Range;
        public string Format;
        public string Reference;
        public bool Secondary;
    }

    class BindingAssetDetail
    {
        public string Name;
        public string ERN;
        public int ID;
        public List<BindingAssetProperty> Properties = new List<BindingAssetProperty>();
    }

    /// <summary>
    /// Maps a model-side property name to an asset property id and asset id, with a format and a
    /// min and max.
    /// </summary>
    class BindingProperty
    {
        public string ModelProperty;
        public int ARDIProperty;
        public int ARDIAsset;
        public string Format;
        public float Min;
        public float Max;
    }

    partial class BindingInstructions : IComparable<BindingInstructions>
    {
        public int AssetID;
        public int BoundTo;
        public string SubComponent;
        public List<BindingProperty> BP;
        public bool CopyIdentity;
    }

    /// <summary>
    /// Passes all of the asset's XML values to ApplyGOValues on the object itself, with an empty
    /// list of bound property ids.
    /// </summary>
    void BindLeftoverValuesToBase( GameObject G, ObjectDetail OD )
    {
        List<int> BoundProps = new List<int>();

        ApplyGOValues( G, OD.Data.ChildNodes, OD.ID.ToString(), BoundProps );
    }

    /// <summary>
    /// Same as BindLeftoverValuesToBase, but aimed at the first renderer's object. It passes the
    /// ids of every property already bound for this asset, and does nothing if the hierarchy has no
    /// MeshRenderer.
    /// </summary>
    void BindLeftoverValuesToFirstRenderer( GameObject G, ObjectDetail OD )
    {
        MeshRenderer m = FindFirstRenderer( G );
        if (m == null)
        {
            return;
        }

        List<int> BoundProps = new List<int>();

        // Collects the properties from every instruction for this asset, so two instructions can
        // list the same id twice in the result.
        foreach (BindingInstructions Bi in ToBind)
        {
            if (Bi.AssetID == OD.ID)
            {
                if (Bi.BP != null)
                {
                    foreach (BindingProperty p in Bi.BP)
                    {
                        BoundProps.Add( p.ARDIProperty );
                    }
                }
            }
        }

        ApplyGOValues( m.gameObject, OD.Data.ChildNodes, OD.ID.ToString(), BoundProps );
    }

    /// <summary>
    /// Values are applied before the components are added. The Identity is reused if present, but
    /// FocusOn and ShowDashboard are added afresh on every call, so calling twice adds two of each.
    /// </summary>
    void PrepareOriginalProperties( GameObject G, ObjectDetail OD )
    {
        BindLeftoverValuesToBase( G, OD );

        Identity o = G.GetComponent<Identity>();
        if (o == null)
        {
            o = G.AddComponent<Identity>();
        }

        o.ARDIID = OD.ID;
        o.Name = OD.Name;
        o.TagName = OD.ERN;

        FocusOn f = G.AddComponent<FocusOn>();
        f.Name = "Focus";

        XmlNode n = OD.Data;
        ShowDashboard s = G.AddComponent<ShowDashboard>();
        s.ItemID = n.Attributes["id"].Value;
        s.Name = "Show Dashboard";
    }

    /// <summary>
    /// Queues the object for colouring under its skin id, then either only applies leftover values
    /// if its identity comes from another asset, or clears and rebuilds the object's interactive
    /// components from its XML.
    /// </summary>
    void CopyProperties( GameObject G, ObjectDetail OD )
    {
        // Check if the identity is also bound to another asset - if so, bail as the full asset will handle it - just make sure we copy the identity
        // for the dashboard

        XmlNode n = OD.Data;

        TextureDetail t = new TextureDetail();

        // A missing colour attribute gives white; the value is upper-cased before HexToRGB parses
        // it.
        XmlNode Colour = n.Attributes.GetNamedItem( "colour" );
        string cl = "#FFFFFF";
        if (Colour != null)
        {
            cl = Colour.Value;
        }
        t.Colour = HexToRGB( cl.ToUpper() );

        t.Ob = G;

        try
        {
            // A missing or non-numeric skin attribute leaves the id at 0, so such objects are
            // grouped with skin 0.
            int lid = 0;
            try
            {
                lid = int.Parse( n.Attributes["skin"].Value );
            }
            catch { }

            // A new group is created the first time a skin id is seen; later objects with that id
            // are appended to it.
            if (TextureList.ContainsKey( lid ))
            {
                TextureList[lid].Add( t );
            }
            else
            {
                TextureList.Add( lid, new List<TextureDetail>() );
                TextureList[lid].Add( t );
            }
        }
        catch { }

        bool BoundToIdentity = false;

        foreach (BindingInstructions bi in ToBind)
        {
            if (bi.AssetID == OD.ID)
            {
                if (bi.CopyIdentity)
                {
                    // An instruction that copies the identity from a different asset means that
                    // asset sets up the full object, so only leftover values are applied here.
                    if (bi.BoundTo != bi.AssetID)
                    {
                        BoundToIdentity = true;
                        break;
                    }
                }
            }
        }

        if (BoundToIdentity)
        {
            BindLeftoverValuesToBase( G, OD );
            return;
        }

        // Destroy shared variables if they already exist on this obejct - 
        // we're about to overwrite them
        foreach (SharedVariable sv in G.GetComponents<SharedVariable>())
        {
            // DestroyImmediate removes the components at once, so the components added and applied
            // below do not sit next to stale ones; Destroy would only remove them at the end of
            // the frame.
            DestroyImmediate( sv );
        }

        foreach (Interaction i in G.GetComponents<Interaction>())
        {
            DestroyImmediate( i );
        }

        foreach (IsolationPoint i in G.GetComponents<IsolationPoint>())
        {
            DestroyImmediate( i );
        }
        foreach (NonReturnPoint i in G.GetComponents<NonReturnPoint>())
        {
            DestroyImmediate( i );
        }

        // RingThing is cleared rather than destroyed, so it stays on the object.
        RingThing r = G.GetComponent<RingThing>();
        if (r != null)
        {
            r.Clear();
        }

        Identity o = G.GetComponent<Identity>();
        if (o == null)
        {
            o = G.AddComponent<Identity>();
        }

        o.ARDIID = OD.ID;
        o.Name = OD.Name;
        o.TagName = OD.ERN;

        FocusOn f = G.AddComponent<FocusOn>();
        f.Name = "Focus";

        ShowDashboard s = G.AddComponent<ShowDashboard>();
        s.ItemID = n.Attributes["id"].Value;
        s.Name = "Show Dashboard";

        // Null is passed as the bound-property list, unlike the two BindLeftover methods, which
        // pass a list.
        ApplyGOValues( G, n.ChildNodes, n.Attributes["id"].Value, null );
    }

    /// <summary>
    /// Worker-thread body that parses XmlReaderContent into ThreadedReader. The finally clears
    /// ReaderThread even when parsing throws, so FinishedReading stops waiting either way.
    /// </summary>
    private void ReaderThreadProc()
    {
        try
        {
            ThreadedReader.LoadXml( XmlReaderContent );
        }
        finally
        {
            ReaderThread = null;
        }
    }

    /// <summary>
    /// Yields one frame at a time until ReaderThread is null, so a caller can yield on this to wait
    /// for ReaderThreadProc without blocking the main thread.
    /// </summary>
    IEnumerator FinishedReading()
    {
        while (true)
        {
            if (ReaderThread == null)
            {
                yield break;
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Coroutine that fills in missing display-mode ranges, downloads the environment's tags and
    /// references, adds Tagged and DependentVariable components, and then rebuilds the search
    /// index.
    /// </summary>
    IEnumerator LoadTags()
    {
        Running.Add( "LoadTags" );

        Debug.Log( "Setting Default Ranges if Unavailable..." );

        // Set default range values...
        foreach (DisplayModeInfo D in DataCore.GetCore().GetComponent<DisplayModeBase>().DisplayModes)
        {
            foreach (KeyValuePair<string, Vector2> R in IncomingRange)
            {
                if (D.Name == R.Key)
                {
                    // Equal ends mean the range is unset. For example, a mode named Temperature
                    // with range (0,0) and an IncomingRange entry Temperature=(0,100) gets
                    // (0,100), while a mode that already has (0,50) keeps it.
                    if (D.DefaultRange.x == D.DefaultRange.y)
                    {
                        D.DefaultRange = R.Value;
                    }
                }
            }
        }


        Debug.LogWarning( "Querying... " + ServerName + "/api/getenvtags.php?id=" + EnvironmentAsset );

        // Tags are always requested for the environment asset, whatever asset FetchRelationships
        // last loaded.
        WWW tagdata = new WWW( ServerName + "/api/getenvtags?id=" + EnvironmentAsset );
        yield return tagdata;

        Debug.LogWarning( "Processing Tags..." );

        // We should have a relation path .... check...
        RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
        // Makes sure a path collection exists on DataCore; the new component is not stored in RPC.
        if (RPC == null)
        {
            DataCore.GetCore().AddComponent<RelationshipPathCollection>();
        }

        if (!string.IsNullOrEmpty( tagdata.error ))
        {
            Debug.LogError( "Failed To Get Data" );
        }
        else
        {
            // A parse failure is swallowed and leaves an empty document, so both tag loops find
            // nothing and only the search index is rebuilt.
            XmlDocument Doc = new XmlDocument();
            try
            {
                Doc.LoadXml( tagdata.text );
            }
            catch { }

            int Counter = 0;
            XmlNode[] Tags = Doc.GetElementsByTagName( "tag" ).Cast<XmlNode>().ToArray();

            Debug.Log( "Found " + Tags.Length + " Tags To Be Added..." );

            foreach (XmlNode N in Tags)
            {
                Counter+=1;

                int AssetID = int.Parse( N.Attributes["asset"].Value );

                // Tags look up objects through GetObjectByARDIID, while the reference loop below
                // searches Created directly.
                GameObject Adding = GetObjectByARDIID( AssetID );

                if (Adding != null)
                {
                    Tagged t = Adding.GetComponent<Tagged>();
                    if (t == null)
                    {
                        t = Adding.AddComponent<Tagged>();
                    }
                    // One Tagged component per object collects all of its tag names, and it is
                    // only added the first time.
                    t.Add( N.Attributes["name"].Value );
                }

                // Allow a frame pause for responsiveness after 'X' loads
                if (Counter > 50)
                {
                    // Counter is checked after it is incremented, so the coroutine yields once
                    // every 51 tags.
                    Counter = 0;
                    yield return null;
                }
            }

            Debug.Log( "Processing References..." );

            ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

            Counter = 0;
            Tags = Doc.GetElementsByTagName( "ref" ).Cast<XmlNode>().ToArray();
            foreach (XmlNode N in Tags)
            {
                Counter+=1;

                int AssetID = int.Parse( N.Attributes["asset"].Value );

                GameObject Adding = null;
                // A missing parent object is allowed here; the child is still needed to locate the
                // property.
                foreach (ObjectIndex o in Created)
                {
                    if (o.ID == AssetID)
                    {
                        Adding = o.G;
                        break;
                    }
                }

                int AssetChildID = int.Parse( N.Attributes["childasset"].Value );

                GameObject Child = null;

                foreach (ObjectIndex o in Created)
                {
                    if (o.ID == AssetChildID)
                    {
                        Child = o.G;
                        break;
                    }
                }
                // References whose child asset was not built in this load are skipped with a
                // warning.
                if (Child == null)
                {
                    Debug.LogWarning( "Unable to locate referenced asset!" );
                    continue;
                }

                SharedVariable sv = null;

                // The reference names a server property; its name is matched against
                // SharedVariable names on the child.
                ARDIServer.Prop p = Srv.GetPropertyFromName( N.Attributes["property"].Value );

                // The child's own SharedVariables are checked first; if none match, the search
                // widens to its whole hierarchy.
                foreach (SharedVariable v in Child.GetComponents<SharedVariable>())
                {
                    if (v.Name == p.Name)
                    {
                        sv = v;
                        break;
                    }
                }
                if (sv == null)
                {
                    foreach (SharedVariable v in Child.GetComponentsInChildren<SharedVariable>())
                    {
                        if (v.Name == p.Name)
                        {
                            sv = v;
                            break;
                        }
                    }
                }
                if (sv != null)
                {
                    if (Adding != null)
                    {
                        // The DependentVariable takes its parent variable's minimum, maximum and
                        // format, so it displays on the same scale as the source.
                        DependentVariable Dep = Adding.AddComponent<DependentVariable>();
                        Dep.Name = N.Attributes["name"].Value;
                        // The parent is addressed as "object name.variable name", for example
                        // "Pump1.Pressure".
                        Dep.Parent = Child.name + "." + sv.Name;
                        Dep.Minimum = sv.Minimum;
                        Dep.Maximum = sv.Maximum;
                        Dep.Format = sv.Format;
                    }

                    // Allow a frame pause for responsiveness after 'X' loads
                    if (Counter > 100)
                    {
                        // Counter rises for every reference, but it is only checked when a
                        // property is found, so a run of unresolved references does not yield.
                        Counter = 0;
                        yield return null;
                    }
                }
                else
                {
                    Debug.LogWarning( "Located Asset, But Could Not Find Property " + p.Name + " on " + Child.name );
                }
            }
            Debug.Log( "Reference Creation Complete" );
        }

        Debug.LogWarning( "Rebuilding Search Index..." );

        // Now post process the device search index...
        SearchIndex S = DataCore.GetCore().GetComponent<SearchIndex>();
        // Runs after a download error as well, so the index is rebuilt even when no tags were
        // added.
        if (S != null)
        {
            S.Reload();
        }

        Running.Remove( "LoadTags" );
    }

    //Find the bounds of the virtual environment...
    public Bounds GetEnvironmentObjectBounds()
    {
        // Finds the first entry that is non-null and has a MeshRenderer; destroyed objects compare
        // equal to null in Unity and are skipped.
        int First = (EnvironmentObjects == null) ? -1 : EnvironmentObjects.FindIndex( o => (o != null) && (o.GetComponent<MeshRenderer>() != null) );
        if (First < 0)
        {
            // With no renderers, a fixed box is returned, 100 units on each side and centred at
            // (0.5, 0.5, 0.5).
            return new Bounds( new Vector3( 0.5f, 0.5f, 0.5f ), new Vector3( 100, 100, 100 ) );
        }

        Bounds b = new Bounds( EnvironmentObjects[First].GetComponent<MeshRenderer>().bounds.center, EnvironmentObjects[First].GetComponent<MeshRenderer>().bounds.size );

        // Grows the first renderer's world bounds to enclose every later renderer, so the result
        // is the axis-aligned box around all of them.
        for (int n = First + 1; n < EnvironmentObjects.Count; n++)
        {
            MeshRenderer mr = EnvironmentObjects[n] != null ? EnvironmentObjects[n].GetComponent<MeshRenderer>() : null;
            if (mr != null)
            {
                b.Encapsulate( mr.bounds );
            }
        }

        return b;
    }

    /// <summary>
    /// Gets the base transform of an object - used to identify the topmost level for position and rotation calculations.
    /// </summary>
    /// <param name="t">The original transform - starting level</param>
    /// <returns>The highest parent transform in the tree</returns>
    public static Transform GetBaseTransform( Transform t )
    {
        // Walks up one parent at a time until the root; a transform with no parent is returned as
        // it is.
        while (t.parent != null)
        {
            t = t.parent;
        }
        return t;
    }
}
