/*
 * Builds a 3D environment at runtime from XML served by the configured server. It downloads the
 * system configuration first, then the asset list around one asset, then each asset's model, and
 * finally details, relationships, textures, alerts and tags. Control passes between coroutines and
 * Unity's Update and OnGUI callbacks through shared flags: Initialised gates the first request,
 * Loadable and Loading let Update feed the ObjectsPresent queue one asset at a time, and Complete
 * triggers the relationship stage and the fade-in. Finished objects are recorded in Created by
 * asset ID, which the later stages search to attach components. Models are cached by model ID, so
 * a repeated model is cloned rather than fetched again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml;
using System.IO;


public class DynamicEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Asset ID the build centres on. Load requests it as the environment, and StartFade and
    /// AddRelationships focus the view on it.
    /// </summary>
    public int AroundAsset = 1;
    /// <summary>
    /// Container named "Dynamic Objects", created with the first asset in StartConstruction; the
    /// marker spheres are parented to ObjectBase instead.
    /// </summary>
    private GameObject Environment;

    /// <summary>
    /// Cleared near the end of AddRelationships, once textures have been requested.
    /// </summary>
    [HideInInspector]
    public bool IsLoading = true;

	public enum BuildMode { Interactive, Editing }

    public Material DrawnIn;
	public Material Asset;
	public LayerMask InteractionLayer;
	/// <summary>
	/// Layer index given to markers, to loaded models and, through SetChildLayer, to their whole
	/// child hierarchy.
	/// </summary>
	public int LayerNumber;
	public int EnvironmentLayerNumber;
	public GameObject Lightbulb;
	public Shader DefaultAlarmShader;
	public string DefaultAlarmAnimation;
	/// <summary>
	/// Swapped onto objects with skin ID -1 by LoadTextures, in Editing mode only.
	/// </summary>
	public Material EditorInvisibleMaterial;
	/// <summary>
	/// In Interactive mode, LoadObject and CopyProperties connect '@' measurements to the live data
	/// source, and AddRelationships fetches alerts; Editing mode does neither, but hides skin -1
	/// objects.
	/// </summary>
	public BuildMode Mode;
	/// <summary>
	/// ScaleZeroBased and ScaleDifferential are the default scale images of every measurement
	/// display mode built in LoadSysConfig; a downloaded gradient later replaces ScaleImage.
	/// </summary>
	public Texture2D ScaleZeroBased;
	public Texture2D ScaleZeroCenter;
	public Texture2D ScaleDifferential;

	/// <summary>
	/// Final scene object for each loaded asset, keyed by asset ID. Lookups scan it linearly and
	/// take the first match, and ShowObjects activates every entry.
	/// </summary>
	public List<ObjectIndex> Created = new List<ObjectIndex>();
	/// <summary>
	/// Relationship types read from the configuration, matched by ID against RelInfo.type and
	/// RelatedTo names.
	/// </summary>
	private List<RelationInfo> Relationships = new List<RelationInfo>();

	/// <summary>
	/// Set to the running instance in Start; if several builders exist, the last one started is the
	/// one held here.
	/// </summary>
	public static DynamicEnvBuild Bob;
	/// <summary>
	/// Host used to build every request URL. It is read from ARDIServer.WebURL in Start and again
	/// in each Update while it stays empty.
	/// </summary>
	private string ServerName;

	/// <summary>
	/// Set when the configuration request starts; after that Load only logs and returns, so the
	/// build runs once.
	/// </summary>
	private bool Initialised;
	/// <summary>
	/// Parent "Dynamic Object Base" for every marker sphere, created with the first asset.
	/// </summary>
	private GameObject ObjectBase;
	/// <summary>
	/// True from the end of StartConstruction until the queue empties; while set, Update takes
	/// assets off ObjectsPresent.
	/// </summary>
	private bool Loadable;
	/// <summary>
	/// True while a model is being placed or downloaded. Update waits for it to clear before taking
	/// the next queued asset, so remote models load one at a time.
	/// </summary>
	private bool Loading;
	private Vector3 Location;
	private Vector3 Scaling;
	private Quaternion Facing;
	private int ItemID;
	private bool ConfigLoaded = false;
	private bool EnvLoaded = false;
	/// <summary>
	/// Set when the queue is empty; it starts the relationship stage in Update and the fade in
	/// OnGUI.
	/// </summary>
	private bool Complete = false;
	/// <summary>
	/// Queue length when construction finished, used as the progress bar denominator; OnGUI raises
	/// it if the queue grows.
	/// </summary>
	private int InitialTotal;
    /// <summary>
    /// Web script run through DisplayUI at the end of AddRelationships when non-empty.
    /// </summary>
    private string AutoScript = "";

	/// <summary>
	/// Black is the full-screen cover and bar background, White the bar frame and fill.
	/// </summary>
	public Texture Black;
	public Texture White;
	/// <summary>
	/// 0 before the fade starts, the Time.time it started while fading, then -1 after one second,
	/// which keeps StartFade from running twice.
	/// </summary>
	float FadeIn;

	bool AnySubscriptions;

	/// <summary>
	/// Asset ID used by the details, relationship, alert and tag requests; -1 until Load sets it.
	/// </summary>
	int EnvironmentAsset = -1;

	XmlDocument LoadingDoc;
	/// <summary>
	/// Guards Update so the relationship stage starts only once.
	/// </summary>
	bool RelationshipsAdded = false;
	/// <summary>
	/// Makes ShowObjects run once, though it is called both when the queue empties and when
	/// relationships start.
	/// </summary>
	bool ObjectsShown = false;

	/// <summary>
	/// Live data source. ShowObjects assigns it, and LoadObject and CopyProperties look it up on
	/// first use.
	/// </summary>
	DynamicServerSource DSS;

	bool TextureLoading = false;

	/// <summary>
	/// Model ID to the first model built for it; later requests for the same ID clone this object
	/// instead of downloading again.
	/// </summary>
	Dictionary<int, ModelCacheDetail> CachedModels = new Dictionary<int, ModelCacheDetail>();

	/// <summary>
	/// WasBundle records whether the cached model came from an asset bundle rather than OBJ text.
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
	/// Pairs an asset ID with its scene object; Created holds these.
	/// </summary>
	public class ObjectIndex
	{
		public int ID;
		public GameObject G;

		public ObjectIndex(int IDn, GameObject GO)
		{
			ID = IDn;
			G = GO;
		}
	}

	/// <summary>
	/// One relationship type from the configuration. Colour stays transparent red until the colour
	/// attribute is read, UpName and DownName name the two directions, and Passes is a comma list
	/// of property IDs that AddRelationships turns into flow variable names.
	/// </summary>
	private class RelationInfo
	{
		public Color Colour = new Color(1, 0, 0, 0);
		public int ID;
		public string Name;
		public string UpName;
		public string DownName;
		public string Passes;
		public string TypeName;
		public bool Energy;
	}

	/// <summary>
	/// Queue of assets still awaiting a model. Update takes the head, RequestObjectModel removes
	/// later entries sharing its model, and the remaining length drives the progress bar.
	/// </summary>
	List<ObjectDetail> ObjectsPresent = new List<ObjectDetail>();
	/// <summary>
	/// Binding source details that ApplyBinding matches against BindingInstructions.BoundTo.
	/// </summary>
	List<BindingAssetDetail> Assets = new List<BindingAssetDetail>();
	/// <summary>
	/// Binding instructions read from the environment XML, applied by ShowObjects once all objects
	/// exist.
	/// </summary>
	List<BindingInstructions> ToBind = new List<BindingInstructions>();
	/// <summary>
	/// Property definitions from the configuration, used to map property IDs to names and types.
	/// </summary>
	List<PropertyInfo> PropertyList = new List<PropertyInfo>();
	/// <summary>
	/// Asset-to-asset links from the relationship feed, turned into RelatedTo pairs by
	/// AddRelationships.
	/// </summary>
	List<RelInfo> Relations = new List<RelInfo>();
	/// <summary>
	/// Skin ID to the objects using that skin and their tints, so LoadTextures requests each skin
	/// once for the whole group.
	/// </summary>
	Dictionary<int, List<TextureDetail>> TextureList = new Dictionary<int, List<TextureDetail>>();
	/// <summary>
	/// Queue entry for one asset. Temporary starts as a marker sphere and is replaced by the model;
	/// Data is the asset's XML node, which LoadObject and CopyProperties read; a ModelID of 0 means
	/// the asset has no model.
	/// </summary>
	private class ObjectDetail
	{
		public enum ObjectStyle { plain, assetbundle, bound };
		public string Name;
		public int ID;
		public int ModelID;
		public GameObject Temporary;
		public ObjectStyle Style;
		public XmlNode Data;
	}
	/// <summary>
	/// Range holds the minimum in x and the maximum in y; a Value starting with '@' is a live data
	/// reference.
	/// </summary>
	private class BindingAssetProperty
	{
		public int ID;
		public string Value;
		public Vector2 Range;
		public string Format;
	}
	private class BindingAssetDetail
	{
		public string Name;
		public int ID;
		public List<BindingAssetProperty> Properties = new List<BindingAssetProperty>();
	}
	/// <summary>
	/// Maps a variable on the model (ModelProperty) to a configured property ID (ARDIProperty).
	/// </summary>
	private class BindingProperty
	{
		public string ModelProperty;
		public int ARDIProperty;
		public string Format;
		public float Min;
		public float Max;
	}
	/// <summary>
	/// Binds the slash-separated SubComponent path inside asset AssetID to the bound asset BoundTo.
	/// </summary>
	private class BindingInstructions
	{
		public int AssetID;
		public int BoundTo;
		public string SubComponent;
		public List<BindingProperty> BP;
	}
	/// <summary>
	/// Placement of a child object under the marker of asset Parent, in local coordinates.
	/// </summary>
	private class ChildObjectInfo
	{
		public GameObject G;
		public Vector3 Pos;
		public Quaternion Rot;
		public Vector3 Scale;
		public int Parent;
	}
	private class PropertyInfo
	{
		public int ID;
		public string Name;
		public string TypeName;
	}
	/// <summary>
	/// One link: source and target asset IDs and the relationship type ID.
	/// </summary>
	private class RelInfo
	{
		public int from;
		public int to;
		public int type;
	}
	/// <summary>
	/// An object to be skinned and the tint applied through "_Colour".
	/// </summary>
	private class TextureDetail
	{
		public GameObject Ob;
		public Color Colour;
	}

	/// <summary>
	/// Returns null for any ID.
	/// </summary>
	public GameObject Instantiate(int AssetID)
	{
		return null;
	}

	/// <summary>
	/// Builds an object for an asset at runtime. With its model cached, it clones the model at the
	/// origin at half scale, applies the asset's properties and records it in Created; otherwise it
	/// returns a plain cube carrying an Identity, which is not added to Created. SkinID is not
	/// read.
	/// </summary>
	public GameObject Instantiate(int AssetID, string Name, int ModelID, int SkinID)
	{
		ObjectDetail OD = new ObjectDetail();
		OD.ID = AssetID;
		OD.ModelID = ModelID;
		OD.Name = Name;
		OD.Temporary = null;
		OD.Data = null;

		if (CachedModels.ContainsKey(ModelID))
		{
			Debug.Log("Runtime Instantiate Using Cached Model");
			// The GameObject argument makes this resolve to UnityEngine.Object.Instantiate rather
			// than this class's int overloads.
			GameObject ParentModel = (GameObject)Instantiate(CachedModels[ModelID].Model);

			ParentModel.transform.parent = null;
			ParentModel.transform.position = new Vector3(0, 0, 0);
			ParentModel.transform.rotation = Quaternion.identity;
			ParentModel.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			ParentModel.name = Name;
			ParentModel.tag = "Visualisation";

			CopyProperties(ParentModel, OD);
			ObjectIndex O = new ObjectIndex(AssetID, ParentModel);
			Created.Add(O);

			return ParentModel;
		}

		Debug.Log("We're going to need to download this model before we can begin!");

		GameObject NewCube = GameObject.CreatePrimitive(PrimitiveType.Cube);
		Identity KI = NewCube.AddComponent<Identity>();
		KI.Name = Name;
		KI.Description = "Created At Runtime!";
		KI.ARDIID = AssetID;
		return NewCube;
	}

	// Use this for initialization
	private void Start()
	{
		// Publishes this instance in Bob, then starts loading at once if the server URL is already
		// known; otherwise Update keeps polling for it.
		Bob = this;

		ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		if (ServerName != null && ServerName != "")
		{
			Load();
		}
	}

	/// <summary>
	/// Disables the live data source for the duration of the build (AddRelationships re-enables it)
	/// and starts the configuration request once. The chain then continues through LoadSysConfig,
	/// RequestEnvironmentDetails and StartConstruction.
	/// </summary>
	private void Load()
	{
		DynamicServerSource D = DataCore.GetCore().GetComponent<DynamicServerSource>();

		if ((D != null))
		{
			D.enabled = false;
		}

		Debug.Log("Environment Build Starting From '" + ServerName + "'");

		if (!Initialised)
		{
			Debug.Log("Construction Starting");

			// With no name set, a connected ARDIServer supplies one, but only when a
			// DynamicServerSource was found.
			if (ServerName == "")
			{
				ARDIServer TheServer = DataCore.GetCore().GetComponent<ARDIServer>();

				if ((D != null) && (TheServer.Connected))
				{
					Debug.Log("Is Connected. Using Server Name " + TheServer.WebURL);
					ServerName = TheServer.WebURL;
				}
			}

			if (ServerName != "")
			{
				Initialised = true;
				Debug.Log("Loading Data From Server " + ServerName);

				// The environment ID is fixed here; the later details, relationship, alert and tag
				// requests all use it.
				EnvironmentAsset = AroundAsset;

                StartCoroutine(RequestSystemDetail(new object[] { EnvironmentAsset }));
			}
			else
			{
				Debug.Log("Server Name Not Set!");
			}
		}
		else
		{
			Debug.Log("Already Initialised!");
		}
	}

    /// <summary>
    /// Fetches the per-asset details of the environment and passes them to LoadDetails; para is not
    /// read. Update starts this once loading is complete.
    /// </summary>
    IEnumerator RequestDetails(object[] para)
    {
        Debug.Log("Requesting Details from http://" + ServerName + "/api/getdetails.php?id=" + EnvironmentAsset);
        WWW W = new WWW("http://" + ServerName + "/api/getdetails.php?id=" + EnvironmentAsset);
        yield return W;

        LoadDetails(W.text);
    }

    /// <summary>
    /// para[0] is a display mode name and para[1] the gradient stops string that names the image.
    /// LoadSysConfig starts this before it assigns DisplayModes, but the lookup only runs after the
    /// download yields, by which time the array is in place.
    /// </summary>
    IEnumerator RequestScaleTexture(object[] para)
    {
        string ModeName = (string)para[0];
        string scaleName = (string)para[1];

        WWW W = new WWW("http://" + ServerName + "/media/display/responses/gradient_" + scaleName + ".png");
        yield return W;

        // Clamp stops the ends of the gradient from wrapping into each other when sampled at 0 or
        // 1.
        W.texture.wrapMode = TextureWrapMode.Clamp;

        foreach (DisplayModeInfo DMI in DataCore.GetCore().GetComponent<DisplayModeBase>().DisplayModes)
        {
            if (DMI.Name == ModeName)
            {
                DMI.ScaleImage = W.texture;
                DMI.ScaleImage.wrapMode = TextureWrapMode.Clamp;
                DMI.VariableMaterial.mainTexture = DMI.ScaleImage;
            }
        }
    }

    /// <summary>
    /// para[0] is the environment asset ID. The tick count makes each URL unique, so a cached
    /// response is not reused.
    /// </summary>
    IEnumerator RequestEnvironmentDetails(object[] para)
    {
        int ID = (int)para[0];

        Debug.Log("Loading Environment Objects...");

        Debug.Log("http://" + ServerName + "/api/getdedetail.php?rels=no&val=yes&id=" + ID + "&q=" + System.DateTime.Now.Ticks.ToString());
        WWW W = new WWW("http://" + ServerName + "/api/getdedetail.php?rels=no&val=yes&id=" + ID + "&q=" + System.DateTime.Now.Ticks.ToString());
        yield return W;

        EnvironmentAsset = ID;

        Debug.Log("Environment Objects Successfully Loaded.");

        StartConstruction(W.text);
    }


    /// <summary>
    /// First request of the chain; LoadSysConfig continues it.
    /// </summary>
    IEnumerator RequestSystemDetail(object[] para)
    {
        Debug.Log("Loading System Information From http://" + ServerName + "/api/getconfiguration.php");
        WWW W = new WWW("http://" + ServerName + "/api/getconfiguration.php");
        yield return W;

        LoadSysConfig(W.text);

        Debug.Log("System Configuration Successfully Loaded.");


    }


	/// <summary>
	/// Called by Update for the queue head with Loading already set. With ModelID 0 the marker
	/// itself becomes the object, at scale 2, with Identity and focus, and Loading is cleared. A
	/// cached model is cloned into the marker's place, and Loading is cleared here too. Otherwise
	/// RequestObjectModel downloads the model and clears Loading when it finishes.
	/// </summary>
	private void GetObjectModel(ObjectDetail OB)
	{
		if (OB.ModelID == 0)
		{
			Identity AddID = OB.Temporary.AddComponent<Identity>();
			AddID.ARDIID = OB.ID;
			AddID.Name = OB.Name;
			AddID.Description = "";
			Created.Add(new ObjectIndex(OB.ID, OB.Temporary));
			OB.Temporary.transform.localScale = new Vector3(2, 2, 2);
			FocusOnDynamic FOD = OB.Temporary.AddComponent<FocusOnDynamic>();
			FOD.Name = "Focus";
			Loading = false;
			return;	
		}

		Loading = true;
		Debug.Log("Getting Object Model " + OB.ModelID.ToString() + " For Asset " + OB.ID.ToString());

		// Check Cache!
		if (CachedModels.ContainsKey(OB.ModelID))
		{
			Debug.Log("Using Cached Model");
			GameObject ParentModel = (GameObject)Instantiate(CachedModels[OB.ModelID].Model);

			ParentModel.transform.parent = OB.Temporary.transform.parent;
			ParentModel.transform.position = OB.Temporary.transform.position;
			ParentModel.transform.rotation = OB.Temporary.transform.rotation;
			ParentModel.transform.localScale = OB.Temporary.transform.localScale;
			ParentModel.name = OB.Name;


			// Children are moved from the last index down, because reparenting removes a child
			// from the marker and shifts the later indices.
			for (int C = OB.Temporary.transform.childCount - 1; C >= 0; C--)
			{
				OB.Temporary.transform.GetChild(C).transform.parent = ParentModel.transform;
			}

			// Destroy takes effect at the end of the frame; the children are already moved off the
			// marker.
			Destroy(OB.Temporary);

			OB.Temporary = ParentModel;
			OB.Temporary.tag = "Visualisation";
			// Kept inactive until ShowObjects activates everything in Created.
			ParentModel.SetActive(false);

			Loading = false;

            CopyProperties(ParentModel, OB);

            Created.Add(new ObjectIndex(OB.ID, ParentModel));

			return;
		}

		Debug.Log("Fetching Remote Model");

		{
			var param = new object[] { OB };
			StartCoroutine(RequestObjectModel(param));
		}
	}
	
	/// <summary>
	/// Downloads, builds, caches and places one model, then reuses it for every later queued asset
	/// that shares the model ID. It clears Loading at the end so Update moves on.
	/// </summary>
	IEnumerator RequestObjectModel(object[] para)
	{
		ObjectDetail OB = (ObjectDetail)para[0];
		int IDn = OB.ModelID;
		string ID = OB.ModelID.ToString();
		XmlNode N = OB.Data;

		Loading = true;

		string FetchURL = "http://" + ServerName + "/api/getobjmodel.php?id=" + ID + "&ts=" + System.DateTime.Now.Ticks;

		// Adds the lq flag to the request when OptimisedEnvBuild.LQModels is set.
		if (OptimisedEnvBuild.LQModels)
		{
			FetchURL += "&lq=true";
		}

        WWW W = new WWW(FetchURL);
		yield return W;
		// A missing header leaves CT null; it is replaced by "" so the test below takes the bundle
		// branch.
		string CT; W.responseHeaders.TryGetValue("CONTENT-TYPE", out CT); CT = CT ?? "";
		Debug.Log("Fetched http://" + ServerName + "/api/getobjmodel.php?id=" + ID + "&ts=" + System.DateTime.Now.Ticks + " - " + CT);

        GameObject FinalModel = null;
        // Plain text responses are parsed as OBJ model text by LoadObject; any other content type
        // is read as an asset bundle.
        if (CT.ToLower().IndexOf("text/plain") != -1)
        {
            Debug.Log("Loading Object...");
			FinalModel = LoadObject(W.text, N);
			try
			{
				// Add throws on a duplicate key; swallowing the exception keeps the first cached
				// model.
				CachedModels.Add(IDn, new ModelCacheDetail(FinalModel, false));
			}
			catch
			{

			}
		}
		else
		{
			Debug.Log("Loading Bundle Object");
			FinalModel = LoadBundleObject(W.assetBundle);
			try
			{
				// A bundle load that returns null is not cached, so a later request for that model
				// downloads again.
				if (FinalModel != null) CachedModels.Add(IDn, new ModelCacheDetail(FinalModel, true));
			}
			catch
			{

			}
		}



		Debug.Log("Finishing Model Load");

		// A failed load still yields a cube, so the asset gets a placeholder in Created.
		if (FinalModel == null) FinalModel = GameObject.CreatePrimitive(PrimitiveType.Cube);

		if (FinalModel != null)
		{
			FinalModel.transform.parent = OB.Temporary.transform.parent;
			FinalModel.transform.position = OB.Temporary.transform.position;
			FinalModel.transform.rotation = OB.Temporary.transform.rotation;
			FinalModel.transform.localScale = OB.Temporary.transform.localScale;
			FinalModel.name = OB.Name;
			FinalModel.layer = LayerNumber;
			FinalModel.tag = "Visualisation";

			// An Identity already present on a bundle model is reused and overwritten with this
			// asset's name and ID.
			Identity KI = FinalModel.GetComponent<Identity>();
			if (KI == null) KI = FinalModel.AddComponent<Identity>();
			KI.Name = OB.Name;
			KI.ARDIID = OB.ID;
			KI.Searchable = true;

			FinalModel.SetActive(false);

            Created.Add(new ObjectIndex(OB.ID, FinalModel));

            for (int C = OB.Temporary.transform.childCount - 1; C >= 0; C--)
            {
                Debug.LogError("Doing something here to " + OB.Temporary.name + " that could be throwing things...");
                OB.Temporary.transform.GetChild(C).transform.parent = FinalModel.transform;
            }

            Destroy(OB.Temporary);

            Debug.Log("Model Load Complete - " + Created.Count + " Items In Queue");
        }

		Debug.Log("Scanning For Other Objects Using Model # " + OB.ModelID);

		// Search for other objects that need this particular model...
		for (int Scan = 1; Scan < ObjectsPresent.Count; Scan++)
		{
			if (ObjectsPresent[Scan].ModelID != 0)
			{
				if (ObjectsPresent[Scan].ID != OB.ID)
				{
					if (OB.ModelID == ObjectsPresent[Scan].ModelID)
					{
                        // A failure on one clone is swallowed so the scan carries on with the
                        // other entries.
                        try
                        {
                            ObjectDetail OBd = ObjectsPresent[Scan];
                            GameObject Clone = Instantiate(FinalModel);

                            Clone.transform.parent = OBd.Temporary.transform.parent;
                            Clone.transform.position = OBd.Temporary.transform.position;
                            Clone.transform.rotation = OBd.Temporary.transform.rotation;
                            Clone.transform.localScale = OBd.Temporary.transform.localScale;
                            Clone.layer = LayerNumber;
                            Clone.tag = "Visualisation";
                            Clone.name = OBd.Name;

                            for (int C = OBd.Temporary.transform.childCount - 1; C >= 0; C--)
                            {
                                Debug.LogError("Doing something here to " + OB.Temporary.name + " that could be throwing things...");
                                OBd.Temporary.transform.GetChild(C).transform.parent = Clone.transform;
                            }

                            Destroy(OBd.Temporary);

                            OBd.Temporary = Clone;

                            Identity KIk = Clone.GetComponent<Identity>();
                            if (KIk == null) KIk = Clone.AddComponent<Identity>();
                            KIk.Name = OBd.Name;
                            KIk.ARDIID = OBd.ID;
                            KIk.Searchable = true;

                            CopyProperties(Clone, OBd);

                            Clone.SetActive(false);
                            ObjectsPresent.RemoveAt(Scan);
                            Scan--;
                            Created.Add(new ObjectIndex(OBd.ID, Clone));
						}
                        catch
                        {

                        }
					}
				}
			}
		}

		// Clearing Loading lets Update take the next queued asset.
		Loading = false;
    }

	/// <summary>
	/// para[0] is an asset ID; an optional GameObject in para[1] routes the reply to
	/// LoadBoundDetails for that object, otherwise it goes to LoadObjectDetails. ItemID keeps the
	/// last asset fetched.
	/// </summary>
	IEnumerator RequestObjectDetails(object[] para)
	{
		Loading = true;
		int ID = (int)para[0];
		WWW WC = new WWW("http://" + ServerName + "/api/getall.php?asset=" + ID);

		yield return WC;
		ItemID = ID;

		if (para.Length > 1)
		{
			GameObject BoundTo = (GameObject)para[1];
			LoadBoundDetails(BoundTo, WC.text);
		}
		else
		{
			LoadObjectDetails(WC.text);
		}
	}

	/// <summary>
	/// Parses "x,y,z" with the invariant culture, so '.' is the decimal separator in any locale:
	/// "1.5,-2,0" gives (1.5, -2, 0). Fewer than three parts throws; extra parts are ignored.
	/// </summary>
	private Vector3 StrToVector(string S)
	{
		string[] SP = S.Split(new char[] { ',' });

		return new Vector3(float.Parse(SP[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(SP[1], System.Globalization.CultureInfo.InvariantCulture), float.Parse(SP[2], System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Returns the first Created entry's object with that ID, or null.
	/// </summary>
	private GameObject GetObjectByARDIID(int id)
	{
		foreach (ObjectIndex OI in Created)
		{
			if (OI.ID == id) return OI.G;
		}

		return null;
	}

	/// <summary>
	/// For each asset element that has an object in Created, reads every child whose source
	/// attribute (a property ID) is non-empty. Its path children become a DynamicPath driven by
	/// that property, and its camera children become points of interest in MapUI. Assets missing
	/// from Created are logged and skipped.
	/// </summary>
	private void LoadDetails(string S)
	{
		Debug.Log("Loading Final Details...");

		XmlDocument D = new XmlDocument();
		D.XmlResolver = null;
		D.LoadXml(S);

		foreach (XmlNode N in D.GetElementsByTagName("asset"))
		{
			int ID = int.Parse(N.Attributes["id"].Value);

			Debug.Log("  Processing Asset " + ID);

			GameObject G = null;

			foreach (ObjectIndex OI in Created)
			{
				if (OI.ID == ID)
				{
					G = OI.G;
					break;
				}
			}

			if (G == null)
			{
				Debug.LogError("Unable to locate asset ID " + ID);
				continue;
			}

			foreach (XmlNode CN in N.ChildNodes)
			{
				// Every child of an asset element needs a source attribute; a missing one throws
				// and ends the whole load.
				string V = CN.Attributes["source"].Value;

				Debug.Log("    Located " + V);

				if (V != "")
				{
					foreach (XmlNode PP in CN.ChildNodes)
					{
						if (PP.Name == "path")
						{
							
							Debug.Log("Adding Dynamic Path");

							// The driving property is chosen in two passes: first from the
							// object's variables (Location or Position when nothing is chosen yet,
							// or a variable whose configured property ID equals source), then from
							// this asset's binding instructions, which override it with the model
							// property bound to source.
							DynamicPath DP = G.AddComponent<DynamicPath>();


							Debug.Log("Searching Variables...");
							foreach (SharedVariable SV in G.GetComponents<SharedVariable>())
							{
								if (SV.Name == "Location" || SV.Name == "Position")
								{
									if (DP.PropertyName == null) DP.PropertyName = SV.Name;
								}

								foreach (PropertyInfo PI in PropertyList)
								{
									if (PI.Name == SV.Name)
									{
										if (PI.ID.ToString() == V)
										{
											DP.PropertyName = PI.Name;
										}
									}

								}

								if (DP.PropertyName != "") break;
							}

							// A later matching instruction overwrites an earlier one; the inner
							// break only stops the search within one instruction.
							foreach (BindingInstructions Inst in ToBind)
							{
								if (Inst.AssetID == ID)
								{
									foreach (BindingProperty Prop in Inst.BP)
									{
										if (Prop.ARDIProperty.ToString() == V)
										{
											DP.PropertyName = Prop.ModelProperty;
											break;
										}
									}
								}
							}

							// Points store perc as a fraction (perc "25" becomes 0.25). Relative
							// points store an offset and the target object found by asset ID,
							// which is null when the target is not in Created; other points store
							// an absolute position.
							if (DP.PropertyName != "")
							{
								// If we're here, we can add the points


								foreach (XmlNode PA in PP.ChildNodes)
								{
									DynamicPath.Point CP = new DynamicPath.Point();

									if (PA.Attributes["type"].Value == "relative")
									{
										CP.Percentage = float.Parse(PA.Attributes["perc"].Value) / 100f;
										CP.Position = StrToVector(PA.Attributes["offset"].Value);
										CP.RelativeTo = GetObjectByARDIID(int.Parse(PA.Attributes["target"].Value));

										DP.Points.Add(CP);
									}
									else
									{
										CP.Percentage = float.Parse(PA.Attributes["perc"].Value) / 100f; ;
										CP.Position = StrToVector(PA.Attributes["position"].Value);

										DP.Points.Add(CP);
									}
								}
							}
							else
							{
								// No accepted properties, remove the component
								Destroy(DP);
							}


						}

						// Creates a child at the asset's origin, offsets it by position, rotates
						// it by direction (Euler degrees) and registers it with the MapUI on the
						// main camera.
						if (PP.Name == "camera")
						{
							Debug.Log("Found a POI camera attached to this asset!");
							GameObject POIC = new GameObject();
							POIC.transform.parent = G.transform;
							POIC.transform.localPosition = new Vector3(0f, 0f, 0f);
							POIC.transform.localRotation = Quaternion.identity;
							POIC.transform.localScale = new Vector3(1f, 1f, 1f);

							string POIName = PP.Attributes["name"].Value;

							POIC.name = POIName;

							MapUI MUI = Camera.main.GetComponent<MapUI>();
							// The new point goes first, with the existing points appended after
							// it.
							List<PointsOfInterest> NewPoints = new List<PointsOfInterest>();

							PointsOfInterest NewP = new PointsOfInterest();
							NewP.Location = new Transform[] { POIC.transform };
							NewP.Name = POIName;

							NewPoints.Add(NewP);

							string[] PosArray = PP.Attributes["position"].Value.Split(new char[] { ',' });
							// These values are parsed with the current culture, unlike
							// StrToVector.
							POIC.transform.localPosition += new Vector3(float.Parse(PosArray[0]), float.Parse(PosArray[1]), float.Parse(PosArray[2]));
							PosArray = PP.Attributes["direction"].Value.Split(new char[] { ',' });
							POIC.transform.localRotation *= Quaternion.Euler(float.Parse(PosArray[0]), float.Parse(PosArray[1]), float.Parse(PosArray[2]));

							for (int POI = 0; POI < MUI.POI.Length; POI++)
							{
								NewPoints.Add(MUI.POI[POI]);
							}

							try
							{
								float Dist = float.Parse(PP.Attributes["distance"].Value);
							}
							catch
							{
								// No Distance Specified, nothing to do!
							}

							MUI.POI = NewPoints.ToArray();

							PointOfInterest POn = POIC.AddComponent<PointOfInterest>();
							POn.FixedView = true;
							// Each camera point is fixed-view at distance 2.
							POn.Distance = 2f;
						}
					}
				}
			}

		}

		Debug.Log("Detail Load Complete!");
	}

	/// <summary>
	/// Turns the environment XML into one marker sphere per asset, queued in ObjectsPresent in
	/// document order, and collects binding instructions into ToBind. It ends by recording
	/// InitialTotal and setting Loadable with Loading cleared, which hands control to Update.
	/// </summary>
	private void StartConstruction(string S)
	{
        Debug.Log(S);

		XmlDocument D = new XmlDocument();
		D.XmlResolver = null;
		D.LoadXml(S);

		List<ChildObjectInfo> CO = new List<ChildObjectInfo>();

		foreach (XmlNode N in D.GetElementsByTagName("asset"))
		{
			Debug.Log("Asset Load....");
			ObjectDetail OD = new ObjectDetail();

			OD.Name = N.Attributes["name"].Value;
			OD.Data = N;

			// TryParse leaves ID at 0 when the attribute is not a number.
			int.TryParse(N.Attributes["id"].Value, out OD.ID);

			XmlAttribute XM = N.Attributes["model"];

			Debug.Log("Working On Object: " + OD.Name);

			// Create a temporary object as a marker
			GameObject C = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			C.name = OD.Name;
			C.transform.parent = null;


			Vector3 Scale = new Vector3(1f, 1f, 1f);

			Vector3 Pos = new Vector3(0f, 0f, 0f);
			Quaternion Rot = Quaternion.identity;

			if (Environment == null)
			{
				Environment = new GameObject();
				Environment.transform.position = new Vector3(0f, 0f, 0f);
				Environment.transform.rotation = Quaternion.identity;
				Environment.transform.localScale = new Vector3(1f, 1f, 1f);
				Environment.name = "Dynamic Objects";
			}

			// Every marker sits at the origin at unit scale under ObjectBase; model placement
			// later copies this transform.
			C.transform.localScale = Scale;
			C.transform.localRotation = Rot;
			C.transform.localPosition = Pos;
			int Rel = 0;

			try
			{
				Rel = int.Parse(N.Attributes["relativeto"].Value);
			}
			catch { }

			if (ObjectBase == null)
			{
				ObjectBase = new GameObject();
				ObjectBase.transform.position = new Vector3(0f, 0f, 0f);
				ObjectBase.transform.localScale = new Vector3(1f, 1f, 1f);
				ObjectBase.transform.rotation = Quaternion.identity;
				ObjectBase.name = "Dynamic Object Base";
			}

			C.transform.parent = ObjectBase.transform;
			C.tag = "Visualisation";
			C.layer = LayerNumber;

			// ModelID stays 0 without a model attribute, which GetObjectModel treats as an asset
			// with no model.
			if (N.Attributes.GetNamedItem ("model") != null) {
				OD.ModelID = int.Parse (N.Attributes.GetNamedItem ("model").Value);
			}

			OD.Temporary = C;
			ObjectsPresent.Add(OD);

			foreach (XmlNode PS in N.ChildNodes)
			{
				// Each binding child is one instruction with a target asset (boundto) and a path;
				// its own children map model variables (fromname) to property IDs (boundto).
				if (PS.Name == "binding")
				{
					foreach (XmlNode PN in PS.ChildNodes)
					{
                        BindingInstructions BD = new BindingInstructions();
                        BD.AssetID = OD.ID;
                        BD.BoundTo = int.Parse(PN.Attributes["boundto"].Value);
                        BD.SubComponent = PN.Attributes["path"].Value;
                        foreach (XmlNode PSS in PN.ChildNodes)
                        {
                            BindingProperty BP = new BindingProperty();
                            BP.ARDIProperty = int.Parse(PSS.Attributes["boundto"].Value);
                            BP.ModelProperty = PSS.Attributes["fromname"].Value;

                            if (BD.BP == null) BD.BP = new List<BindingProperty>();
                            BD.BP.Add(BP);
                        }

                        ToBind.Add(BD);
                    }
				}
			}
		}

		// Attaches each collected child to the marker of its parent asset, in local space; a child
		// whose parent is not queued is left where it is.
		foreach (ChildObjectInfo CC in CO)
		{
			ObjectDetail OD = null;

			foreach (ObjectDetail OBD in ObjectsPresent)
			{
				if (OBD.ID == CC.Parent)
				{
					OD = OBD;
					break;
				}
			}

			if (OD != null)
			{
				CC.G.transform.parent = OD.Temporary.transform;
				CC.G.transform.localPosition = CC.Pos;
				CC.G.transform.localRotation = CC.Rot;
				CC.G.transform.localScale = CC.Scale;

				Debug.Log("Attaching Child Object " + CC.G.name + " to " + OD.Temporary.name);
			}
		}

		InitialTotal = ObjectsPresent.Count;
		Loadable = true;
		Loading = false;
        Debug.Log("Triggering Object Loads!");
    }

	/// <summary>
	/// Runs once, from OnGUI, after completion. It focuses the view on the AroundAsset object by
	/// name with a "*" prefix, or on everything at 45 degrees when that asset is not in Created,
	/// then starts the one-second fade and the tag download.
	/// </summary>
	void StartFade()
	{
		// Try And Focus!
		GameObject AltFocus = null;

		foreach (ObjectIndex D in Created)
		{
			if (D.ID == AroundAsset)
			{
				AltFocus = D.G;
				break;
			}
		}

		if (AltFocus != null)
		{
			Debug.Log("Applying Focus to Asset " + AltFocus.name);
			try
			{
				scriptperspective.Apply("*" + AltFocus.name, "auto");
			}
			catch
			{
				Debug.Log("Failed To Set Position");
			}
		}
		else
		{
			scriptperspective.Apply("everything", "45deg");
		}

		Debug.Log("Starting Fade Timer!");
		FadeIn = Time.time;
		StartCoroutine(LoadTags());
	}

	/// <summary>
	/// While loading or fading, draws Black over the whole screen with alpha 1 minus the seconds
	/// since FadeIn, so 0.25 s into the fade gives 0.75. Once complete and not yet faded, it starts
	/// the fade. Until complete, it shows the connection state or a progress bar.
	/// </summary>
	void OnGUI()
	{
		if (!Complete || FadeIn > 0)
		{
			if (FadeIn > 0f )
			{
				float Diff = Time.time - FadeIn;
				if (Diff > 1f)
				{
					// -1 ends the fade; afterwards neither the outer test nor FadeIn == 0 matches,
					// so StartFade is not called again.
					FadeIn = -1;
				}

				GUI.color = new Color(1f, 1f, 1f, 1f - Diff);
			}


			if (Black != null)
			{
				GUI.DrawTexture(new Rect(0, 0, Screen.width + 1, Screen.height + 1), Black);
				GUI.color = Color.white;
			}
		}
		else 
		{
			if (FadeIn == 0f)
			{
				StartFade();
			}
		}

		if (!Complete)
		{
			// Loading Bar
			if (ObjectsPresent.Count > InitialTotal) InitialTotal = ObjectsPresent.Count;

			if (!Initialised)
			{
				GUI.Label(new Rect(40f, Screen.height - 30, Screen.width - 40, 60f), "Connecting...");
			}
			else
			{
				if (ObjectsPresent.Count == 0)
				{
					GUI.Label(new Rect(40f, Screen.height - 30, Screen.width - 40, 20f), "Downloading Details");
				}
				else
				{
					GUI.Label(new Rect(40f, Screen.height - 75, Screen.width - 40, 20f), "Downloading Objects ( " + ObjectsPresent.Count + " / " + InitialTotal + " )");
					// Ratio is the share already loaded: 40 initial and 10 left gives 0.75, so the
					// fill covers 75% of the inner bar.
					float Ratio = 1f - ((float)ObjectsPresent.Count / (float)InitialTotal);



					Rect R = new Rect(40, Screen.height - 45, Screen.width - 80, 20f);
					GUI.DrawTexture(R, White);

					// The inner rectangle is inset 2 pixels, leaving a White frame around the bar.
					Rect R2 = new Rect(R.x + 2, R.y + 2, R.width - 4, R.height - 4);

					if (Black != null)
					GUI.DrawTexture(R2, Black);
					
					R2 = new Rect(R2.x, R2.y, R2.width * Ratio, R2.height);

					GUI.DrawTexture(R2, White);
				}
			}


		}
	}




	/// <summary>
	/// Parses the configuration. Each property joins PropertyList, and MEASUREMENT properties also
	/// become display modes; relationship types fill Relationships. Any exception is logged,
	/// whatever was read before it stays in place, and the environment request starts regardless.
	/// </summary>
	void LoadSysConfig(string S)
	{
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

        XmlDocument D = new XmlDocument();
        D.XmlResolver = null;

        try
        {
            D.LoadXml(S);

            List<DisplayModeInfo> TempModes = new List<DisplayModeInfo>();

            foreach (XmlNode N in D.GetElementsByTagName("property"))
            {
                PropertyInfo PD = new DynamicEnvBuild.PropertyInfo();
                PD.Name = N.Attributes["name"].Value;
                PD.TypeName = N.Attributes["type"].Value;
                PD.ID = int.Parse(N.Attributes["id"].Value);

                PropertyList.Add(PD);

                // Defaults are a floating 0–100 range that replaces other modes and uses the
                // default scale images. The mode gets its own material copy, so assigning a
                // gradient changes only this mode.
                if (N.Attributes["type"].Value == "MEASUREMENT")
                {
                    DisplayModeInfo DMI = new DisplayModeInfo();
                    DMI.Name = N.Attributes["name"].Value;
                    DMI.Title = N.Attributes["name"].Value;
                    DMI.ReplaceOthers = true;
                    DMI.DefaultRange = new Vector2(0f, 100f);
                    DMI.ScaleImage = ScaleZeroBased;
                    DMI.DifferentialScaleImage = ScaleDifferential;
                    DMI.Style = DisplayModeInfo.ViewStyle.plain;
                    DMI.Overlay = DisplayModeInfo.OverlayMode.scale;
                    DMI.RangeStyle = DisplayModeInfo.RangeType.floating;
                    DMI.VariableMaterial = (Material)Instantiate(DMB.DefaultVariableMaterial);

                    // Work out defaults
                    foreach (XmlNode N2 in N.ChildNodes)
                    {
                        if (N2.Name == "display")
                        {
                            foreach (XmlNode N3 in N2.ChildNodes)
                            {
                                if (N3.Name == "option")
                                {
                                    string Opt = N3.Attributes["name"].Value;
                                    // A fadeother option of "false" lets this mode leave other
                                    // modes in place.
                                    if (Opt == "fadeother")
                                    {
                                        if (N3.Attributes["value"].Value == "false")
                                        {
                                            DMI.ReplaceOthers = false;
                                        }
                                    }
                                }
                                if (N3.Name == "gradient")
                                {
                                    // The gradient image is fetched asynchronously; its file name
                                    // comes from the stops attribute.
                                    object[] param = new object[] { DMI.Name, N3.Attributes["stops"].Value };

									try
									{
										StartCoroutine(RequestScaleTexture(param));
									}
									catch(Exception e)
									{
										Debug.Log(e.Message);
									}
                                }
                                if (N3.Name == "range")
                                {
                                    string RangeType = N3.Attributes["type"].Value;
                                    // "fixed" sets the range from min and max, "zerobased" and
                                    // "zerocenter" only change the range style, and unknown types
                                    // keep the floating default.
                                    if (RangeType == "fixed")
                                    {
                                        DMI.DefaultRange = new Vector2(float.Parse(N3.Attributes["min"].Value), float.Parse(N3.Attributes["max"].Value));
                                        DMI.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                                    }
                                    if (RangeType == "zerobased")
                                    {
                                        DMI.RangeStyle = DisplayModeInfo.RangeType.zeroup;
                                    }
                                    if (RangeType == "zerocenter")
                                    {
                                        DMI.RangeStyle = DisplayModeInfo.RangeType.zerocenter;
                                    }
                                }
                            }
                        }
                    }

                    TempModes.Add(DMI);
                }
			}

            // Sorts with DisplayModeInfo's default comparer; if that comparison throws, the outer
            // catch is reached before any relationships are read.
            TempModes.Sort();
            DMB.DisplayModes = TempModes.ToArray();

            Debug.Log("Display Modes Added - Now Fetching Relationships");

            foreach (XmlNode NR in D.GetElementsByTagName("relationship"))
            {
                RelationInfo NI = new RelationInfo();
                NI.ID = int.Parse(NR.Attributes["id"].Value);
                NI.Name = NR.Attributes["name"].Value;
                NI.UpName = NR.Attributes["upname"].Value;
                NI.DownName = NR.Attributes["downname"].Value;
                NI.Passes = NR.Attributes["passes"].Value;
                NI.TypeName = NR.Attributes["type"].Value;
                NI.Energy = false;

                try
                {
                    // A colour such as "#FF8000" has its first character dropped and is uppercased
                    // for HexToRGB; any failure gives white.
                    NI.Colour = HexToRGB(NR.Attributes["colour"].Value.Substring(1).ToUpper());
                }
                catch
                {
                    NI.Colour = Color.white;
                }

                try
                {
                    // The mere presence of an energy attribute marks the type; its value is not
                    // read.
                    if (NR.Attributes.GetNamedItem("energy") != null)
                    {
                        NI.Energy = true;
                    }
                }
                catch
                {
                    Debug.LogError("Something Here Didn't Work");
                }

                Relationships.Add(NI);
                Debug.Log("Added A Relationship Type: " + NI.Name);
            }
		}
		catch(Exception e)
		{
			Debug.Log("Exception - " + e.Message + " / " + e.StackTrace);
		}

		ConfigLoaded = true;

		// Runs even after a parse failure, so the environment is built with whatever configuration
		// was read.
		StartCoroutine(RequestEnvironmentDetails(new object[] { AroundAsset }));
	}

	/// <summary>
	/// Maps 0–15 to a hex digit; any other value throws IndexOutOfRangeException.
	/// </summary>
	private string GetHex(int val)
	{
		string HexChars = "0123456789ABCDEF";
		return HexChars[val].ToString();
	}

	/// <summary>
	/// Only uppercase digits are recognised; lowercase and any other characters give 0, so callers
	/// uppercase first.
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
	/// Reads six hex digits without a prefix as red, green and blue pairs, each divided by 255:
	/// "FF8000" gives (1, 0.502, 0) with alpha 1. An empty string gives white, and a string shorter
	/// than six characters throws IndexOutOfRangeException.
	/// </summary>
	private Color HexToRGB(string color)
	{
		if (color == "") color = "FFFFFF";
		float r = ((float)HexToInt(color[1]) + (float)HexToInt(color[0]) * 16f);
		float g = ((float)HexToInt(color[3]) + (float)HexToInt(color[2]) * 16f);
		float b = ((float)HexToInt(color[5]) + (float)HexToInt(color[4]) * 16f);

		r = r / 255;
		b = b / 255;
		g = g / 255;

		Color C = new Color();

		C.r = r;
		C.g = g;
		C.b = b;
		C.a = 1f;

		return C;
	}

	/// <summary>
	/// Recursively applies LayerNumber to G and every descendant.
	/// </summary>
	private void SetChildLayer(GameObject G)
	{
		G.layer = LayerNumber;

		for (int C = 0; C < G.transform.childCount; C++)
		{
			SetChildLayer(G.transform.GetChild(C).gameObject);
		}
	}

	/// <summary>
	/// With a bundle, it instantiates the bundle's main asset, then unloads the bundle with false
	/// so the loaded assets stay usable. Without one, it clones CloneFrom, or returns null when
	/// neither is given. Each SharedProperty's object gets the layer, the "Visualisation" tag and
	/// an Identity if it has none.
	/// </summary>
	private GameObject LoadBundleObject(AssetBundle Bundle, GameObject CloneFrom = null)
	{
		GameObject G = null;


		if (Bundle != null)
		{
			Bundle.LoadAllAssets();
			G = (GameObject)Instantiate(Bundle.mainAsset);
			Bundle.Unload(false);
		}
		else
		{
			if (CloneFrom == null)
			{
				Debug.Log("Loading Bundle Object With No Bundle or Clone!");
				return null;
			}

			G = (GameObject)Instantiate(CloneFrom);
		}


		foreach (SharedProperty SP in G.GetComponentsInChildren<SharedProperty>())
		{
			SP.gameObject.layer = LayerNumber;
			SP.gameObject.tag = "Visualisation";

			if (SP.gameObject.GetComponent<Identity>() == null)
			{
				SP.gameObject.AddComponent<Identity>().Name = SP.gameObject.name;
			}

		}

		G.layer = LayerNumber;

		SetChildLayer(G);



		Debug.LogError("Playing With Bindable Objects Here!");

		return G;
	}

	/// <summary>
	/// Applies an asset's name, description and properties to an object already in the scene. Each
	/// property reuses a variable named by a matching binding's FromName, or adds a new
	/// SharedVariable. The caller's queue head is then removed whether parsing succeeded or not,
	/// and an empty queue completes the build.
	/// </summary>
	void LoadBoundDetails(GameObject G, string S)
	{
		Debug.Log("Loading Bound Details for " + G.name);

		XmlDocument D = new XmlDocument();
		D.XmlResolver = null;

		try
		{
			D.LoadXml(S);

			string Name = D.GetElementsByTagName("name")[0].InnerText;
			string Desc = D.GetElementsByTagName("description")[0].InnerText;

			Identity ID = G.GetComponent<Identity>();
			if (ID != null)
			{
				ID.Name = Name;
				ID.Description = Desc;
			}

			DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();

			AssetBindingDetail ABD = G.GetComponent<AssetBindingDetail>();
			SharedProperty[] SP = G.GetComponents<SharedProperty>();

			foreach (XmlNode N in D.GetElementsByTagName("properties")[0].ChildNodes)
			{
				SharedVariable SV = null;

				try
				{
					string V = N.Attributes["type"].Value;
					int VID = int.Parse(N.Attributes["id"].Value);
					string VName = N.Attributes["name"].Value;

					if (ABD != null)
					{
						foreach (AssetBindingDetail.PropertyBinding PB in ABD.PropBindings)
						{
							if (PB.ARDIPropID == VID)
							{

								foreach (SharedProperty S2 in SP)
								{
									if (S2.Name == PB.FromName)
									{
										Debug.Log("Reusing existing property " + PB.FromName + " as " + PB.ToName);
										SV = (SharedVariable)S2;
									}
								}
							}
						}
					}
					else
					{
						Debug.Log("Object Does Not Have Binding Details.");
					}

					if (SV == null)
					{
						Debug.Log("Unable to find bound property - creating a new one!");
						SV = G.AddComponent<SharedVariable>();
						SV.Name = VName;
					}

					if (V == "MEASUREMENT")
					{
						foreach (XmlNode NV in N.ChildNodes)
						{
							if (NV.Name == "units")
							{
								SV.Format = "{0}" + NV.InnerText;
							}
							if (NV.Name == "measurement")
							{
								// "@a:b:c:d" registers path "a:b:c" with the data source and shows
								// d at first, e.g. "@5:12:flow:0"; it needs at least four parts.
								if (NV.InnerText[0] == '@')
								{
									string[] PP = NV.InnerText.Split(new char[] { ':' });
									string DPath = (PP[0].Substring(1) + ":" + PP[1] + ":" + PP[2]);
									SV.Set(PP[3], true);
									DSS.AddData(SV, DPath, true, 0d);
								}
								else
								{
									SV.Set(NV.InnerText, true);
								}
							}
							if (NV.Name == "min" || NV.Name == "minimum")
							{
								SV.Minimum = float.Parse(NV.InnerText);
							}
							if (NV.Name == "max" || NV.Name == "maximum")
							{
								SV.Maximum = float.Parse(NV.InnerText);
							}
						}
					}
					if (V == "STATUS")
					{
						// The format defaults to "|0=Off|1=On"; with both texts present, on
						// "Running" and off "Stopped" give "|0=Stopped|1=Running". Minimum and
						// Maximum are set to 0.
						string Format = "|0=Off|1=On";
						string On = "";
						string Off = "";

						foreach (XmlNode NS in N.ChildNodes)
						{
							if (NS.Name == "on")
							{
								On = NS.InnerText;
							}
							if (NS.Name == "off")
							{
								Off = NS.InnerText;
							}
							if (NS.Name == "state")
							{
								if (NS.InnerText[0] == '@')
								{
									string[] PP = NS.InnerText.Split(new char[] { ':' });
									string DPath = (PP[0].Substring(1) + ":" + PP[1] + ":" + PP[2]);
									SV.Set(PP[3], true);
									DSS.AddData(SV, DPath, true, 0d);
								}
								else
								{
									SV.Set(NS.InnerText, true);
								}
							}
						}



						if (On != "" && Off != "")
						{
							Format = "|0=" + Off + "|1=" + On;
						}

						SV.Format = Format;
						SV.Minimum = 0;
						SV.Maximum = 0;
					}

				}
				catch (Exception e)
				{
					Debug.Log("EXCEPTION - " + e.Message);
				}
			}
		}
		catch
		{

		}

		// Removing the head counts this asset as loaded; Loading is cleared so Update continues.
		ObjectsPresent.RemoveAt(0);
		if (ObjectsPresent.Count == 0)
		{
			Complete = true;
			Loadable = false;
		}
		Loading = false;
	}

	/// <summary>
	/// Depth-first search for a child chain whose names match Route from index Depth. With Route
	/// ["Body","Valve"], a child "Body" is found, Depth becomes 2 once its child "Valve" matches,
	/// and that object is returned. If a branch fails, Depth is restored and later siblings of the
	/// same name are tried. Route needs at least one segment.
	/// </summary>
	GameObject FollowPath(GameObject Base, int Depth, ref string[] Route)
	{
		for (int I = 0; I < Base.transform.childCount; I++)
		{
			if (Base.transform.GetChild(I).name == Route[Depth])
			{
				Depth++;
				if (Depth >= Route.Length)
				{
					return Base.transform.GetChild(I).gameObject;
				}
				GameObject Result = FollowPath(Base.transform.GetChild(I).gameObject, Depth, ref Route);
				Depth--;
				if (Result != null)
				{
					return Result;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// For each identity child whose path resolves under G and whose boundto is a non-zero ID, adds
	/// an AssetBindingDetail listing its property bindings with non-zero IDs, and queues the found
	/// sub-object as a bound asset.
	/// </summary>
	void LoadObjectBindings(GameObject G, XmlNode N)
	{
		Debug.Log("Loading Bindings & Connecting to ARDI");

		foreach (XmlNode NI in N.ChildNodes)
		{
			if (NI.Name == "identity")
			{
				string[] ObjPath = NI.Attributes["path"].Value.Split(new char[] { '/' });
				GameObject Target = FollowPath(G, 0, ref ObjPath);

				if (Target == null)
				{
					Debug.Log("Unable To Find Bound Object " + NI.Attributes["path"].Value);
					continue;
				}
				else
				{
					Debug.Log("Found Bound Object!");

					string BoundTo = NI.Attributes["boundto"].Value;

					int BoundID = 0;

					int.TryParse(BoundTo, out BoundID);

					if (BoundID != 0)
					{
						string FromName = NI.Attributes["fromname"].Value;
						string ToName = NI.Attributes["toname"].Value;

						int I = BoundID;
						AssetBindingDetail ABD = Target.AddComponent<AssetBindingDetail>();
						ABD.NewIdentity = ToName;
						SharedProperty[] Props = Target.GetComponents<SharedProperty>();

						foreach (XmlNode NII in NI.ChildNodes)
						{
							if (NII.Name == "property")
							{
								string BoundPropTo = NII.Attributes["boundto"].Value;
								BoundID = 0;
								int.TryParse(BoundPropTo, out BoundID);

								if (BoundID != 0)
								{
									int PropBD = BoundID;
									string PFN = NII.Attributes["fromname"].Value;
									string PTN = NII.Attributes["toname"].Value;

									AssetBindingDetail.PropertyBinding PD = new AssetBindingDetail.PropertyBinding();
									PD.FromName = PFN;
									PD.ToName = PTN;
									PD.ARDIPropID = PropBD;

									ABD.PropBindings.Add(PD);
								}
							}
						}

						// The queued entry has ModelID 0, so GetObjectModel keeps Target as the
						// object and registers it under the bound asset ID.
						ObjectDetail OBD = new ObjectDetail();
						OBD.Style = ObjectDetail.ObjectStyle.bound;
						OBD.ID = I;
						OBD.Temporary = Target;
						OBD.Name = FromName;
						ObjectsPresent.Add(OBD);
					}
				}

			}
		}

	}


	/// <summary>
	/// Builds an object from OBJ text, or clones CloneFrom when the text is empty, then gives it
	/// the Asset material, a collider, focus and dashboard interactions, a skin entry and a
	/// SharedVariable for each MEASUREMENT value in Data. The root must have a Renderer.
	/// </summary>
	private GameObject LoadObject(string S, XmlNode Data, GameObject CloneFrom = null)
	{
		GameObject GameObject = null;

		if (S != "")
		{
			GameObject = OBJCreator.CreateFromText(S, "AssetInfo", false);
		}
		else
		{
			GameObject = (GameObject)Instantiate(CloneFrom);
			Debug.Log("Cloning!");
		}
        
		GameObject.GetComponent<Renderer>().material = Asset;

		// The colour attribute is passed to HexToRGB unchanged, so it is read as six hex digits
		// from its first character.
		string ColourStr = Data.Attributes["colour"].Value;

		GameObject.AddComponent<BoxCollider>();
		GameObject.AddComponent<FocusOnDynamic>().Name = "Focus";
		ShowDashboard Did = GameObject.AddComponent<ShowDashboard>();
		Did.ItemID = Data.Attributes["id"].Value;
		Did.Name = "Show Dashboard";

		Debug.Log("Loading Object " + Data.Attributes["name"].Value + " from OBJ Model File...");

		{
			TextureDetail TD = new TextureDetail();
			TD.Colour = HexToRGB(ColourStr);
			TD.Ob = GameObject;

			// The object is grouped under its skin ID; LoadTextures skips skin 0.
			int SkinInt = int.Parse(Data.Attributes["skin"].Value);
			if (TextureList.ContainsKey(SkinInt))
			{
				TextureList[SkinInt].Add(TD);
			}
			else
			{
				TextureList.Add(SkinInt, new List<TextureDetail>());
				TextureList[SkinInt].Add(TD);
			}
		}

		foreach (XmlNode CheckData in Data.ChildNodes)
		{
			if (CheckData.Name == "value")
			{
				int AttrInt = int.Parse(CheckData.Attributes["id"].Value);
				foreach (PropertyInfo PD in PropertyList)
				{
					if (PD.ID == AttrInt)
					{
						if (PD.TypeName == "MEASUREMENT")
						{
							SharedVariable SV = GameObject.AddComponent<SharedVariable>();
							SV.Name = PD.Name;
							string Value = CheckData.Attributes["measurement"].Value;
							if (Value.Length > 0)
							{
								// For asset 5, property 9 and "@flow:x:y:42", Interactive mode
								// registers key "5:9:flow" and shows "42"; Editing mode leaves the
								// value at "0".
								if (Value[0] == '@')
								{
									SV.Value = "0";

										if (DSS == null)
										{
											DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
										}

										if (Mode == BuildMode.Interactive)
										{
											string[] Parts = Value.Split(new char[] { ':' });
											DSS.AddData(SV, Data.Attributes["id"].Value + ":" + CheckData.Attributes["id"].Value + ":" + Parts[0].Substring(1), true, 0.0);

											if (Parts.Length > 3)
											{
												SV.Value = Parts[3];
											}
										}
								}
								else
								{
									SV.Value = Value;
								}
							}


							SV.Minimum = float.Parse(CheckData.Attributes["min"].Value);
							SV.Maximum = float.Parse(CheckData.Attributes["max"].Value);
							// With places 2 and units "kPa", the format is "{0:f2}kPa", so 3.14159
							// shows as "3.14kPa".
							SV.Format = "{0:f" + CheckData.Attributes["places"].Value + "}" + CheckData.Attributes["units"].Value;
							break;
						}
						// The search stops at the first property with a matching ID, whatever its
						// type.
						break;
					}
				}
			}
		}

		return GameObject;
	}

	/// <summary>
	/// Parses one asset's details, keeps the document in LoadingDoc, and records the skin and tint
	/// of MODEL-type properties. Only non-zero skin IDs are added to TextureList. Any failure is
	/// logged.
	/// </summary>
	void LoadObjectDetails(string S)
	{
		XmlDocument D2 = new XmlDocument();
		D2.XmlResolver = null;

		try
		{
			Debug.Log("Loading Details...");

            D2.LoadXml(S);

			// Find Model ID!
			string ModelID = "";
			string Colour = "";

			LoadingDoc = D2;

			string IdentityString = D2.GetElementsByTagName("id") [0].InnerText;

            foreach (XmlNode N in D2.GetElementsByTagName("properties")[0].ChildNodes)
			{
				XmlNode Att = N.Attributes.GetNamedItem("type");
				if (Att != null)
				{
					if (Att.Value == "MODEL")
					{
						// Got our Model
						int SkinID = 0;
						TextureDetail TD = new TextureDetail();
						foreach (XmlNode V in N)
						{
							if (V.Name == "modelid")
							{
								ModelID = V.InnerText;
								Debug.Log("Got A Model ID!");
							}
							if (V.Name == "skinid")
							{
								try
								{
									SkinID = int.Parse(V.InnerText);
								}
								catch
								{

								}
							}
							if (V.Name == "colour")
							{
								try
								{
									TD.Colour = HexToRGB(V.InnerText.Substring(1).ToUpper());
								}
								catch
								{

								}
							}
						}

						if (SkinID != 0)
						{
							if (TextureList.ContainsKey(SkinID))
							{
								TextureList[SkinID].Add(TD);
							}
							else
							{
								TextureList.Add(SkinID, new List<TextureDetail>());
								TextureList[SkinID].Add(TD);
							}
						}
					}
				}
			}

			if (ModelID != "" && Colour != "")
			{
				Debug.Log("Loading Object Model # " + ModelID + " For Object " + IdentityString);
			}
			else
			{
				Debug.Log("Object " + IdentityString + " Has No Model or Location Info");
			}
		}
		catch(Exception e)
		{
			Debug.LogError("Object Load Failed:" + e.Message);
		}
	}


	/// <summary>
	/// Binds a sub-object of an asset to a bound asset's data. It stops quietly if the asset is not
	/// in Created, the path does not resolve, or no BindingAssetDetail has the BoundTo ID.
	/// Otherwise it renames the target's Identity and makes it unsearchable, then copies format and
	/// range into each variable listed in the instruction.
	/// </summary>
	void ApplyBinding(BindingInstructions BI)
	{
		GameObject Base = null;

		foreach (ObjectIndex O in Created)
		{
			if (O.ID == BI.AssetID)
			{
				Base = O.G;
				break;
			}
		}

		if (Base == null)
		{
			return;
		}

		string[] ObjPath = BI.SubComponent.Split(new char[] { '/' });
		GameObject Target = FollowPath(Base, 0, ref ObjPath);

		if (Target == null)
		{
			Debug.Log("Unable To Find Bound Object " + BI.SubComponent + " On Asset " + BI.AssetID + " / " + Base.name);
			return;
		}
		else
		{
			BindingAssetDetail Source = null;

			foreach (BindingAssetDetail BD in Assets)
			{
				if (BD.ID == BI.BoundTo)
				{
					Source = BD;
					break;
				}
			}

			if (Source == null)
			{
				Debug.LogError("Bound Object Information Not Loaded!");
				return;
			}

			Identity AttachedIdentity = Target.GetComponent<Identity>();
			if (AttachedIdentity != null)
			{
				AttachedIdentity.Name = Source.Name;
				AttachedIdentity.Searchable = false;
			}

			SharedVariable[] Props = Target.GetComponents<SharedVariable>();
			foreach (BindingProperty BP in BI.BP)
			{
				// Find Matching Property
				foreach (SharedVariable SV in Props)
				{
					if (SV.Name == BP.ModelProperty)
					{
						foreach (BindingAssetProperty BAP in Source.Properties)
						{
							if (BAP.ID == BP.ARDIProperty)
							{
								// An '@' value registers key "sourceID:propertyID:rest" with the
								// data source; Value must not be empty.
								if (BAP.Value[0] == '@')
								{
									DSS.AddData(SV, Source.ID + ":" + BAP.ID + ":" + BAP.Value.Substring(1), true, 0.0);
								}

								SV.Format = BAP.Format;
								SV.Minimum = BAP.Range.x;
								SV.Maximum = BAP.Range.y;
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Activates every object in Created, refreshes the interaction list, then applies the binding
	/// instructions to the finished objects and refreshes the search index.
	/// </summary>
	void ShowObjects()
	{
		if (!ObjectsShown)
		{
			ObjectsShown = true;
			DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();


			foreach(ObjectIndex O in Created) {
				O.G.SetActive(true);
			}

			Debug.Log("Refreshing Interaction System Properties & Binding");	
			InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
			if(IS != null) {
				IS.UpdateList ();
			}

			string Str = "";
			foreach(ObjectIndex O in Created) {
				Str += ", " + O.ID + "=" + O.G.name;
			}

			foreach (BindingInstructions BI in ToBind)
			{
				ApplyBinding(BI);
			}

			SearchIndex.Refresh();

		}
	}

	/// <summary>
	/// Polls for a server name until loading starts, then drains the ObjectsPresent queue one asset
	/// at a time while Loading is clear. An empty queue completes the build, and completion starts
	/// the details and relationship requests once.
	/// </summary>
	void Update()
	{

		if (string.IsNullOrEmpty(ServerName))
		{
			ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		}
		if (!string.IsNullOrEmpty(ServerName) && (Initialised == false))
		{
			Load();
		}
		if (Loadable == true)
		{

			if (Loading == false)
			{
			if (ObjectsPresent.Count == 0)
			{
				Loadable = false;
				Complete = true;
				Debug.Log("Load Complete!");
				
				ShowObjects();


			}
			else
			{
				// Set before GetObjectModel, which clears it at once for plain and cached models;
				// for downloads the coroutine clears it.
				Loading = true;
				// An entry whose marker is gone is dropped without loading.
				if (ObjectsPresent[0].Temporary != null)
				{
					Debug.Log("Not Loading - Loading Set!");
					GetObjectModel(ObjectsPresent[0]);
				}

				// The head is removed straight away; a running download keeps its own reference to
				// the entry.
				ObjectsPresent.RemoveAt(0);
			}
			}

		}

		if ((Complete == true) && (RelationshipsAdded == false))
		{
            StartCoroutine(RequestDetails(null));

            RelationshipsAdded = true;
            LoadRelationships();
			ShowObjects();
		}
	}

	/// <summary>
	/// Publishes the relationship types to RelationshipDetails, links related objects in pairs,
	/// refreshes the interaction, search, layout and display systems, and re-enables the data
	/// source. It then applies property flows, requests textures, clears IsLoading, runs
	/// AutoScript, and fetches alerts in Interactive mode.
	/// </summary>
	void AddRelationships()
	{
		RelationshipsAdded = true;
		RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();
		RelDetail[] FinalDetail = new RelDetail[Relationships.Count];
		int DetailCount = 0;

		foreach (RelationInfo RInfo in Relationships)
		{
			RelDetail RDD = new RelDetail();
			RDD.Name = RInfo.Name;
			RDD.Forwards = RInfo.DownName;
			RDD.ForwardsString = RInfo.DownName;
			RDD.Backwards = RInfo.UpName;
			RDD.BackwardsString = RInfo.UpName;
			RDD.Colour = RInfo.Colour;
			RDD.ID = RInfo.ID;

			// Passes "3,,7" gives three slots: the names of properties 3 and 7, with the empty
			// slot left null, as are unknown IDs. FlowVariables is assigned once a non-empty entry
			// is reached, and a parse error abandons the rest.
			if (RInfo.Passes != "")
			{
				try
				{
					string[] PP = RInfo.Passes.Split(new char[] { ',' });
					string[] Passes = new string[PP.Length];
					int PassCount = -1;
					foreach (string PassID in PP)
					{
						PassCount++;

						if (PassID != "")
						{
							string V = "";
							int PI = int.Parse(PassID);

							foreach (PropertyInfo PD in PropertyList)
							{
								if (PD.ID == PI)
								{
									V = PD.Name;
									break;
								}
							}
							if (V != "") 
							{
								Passes[PassCount] = V;
							}
							RDD.FlowVariables = Passes;
						}


					
					}
				}
				catch
				{
				}
			}

			// Any type other than "physical" is drawn thin.
			if (RInfo.TypeName != "physical")
			{
				RDD.Thin = true;
			}


			FinalDetail[DetailCount] = RDD;
			DetailCount++;
		}

		RD.Relationships = FinalDetail;

		Debug.Log("There are " + Relations.Count + " Relationships To Be Added Across " + Created.Count + " Objects");
		foreach (RelInfo RI in Relations)
		{
			GameObject From = null;
			GameObject To = null;

			foreach(ObjectIndex O in Created) {
				if(O.ID == RI.from) {
					From = O.G;
				}

				if(O.ID == RI.to) {
					To = O.G;
				}

				if(From != null && To != null) {
					break;
				}
			}

			RelationInfo Relation = null;

			foreach(RelationInfo RIF in Relationships) {
				if(RIF.ID == RI.type) {
					Relation = RIF;
					break;
				}
			}

			if(Relation != null) {
				if((From != null) && (To != null)) {
					// From gets a RelatedTo pointing at To with Forwards false, and To gets one
					// pointing back with Forwards true.
					RelatedTo RELT = From.AddComponent<RelatedTo>();
					RELT.Target = To;
					RELT.Relationship = Relation.Name;
					RELT.Forwards = false;

					RelatedTo RELF = To.AddComponent<RelatedTo>();
					RELF.Target = From;
					RELF.Relationship = Relation.Name;
					RELF.Forwards = true;

					GameObject FinalFrom = null;
					GameObject FinalTo = null;

					string[] Splitted = Relation.Name.ToUpper().Split(new char[] { ' ' });

					
					FinalFrom = GetAnchor( To, true, Relation.Name);
					FinalTo = GetAnchor( From, false, Relation.Name);
				} else {
					Debug.Log("Coundn't Find GameObjects For A Relationship Between " + RI.from + " and " + RI.to);
				}
			}
		}

		InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
		if(IS != null) {
			IS.UpdateList();
		}

		SearchIndex SI = DataCore.GetCore().GetComponent<SearchIndex>();
		if(SI != null) {
			SI.Reload ();
		}

		DynamicLayoutManager DLM = DataCore.GetCore().GetComponent<DynamicLayoutManager>();

		// Focuses on the first relationship type not named Location whose colour is not white,
		// falling back to "Location". Types without a readable colour were given white, so they
		// are skipped.
		string Statement = "Location";
		foreach(RelDetail RD2 in RD.Relationships) {
			if(RD2.Name != "Location") {
				if(RD2.Colour != Color.white) {
					Statement = RD2.Name;
					break;
				}
			}
		}

		DLM.FocusOn (AroundAsset, Statement);

		DisplayModeBase T = DataCore.GetCore().GetComponent<DisplayModeBase>();
		if(T != null) {
			T.ReloadObjectList();
		}

		// Re-enables the data source that Load disabled.
		if(DSS != null) {
			Debug.Log ("Enabling Dynamic Server Data");
			DSS.enabled = true;
		}

        T.ProcessSubModes();

        PropertyFlowManager PFM = DataCore.GetCore().GetComponent<PropertyFlowManager>();

        if (PFM != null)
        {
            PFM.Apply();
        }

        TextureLoading = true;
		LoadTextures();

		IsLoading = false;

        if (AutoScript != null && AutoScript != "")
        {
            DataCore.GetCore().GetComponent<DisplayUI>().RunWebScript(AutoScript);
        }

        if (Mode == BuildMode.Interactive)
        {
            StartCoroutine(LoadAlerts());
        }
    }

   /// <summary>
   /// Each alert on a known asset adds a SharedProperty "&lt;name&gt;_Trigger" holding its state
   /// and a DigitalAlarmResponse that watches it and fires at 1. Alert "HighTemp" on object "Pump
   /// 1" is watched as "Pump 1.HighTemp_Trigger".
   /// </summary>
   IEnumerator LoadAlerts()
   {
        Debug.LogWarning("Querying... " + "http://" + ServerName + "/api/getenvalerts.php?id=" + EnvironmentAsset);
        WWW W = new WWW("http://" + ServerName + "/api/getenvalerts.php?id=" + EnvironmentAsset);
        yield return W;

        if (DataCore.GetCore().GetComponent<RelationshipPathCollection>() == null)
        {
            DataCore.GetCore().AddComponent<RelationshipPathCollection>();
        }

        if (!string.IsNullOrEmpty(W.error))
        {
            Debug.LogError("Failed To Get Alert Data");
        }
        else
        {
            XmlDocument Data = new XmlDocument();
            Data.XmlResolver = null;
            Data.LoadXml(W.text);

            foreach (XmlNode N in Data.GetElementsByTagName("alert"))
            {
                int GetAsset = int.Parse(N.Attributes["asset"].Value);

                GameObject G = null;

                foreach(ObjectIndex OI in Created)
                {
                    if (OI.ID == GetAsset)
                    {
                        G = OI.G;
                        break;
                    }
                }

                if(G != null)
                {
                    SharedProperty SPAlert = G.AddComponent<SharedProperty>();
                    SPAlert.Name = N.Attributes["name"].Value + "_Trigger";
                    SPAlert.Value = N.Attributes["state"].Value;
                    DigitalAlarmResponse DARTrigger = G.AddComponent<DigitalAlarmResponse>();
                    DARTrigger.Property = G.name + "." + SPAlert.Name;
                    DARTrigger.AlarmName = N.Attributes["name"].Value;
                    DARTrigger.AlarmShader = DefaultAlarmShader;
                    DARTrigger.AlarmAnimation = DefaultAlarmAnimation;
                    DARTrigger.AlarmIf = 1f;
                }

            }
        }

        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        if (IS != null)
        {
            IS.UpdateList();
        }
    }

	/// <summary>
	/// para[0] is the skin ID and para[1] the objects using it. On success, "_Diffuse" is set on
	/// each object's own material instance.
	/// </summary>
	IEnumerator RequestSkinDiffuse(object[] para) {
		int SkinID = (int)para[0];
		List<TextureDetail> G = (List<TextureDetail>)para[1];

		Debug.Log("Loading Object Texture: " + "http://" + ServerName + "/media/models/skins/diffuse/" + SkinID + ".png");
		WWW W = new WWW("http://" + ServerName + "/media/models/skins/diffuse/" + SkinID + ".png");
		yield return W;
		// Apply!
		if (string.IsNullOrEmpty (W.error)) {
			foreach(TextureDetail TD in G) {
				TD.Ob.GetComponent<Renderer>().material.SetTexture("_Diffuse", W.texture);
			}
		}
	}

	/// <summary>
	/// Same as RequestSkinDiffuse, but the downloaded image goes to "_Specular".
	/// </summary>
	IEnumerator RequestSkinSurface(object[] para) {
		int SkinID = (int)para[0];
		List<TextureDetail> G = (List<TextureDetail>)para[1];
		
		Debug.Log("Loading Object Texture: " + "http://" + ServerName + "/media/models/skins/surface/" + SkinID + ".png");
		WWW W = new WWW("http://" + ServerName + "/media/models/skins/surface/" + SkinID + ".png");
		yield return W;
		// Apply!
		if (string.IsNullOrEmpty (W.error)) {
			foreach(TextureDetail TD in G) {
				TD.Ob.GetComponent<Renderer>().material.SetTexture("_Specular", W.texture);
			}
		}
	}

	/// <summary>
	/// Skips skin 0. Skin -1 objects get EditorInvisibleMaterial first in Editing mode. Every
	/// object is then tinted, and the diffuse and surface images are requested once per skin for
	/// the whole group.
	/// </summary>
	void LoadTextures() {
		Debug.Log("Loading Textures for Objects");
		foreach(KeyValuePair<int, List<TextureDetail>> L in TextureList) {
			if(L.Key != 0) {
				if(L.Key == -1) {
					foreach(TextureDetail TD in L.Value) {
						if(Mode == BuildMode.Editing) {	
							TD.Ob.GetComponent<Renderer>().material = EditorInvisibleMaterial;
						}
					}
				}
				try {
					foreach(TextureDetail TD in L.Value) {
						TD.Ob.GetComponent<Renderer>().material.SetColor("_Colour", TD.Colour);
					}
					{
						var param = new object[] { L.Key, L.Value};
						StartCoroutine(RequestSkinDiffuse(param));
					}
					{
						var param = new object[] { L.Key, L.Value};
						StartCoroutine(RequestSkinSurface(param));
					}
				} catch {
					Debug.Log ("Unable To Load Texture for Item");
				}
			}
		}
	}

	/// <summary>
	/// Picks the child of To that a relationship should attach to. InLook is the first word of the
	/// relationship name; a child's words set Direction to 1 for inlet-like or -1 for outlet-like,
	/// with the last recognised word winning. For "Water Supply" forwards, "WATER OUTLET" is
	/// rejected and "WATER INLET" returned.
	/// </summary>
	GameObject GetAnchor(GameObject To, bool Forwards, string Relationship) {
		string InLook = Relationship.ToUpper().Split(new char[] { ' ' })[0];
		GameObject Default = To;
		
		for (int I = 0; I < To.transform.childCount; I++) {
			string CheckName = To.transform.GetChild(I).name.ToUpper();
			string[] SplitChild = CheckName.Split(new char[] { ' ' });
			
			int Direction = 0;
			
			foreach(string S in SplitChild)
			{
				switch(S)
				{
				case "IN":
				case "INLET":
				case "ENTRY":
				case "SOURCE":
				case "SUPPLY":
				case "INPUT":
					Direction = 1;
					break;
				case "OUT":
				case "OUTLET":
				case "EXIT":
				case "OUTPUT":
				case "REGULATED":
					Direction = -1;
					break;
				}	
			}
			
			if(CheckName.IndexOf(InLook) > -1) {
				if((Forwards && Direction != -1) || ((!Forwards) && Direction != 1)) {
					return To.transform.GetChild(I).gameObject;
				}
			}
			
			// Default moves to each compatible child, so the last one wins; with none, To itself
			// is returned.
			if((Forwards && Direction != -1) || ((!Forwards) && Direction != 1)) {
				Default = To.transform.GetChild(I).gameObject;
			}
		}
		
		return Default;
	}

	/// <summary>
	/// Starts the relationship download, which ends in AddRelationships.
	/// </summary>
	void LoadRelationships()
	{
		Debug.Log("Loading All Relationships...");
		StartCoroutine(FetchRelationships());
	}

	/// <summary>
	/// Reads each asset's relationships into Relations, adding a ShowRelated interaction, chain
	/// points in RelationshipPathCollection, isolation interactions and isolation points. It calls
	/// AddRelationships at the end, also after an HTTP error, but not when the XML cannot be
	/// parsed.
	/// </summary>
	IEnumerator FetchRelationships()
	{
		Debug.Log("Querying... " + "http://" + ServerName + "/api/getderelationships.php?id=" + EnvironmentAsset);
		WWW W = new WWW("http://" + ServerName + "/api/getderelationships.php?id=" + EnvironmentAsset);
		yield return W;

		RelationshipPathCollection DPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
		if (DPC == null)
		{
			DPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
		}

		if (!string.IsNullOrEmpty(W.error))
		{
			Debug.LogError("Failed To Get Data");
		}
		else
		{
		Debug.Log(W.text);

		XmlDocument Data = new XmlDocument();
		Data.XmlResolver = null;

		try
		{
			Data.LoadXml(W.text);
		}
		catch
		{
			Debug.LogError("Failed To Read XML Feed: " + W.text);
			yield break;
		}

		foreach (XmlNode N in Data.GetElementsByTagName("asset"))
		{
			GameObject This = null;

			int ID = int.Parse(N.Attributes["id"].Value);

			foreach (ObjectIndex I in Created)
			{
				if (I.ID == ID)
				{
					This = I.G;
					break;
				}
			}

			if (This == null) continue;

			ShowRelated SR = This.GetComponent<ShowRelated>();
			if (SR == null)
			{
				SR = This.AddComponent<ShowRelated>();
			}

			SR.Name = "Show Related Objects";

			bool Adder = false;

			foreach (XmlNode N2 in N.ChildNodes)
			{
				if (N2.Name == "relationship")
				{
					RelInfo RI = new RelInfo();

					// An entry without a to attribute links the asset named by from into this
					// asset.
					if (N2.Attributes["to"] == null)
					{
						RI.from = int.Parse(N2.Attributes["from"].Value);
						RI.to = ID;
						RI.type = int.Parse(N2.Attributes["rel"].Value);

						if (N2.ChildNodes.Count > 0)
						{
							// Build Chain
							foreach (XmlNode ChainNode in N2.ChildNodes)
							{
								if (ChainNode.Name == "chain")
								{
									int ChainID = -1;
									foreach (XmlNode SubNode in ChainNode.ChildNodes)
									{

										ChainID++;
										string ChainAnchor = SubNode.Attributes["anchor"].Value;
										GameObject ParentGO = null;
										int ChildID = -1;
										Vector3 ChainPos = new Vector3(0f, 0f, 0f);
										int ChainLinkID = int.Parse(SubNode.Attributes["id"].Value);

										if (ChainAnchor.Trim() == "")
										{
											ChainPos = StrToVector(SubNode.Attributes["pos"].Value);
										}
										else
										{

											string[] Splitted = ChainAnchor.Split(new char[] { ':' });

											// An "A:id" anchor places the link relative to that
											// asset, or to this asset when id is its own, by
											// transforming pos out of the asset's local space; an
											// empty anchor uses pos as a world position.
											if (Splitted[0] == "A")
											{
												GameObject ParentGame = null;
												ChildID = int.Parse(Splitted[1]);

												if (ChildID != ID)
												{
													foreach (ObjectIndex OI in Created)
													{
														if (OI.ID == ChildID)
														{
															ParentGame = OI.G;
															break;
														}
													}
												}
												else
												{
													ParentGame = This;
												}

												if (ParentGame != null)
												{
													ChainPos = ParentGame.transform.TransformPoint(StrToVector(SubNode.Attributes["pos"].Value));
												}
												else
												{
													Debug.LogError("ERROR - Unable To Add Relative Chain Link - Parent Object ( " + Splitted[1] + " ) Not Found");
												}

												ParentGO = ParentGame;
											}
										}

										if (ChainID == 0)
										{
											try
											{
												int NextID = int.Parse(ChainNode.ChildNodes[ChainID + 1].Attributes["id"].Value);

												DPC.AddOutput(ChainLinkID, RI.type, ChainPos, NextID, This);
											}
											catch (System.Exception E)
											{
												Debug.LogError("Cound Not Add First Point - " + E.Message + " / " + E.StackTrace);
												Debug.Log(ChainNode.InnerXml);
											}
										}
										else
										{
											if (ChainID == ChainNode.ChildNodes.Count - 1)
											{
												if (ParentGO != null)
												{
													DPC.AddInput(ChainLinkID, RI.type, ChainPos, ChildID, ParentGO);
												}
												else
												{
													DPC.AddPoint(ChainLinkID, RI.type, ChainPos, 0);
												}
											}
											else
											{


												int NextID = int.Parse(ChainNode.ChildNodes[ChainID + 1].Attributes["id"].Value);

												DPC.AddPoint(ChainLinkID, RI.type, ChainPos, NextID);
											}
										}
									}
								}
							}
						}



					}

					Relations.Add(RI);
					// ShowIsolation is added at most once per asset, on its first relation of an
					// energy type.
					if (Adder == false)
					{
						foreach (RelationInfo RInfo in Relationships)
						{
							if (RInfo.ID == RI.type)
							{
								if (RInfo.Energy == true)
								{
									This.AddComponent<ShowIsolation>().Name = "Show Isolation Points";
									Adder = true;
								}
							}
						}
					}
				}

				if (N2.Name == "isolationpoint")
				{
					// Each child's text is a relationship type ID; unknown IDs leave the point's
					// Relationship empty.
					foreach (XmlNode IC in N2.ChildNodes)
					{
						IsolationPoint ISP = This.AddComponent<IsolationPoint>();
						ISP.Relationship = "";
						int ISPR = int.Parse(IC.InnerText);
						foreach (RelationInfo RInfo in Relationships)
						{
							if (RInfo.ID == ISPR)
							{
								ISP.Relationship = RInfo.Name;
								break;
							}
						}
					}
				}
			}
		}
		}

		AddRelationships();
	}

	/// <summary>
	/// Gives a cloned cached model this asset's properties. Variables and interactions copied from
	/// the source are destroyed first, which takes effect at frame end; then Identity, focus,
	/// dashboard, skin entry and measurement variables are added as in LoadObject. OD.Data must
	/// hold the asset's XML node.
	/// </summary>
	void CopyProperties(GameObject G, ObjectDetail OD)
	{
		XmlNode Data = OD.Data;

        foreach (SharedVariable Sv in G.GetComponents<SharedVariable>())
        {
            Destroy(Sv);
        }
        foreach(Interaction It in G.GetComponents<Interaction>())
        {
            Destroy(It);
        }

		string ColourStr = Data.Attributes["colour"].Value;

        Identity KO = G.GetComponent<Identity>();
        if(KO == null)
        {
            KO = G.AddComponent<Identity>();
        }

        Debug.Log("Copying Properties Into Object " + G.name + " from " + KO.Name);

        KO.ARDIID = OD.ID;
        KO.Name = OD.Name;

		G.AddComponent<FocusOnDynamic>().Name = "Focus";
		ShowDashboard Did = G.AddComponent<ShowDashboard>();
		Did.ItemID = Data.Attributes["id"].Value;
		Did.Name = "Show Dashboard";


		{
			TextureDetail TD = new TextureDetail();
			TD.Colour = HexToRGB(ColourStr);
			TD.Ob = G;

			int SkinInt = int.Parse(Data.Attributes["skin"].Value);
			if (TextureList.ContainsKey(SkinInt))
			{
				TextureList[SkinInt].Add(TD);
			}
			else
			{
				TextureList.Add(SkinInt, new List<TextureDetail>());
				TextureList[SkinInt].Add(TD);
			}
		}

		foreach (XmlNode CheckData in Data.ChildNodes)
		{
			if (CheckData.Name == "value")
			{
				int AttrInt = int.Parse(CheckData.Attributes["id"].Value);
				foreach (PropertyInfo PD in PropertyList)
				{
					if (PD.ID == AttrInt)
					{
						if (PD.TypeName == "MEASUREMENT")
						{
							SharedVariable SV = G.AddComponent<SharedVariable>();
							SV.Name = PD.Name;
							string Value = CheckData.Attributes["measurement"].Value;
							if (Value.Length > 0)
							{
								if (Value[0] == '@')
								{
									SV.Value = "0";

									if (DSS == null)
									{
										DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
									}

									if (Mode == BuildMode.Interactive)
									{
										string[] Parts = Value.Split(new char[] { ':' });
										DSS.AddData(SV, Data.Attributes["id"].Value + ":" + CheckData.Attributes["id"].Value + ":" + Parts[0].Substring(1), true, 0.0);

										if (Parts.Length > 3)
										{
											SV.Value = Parts[3];
										}
									}
								}
								else
								{
									SV.Value = Value;
								}
							}
							SV.Minimum = float.Parse(CheckData.Attributes["min"].Value);
							SV.Maximum = float.Parse(CheckData.Attributes["max"].Value);
							SV.Format = "{0:f" + CheckData.Attributes["places"].Value + "}" + CheckData.Attributes["units"].Value;
							break;
						}
						break;
					}
				}
			}
		}
    }

    /// <summary>
    /// Adds each tag to the Tagged component of its asset's object, creating the component when
    /// needed, then reloads the search index whether the request succeeded or not.
    /// </summary>
    IEnumerator LoadTags()
    {
        Debug.LogWarning("Querying... " + "http://" + ServerName + "/api/getenvtags.php?id=" + EnvironmentAsset);
        WWW W = new WWW("http://" + ServerName + "/api/getenvtags.php?id=" + EnvironmentAsset);
        yield return W;

        if (DataCore.GetCore().GetComponent<RelationshipPathCollection>() == null)
        {
            DataCore.GetCore().AddComponent<RelationshipPathCollection>();
        }

        if (!string.IsNullOrEmpty(W.error))
        {
            Debug.LogError("Failed To Get Data");
        }
        else
        {
            XmlDocument Data = new XmlDocument();
            Data.XmlResolver = null;
            Data.LoadXml(W.text);

            foreach(XmlNode N in Data.GetElementsByTagName("tag"))
            {
                int Ass = int.Parse(N.Attributes["asset"].Value);
                GameObject G = null;

                foreach(ObjectIndex O in Created)
                {
                    if(O.ID == Ass)
                    {
                        G = O.G;
                        break;
                    }
                }

                if(G != null)
                {
                    Tagged T = G.GetComponent<Tagged>();
                    if (T == null)
                    {
                        T = G.AddComponent<Tagged>();
                    }

                    T.Add(N.Attributes["name"].Value);
                }
            }
        }

        SearchIndex I = DataCore.GetCore().GetComponent<SearchIndex>();
        if (I != null)
        {
            I.Reload();
        }
    }

}
