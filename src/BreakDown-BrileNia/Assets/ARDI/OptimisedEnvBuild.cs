/*
 * Builds a 3D scene of a site from a remote server, then keeps the built objects current as change
 * messages arrive. Start reads command-line quality switches, picks the server and focus asset
 * (InterScene may override both), and calls Load. Load sets up the cache folder, registers
 * ARDIMessage as the out-of-band handler on DynamicServerSource, and starts GetObjectEnvironment.
 * That coroutine asks the server which environment holds the focus asset, fills the site name bar
 * and script playlist, and starts the model and system-detail requests. Later messages find
 * objects through the Created list and change their properties, positions, models or behaviours in
 * place.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using UnityEngine;
using static IglooFirstPersonController;
using Matrix4 = UnityEngine.Matrix4x4;
using Quat = UnityEngine.Quaternion;
using Vec3 = UnityEngine.Vector3;
using System.Xml;
using UnityEngine.UI;


public partial class OptimisedEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Root of the built scene. Load destroys it when the server address differs from the one
    /// loaded before.
    /// </summary>
    GameObject Environment;

    public Material DrawnIn;
    public Material BackFacingMaterial;
    public Material Asset;

    public LayerMask InteractionLayer;
    /// <summary>
    /// Layer given to the plane primitives that the runtime Instantiate creates when ModelID is -1.
    /// </summary>
    public int LayerNumber;

    public int EnvironmentLayerNumber;


    public GameObject Lightbulb;

    public Shader DefaultAlarmShader;
    public string DefaultAlarmAnimation;

    public Material EditorInvisibleMaterial;
    public Material VectorMapMaterial;
    public Material RasterMapMaterial;
    public Material PhotoMapMaterial;
    public Material HoloBuildingMaterial;

    public enum BuildMode
    {
        Full,
        Forward,
        Interactive,
        Editing,
        GENERATE,
        Primary = GENERATE   // the same mode under a second name
    }

    public BuildMode Mode = BuildMode.Full;


    public Texture2D ScaleZeroBased;
    public Texture2D ScaleZeroCenter;
    public Texture2D ScaleDifferential;

    public PlayUI UIPlayList;
    public PerspectiveUI UIPersp;
    public GameObject LevelControl;

    public Material Translucent;
    public Material Holographic;
    public Material Glassy;

    public CollabConnection CollabUI;

    public bool ForceLowQualityModels = false;
    public bool BGLoading = false;

    /// <summary>
    /// Static handle to the running instance, assigned in Start so other components can reach it.
    /// </summary>
    public static OptimisedEnvBuild Bob;
    public TimeControlUI TimeControl;
    /// <summary>
    /// Server base address. Start and Load overwrite it from ARDIServer, and every download URL
    /// here is built by appending a path to it.
    /// </summary>
    string ServerName;
    /// <summary>
    /// Set by Load once loading begins and cleared when a download fails, so a later Load can try
    /// again. While it is true, Load reloads the scene instead of loading data.
    /// </summary>
    bool Initialised;
    /// <summary>
    /// Guards Load so the asset chooser is opened only the first time no focus asset is known.
    /// </summary>
    bool ChooseAsset;
    public AssetBrowser ChooseAssetUI;
    ARDIServer Srv;
    public GameObject PlaceIndicator;
    public GameObject NameBar;
    bool NativeScaling;
    int EnvironmentsToLoad;
    Dictionary<string, List<GameObject>> PhotoMapTextures;
    public IglooFirstPersonController IglooController;
    public int UnfadedLayer;
    public LevelUI LevelUIObject;
    public GameObject RingPrefab;
    GameObject ObjectBase;
    public Material SVGMaterial;
    public GameObject VEUI;
    public Text VEText;
    public GameObject[] EnableWhenDone;
    bool Loadable;
    bool Loading;
    bool Reloaded;
    PropertyDisplay PDisp;
    XmlDocument ProcessedXML;
    Thread XmlProcessThread;
    bool ConstructionComplete;
    Vector3 Location;
    Vector3 Scaling;
    Quaternion Facing;
    int ItemID;
    bool ConfigLoaded;
    bool EnvLoaded;
    bool Complete;
    int InitialTotal;
    public Texture Black;
    public Texture White;
    float FadeIn;
    bool EnvironmentsLoaded;
    GameObject FocusTarget;
    bool AnySubscriptions;
    bool Faded;
    bool AwaitingFade;
    public bool IgnoreNoLive;
    bool PlacementCorrected;
    public bool LoadingComplete;
    public bool FadeComplete;
    int FinishCounter;
    public View360.SceneBuilder360 ThreeSixtyBuilder;
    bool Established;
    XmlDocument LoadingDoc;
    Transform DiagnosticAsset;
    bool RelationshipsAdded;
    bool ObjectsShown;
    DynamicServerSource DSS;
    public Animator BGLoadingIndicator;
    public GameObject VRBGLoadingIndicator;
    public int BGLoads;
    bool ConstructionStarted;
    bool WaitingForLiveData;
    GameObject LocalPosMonitoring;
    int LastRunningCount;
    bool FirstDataPulse;
    bool TriedToGrabAll;
    bool Showing;
    bool DynamicPositions;
    bool TextureLoading;
    bool AllDone;
    bool AlertsAdded;
    int InPlaceLoading;
    public Material LevelMaterial;
    public Material LevelMaterialUV2;
    bool LightingSet;
    public Shader TransparentAssetShader;
    int TexWaitingOn;
    bool Updating;
    Thread ReaderThread;

    /// <summary>
    /// Splits a range string on '-' but keeps minus signs. An empty piece appears wherever a '-'
    /// starts a number, and it marks the next piece as negative. For "-5--2" the pieces are "",
    /// "5", "", "2", which gives "-5" and "-2". "1-3" gives "1" and "3", and a trailing '-' adds
    /// nothing.
    /// </summary>
    private static string[] EnumRange(string S)
    {
        List<String> T = new List<String>();
        string[] Range = S.Split(new char[] { '-' });
        if (Range.Length > 1)
        {
            bool Negatory = false;
            foreach (string s in Range)
            {
                    if (s == "")
                    {
                        Negatory = true;
                    }
                    else
                    {
                        if (Negatory)
                        {
                            T.Add("-" + s);
                        }
                        else
                        {
                            T.Add(s);
                        }
                        Negatory = false;
                    }
            }
            return T.ToArray();
        }

        // With no '-' in the string, Split yields one piece, and that piece is returned unchanged.
        return Range;
    }

    /// <summary>
    /// Does a case-insensitive lookup. It first checks the GameObject names in Created, then the
    /// Identity.Name of each object in IDMapping, and returns the first match or null. An object in
    /// Created therefore wins over a mapped object that has the same name.
    /// </summary>
    public GameObject GetObjectByName(string S)
    {
        S = S.ToLower();
        foreach (var I in Created)
        {
            if (I.G.name.ToLower() == S)
            {
                return I.G;
            }
        }

        foreach (var I in IDMapping.Values)
        {
            var ID = I.GetComponent<Identity>();
            if (ID != null && ID.Name.ToLower() == S)
            {
                return I;
            }
        }

        return null;
    }

    public GameObject Instantiate(int AssetID)
    {
        return null;
    }

    /// <summary>
    /// Builds an object for an asset at run time in one of three ways, chosen by ModelID. -1 gives
    /// a plane carrying an Identity, placed on LayerNumber and tagged "Visualisation". A cached
    /// model is cloned and given the details in D. Any other ID returns a cube placeholder with an
    /// Identity but no layer or tag. Only the first two are added to Created, so only they can be
    /// found by ARDIMessage or by the first pass of GetObjectByName.
    /// </summary>
    public GameObject Instantiate(int AssetID, string Name, int ModelID, int SkinID)
    {
        // D holds only the ID, model ID and name. Only the cached-model path reads it, through
        // CopyProperties.
        ObjectDetail D = new ObjectDetail();
        D.ID = AssetID;
        D.ModelID = ModelID;
        D.Name = Name;
        D.Temporary = null;
        D.Data = null;

        if (ModelID == -1)
        {
            GameObject Primitive = GameObject.CreatePrimitive(PrimitiveType.Plane);
            Identity ID = Primitive.AddComponent<Identity>();
            ID.Name = Name;
            ID.Description = "Created At Runtime!";
            ID.ARDIID = AssetID;
            Primitive.layer = LayerNumber;
            Primitive.tag = "Visualisation";
            Created.Add(new ObjectIndex(AssetID, Primitive));

            return Primitive;
        }

        if (CachedModels.ContainsKey(ModelID))
        {
            Debug.Log("Runtime Instantiate Using Cached Model");
            // Neither of this class's Instantiate overloads accepts a GameObject, so this call
            // resolves to Unity's Object.Instantiate and clones the cached model.
            var Obj = Instantiate(CachedModels[ModelID].Model);
            // The clone starts unparented, at the world origin, unrotated and at half scale,
            // whatever transform the cached model had.
            Obj.transform.parent = null;
            Obj.transform.position = Vector3.zero;
            Obj.transform.rotation = Quaternion.identity;
            Obj.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            Obj.name = Name;
            Obj.tag = "Visualisation";

            CopyProperties(Obj, D);

            Created.Add(new ObjectIndex(AssetID, Obj));
            return Obj;
        }

        Debug.Log("We're going to need to download this model before we can begin!");
        GameObject GO = GameObject.CreatePrimitive(PrimitiveType.Cube);
        Identity IDb = GO.AddComponent<Identity>();
        IDb.Name = Name;
        IDb.Description = "Created At Runtime!";
        IDb.ARDIID = AssetID;
        IDb.TagName = "";
        return GO;
    }


    /// <summary>
    /// Start reads the command line first, so that LQModels and LowSpec are settled before Load
    /// begins downloading.
    /// </summary>
    void Start()
    {
        


        // Any exception while reading arguments is swallowed, and the defaults stay in place.
        try
        {
            string[] args = System.Environment.GetCommandLineArgs();
            foreach (string arg in args)
            { 
                // Arguments are compared exactly, so case and dashes must match. --noeffects is
                // accepted only in its double-dash form.
                if (arg.CompareTo("--lqmodels") == 0 || arg.CompareTo("-lqmodels") == 0)
                {
                    LQModels = true;
                }
                if (arg.CompareTo("--noeffects") == 0)
                {
                    if (VRCameraState.Instance != null)
                        VRCameraState.Instance.DisableEffects = true;

                }
                if (arg.CompareTo("--lowspec") == 0 || arg.CompareTo("-lowspec") == 0)
                {
                    LowSpec = true;

                    // LowSpec improvements will also trigger LQModels
                    LQModels = true;
                    if (VRCameraState.Instance != null)
                        VRCameraState.Instance.ForceLowSpec = true;

                    // Force the lowest quality Unity render level
                    int Level = 0;
                    for (int L = 0; L < QualitySettings.names.Length; L++)
                        if (QualitySettings.names[L].ToLower() == "fastest")
                        {
                            Level = L;
                            break;
                        }
                    QualitySettings.SetQualityLevel(Level, true);
                }
            }
        }
        catch { } // Command line parameters may not be working in web exports 


        // LowSpec uses LQModels, but LQModels may be set via other methods
        if (!LQModels && ForceLowQualityModels)
            LQModels = true;


        // Both completion flags are reset here, so anything waiting on them sees loading as
        // unfinished until a later stage sets them again.
        LoadingComplete = false;
        AllLoadingComplete = false;
        if (XRSettings.enabled && XRDevice.isPresent)
        {
            VEUI.SetActive(true);
        }

        // Bob is set before any loading starts, so it is available to every coroutine this
        // instance launches.
        Bob = this;
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        // The defaults come from ARDIServer. A non-empty ServerURL left in InterScene replaces the
        // server name and the focus asset, and the server is also told that asset.
        ServerName = Srv.FullURL;
        Srv.EnvironmentAsset = AroundAsset;
        InterScene Trans = InterScene.Get();
        if (Trans.ServerURL != "")
        {
            AroundAsset = Trans.AssetNumber;
            ServerName = Trans.ServerURL;
            Srv.EnvironmentAsset = Trans.AssetNumber;
        }


        // Load runs only when a server name is known. Load then reads the address from Srv again.
        if (ServerName != null && ServerName != "")
        {
            Load();
        }


    }
    #region IncomingUpdates
    /// <summary>
    /// Value holds a comma list of target asset IDs before the first '&gt;', followed by
    /// '&gt;'-separated fields whose meaning depends on Code. The method returns true when at least
    /// one target sets Dirty. "pchange" never sets it, and an unknown code returns false. Any
    /// exception, such as a non-numeric ID or too few fields, is swallowed and also returns false,
    /// even if earlier targets were already changed.
    /// </summary>
    private bool ARDIMessage(string Code, string Value)
    {
        try
        {
            Debug.LogError("INCOMING MESSAGE: " + Code + " = " + Value);
            string[] P = Value.Split(new char[] { '>' });

            // All target IDs are parsed before any is handled, so one bad ID stops the whole
            // message and changes nothing.
            string[] Targets = P[0].Split(new char[] { ',' });
            List<int> Int = new List<int>();

            foreach (var T in Targets)
            {
                Int.Add(int.Parse(T));
            }

            bool Dirty = false;
            foreach (int Trgt in Int)
            {
                // P[1] is a property type ID, resolved through Srv.ARDIProperties to a name and
                // type. P[2] is the new value, applied to each SharedVariable on the object with
                // that name.
                if (Code == "pchange")
                {
                    GameObject G = null;
                    foreach (ObjectIndex s in Created)
                    {
                        if (s.ID == Trgt)
                        {
                            G = s.G;
                            break;
                        }
                    }

                    if (G != null)
                    {
                        int PropTypeID = int.Parse(P[1]);
                        string PropName = "";
                        string PropType = "";
                        Debug.LogWarning("Property Manually Changed On Asset " + Trgt);
                        // There is no break, so if several properties share the ID, the last one
                        // in the list decides the name and type.
                        foreach (ARDIServer.Prop Pr in Srv.ARDIProperties)
                        {
                            if (Pr.ID == PropTypeID)
                            {
                                PropName = Pr.Name;
                                PropType = Pr.Type;
                            }
                        }
                        SharedVariable[] Vars = G.GetComponents<SharedVariable>();
                        foreach (SharedVariable S in Vars)
                        {
                            if (S.Name == PropName)
                            {
                                // ENUM, MEASUREMENT and STATUS keep only the text before the first
                                // '|'. TEXT and LOOKUP pass P[2] through whole.
                                if (PropType == "ENUM")
                                {
                                    string[] Tag = P[2].Split(new char[] { '|' });
                                    S.SetValue(Tag[0]);
                                }
                                if (PropType == "MEASUREMENT")
                                {
                                    string[] Tag = P[2].Split(new char[] { '|' });
                                    S.SetValue(Tag[0]);
                                }
                                if (PropType == "STATUS")
                                {
                                    string[] Tag = P[2].Split(new char[] { '|' });
                                    S.SetValue(Tag[0]);

                                }
                                if (PropType == "TEXT")
                                {
                                    S.SetValue(P[2]);
                                }
                                if (PropType == "RANGE")
                                {
                                    string[] Tag = P[2].Split(new char[] { '|' });
                                    // Joins the first two pieces with '-' and appends the third,
                                    // so "0|10|%" becomes "0-10%". Fewer than three pieces throws,
                                    // and the message then returns false.
                                    S.SetValue(Tag[0] + "-" + Tag[1] + Tag[2]);
                                }
                                if (PropType == "LOOKUP")
                                {
                                    S.SetValue(P[2]);
                                }

                            }
                        }
                    }
                }



                // P[1] looks like "x,y,z|sx,sy,sz", with an optional third group "rx,ry,rz" of
                // Euler angles in degrees.
                if (Code == "moved")
                {
                    Debug.LogWarning("Moved - Triggering A Possible Asset Reload On " + Trgt);
                    GameObject G = null;
                    foreach (ObjectIndex s in Created)
                    {
                        if (s.ID == Trgt)
                        {
                            G = s.G;
                            break;
                        }
                    }

                    Vec3 NewPosition = Vector3.zero;
                    Vec3 NewScaling = Vector3.one;
                    Quat NewRotation = Quat.identity;
                    string[] Pi = P[1].Split(new char[] { '|' });
                    string[] PInfo = Pi[0].Split(new char[] { ',' });

                    try
                    {
                        // The second and third values swap places, so "1,2,3" gives (1,3,2). With
                        // InvertY set, the new z, which came from the second input value, becomes
                        // -2.
                        NewPosition = new Vec3(float.Parse(PInfo[0]), float.Parse(PInfo[2]), float.Parse(PInfo[1]));
                        if (InvertY)
                        {
                            NewPosition.z = -NewPosition.z;
                        }

                        PInfo = Pi[1].Split(new char[] { ',' });
                        NewScaling = new Vec3(float.Parse(PInfo[0]), float.Parse(PInfo[1]), float.Parse(PInfo[2]));

                        if (Pi.Length > 2)
                        {
                            PInfo = Pi[2].Split(new char[] { ',' });
                            NewRotation = Quat.Euler(new Vec3(float.Parse(PInfo[0]), float.Parse(PInfo[1]), float.Parse(PInfo[2])));
                        }

                    }
                    catch
                    {
                        // If parsing fails partway, the values not yet parsed keep their defaults
                        // (zero position, unit scale, identity rotation) and handling continues.
                        Dirty = false;
                    }

                    // A zero in any scale axis skips this target: Dirty is not set for it, and the
                    // object is left untouched.
                    if (NewScaling.x == 0 || NewScaling.y == 0 || NewScaling.z == 0)
                    {
                        // Error check as some environments have deleted objects at scale zero (we need a null!)
                        continue;
                    }


                    // A target that is not in Created is handed to UpdateInPlace with a null
                    // object rather than being moved.
                    if (G == null)
                    {
                        UpdateInPlace(null,Trgt);
                    }
                    else
                    {

                        try
                        {
                            // The rotation is applied before the bounds are measured, so the
                            // measurement already reflects the new rotation.
                            G.transform.rotation = NewRotation;
                            Bounds Extents = GetRendererBoundsFor(G);
                            // Norm is the reciprocal of the measured size on each axis, which
                            // turns the server scale into a target size. For example, extents of 2
                            // (a size of 4) with a server scale of 4 give a local scale of 1.
                            Vec3 Norm = new Vector3(1 / (Extents.extents.x * 2), 1 / (Extents.extents.y * 2), 1 / (Extents.extents.z * 2));
                            // The server position is shifted by EnvBoundMin before it is applied.
                            G.transform.position = NewPosition - EnvBoundMin;
                            G.transform.localScale = new Vector3(NewScaling.x * Norm.x, NewScaling.y * Norm.y, NewScaling.z * Norm.z);
                        }
                        catch (Exception E)
                        {
                            Debug.LogError("Exception During Position Change: " + E.Message + " / " + E.StackTrace);
                        }
                        // Update Position
                    }
                    Dirty = true;
                }



                // Only objects already in Created are reloaded, but Dirty is set even when the
                // target is not found.
                if (Code == "achange")
                {
                    Debug.LogWarning("Asset Changed - Forcing Reload On " + Trgt);
                    GameObject G = null;
                    foreach (ObjectIndex s in Created)
                    {
                        if (s.ID == Trgt)
                        {
                            G = s.G;
                            break;
                        }
                    }

                    if (G != null)
                    {
                        UpdateInPlace(G, Trgt);
                    }



                    // Reload Asset G (Generic Model)
                    Dirty = true;
                }

                // The old behaviours are reverted before the new set is requested. The reload runs
                // as a coroutine, so it finishes after this method has returned.
                if (Code == "bchange")
                {
                    Debug.LogWarning("Asset Behaviours Changed On " + Trgt);
                    foreach (ObjectIndex s in Created)
                    {
                        if (s.ID == Trgt)
                        {
                            var G = s.G;
                            RevertBehaviours(s);
                            ReloadBehavioursOn(G, Trgt);
                            break;
                        }
                    }
                    // Reload Asset Bxx (Behaviours)
                    Dirty = true;
                }


                // A full reload only marks the message as handled. Nothing else is done here.
                if (Code == "reload")
                {
                    Debug.LogWarning("Forcing Full Scene Reload");
                    Dirty = true;
                }

                // Handled the same way as "achange": a known object is updated in place, and Dirty
                // is set either way.
                if (Code == "modelchange")
                {
                    Debug.LogWarning("3D Model Changed On " + Trgt);
                    GameObject G = null;
                    foreach (ObjectIndex s in Created)
                    {
                        if (s.ID == Trgt)
                        {
                            G = s.G;
                            break;
                        }
                    }

                    if (G != null)
                    {
                        UpdateInPlace(G, Trgt);
                    }
                    // Reload Asset 3D
                    Dirty = true;
                }


            }
            if (Dirty)
                return true;
        }
        catch
        {

        }
        return false;
    }

    /// <summary>
    /// Downloads the asset's behaviour XML and rebuilds the shared Behaviours list from it, then
    /// waits for ApplyBehaviours to finish.
    /// </summary>
    private IEnumerator ReloadAssetBehaviours(GameObject G, int ARDIID)
    {
        Debug.Log("Getting Revised Behaviour For Asset: " + ServerName + "/api/asset/effects?id=" + ARDIID);
        WWW Download = new WWW(ServerName + "/api/asset/effects?id=" + ARDIID);

        yield return Download;

        if (!string.IsNullOrEmpty(Download.error))
        {
            Debug.LogError("Unable To Download Updated Asset Behaviours - " + Download.error);
            // Clearing Initialised lets a later Load start over after a failed download.
            Initialised = false;
        }
        else
        {
            string Data = Download.text;

            // Parse Behaviour Information
            Behaviours.Clear();
            XmlDocument Doc = new XmlDocument();
            // A null XmlResolver keeps the parser from fetching external DTDs or entities.
            Doc.XmlResolver = null;
            Doc.LoadXml(Data);
            // Each child of the root element becomes one behaviour. The element name is the
            // behaviour name, and its attributes become the properties.
            XmlNodeList Behaviour = Doc.DocumentElement.ChildNodes;
            foreach (XmlNode G2 in Behaviour)
            {
                BehaviourDetails B = new BehaviourDetails();
                B.Name = G2.Name;
                B.TargetAsset = ARDIID;
                // Non-element nodes such as text or comments have null Attributes, which is why
                // this check is needed.
                if (G2.Attributes != null)
                    foreach (XmlAttribute A in G2.Attributes)
                    {
                        B.Properties.Add(A.Name, A.Value);
                    }

                if (G2.ChildNodes != null && G2.ChildNodes.Count > 0)
                {
                    // Child nodes are kept as they are for later use, and only when there are
                    // some.
                    B.ChildNodes = G2.ChildNodes;
                }


                Behaviours.Add(B);
            }

            // ApplyBehaviours sees only this asset's behaviours, because the list was cleared
            // before parsing.
            yield return StartCoroutine(ApplyBehaviours());
        }

        yield break;
    }

    /// <summary>
    /// Starts the reload as a coroutine and returns at once, without waiting for it.
    /// </summary>
    private void ReloadBehavioursOn(GameObject G, int ARDIID)
    {
        StartCoroutine(ReloadAssetBehaviours(G, ARDIID));
    }

    #endregion

    /// <summary>
    /// Load can start a fresh load, ask the user for an asset, or reload the scene when already
    /// initialised.
    /// </summary>
    void Load()
    {
        if (Srv == null)
        {
            Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        }
        ServerName = Srv.WebURL;
        // This local DSS hides the DSS field, which this method leaves unassigned. The source is
        // disabled, and ARDIMessage is registered with it as the out-of-band handler.
        DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
        if (DSS != null)
        {
            DSS.enabled = false;
        }

        if (DSS != null)
            DSS.RegisterOOBHandler(ARDIMessage);

        try
        {
            // If the folder cannot be used, CacheFolder becomes an empty string.
            CacheFolder = Application.persistentDataPath;
            if (!Directory.Exists(CacheFolder))
            {
                Directory.CreateDirectory(CacheFolder);
            }
            Debug.LogWarning("Cache Set To " + CacheFolder);
        }
        catch (Exception E)
        {
            Debug.LogWarning("Cache Disabled @ " + CacheFolder + " : " + E.Message + " / " + E.StackTrace);
            CacheFolder = "";
        }
        if (Initialised == false)
        {
            
            // An AroundAsset of -1 means there is no focus asset yet, so the chooser UI is shown
            // instead of loading.
            if (AroundAsset == -1)
            {
                if (!ChooseAsset)
                {
                    ConnectionDetails.SetMessage("Locating Asset");
                    ChooseAsset = true;
                    ChooseAssetUI.gameObject.SetActive(true);
                }

            }
            else
            {
                // Used only when no server name is known: a connected ARDIServer supplies WebURL.
                if (ServerName == "")
                {
                    // First try to use what's on the master!
                    if (DSS == null)
                    {
                        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
                    }

                    if (DSS != null && Srv.Connected)
                    {
                        Debug.Log("Is Connected. Using Server Name " + Srv.WebURL);
                        ServerName = Srv.WebURL;
                    }
                }
                if (ServerName != "")
                {
                    // Clear Cache Because Server Has Changed!
                    if (ServerName != LastServerName)
                    {
                        // Only a move away from a server that was already loaded destroys the old
                        // environment. The first load just records the name.
                        if (LastServerName != "")
                        {
                            Debug.LogError("Detected New Server Load!");
                            Destroy(Environment);
                        }
                        LastServerName = ServerName;
                    }
                    Initialised = true;
                    // ServerName switches to FullURL before the coroutine starts, and the
                    // coroutine's downloads are built from it.
                    ServerName = Srv.FullURL;

                    // Work backwards from the asset we're told about
                    Debug.Log("Loading Data From Server " + ServerName);
                    StartCoroutine(GetObjectEnvironment());
                }
                else
                {
                    Debug.Log("Server Name Not Set!");
                }
            }
        }
        else
        {
            Debug.Log("Already Initialised!");
            // A second Load after initialisation reloads the scene rather than fetching data
            // again.
            SceneManager.LoadScene("Virtual Environment");
        }
    }

    /// <summary>
    /// Asks the server for the focus asset's home environment, then starts the loads that depend on
    /// it.
    /// </summary>
    IEnumerator GetObjectEnvironment()
    {
        // The string marks this coroutine as running. Every exit removes the same literal, so the
        // add and each remove must stay identical.
        Running.Add("GetObjectEnvrionment");
        // Reset so the later checks can tell whether the server reply named an environment.
        EnvironmentAsset = -1;
        Debug.Log("Getting Location for Focused Asset: " + ServerName + "/api/getassethome?id=" + AroundAsset);
        WWW Download = new WWW(ServerName + "/api/getassethome?id=" + AroundAsset);
        yield return Download;

        if (!string.IsNullOrEmpty(Download.error))
        {
            // On failure the server connection is closed, an alert is raised, and Initialised is
            // cleared so that Load can retry.
            DataCore.GetCore().GetComponent<ARDIServer>().Close();
            AlarmManager.AddAlert("Connection Failed");
            // Shut Down
            Debug.LogError("Unable To Connect To Specified Server " + ServerName + " - " + Download.error);
            Initialised = false;
            Running.Remove("GetObjectEnvrionment");
            yield break;
        }
        string data = Download.text;
        Debug.Log("Object Location: " + data);
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        // A parse failure is logged, and the empty document then contains no environment element,
        // which leads to the no-environment branch below.
        try
        {
            doc.LoadXml(data);
        }
        catch (Exception E)
        {
            Debug.LogError("Exception Loading XML: " + E.Message);
            Debug.Log(data);
        }
        
        XmlNodeList envIDList = doc.GetElementsByTagName("environment");
        if (envIDList.Count > 0)
        {
            // The environment element must carry both an id and a name attribute.
            EnvironmentAsset = int.Parse(envIDList[0].Attributes["id"].Value);
            EnvironmentName = envIDList[0].Attributes["name"].Value;
            NameBar.SetActive(true);
            NameBar.GetComponent<UINameBar>().SetSiteName(EnvironmentName);
            // The stored preference defaults to 1, which expands the name bar. A stored 0
            // collapses it.
            if (PlayerPrefs.GetInt("DisplaySiteNameBar",1) == 0)
            {
                NameBar.GetComponent<UIToggleDisplay>().Collapse();
            }
            else
            {
                NameBar.GetComponent<UIToggleDisplay>().Expand();
            }

            // The script playlist is filled only when DataCore has a DisplayUI.
            if (DataCore.GetCore().GetComponent<DisplayUI>() != null)
            {

                List<DisplayUI.PlayListItem> Scripts = new List<DisplayUI.PlayListItem>();

                XmlNodeList sList = doc.GetElementsByTagName("script");
                foreach (XmlNode node in sList)
                {
                    try
                    {
                        // A script named START, in any case, becomes AutoScript. Every other
                        // script is added to the playlist.
                        if (node.Attributes["name"].Value.ToUpper() == "START")
                        {
                            AutoScript = node.Attributes["href"].Value;
                        }
                        else
                        {
                            PlayUI.PlayListItem I = new PlayUI.PlayListItem();
                            I.ItemType = PlayUI.PlayListItem.PlayListItemType.Script;
                            I.File = node.Attributes["href"].Value;
                            I.Name = node.Attributes["name"].Value;
                            UIPlayList.Playlist.Add(I);
                        }

                    }
                    catch
                    {
                        // A missing name or href attribute throws and lands here, so that one
                        // script is skipped and an error alarm is raised.
                        Debug.LogError("Unable To Load Script");

                        AlarmManager.AddError("Unable To Load Script", Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
                    }
                }
                Scripts.Sort();
                UIPlayList.RefreshList();
            }


            // This is true only if the id attribute itself parsed as -1.
            if (EnvironmentAsset == -1)
            {
                Debug.LogError("This Asset Does Not Have An Environment!");
            }
            else
            {
                // Both requests are started side by side and are not awaited, so this coroutine
                // ends before either of them finishes.
                Debug.Log("Loading Environment for Asset ID " + EnvironmentAsset);

                // Load the environment - camera placement etc...
                StartCoroutine(RequestEnvironmentModels(new object[] { EnvironmentAsset }));
                // Load the trackers
                StartCoroutine(RequestSystemDetail(new object[] { EnvironmentAsset }));
            }
        }
        else
        {
            // This is always true here, because EnvironmentAsset was reset to -1 at the start and
            // nothing set it since.
            if (EnvironmentAsset == -1)
            {
                Debug.LogError("This Asset Does Not Have An Environment");
                Debug.Log("Loading System Information For Asset Without Environment...");
                // Load the trackers
                EnvironmentAsset = 5;
                // Marking the environment stage done with zero environments left to load means
                // only the system detail request follows.
                EnvironmentsLoaded = true;// (for system builds only)
                EnvironmentsToLoad = 0;
                StartCoroutine(RequestSystemDetail(new object[] { EnvironmentAsset }));
            }
        }
        Running.Remove("GetObjectEnvrionment");
        yield break;
    }
}
