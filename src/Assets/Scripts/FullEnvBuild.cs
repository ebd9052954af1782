/*
 * Builds a 3D scene from a web server in stages. The environment mesh and the system configuration
 * are requested together, and whichever arrives second starts the download of the object list.
 * Each listed asset gets a placeholder cube and goes into a queue, ObjectsPresent. Update sends
 * one detail request at a time for the head of that queue, and each path that finishes an entry
 * removes it and clears Loading so the next can start. Bundle bindings can add more entries to the
 * end of the queue. Once the queue is empty, AddRelationships links the built objects, refreshes
 * the other DataCore components and starts the texture downloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Holds all build state for one environment; every download is a coroutine started on this
/// component, and results come back through the Load* methods that share the fields below.
/// </summary>
public class FullEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Root of the built scene; every placeholder and loaded object is parented under it, so it
    /// must exist before LoadObjectList runs.
    /// </summary>
    private GameObject Environment;
    public Material DrawnIn;
    public Material Asset;
    /// <summary>
    /// Set in the inspector but never read here; objects are put on layers by number through
    /// LayerNumber instead.
    /// </summary>
    public LayerMask InteractionLayer;
    /// <summary>
    /// Layer given to placeholder cubes, built objects and all their children.
    /// </summary>
    public int LayerNumber;
    public int EnvironmentLayerNumber;
    public Shader DefaultAlarmShader;
    public string DefaultAlarmAnimation;
    /// <summary>
    /// Only Interactive mode adds DigitalAlarmResponse components for alerts in LoadObject.
    /// </summary>
    public BuildMode Mode;
    public Texture2D ScaleZeroBased;
    public Texture2D ScaleZeroCenter;
    public Texture2D ScaleDifferential;

    // Job Management
    private string ServerName;
    /// <summary>
    /// Set once by Load so the two first requests are started only one time, even though Update
    /// keeps calling Load.
    /// </summary>
    private bool Initialised = false;
    /// <summary>
    /// True while the object queue is filled and waiting to be worked through by Update.
    /// </summary>
    private bool Loadable = false;
    /// <summary>
    /// Guards the queue so only one object's details or model is in flight; every path that
    /// finishes or drops the head entry sets it back to false.
    /// </summary>
    private bool Loading = false;
    /// <summary>
    /// Location, Scaling and Facing are filled by LoadObjectDetails for the current head entry and
    /// read by LoadObject or LoadBundleObject when the model is placed.
    /// </summary>
    private Vector3 Location;
    private Vector3 Scaling;
    private Quaternion Facing;
    private int ItemID = 0;
    /// <summary>
    /// ConfigLoaded and EnvLoaded let the two first downloads finish in either order; whichever
    /// finishes second starts the object list request.
    /// </summary>
    private bool ConfigLoaded = false;
    private bool EnvLoaded = false;
    /// <summary>
    /// Set when the queue runs empty; Update then runs AddRelationships once.
    /// </summary>
    private bool Complete = false;
    /// <summary>
    /// Denominator of the progress bar; raised in OnGUI when bindings add more entries than were
    /// first listed.
    /// </summary>
    private int InitialTotal = 0;
    public Texture Black;
    public Texture White;
    [HideInInspector]
    public bool IsLoading = true;

    /// <summary>
    /// Details XML of the object now being built; LoadObject and LoadBundleObject read its name,
    /// id, description, properties, relationships, alerts and bindings.
    /// </summary>
    private XmlDocument LoadingDoc;

    /// <summary>
    /// Maps a server asset id to the built GameObject so AddRelationships can find both ends of a
    /// relation.
    /// </summary>
    private class ObjectIndex
    {
        public int ID;
        public GameObject G;
    }

    /// <summary>
    /// Filled only by LoadObject and LoadBundleObject, so placeholders and bound children are not
    /// listed here.
    /// </summary>
    private List<ObjectIndex> Created = new List<ObjectIndex>();

    /// <summary>
    /// A relationship type read from the configuration; ID matches RelInfo.type on the relations
    /// gathered from objects.
    /// </summary>
    private class RelationInfo
    {
        public int ID;
        public string Name;
        public string UpName;
        public string DownName;
        public string Passes;
        public string TypeName;
        /// <summary>
        /// Replaced in LoadSysConfig by the parsed colour or white before the entry is stored.
        /// </summary>
        public Color Colour = new Color(1f, 0f, 0f, 0f);
    }

    private List<RelationInfo> Relationships = new List<RelationInfo>();

    /// <summary>
    /// Cached model template keyed by model id, with a flag telling whether it came from an asset
    /// bundle or from OBJ text, which picks the loader used when it is reused.
    /// </summary>
    private class ModelCacheDetail
    {
        public GameObject Model;
        public bool WasBundle;

        public ModelCacheDetail(GameObject G, bool Bundle)
        {
            Model = G;
            WasBundle = Bundle;
        }
    }

    /// <summary>
    /// Keyed by model id, so several assets that share one model download it only once.
    /// </summary>
    private Dictionary<int, ModelCacheDetail> CachedModels = new Dictionary<int, ModelCacheDetail>();

    /// <summary>
    /// One queue entry: a listed asset waiting for its details, or a bound child added by
    /// LoadObjectBindings.
    /// </summary>
    private class ObjectDetail
    {
        /// <summary>
        /// Only bound changes the path: Update then sends the child object with the request and
        /// LoadBoundDetails handles the reply instead of LoadObjectDetails.
        /// </summary>
        public enum ObjectStyle
        { plain, assetbundle, bound }

        public string Name;
        public int ID;
        public int ModelID;
        /// <summary>
        /// Placeholder cube for listed assets, or the real bound child for bound entries; loaders
        /// destroy it when the real model with the same id arrives.
        /// </summary>
        public GameObject Temporary;
        public ObjectStyle Style;
    }

    /// <summary>
    /// Work queue; index 0 is always the entry in progress, so each finishing path removes index 0
    /// and later additions go to the end.
    /// </summary>
    private List<ObjectDetail> ObjectsPresent = new List<ObjectDetail>();

    /// <summary>
    /// At -1 no fade is drawn; any other value is the time at which the fade alpha reaches zero.
    /// </summary>
    private float FadeIn = -1.0f;

    /// <summary>
    /// Starts the build at once only if the ARDIServer component already has a URL; otherwise
    /// Update keeps polling until one appears.
    /// </summary>
    private void Start()
    {
        ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebServerURL;
        Debug.Log("Using " + ServerName);
        if (ServerName != null && ServerName != "")
            Load();
    }

    private void Load()
    {        
        // Live data updates stay off during the build and are turned back on at the end of
        // AddRelationships.
        DataCore.GetCore().GetComponent<DynamicServerSource>().enabled = false;

        Debug.Log("Environment Build Starting From '" + ServerName + "'");
        if (!Initialised && ServerName != "")
        {
            Initialised = true;
            // Both requests run at the same time; the fixed ids 3 and 1 are passed to the server
            // as they stand.
            StartCoroutine(RequestEnvironmentModel(new object[] { 3 }));
            StartCoroutine(RequestSystemDetail(new object[] { 1 }));
        }
    }

    /// <summary>
    /// Fetches the environment OBJ text and hands it to LoadEnvironment once the request completes,
    /// without checking for an error.
    /// </summary>
    private IEnumerator RequestEnvironmentModel(object[] para)
    {
        int ID = (int)para[0];
        WWW Request = new WWW("http://" + ServerName + "/api/getenvmodel.php?id=" + ID);
        yield return Request;
        LoadEnvironment(Request.text);
    }

    /// <summary>
    /// Fetches the list of assets without relationships; LoadObjectList then fills the queue.
    /// </summary>
    private IEnumerator RequestEnvironmentDetails(object[] para)
    {
        int ID = (int)para[0];
        Debug.Log("Loading Environment Objects...");
        WWW Request = new WWW("http://" + ServerName + "/api/getenvdetail.php?rels=no&id=" + ID);
        yield return Request;
        Debug.Log("Environment Objects Successfully Loaded.");
        LoadObjectList(Request.text);
    }

    /// <summary>
    /// Fetches the system configuration of property types and relationship types for LoadSysConfig.
    /// </summary>
    private IEnumerator RequestSystemDetail(object[] para)
    {
        Debug.Log("Loading System Information From http://" + ServerName + "/api/getconfiguration.php");
        WWW Request = new WWW("http://" + ServerName + "/api/getconfiguration.php");
        yield return Request;
        Debug.Log("System Configuration Successfully Loaded.");
        LoadSysConfig(Request.text);
    }

    /// <summary>
    /// Uses a cached template when one exists, cloning it with the loader that matches how it was
    /// first made, so a shared model is downloaded once; otherwise the model is requested and
    /// cached.
    /// </summary>
    private void GetObjectModel(int ID)
    {
        if (CachedModels.ContainsKey(ID))
        {
            ModelCacheDetail M = CachedModels[ID];
            if (!M.WasBundle)
                LoadObject("", M.Model);
            else
            {
                Debug.Log("Recycling Object Model");
                // Passing a null bundle makes LoadBundleObject instantiate from the cached main
                // asset instead of a fresh bundle.
                LoadBundleObject(null, M.Model);
            }
        }
        else
            StartCoroutine(RequestObjectModel(new object[] { ID.ToString() }));
    }

    /// <summary>
    /// Downloads a model by id. A text/plain reply is treated as OBJ text; anything else must be an
    /// asset bundle. A failed request drops the head queue entry and clears Loading so the queue
    /// moves on.
    /// </summary>
    private IEnumerator RequestObjectModel(object[] para)
    {
        string ID = (string)para[0];
        int IDn = Int32.Parse(ID);
        string Target = "http://" + ServerName + "/api/getobjmodel.php?id=" + ID;
        // Adds the low quality flag when the static LQModels setting on OptimisedEnvBuild is on.
        if (OptimisedEnvBuild.LQModels)
            Target += "&lq=true";
        WWW Request = new WWW(Target);
        yield return Request;
        string ContentType = null;
        // Header key lookup as written; when no content type is found the reply is treated as a
        // bundle.
        Request.responseHeaders.TryGetValue("CONTENT-TYPE", out ContentType);
        bool IsText = ContentType != null && ContentType.StartsWith("text/plain");
        if (!String.IsNullOrEmpty(Request.error) || (!IsText && Request.assetBundle == null))
        {
            Debug.LogError("Unable To Load Object Model " + ID);
            ObjectsPresent.RemoveAt(0);
            Loading = false;
            yield break;
        }
        if (IsText)
        {
            // The first parse is placed in the scene; a second parse of the same text is kept
            // inactive as the cache template, so the placed object and the template are separate
            // instances.
            GameObject G = LoadObject(Request.text);
            GameObject Template = OBJCreator.CreateFromText(Request.text, "AssetInfo");
            Template.SetActive(false);
            CachedModels.Add(IDn, new ModelCacheDetail(Template, false));
        }
        else
        {
            // The main asset is cached before LoadBundleObject unloads the bundle; Unload(false)
            // keeps loaded assets, so the cached object stays usable for later clones.
            GameObject Main = (GameObject)Request.assetBundle.mainAsset;
            GameObject G = LoadBundleObject(Request.assetBundle);
            CachedModels.Add(IDn, new ModelCacheDetail(Main, true));
        }
    }

    /// <summary>
    /// Requests the full details for a queue entry. A second element in para marks a bound entry
    /// whose child object is passed on to LoadBoundDetails.
    /// </summary>
    private IEnumerator RequestObjectDetails(object[] para)
    {
        Loading = true;
        int ID = (int)para[0];
        WWW Request = new WWW("http://" + ServerName + "/api/getall.php?asset=" + ID);
        yield return Request;
        ItemID = ID;
        if (para.Length > 1)
        {
            GameObject G = (GameObject)para[1];
            LoadBoundDetails(G, Request.text);
        }
        else
            LoadObjectDetails(Request.text);
    }

    /// <summary>
    /// Builds the environment mesh, places and rotates it, and gives it a MeshCollider that shares
    /// its mesh so it can be hit by physics queries.
    /// </summary>
    private void LoadEnvironment(string S)
    {
        Debug.Log("Loading Environment from OBJ Model File...");
        Debug.Log(S);
        Environment = OBJCreator.CreateFromText(S, "Floor 1");
        Environment.GetComponent<Renderer>().material = DrawnIn;
        Vector3 Centre = Environment.GetComponent<Renderer>().bounds.center;
        // Fixed offset of (-10, 0, 10) applied after creation, followed by a -90 degree turn about
        // X.
        Environment.transform.position -= new Vector3(10f, 0, -10);
        Environment.transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 0));
        Environment.layer = EnvironmentLayerNumber;
        EnvLoaded = true;
        MeshFilter m = Environment.GetComponent<MeshFilter>();
        MeshCollider c = Environment.AddComponent<MeshCollider>();
        c.sharedMesh = m.sharedMesh;
        // The object list needs both the environment root and the configuration; this starts it
        // only if the configuration arrived first.
        if (ConfigLoaded)
            StartCoroutine(RequestEnvironmentDetails(new object[] { 1 }));
    }

    /// <summary>
    /// Parses the asset list and queues one entry per asset, each with a half-scale cube
    /// placeholder under the environment so the scene shows where objects will appear before their
    /// models load.
    /// </summary>
    private void LoadObjectList(string S)
    {
        XmlDocument Doc = new XmlDocument();
        Doc.LoadXml(S);
        foreach (XmlNode N in Doc.GetElementsByTagName("asset"))
        {
            ObjectDetail Detail = new ObjectDetail();
            Detail.Name = N.Attributes["name"].Value;
            // A missing or bad id leaves Detail.ID at 0.
            Int32.TryParse(N.Attributes["id"].Value, out Detail.ID);
            GameObject G = GameObject.CreatePrimitive(PrimitiveType.Cube);
            G.name = Detail.Name;
            N.Attributes.GetNamedItem("model");
            string[] Position = N.Attributes["position"].Value.Split(new char[] { ',' });
            Vector3 V = Vector3.zero;
            // Two values are scaled down by ten and mapped onto X and Z; "30,40" gives (3, 0, 4).
            // Three values are used as given; values that fail to parse stay 0.
            if (Position.Length == 2) // This is a 2D position as this node has no third element
            {
                Single.TryParse(Position[0], out V.x);
                Single.TryParse(Position[1], out V.z);
                V /= 10f;
            }
            else
            {
                Single.TryParse(Position[0], out V.x);
                Single.TryParse(Position[1], out V.y);
                Single.TryParse(Position[2], out V.z);
            }
            G.transform.parent = Environment.transform;
            G.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            G.transform.localRotation = Quaternion.identity;
            G.transform.localPosition = V;
            G.tag = "Visualisation";
            G.layer = LayerNumber;
            G.AddComponent<BoxCollider>();
            Detail.Temporary = G;
            ObjectsPresent.Add(Detail);
        }
        // Progress is measured against this count; OnGUI raises it if bound entries are added
        // later.
        InitialTotal = ObjectsPresent.Count;
        Loadable = true;
        Loading = false;
    }

    /// <summary>
    /// Draws the loading overlay: a full-screen black cover while the queue is empty and loading is
    /// not complete, and then text or a progress bar for the current phase.
    /// </summary>
    private void OnGUI()
    {
        if (!Complete || FadeIn != -1f)
        {
            if (FadeIn != -1f)
            {
                // Alpha equals the seconds left until FadeIn; more than a second away ends the
                // fade by resetting FadeIn to -1.
                float left = FadeIn - Time.time;
                if (left > 1.0f)
                    FadeIn = -1f;
                GUI.color = new Color(1f, 1f, 1f, left);
            }
            if (ObjectsPresent.Count == 0)
                GUI.DrawTexture(new Rect(0f, 0f, Screen.width + 1, Screen.height + 1), Black);
            GUI.color = Color.white;
        }
        if (!Complete)
        {
            // Bound entries added during the build would push the count above the first total and
            // the bar backwards, so the total follows the largest count seen.
            if (ObjectsPresent.Count > InitialTotal)
                InitialTotal = ObjectsPresent.Count;
            if (!Initialised)
                GUI.Label(new Rect(40f, Screen.height - 30, Screen.width - 40, 60f), "Connecting...");
            else if (ObjectsPresent.Count == 0)
                GUI.Label(new Rect(40f, Screen.height -30, Screen.width - 40, 20f), "Downloading Details");
            else
            {
                GUI.Label(new Rect(40f, Screen.height -75, Screen.width - 40, 20f), "Downloading Objects ( " + ObjectsPresent.Count + " / " + InitialTotal + " )");
                // Share done, from remaining entries; with 20 in total and 5 left, Prog is 1 -
                // 5/20 = 0.75 and the inner bar is three quarters wide.
                float Prog = 1f - (float)(ObjectsPresent.Count) / (float)InitialTotal;
                Rect R = new Rect(40f, Screen.height - 45, Screen.width - 80, 20f);
                GUI.DrawTexture(R, White);
                // A two pixel white border around a black track, then a white fill whose width
                // scales with Prog.
                Rect Inner = new Rect(R.x + 2, R.y + 2, R.width - 4, R.height - 4);
                GUI.DrawTexture(Inner, Black);
                Inner = new Rect(Inner.x, Inner.y, Inner.width * Prog, Inner.height);
                GUI.DrawTexture(Inner, White);
            }
        }
    }

    /// <summary>
    /// Reads the configuration: each MEASUREMENT property becomes a display mode, and each
    /// relationship type is stored for AddRelationships. ConfigLoaded is set even if parsing
    /// throws, so the build still goes on.
    /// </summary>
    private void LoadSysConfig(string S)
    {
        DisplayModeBase DB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        
        XmlDocument Doc = new XmlDocument();
        try
        {
            Debug.Log("Loading Configuration: " + S);
            Doc.LoadXml(S);

            List<DisplayModeInfo> DisplayModes = new List<DisplayModeInfo>();
            // Display modes replace the DisplayModeBase list only if this loop ends without an
            // exception; a parse error keeps the earlier list.
            foreach (XmlNode N in Doc.GetElementsByTagName("property"))
            {
                if (N.Attributes["type"].Value == "MEASUREMENT")
                {
                    DisplayModeInfo DMI = new DisplayModeInfo();
                    DMI.Name = N.Attributes["name"].Value;
                    DMI.Title = N.Attributes["name"].Value;
                    DMI.ReplaceOthers = true;
                    // Each measurement mode starts with a 0 to 100 floating range and the
                    // zero-based scale image.
                    DMI.DefaultRange = new Vector2(0, 100);
                    DMI.ScaleImage = ScaleZeroBased;
                    DMI.DifferentialScaleImage = ScaleDifferential;
                    DMI.Style = DisplayModeInfo.ViewStyle.plain;
                    DMI.Overlay = DisplayModeInfo.OverlayMode.scale;
                    DMI.RangeStyle = DisplayModeInfo.RangeType.floating;
                    DisplayModes.Add(DMI);
                }
            }
            DB.DisplayModes = DisplayModes.ToArray();


            foreach (XmlNode N in Doc.GetElementsByTagName("relationship"))
            {
                RelationInfo R = new RelationInfo();
                // A missing attribute or a bad id throws out to the outer catch, which stops
                // reading any later relationship types.
                R.ID = Int32.Parse(N.Attributes["id"].Value);
                R.Name = N.Attributes["name"].Value;
                R.UpName = N.Attributes["upname"].Value;
                R.DownName = N.Attributes["downname"].Value;
                R.Passes = N.Attributes["passes"].Value;
                R.TypeName = N.Attributes["type"].Value;
                try
                {
                    // Substring(1) drops the first character, a leading '#', and ToUpper makes the
                    // digits match HexToInt; a missing, short or bad colour falls back to white.
                    Debug.Log("Loading Relationship Colour: " + N.Attributes["colour"].Value.Substring(1));
                    R.Colour = HexToRGB(N.Attributes["colour"].Value.Substring(1).ToUpper());
                }
                catch
                {
                    R.Colour = Color.white;
                }
                Relationships.Add(R);
            }
        }
        catch
        {
            Debug.Log("Exception!");
        }
        // Set after the try so a broken configuration does not stall the build.
        ConfigLoaded = true;
        if (EnvLoaded)
            StartCoroutine(RequestEnvironmentDetails(new object[] { 1 }));
    }

    /// <summary>
    /// Returns the hex digit for 0 to 15; Substring throws for values outside that range.
    /// </summary>
    private string GetHex(int val)
    {
        string Hex = "0123456789ABCDEF";
        return Hex.Substring(val,1);
    }

    /// <summary>
    /// Maps one uppercase hex digit to its value; lowercase letters and any other character give 0,
    /// which is why callers uppercase first.
    /// </summary>
    private int HexToInt(char hex)
    {
        switch (hex)
        {
            case '0':
                return 0;
            case '1':
                return 1;
            case '2':
                return 2;
            case '3':
                return 3;
            case '4':
                return 4;
            case '5':
                return 5;
            case '6':
                return 6;
            case '7':
                return 7;
            case '8':
                return 8;
            case '9':
                return 9;
            case 'A':
                return 10;
            case 'B':
                return 11;
            case 'C':
                return 12;
            case 'D':
                return 13;
            case 'E':
                return 14;
            case 'F':
                return 15;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Reads six hex digits as RRGGBB, high digit first. For "FF8000": R = (15 + 15*16)/255 = 1, G
    /// = (0 + 8*16)/255 ≈ 0.502, B = 0, alpha 1. Fewer than six characters throws
    /// IndexOutOfRangeException.
    /// </summary>
    private Color HexToRGB(string color)
    {
        float R = (float)(HexToInt(color[1]) + (HexToInt(color[0]) * 16))/255f;
        float G = (float)(HexToInt(color[3]) + (HexToInt(color[2]) * 16))/255f;
        float B = (float)(HexToInt(color[5]) + (HexToInt(color[4]) * 16))/255f;
        return new Color() {r=R,g=G,b=B,a=1f };
    }

    /// <summary>
    /// Depth-first walk that puts the object and every descendant on LayerNumber.
    /// </summary>
    private void SetChildLayer(GameObject G)
    {
        G.layer = LayerNumber;
        for (int i = 0; i < G.transform.childCount; i++)
        {
            SetChildLayer(G.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Places an asset bundle model, either fresh from a bundle or cloned from a cached main asset
    /// when Bundle is null, using the transform and XML of the current head entry. It replaces the
    /// placeholder, tags searchable parts, queues bound children from the first binding node, then
    /// finishes the head entry.
    /// </summary>
    private GameObject LoadBundleObject(AssetBundle Bundle, GameObject CloneFrom = null)
    {
        GameObject Output = null;
        if (Bundle != null)
        {
            // Loads all assets before instantiating the main one; Unload(false) then frees the
            // bundle but keeps the loaded objects alive for the cache.
            Bundle.LoadAllAssets();
            Output = (GameObject)Instantiate(Bundle.mainAsset);
            Bundle.Unload(false);
        } else
            Output = Instantiate(CloneFrom);
        float X = Location.x;
        float Y = Location.y;
        float Z = Location.z;
        Vector3 V = new Vector3(X, Y, Z);
        Output.transform.parent = Environment.transform;
        Output.transform.localPosition = V;
        Output.transform.localRotation = Facing; 
        Output.transform.localScale = Scaling;
        string N = "";
        XmlNodeList XN = LoadingDoc.GetElementsByTagName("name");
        N = XN[0].InnerText;
        Output.name = N;
        string RawID = LoadingDoc.GetElementsByTagName("id")[0].InnerText;
        int Identity = Int32.Parse(RawID);
        // Every queue entry with this id loses its placeholder, so duplicates of one asset are all
        // cleared here.
        foreach (ObjectDetail D in ObjectsPresent)
            if (D.ID == Identity)
                if (D.Temporary != null)
                    Destroy(D.Temporary);
        Debug.Log("Loaded Bundle Object " + RawID);
        Output.layer = LayerNumber;
        SetChildLayer(Output);
        // Only objects that carry a SharedProperty get the Visualisation tag and an Identity; an
        // existing Identity is left as it is.
        SharedProperty[] Properties = Output.GetComponentsInChildren<SharedProperty>();
        foreach (SharedProperty P in Properties)
        {
            P.gameObject.layer = LayerNumber;
            P.gameObject.tag = "Visualisation";
            if (P.gameObject.GetComponent<Identity>()==null)
            {
                Identity I = P.gameObject.AddComponent<Identity>();
                I.Name = P.gameObject.name;
                I.Searchable = true;
            }
        }
        Created.Add(new ObjectIndex { G = Output, ID = Identity });
        // The texture entry added by LoadObjectDetails for this object is the last one without an
        // owner, which holds because objects are built one at a time.
        if (TexDetail.Count > 0)
        {
            if (TexDetail[TexDetail.Count - 1].Ob == null)
                TexDetail[TexDetail.Count - 1].Ob = Output;
        }
        XmlNodeList Bindings = LoadingDoc.GetElementsByTagName("binding");
        if (Bindings.Count>0)
            LoadObjectBindings(Output, Bindings[0]);
        else
            Debug.Log("No Bindings Set or None Required");
        // Finishes the head entry; the count check must come after the bindings step, or bound
        // entries just added would be skipped by marking completion too soon.
        ObjectsPresent.RemoveAt(0);
        if (ObjectsPresent.Count == 0)
        {
            Complete = true;
            Loadable = false;
        }
        Loading = false;
        InteractionSystem InterSys = DataCore.GetCore().GetComponent<InteractionSystem>();
        if (InterSys != null)
            InterSys.UpdateList();
        return Output;
    }

    /// <summary>
    /// Applies server details to a bound child of a bundle model. It renames and describes its
    /// Identity, marks only that Identity searchable, and then links or creates a SharedVariable
    /// for each server property. It always finishes the head entry, even when the XML fails to
    /// parse.
    /// </summary>
    private void LoadBoundDetails(GameObject G, string S)
    {
        Debug.Log("Loading Bound Details for " + G.name);
        XmlDocument Doc = new XmlDocument();
        try
        {
            Doc.LoadXml(S);
            XmlNodeList XN = Doc.GetElementsByTagName("name");
            string Name = XN[0].InnerText;
            XN = Doc.GetElementsByTagName("description");
            string Desc = XN[0].InnerText;
            Identity I = G.GetComponent<Identity>();
            if (I!=null)
            {
                I.Name = Name;
                I.Description = Desc;
                I.Searchable = true;
            }
            // GetComponentsInChildren also returns G's own Identity, which is skipped so only the
            // nested ones become unsearchable.
            Identity[] AllIDs = G.GetComponentsInChildren<Identity>();
            foreach (Identity ID in AllIDs)
            {
                if (ID != I)
                    ID.Searchable = false;
            }
            DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
            AssetBindingDetail ABD = G.GetComponent<AssetBindingDetail>();
            // Only components on G itself are candidates for reuse, not those on its children.
            SharedProperty[] BoundProps = G.GetComponents<SharedProperty>();
            XmlNodeList Props = Doc.GetElementsByTagName("properties");
            foreach (XmlNode N in Props[0].ChildNodes)
            {
                SharedVariable V = null;
                try
                {
                    string Type = N.Attributes["type"].Value;
                    int IDn = Int32.Parse(N.Attributes["id"].Value);
                    string TheN = N.Attributes["name"].Value;
                    if (ABD != null)
                    {
                        // A property is reused when a binding has this server property id and G
                        // has a SharedProperty whose Name equals the binding's FromName; the cast
                        // to SharedVariable throws if that property is not one, which is caught
                        // below for this property only.
                        foreach (AssetBindingDetail.PropertyBinding PB in ABD.PropBindings)
                        {
                            if (PB.ARDIPropID == IDn)
                            {
                                foreach (SharedProperty SP in BoundProps)
                                {
                                    if (SP.Name == PB.FromName)
                                    {
                                        Debug.Log("Reusing existing property " + PB.FromName + " as " + PB.ToName);
                                        V = (SharedVariable)SP;
                                    }
                                }
                            }
                        }
                    }
                    else
                        Debug.Log("Object Does Not Have Binding Details.");
                    // With no usable binding, a fresh SharedVariable named after the server
                    // property is added so the value still has somewhere to go.
                    if (V == null)
                    {
                        Debug.Log("Unable to find bound property - creating a new one!");
                        V = G.AddComponent<SharedVariable>();
                        V.Name = TheN;
                    }
                        
                    if (Type == "MEASUREMENT")
                    {
                        foreach (XmlNode N2 in N.ChildNodes)
                        {
                            // Units become a format suffix; units "kW" give "{0}kW".
                            if (N2.Name == "units")
                                V.Format = "{0}" + N2.InnerText;
                            if (N2.Name == "measurement")
                            {
                                V.Set(N2.InnerText, true);
                                XmlNode X = N2.Attributes.GetNamedItem("external");
                                // An external attribute registers the variable with
                                // DynamicServerSource for live updates from that source key.
                                if (X != null)
                                    DSS.AddData(V, X.Value, true);
                            }
                            if (N2.Name == "min" || N2.Name == "minimum")
                                V.Minimum = Single.Parse(N2.InnerText);
                            if (N2.Name == "max" || N2.Name == "maximum")
                                V.Maximum = Single.Parse(N2.InnerText);
                        }
                    }
                    if (Type == "STATUS")
                    {
                        // Status values use a two-entry lookup format; on "Running" and off
                        // "Stopped" give "|0=Stopped|1=Running". The default Off/On labels are
                        // kept unless both labels are given.
                        string F = "|0=Off|1=On";
                        string On="";
                        string Off="";
                        foreach (XmlNode N2 in N.ChildNodes)
                        {
                            if (N2.Name == "on")
                                On = N2.InnerText;
                            if (N2.Name == "off")
                                Off = N2.InnerText;
                            if (N2.Name == "state")
                            {
                                V.Set(N2.InnerText, true);
                                XmlNode X = N2.Attributes.GetNamedItem("external");
                                if (X != null)
                                    DSS.AddData(V, X.Value, true);
                            }
                        }
                        if (On != "" && Off != "")
                            F = "|0=" + Off + "|1=" + On;
                        V.Format = F;
                        // Minimum and maximum are both set to 0 for status variables.
                        V.Minimum = 0f;
                        V.Maximum = 0f;
                    }
                }
                catch (Exception E)
                {
                    Debug.Log("EXCEPTION - " + E.Message);
                }
            }
        }
        catch
        {
            // Invalid details
        }
        // Reached on success and after any caught failure, so a broken reply never stalls the
        // queue.
        ObjectsPresent.RemoveAt(0);
        if (ObjectsPresent.Count == 0)
        {
            Complete = true;
            Loadable = false;
        }
        Loading = false;
    }

    /// <summary>
    /// Depth-first search under Base for a chain of child names; Route "Pump/Motor" matches a child
    /// "Pump", then its child "Motor". Base's own name is not part of the route. If a matching
    /// branch fails deeper down, the search backs up and tries later siblings with the same name.
    /// It returns null when no full chain exists.
    /// </summary>
    private GameObject FollowPath(GameObject Base, int Depth, ref string[] Route)
    {
        for (int i = 0; i < Base.transform.childCount; i++)
        {
            if (Base.transform.GetChild(i).name == Route[Depth])
            {
                Depth++;
                if (Depth >= Route.Length)
                    return Base.transform.GetChild(i).gameObject;
                else
                {
                    GameObject G = FollowPath(Base.transform.GetChild(i).gameObject, Depth, ref Route);
                    // Restores Depth after the recursive call so later siblings at this level are
                    // matched against the same route element.
                    Depth--;
                    if (G != null)
                        return G;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Reads the identity entries of a bundle binding. Each entry whose path resolves and whose
    /// boundto parses to a non-zero id gets an AssetBindingDetail with its property bindings, and a
    /// bound queue entry so its server details are fetched later.
    /// </summary>
    private void LoadObjectBindings(GameObject G, XmlNode N)
    {
        Debug.Log("Loading Bindings & Connecting to ARDI");
        foreach (XmlNode B in N.ChildNodes)
        {
            if (B.Name == "identity")
            {
                // Paths are split on '/' and followed from the model root down through FollowPath.
                string[] Route = (B.Attributes["path"].Value).Split(new char[] { '/' });
                GameObject Child = FollowPath(G, 0, ref Route);
                // Check that we have a valid child object & Exit if we don't!
                if (Child == null)
                {
                    Debug.Log("Unable To Find Bound Object " + B.Attributes["path"].Value);
                    continue;
                }
                Debug.Log("Found Bound Object!");
                // Set up the binding for this asset component
                string BN = B.Attributes["boundto"].Value;
                int BI = 0;
                // A non-numeric boundto leaves BI at 0, so such entries are skipped like unbound
                // ones.
                Int32.TryParse(BN, out BI);
                if (BI != 0)
                {
                    // Get the name of the object from ARDI
                    string Name = B.Attributes["fromname"].Value;
                    // Find what Unity Scene will call the object (because we can't have a single name here!)
                    string UnityName = B.Attributes["toname"].Value;
                    // Store the ARDI Object Identifier
                    int RefID = BI;
                    // Update the Components of the environment object 
                    AssetBindingDetail ABD = Child.AddComponent<AssetBindingDetail>();
                    ABD.NewIdentity = UnityName;
                    // Read into BoundProps here but not used later in this method.
                    SharedProperty[] BoundProps = Child.GetComponents<SharedProperty>();
                    // Scan the bindings for the object's properties
                    foreach (XmlNode P in B.ChildNodes)
                    {
                        if (P.Name == "property")
                        {
                            // Property bindings with a zero or non-numeric boundto are left out of
                            // PropBindings.
                            BN = P.Attributes["boundto"].Value;
                            BI = 0;
                            Int32.TryParse(BN, out BI);
                            if (BI != 0)
                            {
                                int RefP = BI;
                                // Get the name of the property from ARDI
                                string PropName = P.Attributes["fromname"].Value;
                                string PropUnityName = P.Attributes["toname"].Value;
                                AssetBindingDetail.PropertyBinding PB = new AssetBindingDetail.PropertyBinding();
                                PB.FromName = PropName;
                                PB.ToName = PropUnityName;
                                PB.ARDIPropID = RefP;
                                ABD.PropBindings.Add(PB);
                            }
                        }
                    }
                    // This entry adds a detail temporarily so that it can be followed up by the call to add ObjectDetails
                    ObjectDetail O = new ObjectDetail();
                    O.Style = ObjectDetail.ObjectStyle.bound;
                    // The entry uses the server id of the bound object, and Temporary holds the
                    // real child instead of a placeholder, so Update passes that child to
                    // LoadBoundDetails.
                    O.ID = RefID;
                    O.Temporary = Child;
                    O.Name = Name;
                    ObjectsPresent.Add(O);
                }
            }
        }
    }

    /// <summary>
    /// Builds an OBJ-based asset, from text or cloned from an inactive cached template when S is
    /// empty. It uses the transform and XML of the current head entry, adds Identity, property,
    /// relation and alert components, and finishes the head entry.
    /// </summary>
    private GameObject LoadObject(string S, GameObject CloneFrom = null)
    {
        GameObject G = null;
        if (S != "")
        {
            G = OBJCreator.CreateFromText(S, "AssetInfo");
        }
        else
        {
            G = Instantiate(CloneFrom);
            // Cached templates are stored inactive, so clones have to be activated.
            G.SetActive(true);
        }
        G.GetComponent<Renderer>().material = Asset;
        float X = Location.x;
        float Y = Location.y;
        float Z = Location.z;
        Vector3 V = new Vector3(X, Y, Z);
        G.transform.parent = Environment.transform;
        G.transform.localPosition = V;
        G.transform.localRotation = Facing; 
        G.transform.localScale = Scaling;
        string N = "";
        XmlNode XN = LoadingDoc.GetElementsByTagName("name")[0];
        N = XN.InnerText;
        G.name = N;
        XN = LoadingDoc.GetElementsByTagName("id")[0];
        string RawID = XN.InnerText;
        int Identity = Int32.Parse(RawID);
        // Clears the placeholder of every queue entry with this asset id.
        foreach (ObjectDetail D in ObjectsPresent)
            if (D.ID == Identity)
                if (D.Temporary != null)
                    Destroy(D.Temporary);
        Debug.Log("Building Object " + RawID);
        G.tag = "Visualisation";
        G.layer = LayerNumber;
        G.AddComponent<BoxCollider>();
        Identity ID = G.AddComponent<Identity>();
        ID.Name = N;
        ID.ARDIID = Identity;
        XN = LoadingDoc.GetElementsByTagName("description")[0];
        ID.Description = XN.InnerText;
        XN = LoadingDoc.GetElementsByTagName("properties")[0];
        foreach (XmlNode N2 in XN.ChildNodes)
        {
            XmlNode PropType = N2.Attributes.GetNamedItem("type");
            if (PropType!=null)
            {
                // AR tag data: tagid, area, position x,y,z, scale x,y,z and rotation as x,y,z,w
                // quaternion parts; scale defaults to 0.2 and rotation to identity when a part is
                // missing.
                if (PropType.Value == "ARTAG")
                {
                    Debug.Log("AR TAG DETECTED");
                    HasARTag HAT = G.AddComponent<HasARTag>();
                    HAT.Rotation = Quaternion.identity;
                    HAT.Scaling = new Vector3(0.2f, 0.2f, 0.2f);
                    foreach (XmlNode N3 in N2.ChildNodes)
                    {
                        if (N3.Name == "tagid")
                        {
                            HAT.ID = Int32.Parse(N3.InnerText);
                        }
                        if (N3.Name == "area")
                            HAT.Area = N3.InnerText;
                        if (N3.Name=="position")
                        {
                            string[] S2 = N3.InnerText.Split(new char[] { ',' });
                            // Parsed with the current culture, unlike the invariant parsing used
                            // for locations.
                            HAT.Position = new Vector3(Single.Parse(S2[0]), Single.Parse(S2[1]), Single.Parse(S2[2]));
                        }
                        if (N3.Name=="scale")
                        {
                            string[] S2 = N3.InnerText.Split(new char[] { ',' });
                            HAT.Scaling = new Vector3(Single.Parse(S2[0]), Single.Parse(S2[1]), Single.Parse(S2[2]));
                        }
                        if (N3.Name == "rotation")
                        {
                            string[] S2 = N3.InnerText.Split(new char[] { ',' });
                            HAT.Rotation = new Quaternion(Single.Parse(S2[0]), Single.Parse(S2[1]), Single.Parse(S2[2]), Single.Parse(S2[3]));
                        }
                    }
                }
                if (PropType.Value == "MEASUREMENT")
                {
                    SharedVariable Var = G.AddComponent<SharedVariable>();
                    Var.Name = N2.Attributes.GetNamedItem("name").Value;
                    foreach (XmlNode N3 in N2.ChildNodes)
                    {
                        if (N3.Name == "units")
                            Var.Format = "{0}" + N3.InnerText;
                        // Set straight on Value here, while bound variables go through Set(…,
                        // true).
                        if (N3.Name == "measurement")
                            Var.Value = N3.InnerText;
                        if (N3.Name == "min" || N3.Name == "minimum")
                            Var.Minimum = Single.Parse(N3.InnerText);
                        if (N3.Name == "max" || N3.Name == "maximum")
                            Var.Maximum = Single.Parse(N3.InnerText);
                    }
                }
                if (PropType.Value == "ISOPOINT")
                {
                    IsolationPoint I = G.AddComponent<IsolationPoint>();
                    I.Relationship = "";
                    I.Status = IsolationPoint.IsoStatus.Unknown;
                }
                if (PropType.Value == "STATUS")
                {
                    SharedVariable Var = G.AddComponent<SharedVariable>();
                    Var.Name = N2.Attributes.GetNamedItem("name").Value;
                    string F = "|0=Off|1=On";
                    string On = "";
                    string Off ="";
                    foreach (XmlNode N3 in N2.ChildNodes)
                    {
                        if (N3.Name == "on")
                            On = N3.InnerText;
                        if (N3.Name == "off")
                            Off = N3.InnerText;
                        if (N3.Name == "state")
                            Var.Value = N3.InnerText;
                    }
                    if (On != "" && Off != "")
                        F = "|0=" + Off + "|1=" + On;
                    Var.Format = F;
                    Var.Minimum = 0f;
                    Var.Maximum = 0f;
                }
            }
        }

        bool HasRelation = false;
        XN = LoadingDoc.GetElementsByTagName("relationships")[0];
        foreach (XmlNode N2 in XN.ChildNodes)
        {
            HasRelation = true;
            try
            {
                RelInfo R = new RelInfo();
                // Direction "1" means the target points at this object; any other value means this
                // object points at the target.
                if (N2.Attributes["direction"].Value == "1")
                {
                    R.from = Int32.Parse(N2.Attributes["target"].Value);
                    R.to = Identity;
                    R.type = Int32.Parse(N2.Attributes["id"].Value);
                }
                else
                {
                    R.to = Int32.Parse(N2.Attributes["target"].Value);
                    R.from = Identity;
                    R.type = Int32.Parse(N2.Attributes["id"].Value);
                }
                bool Exists = false;
                // Both ends of a relation report it, and each gives the same from, to and type, so
                // the duplicate check keeps one copy.
                foreach (RelInfo Ri in Relations)
                    if (Ri.from == R.from && Ri.to == R.to && R.type == Ri.type)
                    {
                        Exists = true;
                        break;
                    }
                if (!Exists) // Prevent father:son and son:father duplications
                    Relations.Add(R);
            }
            catch (Exception E)
            {
                Debug.LogError(E.Message);
            }
        }
        // Each alert becomes a SharedProperty named "<alert>_Trigger" holding its status. In
        // Interactive mode an alarm response watches "<object>.<alert>_Trigger" and fires at value
        // 1.
        XN = LoadingDoc.GetElementsByTagName("alerts")[0];
        foreach (XmlNode N2 in XN.ChildNodes)
        {
            try
            {
                SharedProperty Trigger = G.AddComponent<SharedProperty>();
                Trigger.Name = N2.Attributes["name"].Value + "_Trigger";
                Trigger.Value = N2.Attributes["status"].Value;
                if (Mode==BuildMode.Interactive)
                {
                    DigitalAlarmResponse T = G.AddComponent<DigitalAlarmResponse>();
                    T.Property = G.name + "." + Trigger.Name;
                    T.AlarmName = N2.Attributes["name"].Value;
                    T.AlarmShader = DefaultAlarmShader;
                    T.AlarmAnimation = DefaultAlarmAnimation;
                    T.AlarmIf = 1f;
                }
            }
            catch (Exception E)
            {
                Debug.LogError(E.Message);
            }
        }
        // Show Related is offered only when the relationships element had at least one child.
        if (HasRelation)
        {
            ShowRelated SR = G.AddComponent<ShowRelated>();
            SR.Name = "Show Related Objects";
        }
        ShowDashboard Dash = G.AddComponent<ShowDashboard>();
        Dash.ItemID = RawID;
        Dash.Name = "Show Dashboard";
        Created.Add(new ObjectIndex { G = G, ID = Identity });
        // Gives the newest unowned texture entry to this object, the same pairing as in
        // LoadBundleObject.
        if (TexDetail.Count > 0)
        {
            if (TexDetail[TexDetail.Count - 1].Ob == null)
                TexDetail[TexDetail.Count - 1].Ob = G;
        }
        Debug.Log("Complete!");
        // Removes the finished head entry and marks the build complete when nothing is left.
        ObjectsPresent.RemoveAt(0);
        if (ObjectsPresent.Count == 0)
        {
            Complete = true;
            Loadable = false;
        }
        Loading = false;
        DisplayModeBase DB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        if (DB != null)
            DB.ReloadObjectList();
        return G;
    }

    /// <summary>
    /// Parses an asset's full details for the head entry. It sets the shared transform fields from
    /// the LOCATION property and the model and skin from MODEL, then starts the model load. Entries
    /// lacking a model or location, or whose XML throws, are dropped from the queue here.
    /// </summary>
    private void LoadObjectDetails(string S)
    {
        XmlDocument Doc = new XmlDocument();
        try
        {
            Doc.LoadXml(S);
            string Location = "";
            string Model = "";
            // Stored for the loader that runs after the model arrives, which reads the name, id
            // and other sections from it.
            LoadingDoc = Doc;
            XmlNode N = Doc.GetElementsByTagName("id")[0];
            string ID = N.InnerText;
            N = Doc.GetElementsByTagName("properties")[0];
            foreach (XmlNode N2 in N.ChildNodes)
            {
                XmlNode X = N2.Attributes.GetNamedItem("type");
                if (X != null)
                {
                    if (X.Value == "LOCATION")
                    {
                        Location = N2.InnerText;
                        Debug.Log("Found Location: "+Location);
                        string[] LocParts = Location.Split(new char[] { '|' });
                        // The detailed form is "x,y,z|sx,sy,sz|qx,qy,qz,qw"; the second part is
                        // scale and the third is rotation, all parsed culture-invariant.
                        if (LocParts.Length > 2)
                        {
                            Debug.Log("Detailed Location Found: " + Location);
                            string LPos = LocParts[0];
                            string LScale = LocParts[1];
                            string LFace = LocParts[2];
                            string[] Values = LPos.Split(new char[] { ',' });
                            this.Location = new Vector3(Single.Parse(Values[0], System.Globalization.CultureInfo.InvariantCulture), Single.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture), Single.Parse(Values[2], System.Globalization.CultureInfo.InvariantCulture));
                            Values = LFace.Split(new char[] { ',' });
                            Facing = new Quaternion(Single.Parse(Values[0], System.Globalization.CultureInfo.InvariantCulture), Single.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture), Single.Parse(Values[2], System.Globalization.CultureInfo.InvariantCulture), Single.Parse(Values[3], System.Globalization.CultureInfo.InvariantCulture));
                            Values = LScale.Split(new char[] { ',' });
                            Scaling = new Vector3(Single.Parse(Values[0], System.Globalization.CultureInfo.InvariantCulture), Single.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture), Single.Parse(Values[2], System.Globalization.CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            string[] Values = Location.Split(new char[] { ',' });
                            // Fewer than two values puts the object at the origin; rewriting the
                            // string to "0,0,0" keeps the model-and-location check below passing.
                            if (Values.Length < 2)
                            {
                                Debug.Log("Invalid Location " + Location);
                                this.Location = new Vector3(0.0f, 0.0f, 0.0f);
                                Location = "0,0,0";
                            }
                            else
                            {
                                // Each value is cut to five characters before parsing;
                                // "12.3456,7.89" gives x 12.34, y 7.89, and z is always 0 on this
                                // path.
                                if (Values[0].Length > 5)
                                    Values[0] = Values[0].Substring(0, 5);
                                if (Values[1].Length > 5)
                                    Values[1] = Values[1].Substring(0, 5);
                                this.Location = new Vector3(Single.Parse(Values[0], System.Globalization.CultureInfo.InvariantCulture), Single.Parse(Values[1], System.Globalization.CultureInfo.InvariantCulture), 0.0f);
                            }
                            Facing = Quaternion.identity;
                            Scaling = new Vector3(1f, 1f, 1f);
                        }
                    }
                    if (X.Value == "MODEL")
                    {
                        TextureDetail TD = new TextureDetail();
                        // A skin or colour that fails to parse is skipped and leaves the default
                        // in TextureDetail.
                        foreach (XmlNode N3 in N2)
                        {
                            if (N3.Name == "modelid")
                            {
                                Model = N3.InnerText;
                                Debug.Log("Got A Model ID!");
                            }
                            if (N3.Name == "skinid")
                            {
                                try
                                {
                                    TD.SkinNumber = Int32.Parse(N3.InnerText);
                                }
                                catch
                                {
                                }
                            }
                            if (N3.Name == "colour")
                            {
                                try
                                {
                                    TD.Colour = HexToRGB(N3.InnerText.Substring(1).ToUpper());
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Only entries with a non-zero skin number are kept; their owner object is
                        // filled in once the model is built.
                        if (TD.SkinNumber!=0)
                            TexDetail.Add(TD);
                    }
                }
            }
            // Both a model id and a location are needed; otherwise the entry is dropped and the
            // queue moves on.
            if (Model != "" && Location != "")
            {
                Debug.Log("Loading Object Model # " + Model + " For Object " + ID);
                GetObjectModel(Int32.Parse(Model));
            }
            else
            {
                ObjectsPresent.RemoveAt(0);
                Loading = false;
            }
        }
        catch (Exception E)
        {
            Debug.LogError(E.Message);
            // Loading is true whenever this runs from the queue, so the head is dropped and the
            // next request can start.
            if (Loading)
            {
                ObjectsPresent.RemoveAt(0);
                Loading = false;
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
        // Falls back to the collaboration component's URL while no server name is set.
        if (ServerName == "")
            ServerName = DataCore.GetCore().GetComponent<ARCCCollaboration>().WebServerURL;
        if (ServerName != "" && !Initialised)
            Load();
        // Works through the queue one entry at a time; a new request starts only when the previous
        // one has cleared Loading.
        if (Loadable)
        {
            if (ObjectsPresent.Count == 0)
            {
                Loadable = false;
                Complete = true;
            }
            else if (!Loading)
            {
                Loading = true;
                if (ObjectsPresent[0].Style == ObjectDetail.ObjectStyle.bound)
                    StartCoroutine(RequestObjectDetails(new object[] { ObjectsPresent[0].ID, ObjectsPresent[0].Temporary }));
                else
                    StartCoroutine(RequestObjectDetails(new object[] { ObjectsPresent[0].ID }));
            }
        }
        // RelationshipsAdded makes this run only once, after every queued object has been handled.
        if (Complete && !RelationshipsAdded)
        {
            Debug.Log("Load Complete");
            RelationshipsAdded = true;
            AddRelationships();
        }
    }

    private bool RelationshipsAdded = false;
    private bool TextureLoading = false;

    /// <summary>
    /// Runs once after the build. It publishes the relationship types to RelationshipDetails and
    /// adds a RelatedTo pair to both ends of each gathered relation. It then refreshes the
    /// interaction, search and display lists, turns live data back on and starts skin downloads.
    /// </summary>
    private void AddRelationships()
    {
        RelationshipsAdded = true;
        RelationshipDetails Rel = DataCore.GetCore().GetComponent<RelationshipDetails>();
        RelDetail[] Details = new RelDetail[Relationships.Count];
        int index = 0;
        foreach (RelationInfo RI in Relationships)
        {
            RelDetail R = new RelDetail();
            R.Name = RI.Name;
            // Down names are published as forwards labels and up names as backwards labels; every
            // type other than "physical" is drawn thin.
            R.Forwards = RI.DownName;
            R.ForwardsString = RI.DownName;
            R.Backwards = RI.UpName;
            R.BackwardsString = RI.UpName;
            R.Colour = RI.Colour;
            if (RI.TypeName!="physical")
                R.Thin = true;
            Details[index] = R;
            index++;
        }
        Rel.Relationships = Details;
        Debug.Log("There are " + Relations.Count + " Relationships To Be Added Across " + Created.Count + " Objects");
        foreach (RelInfo TheRel in Relations)
        {
            GameObject From=null;
            GameObject To=null;
            
            // Linear search over built objects; relations whose ends were not built, such as
            // failed models, are logged and skipped.
            foreach (ObjectIndex O in Created)
            {
                if (O.ID == TheRel.from)
                    From = O.G;
                if (O.ID == TheRel.to)
                    To = O.G;
                if (From!=null && To!=null)
                    break;
            }
            RelationInfo RI = null;
            foreach (RelationInfo RI_ in Relationships)
            {
                if (RI_.ID == TheRel.type)
                {
                    RI = RI_;
                    break;
                }
            }
            // Relations whose type id is not in the configuration are skipped before any component
            // is added.
            if (RI == null)
            {
                Debug.Log("Unknown Relationship Type " + TheRel.type);
                continue;
            }
            Debug.Log("Relationship Type: " + RI.Name);
            if (From != null && To != null)
            {
                Debug.Log("Adding " + RI.Name + " Relationship Between " + TheRel.from + " and " + TheRel.to);
                // The source end gets Forwards false and the target end gets Forwards true, each
                // pointing at the other.
                RelatedTo A = From.AddComponent<RelatedTo>();
                A.Target = To;
                A.Relationship = RI.Name;
                A.Forwards = false;
                RelatedTo B = To.AddComponent<RelatedTo>();
                B.Target = From;
                B.Relationship = RI.Name;
                B.Forwards = true;
                GameObject BestParent = null;
                string[] RNames = RI.Name.ToUpper().Split(new char[] { ' ' });
                GameObject Anchor = GetAnchor(To, true, RI.Name);
                BestParent = GetAnchor(From, false, RI.Name);
            }
            else
                Debug.Log("Coundn't Find GameObjects For A Relationship Between " + TheRel.from + " and " + TheRel.to);
        }
        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        if (IS != null)
            IS.UpdateList();
        SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();
        if (SI != null)
            SI.Reload();
        DisplayModeBase DB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        if (DB != null)
            DB.ReloadObjectList();
        DataCore.GetCore().GetComponent<DynamicServerSource>().enabled = true;
        SearchIndex.Refresh();
        TextureLoading = true;
        LoadTextures();
        IsLoading = false;
    }

    /// <summary>
    /// Downloads a skin's diffuse PNG by skin id and sets it as _Diffuse on the object's material;
    /// failures leave the material unchanged.
    /// </summary>
    private IEnumerator RequestSkinDiffuse(object[] para)
    {
        int ID = (int)para[0];
        GameObject G = (GameObject)para[1];
        Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
        WWW www = new WWW("http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
        yield return www;

        // assign texture
        if (String.IsNullOrEmpty(www.error))
        {
            G.GetComponent<Renderer>().material.SetTexture("_Diffuse", www.texture);
        }
    }

    /// <summary>
    /// Same as RequestSkinDiffuse but loads the surface PNG into _Specular.
    /// </summary>
    private IEnumerator RequestSkinSurface(object[] para)
    {
        int ID = (int)para[0];
        GameObject G = (GameObject)para[1];
        Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");
        WWW www = new WWW("http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");
        yield return www;

        // assign texture
        if (String.IsNullOrEmpty(www.error))
        {
            G.GetComponent<Renderer>().material.SetTexture("_Specular", www.texture);
        }
    }

    /// <summary>
    /// A directed relation between two server asset ids, with type matching RelationInfo.ID.
    /// </summary>
    private class RelInfo
    {
        public int from;
        public int to;
        public int type;
    }
    /// <summary>
    /// Filled by LoadObject, so only OBJ-built assets add relations here.
    /// </summary>
    private List<RelInfo> Relations = new List<RelInfo>();

    /// <summary>
    /// Skin and colour for one object; Ob stays null until the model for that object is built.
    /// </summary>
    private class TextureDetail
    {
        public GameObject Ob;
        public int SkinNumber;
        public Color Colour;
    }
    private List<TextureDetail> TexDetail = new List<TextureDetail>();

    public enum BuildMode { Interactive, Editing }

    /// <summary>
    /// Sets each entry's colour and starts both skin downloads; an entry whose object was never
    /// built throws and is skipped by the empty catch.
    /// </summary>
    private void LoadTextures()
    {
        foreach (TextureDetail TD in TexDetail)
        {
            try
            {
                TD.Ob.GetComponent<Renderer>().material.SetColor("_Colour", TD.Colour);
                StartCoroutine(RequestSkinDiffuse(new object[] { TD.SkinNumber, TD.Ob }));
                StartCoroutine(RequestSkinSurface(new object[] { TD.SkinNumber, TD.Ob }));
            }
            catch { }
        }
    }

    /// <summary>
    /// Picks a child of To to anchor a relation. It returns the first child whose name contains the
    /// first word of the relationship name and whose direction fits; otherwise the last child whose
    /// direction fits, or To itself. Forwards accepts inlet-like or neutral children and backwards
    /// accepts outlet-like or neutral ones.
    /// </summary>
    private GameObject GetAnchor(GameObject To, bool Forwards, string Relationship)
    {
        // Only the first word counts; "Feeds water" is matched as "FEEDS" against uppercased child
        // names.
        string R = Relationship.ToUpper().Split(new char[] { ' ' })[0];
        GameObject BestParent = To;
        for (int i = 0; i < To.transform.childCount; i++)
        {
            string Child = To.transform.GetChild(i).name.ToUpper();
            Debug.Log("  Searching " + Child + " For Correspondence With " + Relationship);
            string[] CNames = Child.Split(new char[] { ' ' });
            int IO = 0;
            // The last direction word in a child's name wins; "Inlet Outlet" ends with IO = -1.
            foreach (string B in CNames)
            {
                switch (B)
                {
                    case "IN":
                    case "INLET":
                    case "ENTRY":
                    case "SOURCE":
                    case "SUPPLY":
                    case "INPUT":
                        IO = 1;
                        break;
                    case "OUT":
                    case "OUTLET":
                    case "EXIT":
                    case "OUTPUT":
                    case "REGULATED":
                        IO = -1;
                        break;
                }
            }
            // The relationship word is matched anywhere in the child name, so "FEEDS" also matches
            // "FEEDSTOCK".
            if (Child.IndexOf(R) != -1)
            {
                if ((Forwards && IO != -1) || (!Forwards && IO != 1))
                {
                    return To.transform.GetChild(i).gameObject;
                }
            }
            // With children "Inlet Flange" and "Outlet Flange" and no name match, forwards returns
            // "Inlet Flange" and backwards returns "Outlet Flange".
            if ((Forwards && IO != -1) || (!Forwards && IO != 1))
            {
                BestParent = To.transform.GetChild(i).gameObject;
            }
        }
        return BestParent;
    }
}
