/*
 * Builds a scene around one focused asset fetched from a web server and keeps it in step with
 * server change messages. Start records the asset and server address; Load registers ARDIMessage
 * as the out-of-band handler and starts GetObjectEnvironment, which looks up the asset's
 * environment and chains RequestEnvironmentModels and RequestSystemDetail.
 * RequestEnvironmentModels stores bounds and axis settings in shared fields and
 * EnvironmentConstraints statics, then starts a loader for each level token; map and photo levels
 * become planes at once. When the environment object count reaches EnvironmentsToLoad,
 * LoadMapTexture fetches the queued plane textures. ARDIMessage updates assets recorded in
 * Created.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

public partial class TrainingEnvBuild : MonoBehaviour
{
	/// <summary>
	/// Root of the loaded environment; Load destroys it when the server name differs from a
	/// previously used non-empty one.
	/// </summary>
	private GameObject Environment;
	public Material DrawnIn;
	public Material BackFacingMaterial;
	public Material Asset;
	public LayerMask InteractionLayer;
	/// <summary>
	/// Layer given to the bare planes that Instantiate creates when ModelID is -1.
	/// </summary>
	public int LayerNumber;
	public int EnvironmentLayerNumber;
	public GameObject Lightbulb;
	public Material EditorInvisibleMaterial;
	public Material VectorMapMaterial;
	public Material RasterMapMaterial;
	public Material PhotoMapMaterial;
	public Material HoloBuildingMaterial;
	public Texture2D ScaleZeroBased;
	public Texture2D ScaleZeroCenter;
	public Texture2D ScaleDifferential;
	public PlayUI UIPlayList;
	public PerspectiveUI UIPersp;
	public GameObject LevelControl;
	public Material Translucent;
	public Material Holographic;
	/// <summary>
	/// Assigned in Start before any loading begins, so it can point at an instance whose
	/// environment is still loading.
	/// </summary>
	public static TrainingEnvBuild Bob = null;
	private string ServerName;
	/// <summary>
	/// Guards Load: starting GetObjectEnvironment sets it, a failed connection clears it again, and
	/// a later Load while it is set reloads the scene instead of building.
	/// </summary>
	private bool Initialised = false;
	/// <summary>
	/// Keeps the asset chooser from being opened more than once while AroundAsset is -1.
	/// </summary>
	private bool ChooseAsset = false;
	public AssetBrowser ChooseAssetUI;
	ARDIServer Srv;
	public GameObject PlaceIndicator;
	public GameObject NameBar;
	/// <summary>
	/// Set when the physicalextents values cannot be parsed and EnvironmentScaling falls back to
	/// (1,1,1).
	/// </summary>
	private bool NativeScaling = false;
	/// <summary>
	/// Number of level nodes in the environment detail; FinishedLoadingEnvironmentPart compares it
	/// with EnvironmentObjects.Count.
	/// </summary>
	private int EnvironmentsToLoad = 0;
	/// <summary>
	/// Maps a texture URL to every plane that should show it, so a layer shared by several levels
	/// through duplicateof is downloaded once in LoadMapTexture.
	/// </summary>
	private Dictionary<string, List<GameObject>> PhotoMapTextures;
	public int UnfadedLayer;
	public LevelUI LevelUIObject;
	public GameObject RingPrefab;
	GameObject ObjectBase;
	public Material SVGMaterial;
	public GameObject VEUI;
	public UnityEngine.UI.Text VEText;
	public GameObject[] EnableWhenDone;

	private bool Loadable = false;
	private bool Loading = false;
	private bool Reloaded = false;
	PropertyDisplay PDisp;
	private Vector3 Location;
	private Vector3 Scaling;
	private Quaternion Facing;
	private int ItemID;

	/// <summary>
	/// This overload returns null for any ID; callers get no object from it.
	/// </summary>
	public GameObject Instantiate(int AssetID)
	{
		return null;
	}
	/// <summary>
	/// Makes a scene object for an asset by one of three routes: a bare plane when ModelID is -1, a
	/// clone of a cached model, or a cube placeholder when the model is not cached. Only the cached
	/// route registers the object in Created, so only those objects can be found by ARDIMessage.
	/// </summary>
	public GameObject Instantiate(int AssetID, string Name, int ModelID, int SkinID)
	{
		// Detail record handed to CopyProperties; only the cached-model route uses it.
		ObjectDetail o = new ObjectDetail();
		o.ID = AssetID;
		o.ModelID = ModelID;
		o.Name = Name;

		o.Temporary = null;
		o.Data = null;
		//Create Shape
		if (ModelID == -1)
		{
			// Plane route: tagged and put on LayerNumber, but not added to Created.
			GameObject g = GameObject.CreatePrimitive(PrimitiveType.Plane);
			Identity ident = g.AddComponent<Identity>();
			ident.Name = Name;
			ident.Description = "Created At Runtime!";
			ident.ARDIID = AssetID;

			g.layer = LayerNumber;
			g.tag = "Visualisation";
			return g;
		}

		if (CachedModels.ContainsKey(ModelID))
		{
			Debug.Log("Runtime Instantiate Using Cached Model");
			// The clone is detached and reset to the origin at half scale, whatever transform the
			// cached model had.
			GameObject e = Instantiate(CachedModels[ModelID].Model);
			e.transform.parent = null;
			e.transform.position = Vector3.zero;
			e.transform.rotation = Quaternion.identity;
			e.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			e.name = Name;
			e.tag = "Visualisation";

			CopyProperties(e, o);

			Created.Add(new ObjectIndex(AssetID, e));
			return e;
		}

		Debug.Log("We're going to need to download this model before we can begin!");

		// Model not cached: a plain cube stands in, left untagged, on its default layer and
		// outside Created.
		GameObject f = GameObject.CreatePrimitive(PrimitiveType.Cube);
		Identity d = f.AddComponent<Identity>();
		d.Name = Name;
		d.Description = "Created At Runtime!";
		d.ARDIID = AssetID;
		d.TagName = "";

		return f;
	}
	private bool Updating = false;
	private int InitialTotal = 0;
	private void Start()
	{
		// The VR-only UI is shown only when XR is enabled and a device is present.
		if (UnityEngine.XR.XRSettings.enabled && UnityEngine.XR.XRDevice.isPresent)
		{
			VEUI.SetActive(true);
		}

		// The InterScene asset is used only when a server URL was passed over; otherwise
		// AroundAsset keeps its current value, and Load opens the asset chooser if that is -1.
		InterScene Target = InterScene.Get();
		if (Target.ServerURL != "")
		{
			AroundAsset = Target.AssetNumber;
		}

		Bob = this;
		ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		// Load runs only when the data core already holds a server address.
		if (ServerName != null && ServerName != "")
			Load();
	}
	public Texture Black;
	public Texture White;
	private float FadeIn = -1f;
	private bool EnvironmentsLoaded = false;
	GameObject FocusTarget;
	private bool AnySubscriptions;
	private bool Faded = false;
	private bool AwaitingFade = false;
	public bool IgnoreNoLive = false;
	private bool PlacementCorrected = false;
	private bool Established;
	private bool Complete = false;
	XmlDocument LoadingDoc;
	private bool ConfigLoaded = false;
	private bool EnvLoaded = false;
	private bool RelationshipsAdded;
	private bool ObjectsShown;
	private DynamicServerSource DSS;
	private bool ConstructionStarted;
	private bool WaitingForLiveData = false;
	public Material LevelMaterial;
	public Material LevelMaterialUV2;
	private bool DynamicPositions = false;
	private bool TextureLoading = false;
	private bool AllDone = false;
	private bool AlertsAdded = false;

	/// <summary>
	/// Handles out-of-band server messages registered in Load. Value starts with the asset ID,
	/// followed by '&gt;'-separated fields; Code picks the action. Returns true when the message
	/// was acted on; unknown codes, a pchange for an asset not in the scene, bad number formats and
	/// any exception give false.
	/// </summary>
	private bool ARDIMessage(string Code, string Value)
	{
		try
		{
			//parse value
			string[] parts = Value.Split('>');
			// A non-numeric asset ID throws here and is caught at the end, returning false.
			int AssetID = int.Parse(parts[0]);
			if (Code == "pchange")
			{
				//check asset is created in the scene
				GameObject o = null;
				foreach (ObjectIndex i in Created)
				{
					if (i.ID == AssetID)
					{
						o = i.G;
						break;
					}
				}

				//asset does exist...
				if (o != null)
				{
					// pchange layout is assetID>propertyID>value|..., so "12>3>Open|x" sets the
					// matching ENUM variable on asset 12 to "Open".
					int ID = int.Parse(parts[1]);
					string pName = "";
					string pType = "";
					Debug.LogWarning("Property Manually Changed On Asset " + AssetID);

					//set the changed value in scene
					foreach (ARDIServer.Prop s in Srv.ARDIProperties)
					{
						if (s.ID == ID)
						{
							pName = s.Name;
							pType = s.Type;
						}
					}

					foreach (SharedVariable s in o.GetComponents<SharedVariable>())
					{
						// Only ENUM properties are applied; other types still return true but
						// leave the variables unchanged.
						if (s.Name == pName && pType == "ENUM")
						{
							string[] parts2 = parts[2].Split('|');
							s.Value = parts2[0];
						}
					}
					return true;
				}
			}
			if (Code == "moved")
			{
				Debug.LogWarning("Moved - Triggering A Possible Asset Reload On " + AssetID);
				GameObject o = null;
				foreach (ObjectIndex i in Created)
				{
					if (i.ID == AssetID)
					{
						o = i.G;
						break;
					}
				}

				// moved layout is assetID>x,y,z|sx,sy,sz[|rx,ry,rz]; the rotation part is optional
				// and defaults to identity.
				Vector3 Pos = Vector3.zero, Scale = Vector3.one; 
				Quaternion Rot = Quaternion.identity;
				string[] parts2 = parts[1].Split('|');
				string[] parts3 = parts2[0].Split(',');


				//get the location details
				try
				{
					// Server Y and Z are swapped into Unity's Y-up axes: "10,5,2" becomes (10, 2,
					// 5), and with InvertY the Z becomes -5.
					Pos = new Vector3(float.Parse(parts3[0]), float.Parse(parts3[2]), float.Parse(parts3[1]));
					if (InvertY)
					{
						Pos.z = -Pos.z;
					}
					parts3 = parts2[1].Split(',');
					Scale = new Vector3(float.Parse(parts3[0]), float.Parse(parts3[1]), float.Parse(parts3[2]));
					if (parts2.Length > 2)
					{
						parts3 = parts2[2].Split(',');
						Rot = Quaternion.Euler(new Vector3(float.Parse(parts3[0]), float.Parse(parts3[1]), float.Parse(parts3[2])));
					}
				}
				catch
				{
					return false;
				}
				//error in message - something not valid
				if (Scale.x == 0 || Scale.y == 0 || Scale.z == 0)
				{
					// Any zero scale component rejects the message before anything in the scene
					// changes.
					return false;
				}

				if (o == null)	//not currently in the scene, if it should have been, reload it
				{
					// The null object is passed through as-is; only the asset ID identifies what
					// to load.
					UpdateInPlace(o, AssetID);
				}
				else	//update the position if not missing
				{
					try
					{
						// Rotation is applied before the bounds are measured, so the size used
						// below reflects the new orientation.
						o.transform.rotation = Rot;
						Bounds BoundingBox = GetRendererBoundsFor(o);
						// Scale is a target size, so it is divided by the current renderer bounds
						// size: bounds 2 wide with Scale.x 4 gives localScale.x 2.
						Vector3 BoundsMultiplier = new Vector3(1f / (BoundingBox.extents.x * 2f), 1f / (BoundingBox.extents.y * 2f), 1f / (BoundingBox.extents.z * 2f));
						// Subtracting EnvBoundMin, whose Z was already negated when InvertY is
						// set, makes the server position relative to the environment's minimum
						// corner.
						o.transform.position = Pos - EnvBoundMin;
						o.transform.localScale = new Vector3(Scale.x * BoundsMultiplier.x, Scale.y * BoundsMultiplier.y, Scale.z * BoundsMultiplier.z);
					}
					catch (System.Exception exc)
					{
						Debug.LogError("Exception During Position Change: " + exc.Message + " / " + exc.StackTrace);
					}
				}
				return true;
			}
			if (Code == "achange")
			{
				Debug.LogWarning("Asset Changed - Forcing Reload On " + AssetID);
				GameObject o = null;
				foreach (ObjectIndex i in Created)
				{
					if (i.ID == AssetID)
					{
						o = i.G;
						break;
					}
				}

				if (o != null)
				{
					// Changes for assets not in the scene are ignored but still reported as
					// handled; bchange and modelchange behave the same way.
					UpdateInPlace(o, AssetID);
				}

				return true;
			}
			if (Code == "bchange")
			{
				Debug.LogWarning("Asset Behaviours Changed On " + AssetID);
				GameObject o = null;
				foreach (ObjectIndex i in Created)
				{
					if (i.ID == AssetID)
					{
						o = i.G;
						break;
					}
				}

				if (o != null)
				{
					UpdateInPlace(o, AssetID);
				}

				return true;
			}
			if (Code == "reload")
			{
				Debug.LogWarning("Forcing Full Scene Reload");

				// reload only logs; nothing in the scene is rebuilt here.
				return true;
			}
			if (Code == "modelchange")
			{
				Debug.LogWarning("3D Model Changed On " + AssetID);

				GameObject o = null;
				foreach (ObjectIndex i in Created)
				{
					if (i.ID == AssetID)
					{
						o = i.G;
						break;
					}
				}

				if (o != null)
				{
					UpdateInPlace(o, AssetID);
				}

				return true;
			}
		}catch
		{

		}
		return false;
	}
	/// <summary>
	/// Entry point for a build. When a DynamicServerSource exists it is disabled and ARDIMessage is
	/// registered on it; then Load opens the asset chooser, starts GetObjectEnvironment, or, when
	/// already initialised, reloads the Virtual Environment scene.
	/// </summary>
	private void Load()
	{
		if (Srv == null)
		{
			Srv = DataCore.GetCore().GetComponent<ARDIServer>();
		}

		ServerName = Srv.WebURL;

		DynamicServerSource d = DataCore.GetCore().GetComponent<DynamicServerSource>();
		if (d != null)
		{
			d.enabled = false;
			d.RegisterOOBHandler(new DynamicServerSource.OOBHandlerFunction(ARDIMessage));
		}

		if (!Initialised)
		{
			if (AroundAsset == -1)
			{
				//fall back to asset selection UI
				if (!ChooseAsset)
				{
					ConnectionDetails.SetMessage("Locating Asset");
					ChooseAsset = true;
					ChooseAssetUI.gameObject.SetActive(true);
				}
				return;
			}

			if (ServerName == "")
			{
				// Empty server name: borrow the address of the live connection if there is one.
				if (d == null)
				{
					Srv = DataCore.GetCore().GetComponent<ARDIServer>();
				}

				//we are currently connected, make use of that
				if (d != null)
				{
					if (Srv.Connected)
					{
						Debug.Log("Is Connected. Using Server Name " + Srv.WebURL);
						ServerName = Srv.WebURL;
					}
				}
			}
			if (ServerName != "")
			{
				// Switching to a different server destroys the previous environment; the first
				// load, with LastServerName empty, destroys nothing.
				if (ServerName != LastServerName)
				{
					if (LastServerName != "")
					{
						Debug.LogError("Detected New Server Load!");
						Destroy(Environment);

					}

					LastServerName = ServerName;
				}

				// Set before the request finishes; GetObjectEnvironment clears it on a connection
				// error so Load can run again.
				Initialised = true;
				Debug.Log("Loading Data From Server " + ServerName);
				StartCoroutine(GetObjectEnvironment());
			}
			else
			{
				Debug.Log("Server Name Not Set!");
			}
		}
		else
		{
			Debug.Log("Already Initialised!");
			Application.LoadLevel("Virtual Environment");
		}
	}

	/// <summary>
	/// This is where we retrieve information about the environment, so that we can load it and use that information to chain
	/// load the information about the object(s) we're actually interested in
	/// </summary>
	IEnumerator GetObjectEnvironment()
	{
		// Reset so RequestEnvironmentModels, which polls this field, waits for the new answer.
		EnvironmentAsset = -1;

		Debug.Log("Getting Location for Focused Asset: " + "http://" + ServerName + "/api/getassethome?id=" + AroundAsset);
		WWW www = new WWW("http://" + ServerName + "/api/getassethome?id=" + AroundAsset);

		yield return www;

		// A connection failure closes the server link, raises an alert and clears Initialised.
		if (!string.IsNullOrEmpty(www.error))
		{
			DataCore.GetCore().GetComponent<ARDIServer>().Close();

			AlarmManager.AddAlert("Connection Failed");

			Debug.LogError("Unable To Connect To Specified Server - " + www.error);
			Initialised = false;
		}

		else
		{
			string ObjEnv = www.text;
			Debug.Log("Object Location: " + ObjEnv);

			XmlDocument d = new XmlDocument();
			d.XmlResolver = null;
			try
			{
				// A parse failure leaves the document empty, so no environment element is found
				// and the no-environment branch below is taken.
				d.LoadXml(ObjEnv);
			}
			catch (System.Exception exc)
			{
				Debug.LogError("Exception Loading XML: " + exc.Message);
				Debug.Log(ObjEnv);
			}
			XmlNodeList items = d.GetElementsByTagName("environment");
			if (items.Count > 0)
			{
				EnvironmentAsset = int.Parse(items[0].Attributes["id"].Value);
				EnvironmentName = items[0].Attributes["name"].Value;
				NameBar.SetActive(true);
				foreach (Transform t in NameBar.transform)
				{
					UnityEngine.UI.Text Txt = t.gameObject.GetComponent<UnityEngine.UI.Text>();
					if (Txt != null)
					{
						Txt.text = EnvironmentName;
					}
				}

				// DisplaySiteNameBar defaults to 1, so the bar starts expanded unless the
				// preference was stored as 0.
				if (PlayerPrefs.GetInt("DisplaySiteNameBar", 1) == 0)
				{
					NameBar.GetComponent<UIToggleDisplay>().Collapse();
				}
				else
				{
					NameBar.GetComponent<UIToggleDisplay>().Expand();
				}

				// Scripts are read only when the main camera carries a DisplayUI.
				if (Camera.main.gameObject.GetComponent <DisplayUI>() != null)
				{
					List<DisplayUI.PlayListItem> SortedList = new List<DisplayUI.PlayListItem>();
					items = d.GetElementsByTagName("script");
					foreach (XmlNode i in items)
					{
						try
						{
							// A script named START in any letter case becomes AutoScript instead
							// of a playlist entry; a script missing either attribute is skipped
							// with an error log.
							if (i.Attributes["name"].Value.ToUpper() == "START")
							{
								AutoScript = i.Attributes["href"].Value;
							}
							else
							{
								PlayUI.PlayListItem Item = new PlayUI.PlayListItem();
								Item.ItemType = PlayUI.PlayListItem.PlayListItemType.Script;
								Item.File = i.Attributes["href"].Value;
								Item.Name = i.Attributes["name"].Value;
								UIPlayList.Playlist.Add(Item);
							}
						}
						catch
						{
							Debug.LogError("Unable To Load Script");
						}
					}

					SortedList.Sort();
					UIPlayList.RefreshList();
				}

				
				if (EnvironmentAsset == -1)
				{
					Debug.LogError("This Asset Does Not Have An Environment!");
				}
				else
				{
					//now we have information about the Environment, we can attempt to load
					//the Environment
					Debug.Log("Loading Environment for Asset ID " + EnvironmentAsset);
					// Both requests start together and run independently; RequestEnvironmentModels
					// asks for objects itself only if ConfigLoaded is already set.
					StartCoroutine(RequestEnvironmentModels(new object[] { EnvironmentAsset }));
					StartCoroutine(RequestSystemDetail(new object[] { EnvironmentAsset }));
				}
			}
			else if (EnvironmentAsset == -1)
			{
				// No environment element: environments are marked loaded with none pending, and
				// only system detail is requested, using the fixed ID 5.
				Debug.LogError("This Asset Does Not Have An Environment");
				Debug.Log("Loading System Information For Asset Without Environment...");
				EnvironmentAsset = 5;
				EnvironmentsLoaded = true;
				EnvironmentsToLoad = 0;
				StartCoroutine(RequestSystemDetail(new object[] { EnvironmentAsset }));
				
			}
		}
	}
	/// <summary>
	/// Fetches environment detail for the ID in para[0] and turns it into bounds, axis and speed
	/// settings plus loaders for each level. Bad bounds, yaxis or vrheight values are skipped and
	/// keep their defaults; physicalextents and levels are read without a guard.
	/// </summary>
	private IEnumerator RequestEnvironmentModels(object[] para)
	{
		int ID = (int)para[0];

		while (EnvironmentAsset == -1)
		{
			// Polls every 0.1 s until GetObjectEnvironment has set EnvironmentAsset.
			yield return new WaitForSeconds(0.1f);
		}

		Debug.Log("Requesting Environment - http://" + ServerName + "/api/getenvdetail?id=" + ID);

		WWW www = new WWW("http://" + ServerName + "/api/getenvdetail?id=" + ID);

		yield return www;

		Debug.LogWarning("Loaded Environment Detail: " + www.text);

		XmlDocument x = new XmlDocument();
		x.XmlResolver = null;
		x.LoadXml(www.text);

		XmlNodeList item = x.GetElementsByTagName("physicalextents");

		//set environment scaling
		string[] parts = item[0].InnerText.Split(',');

		try
		{
			EnvironmentScaling = new Vector3(
				float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2])
			);
		}
		catch
		{
			EnvironmentScaling = new Vector3(1f, 1f, 1f);
			NativeScaling = true;
		}
		//set boundary data for constraints
		EnvBoundMin = new Vector3(0f, 0f, 0f);
		EnvBoundSize = new Vector3(0f, 0f, 0f);
		item = x.GetElementsByTagName("bounds");
		try
		{
			foreach (XmlNode n in item[0].ChildNodes)
			{
				// The server's 2D Y becomes Unity's Z: miny and height fill the z components, and
				// EnvBoundSize.y stays 0.
				if (n.Name == "minx") EnvBoundMin.x = float.Parse(n.InnerText);
				if (n.Name == "miny") EnvBoundMin.z = float.Parse(n.InnerText);
				if (n.Name == "width") EnvBoundSize.x = float.Parse(n.InnerText);
				if (n.Name == "height") EnvBoundSize.z = float.Parse(n.InnerText);
			}
		}
		catch
		{

		}

		item = x.GetElementsByTagName("yaxis");
		try
		{
			YAxis = item[0].InnerText;
		}
		catch
		{

		}

		string VRHeight = "1.8";
		item = x.GetElementsByTagName("vrheight");
		try
		{
			VRHeight = item[0].InnerText;
		}
		catch
		{ }
		try
		{
			// HumanScaling falls back to 1.8 both when vrheight is absent and when it is not a
			// number.
			HumanScaling = float.Parse(VRHeight);
		}
		catch
		{
			HumanScaling = 1.8f;
		}
		EnvironmentConstraints ConstraintsManager = DataCore.GetCore().GetComponent<EnvironmentConstraints>();
		EnvironmentConstraints.OffsetX = EnvBoundMin.x;
		EnvironmentConstraints.OffsetY = EnvBoundMin.z;
		EnvironmentConstraints.Width = EnvBoundSize.x;
		EnvironmentConstraints.Height = EnvBoundSize.z;
		EnvironmentConstraints.YUp = true;
		if (YAxis == "down")
		{
			EnvironmentConstraints.YUp = false;
			InvertY = true;
		}
		// With a downward Y axis the Z minimum is negated, matching the Z flip that ARDIMessage
		// applies to positions.
		if (InvertY)
		{
			EnvBoundMin.z = -EnvBoundMin.z;
		}

		//set orbit camera flying speed
		OrbitalCamera o = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
		if (o != null)
		{
			// Flight speed scales with the smaller floor dimension: 200 by 100 gives 100 / 50 = 2.
			o.FlightSpeed = Mathf.Min(EnvironmentConstraints.Height, EnvironmentConstraints.Width) / 50f;
		}
		if (VR.Mode == VR.VRMode.steamvr)
		{
			VRNavigation v = VR.Cam.transform.parent.gameObject.GetComponentInChildren<VRNavigation>();
			// VR speed also divides by HumanScaling: 100 / (25 * 1.8) is about 2.22, and
			// acceleration is 1.5 times that, about 3.33.
			v.MaxSpeed = Mathf.Min(EnvironmentConstraints.Height, EnvironmentConstraints.Width) / (25f * HumanScaling);
			v.MaxAcc = v.MaxSpeed * 1.5f;
		}

		//load all the layers
		item = x.GetElementsByTagName("levels");

		int count = -1;
		bool Loaded = false;
		// Every level node counts toward EnvironmentsToLoad, whichever loader handles it.
		EnvironmentsToLoad = item[0].ChildNodes.Count;
		foreach (XmlNode i in item[0].ChildNodes)
		{
			count++;
			Vector3 Offsets = Vector3.zero;
			object[] EnvItem = new object[5];
			EnvItem[0] = EnvironmentAsset;
			// A level of '*' gets no layer ID; otherwise the ID defaults to its 1-based position
			// and is replaced by the id attribute when that parses.
			if (i.InnerText == "*")
			{
				EnvItem[1] = null;
			}
			else
			{
				EnvItem[1] = count + 1;
				try
				{
					EnvItem[1] = int.Parse(i.Attributes["id"].Value);
				}
				catch
				{

				}
			}
			// Level text and the options attribute are joined with '|', so a type keyword can sit
			// in either: text "fbx" with options "photo" yields the tokens fbx and photo.
			string Options = i.InnerText;
			try
			{
				XmlNode Attrib = i.Attributes.GetNamedItem("options");
				if (Attrib != null)
				{
					Options += "|" + Attrib.Value;
				}
			}
			catch
			{

			}

			// Attribute z sets the level height, offsetx and offsety fill x and y; a missing or
			// bad attribute leaves 0.
			try{ Offsets.z = float.Parse(i.Attributes["z"].Value); }catch{}
			float LevelZ = Offsets.z;
			try
			{
				Offsets.x = float.Parse(i.Attributes["offsetx"].Value);
			}
			catch { }
			try
			{
				Offsets.y = float.Parse(i.Attributes["offsety"].Value);
			}
			catch { }

			EnvItem[2] = Options;
			EnvItem[3] = i.InnerText;
			EnvItem[4] = Offsets;
			XmlNode n = i.Attributes.GetNamedItem("hidden");
			if (n != null && n.Value == "true")
			{
				HiddenLevels.Add(i.InnerText);
			}

			bool ModelHasBeenSelected = false;
			string[] elems = Options.Split('|');
			// Each matching token starts its own loader, so one level can produce several objects;
			// levels with no known token fall back to RequestEnvironmentModel.
			foreach (string s in elems)
			{
				if (s == "photomap")
				{
					// The texture layer comes from id, or from duplicateof when present, letting
					// several levels share one downloaded image.
					int Target = int.Parse(i.Attributes["id"].Value);
					XmlNode Attrib = i.Attributes.GetNamedItem("duplicateof");
					if (Attrib != null)
					{
						Target = int.Parse(Attrib.Value);
					}
					float FScaling = 1f;
					XmlNode Attrib2 = i.Attributes.GetNamedItem("scale");
					if (Attrib2 != null)
					{
						FScaling = float.Parse(Attrib2.Value);
					}
					PrepareMap(ID, Target, LevelZ, i.InnerText, FScaling);
					ModelHasBeenSelected = true;
				}
				if (s == "photo")
				{
					int Target = int.Parse(i.Attributes["id"].Value);
					XmlNode Attrib = i.Attributes.GetNamedItem("duplicateof");
					if (Attrib != null)
					{
						Target = int.Parse(Attrib.Value);
					}
					float FScaling = 1f;
					XmlNode Attrib2 = i.Attributes.GetNamedItem("scale");
					if (Attrib2 != null)
					{
						FScaling = float.Parse(Attrib2.Value);
					}
					PreparePhoto(ID, Target, LevelZ, i.InnerText, FScaling);
					ModelHasBeenSelected = true;
				}
				if (s == "svgmap")
				{
					// SVG levels get the environment height added to their y offset before the
					// offsets are stored in EnvItem[4].
					Offsets.y += EnvironmentConstraints.Height;
					EnvItem[4] = Offsets;
					StartCoroutine(RequestSVGModel(EnvItem));
					Offsets.z -= EnvironmentConstraints.Height;
					ModelHasBeenSelected = true;
				}
				if (s == "ply")
				{
					StartCoroutine(RequestPLYModel(EnvItem));
					Offsets.z -= EnvironmentConstraints.Height;
					ModelHasBeenSelected = true;
				}
				if (s == "fbx")
				{
					StartCoroutine(RequestFBXModel(EnvItem));
					Offsets.z -= EnvironmentConstraints.Height;
					ModelHasBeenSelected = true;
				}
				if (s == "obj")
				{
					StartCoroutine(RequestOBJModel(EnvItem));
					Offsets.z -= EnvironmentConstraints.Height;
					ModelHasBeenSelected = true;
				}
			}
			Loaded = true;
			if (!ModelHasBeenSelected)
			{
				StartCoroutine(RequestEnvironmentModel(EnvItem));
			}
		}

		if (!Loaded)
		{
			// With no levels, environments count as loaded straight away.
			EnvironmentsLoaded = true;
		}
		
		Debug.Log("Considering Loading Objects After Loading Environment(s)");
		// Objects are requested here only if config has already loaded; otherwise this coroutine
		// leaves them alone.
		if (ConfigLoaded)
		{
			Debug.Log("  Loading Objects...");
			StartCoroutine(RequestEnvironmentDetails());
		}

	}
	private int InPlaceLoading = 0;
	/// <summary>
	/// Builds a flat raster map level as a plane sized to the environment bounds, registers it with
	/// EnvironmentObjects and the level UI, and queues its texture URL for LoadMapTexture instead
	/// of downloading it now.
	/// </summary>
	private GameObject PrepareMap(int env, int lyr, float Z, string Name, float Scaling = 1f)
	{
		GameObject g = GameObject.CreatePrimitive(PrimitiveType.Plane);
		g.GetComponent<Collider>().enabled = false;
		// EnvBoundSize.y is 0 after the bounds parse, so the y scale falls back to 1 to avoid a
		// zero scale.
		Vector3 MapScaling = new Vector3(EnvBoundSize.x, EnvBoundSize.y, EnvBoundSize.z);
		if (MapScaling.y == 0)
		{
			MapScaling.y = 1;
		}
		if (YAxis == "down")
		{
			MapScaling.z = -MapScaling.z;
		}
		MapScaling *= Scaling;
		// Unity's plane is 10 by 10 units and centred, hence the halving for position and /10 for
		// scale: bounds 200 by 100 give position (100, Z, 50) and scale (20, 0.1, 10). A downward
		// Y axis moves the centre to negative Z while Abs keeps the scale positive.
		g.transform.position = new Vector3(MapScaling.x / 2f, Z, MapScaling.z / 2f);
		g.transform.localScale = new Vector3(MapScaling.x / 10f, MapScaling.y / 10f, Mathf.Abs(MapScaling.z) / 10f);
		g.transform.localRotation = Quaternion.Euler(0, 180, 0);
		g.name = Name;
		g.layer = UnfadedLayer;

		Debug.Log("Layer " + lyr + " is a MAP rather than a 3D model");
		g.tag = "Environment";
		EnvironmentObjects.Add(g);

		LevelControl.GetComponent<LevelUI>().AddLevel(g, g.name, LevelUI.LevelDetail.LayerType.image);

		g.GetComponent<MeshRenderer>().materials = new Material[] { RasterMapMaterial };
		Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);


		//Let's try and fetch the map ahead instead
		if (PhotoMapTextures == null)
		{
			PhotoMapTextures = new Dictionary<string, List<GameObject>>();
		}

		// The URL is built from env and layer, so levels pointing at the same layer share one
		// entry.
		string TextureSource = "http://" + ServerName + "/media/layouts/" + env + "/" + lyr + ".png";

		if (PhotoMapTextures.ContainsKey(TextureSource))
		{
			PhotoMapTextures[TextureSource].Add(g);
		}
		else
		{
			List<GameObject> l = new List<GameObject>();
			l.Add(g);
			PhotoMapTextures.Add(TextureSource, l);
		}

		// Counts this plane as a finished part, which may start the texture download.
		FinishedLoadingEnvironmentPart();

		return g;
	}
	/// <summary>
	/// The completion steps run only when the counts match exactly; LoadMapTexture then covers
	/// every plane queued up to that point.
	/// </summary>
	private void FinishedLoadingEnvironmentPart()
	{
		if (EnvironmentsToLoad == EnvironmentObjects.Count)
		{
			Debug.Log("All Environments Done");
			EnvironmentsLoaded = true;
			AllEnvironmentsComplete();
			StartCoroutine(LoadMapTexture());
		}
	}
	/// <summary>
	/// Same as PrepareMap but for photo levels, with PhotoMapMaterial and the photo layer type.
	/// Here Scaling is applied after the position is set, so it resizes around the unscaled centre:
	/// width 200 with scale 2 gives centre x 100 and width 400, spanning -100 to 300, where
	/// PrepareMap would centre at 200.
	/// </summary>
	private GameObject PreparePhoto(int env, int lyr, float Z, string Name, float Scaling = 1f)
	{
		GameObject g = GameObject.CreatePrimitive(PrimitiveType.Plane);
		g.GetComponent<Collider>().enabled = false;
		Vector3 MapScaling = new Vector3(EnvBoundSize.x, EnvBoundSize.y, EnvBoundSize.z);
		if (MapScaling.y == 0)
		{
			MapScaling.y = 1;
		}
		if (YAxis == "down")
		{
			MapScaling.z = -MapScaling.z;
		}
		g.transform.position = new Vector3(MapScaling.x / 2f, Z, MapScaling.z / 2f);

		MapScaling *= Scaling;

		g.transform.localScale = new Vector3(MapScaling.x / 10f, MapScaling.y / 10f, Mathf.Abs(MapScaling.z) / 10f);
		g.transform.localRotation = Quaternion.Euler(0, 180, 0);
		g.name = Name;
		g.layer = UnfadedLayer;

		Debug.Log("Layer " + lyr + " is a MAP rather than a 3D model");
		g.tag = "Environment";
		EnvironmentObjects.Add(g);

		LevelControl.GetComponent<LevelUI>().AddLevel(g, Name, LevelUI.LevelDetail.LayerType.photo);

		g.GetComponent<MeshRenderer>().materials = new Material[] { PhotoMapMaterial };
		Debug.Log("Environment Load Complete - " + EnvironmentObjects.Count);

		//Let's try and fetch the map ahead instead
		if (PhotoMapTextures == null)
		{
			PhotoMapTextures = new Dictionary<string, List<GameObject>>();
		}

		string TextureSource = "http://" + ServerName + "/media/layouts/" + env + "/" + lyr + ".png";

		if (PhotoMapTextures.ContainsKey(TextureSource))
		{
				PhotoMapTextures[TextureSource].Add(g);
		}
		else
		{
			List<GameObject> l = new List<GameObject>();
			l.Add(g);
			PhotoMapTextures.Add(TextureSource, l);
		}

		FinishedLoadingEnvironmentPart();

		return g;
	}
	/// <summary>
	/// Downloads each distinct texture URL one after another and applies it to every plane
	/// registered for it. Setting the texture through Renderer.material gives each plane its own
	/// material instance holding the shared texture.
	/// </summary>
	private IEnumerator LoadMapTexture()
	{


		if (PhotoMapTextures != null)
		{
			foreach (KeyValuePair<string, List<GameObject>> Keys in PhotoMapTextures)
			{
				string k = Keys.Key;

				Debug.Log("Getting Environment Texture: " + k);
				WWW www = new WWW(k);
				yield return www;
				Texture2D t = www.texture;
				// Compresses in high-quality mode and raises anisotropic filtering for planes seen
				// at shallow angles.
				t.Compress(true);
				t.anisoLevel = 4;

				foreach (GameObject v in Keys.Value)
				{
					v.GetComponent<Renderer>().material.SetTexture("_MainTex", t);
				}
			}
		}
	}
}
