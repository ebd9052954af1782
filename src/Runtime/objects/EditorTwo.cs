/*
 * An in-scene Unity editor for selecting, placing, nudging and AR-tagging environment assets and
 * saving each change to the server. Update reads mouse and keyboard input and drives a small state
 * machine (Tweaking, Placing, ARPlacing, Connecting). OnGUI draws the selection panel and the
 * unplaced-asset list, and its buttons start those states. Transform changes are sent as form
 * posts from coroutines, either at once or after a half-second wait. The list of unplaced assets
 * is fetched once the server connection reports Connected.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.EventSystems;

public class EditorTwo : MonoBehaviour
{
	/// <summary>
	/// The asset being edited; the selection, zoom, placement and save paths all read it, and most
	/// of them expect it to be non-null.
	/// </summary>
	GameObject SelectedAsset;
	public GameObject ARMarkerPrefab;
	GameObject ARMarkerInstance;
	Camera PerspectiveCam;
	public Camera OrthoCam;
	Camera ActiveCam;
	public LayerMask PlacementHitMask;
	/// <summary>
	/// Starts as Perspective (the enum's zero value), which matches Start making the perspective
	/// camera the active one.
	/// </summary>
	CameraMode CamMode;
	CurrentAction Action;
	string[] TweakOptions;
	TweakType CurrentTweak;
	MarkerDetail MD;
	Identity SelectedIdent;
	bool LoadingData;
	bool LoadedUnplaced;
	ARDIServer Connection;
	bool ZoomedIn;
	int ElementMode;
	Material Original;
	Vector3 InitialScale;
	int OriginalLayer;
	public Material PlacementMaterial;
	bool HasAR;
	List<UnplacedAsset> Unplaced;

	/// <summary>
	/// The camera's local offset from its pivot before zooming in; zooming out restores it with the
	/// pivot back at the origin.
	/// </summary>
	Vector3 PreZoom = new Vector3(0, 20, 0);
	/// <summary>
	/// Shared by the placement preview and the AR marker; it records whether the object being
	/// dragged currently has its renderers on.
	/// </summary>
	bool Visible = true;
	/// <summary>
	/// -1 means no save is waiting; any other value is the Time.time at which SaveDetails should
	/// run.
	/// </summary>
	float PendingSaveTimer = -1;

	/// <summary>
	/// One entry from the server's unplaced-items XML, shown as a button in the right-hand list.
	/// </summary>
	class UnplacedAsset
	{
		public string Name;
		public int ID;
		public int Skin;
		public int Model;
	}

	enum CameraMode
	{
		Perspective,
		Top,
		Right,
		Front
	}

	/// <summary>
	/// Tweaking is the default state and the only one in which clicks select assets and keyboard
	/// tweaks apply.
	/// </summary>
	enum CurrentAction
	{
		Tweaking,
		Placing,
		ARPlacing,
		ARScaling,
		Connecting
	}

	/// <summary>
	/// The grid in OnGUI maps index 0 "Move" to position, 1 "Size" to scaling and 2 "Rotate" to
	/// rotation; none means no grid cell has been picked since the last zoom-in.
	/// </summary>
	enum TweakType
	{
		none,
		position,
		rotation,
		scaling
	}

	/// <summary>
	/// Assumes the DataCore object carries an ARDIServer and that this object carries the
	/// perspective Camera.
	/// </summary>
	void Start()
	{
		Connection = DataCore.GetCore().GetComponent<ARDIServer>();
		PerspectiveCam = GetComponent<Camera>();
		ActiveCam = PerspectiveCam;
		// The order here fixes the SelectionGrid indices that OnGUI maps to tweak types.
		TweakOptions = new string[3];
		TweakOptions[0] = "Move";
		TweakOptions[1] = "Size";
		TweakOptions[2] = "Rotate";
	}

	void Update()
	{
		// LoadedUnplaced is set before the request starts so only one fetch runs;
		// GetObjectEnvironment sets it back to false on an error, so the fetch is retried on a
		// later frame.
		if (!LoadedUnplaced && Connection.Connected)
		{
			LoadedUnplaced = true;
			LoadUnplacedAssetList();
		}

		// Saves once the wait set by SavePending has passed. Each new tweak pushes the time
		// further out, so a drag held for two seconds is saved once, about 0.5s after the last
		// change.
		if (PendingSaveTimer != -1 && PendingSaveTimer < Time.time)
			SaveDetails();

		// Input.mousePosition has its origin at the bottom-left and the GUI rects passed to
		// BlockoutRect have theirs at the top-left, so y is flipped before the test. When the test
		// fails, any preview is hidden and no editing input is handled this frame.
		if (!ControlSystem.BlockoutTest(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
		{
			if (Action == CurrentAction.Placing && Visible)
			{
				MakeVisible(SelectedAsset, false);
				Visible = false;
			}
			if (Action == CurrentAction.ARPlacing && Visible)
			{
				MakeVisible(ARMarkerInstance, false);
				Visible = false;
			}
			return;
		}

		if (Action == CurrentAction.Placing && !Visible)
		{
			MakeVisible(SelectedAsset, true);
			Visible = true;
		}
		if (Action == CurrentAction.ARPlacing && !Visible)
		{
			ARMarkerInstance.SetActive(true);
			MakeVisible(ARMarkerInstance, true);
			Visible = true;
		}

		RaycastHit Hit;
		if (Action == CurrentAction.Tweaking && Input.GetMouseButtonDown(0))
		{
			// Clicks on layer 11 are ignored. A pending save is flushed before the selection
			// changes, because SaveDetails reads whatever SelectedAsset is at that moment.
			// Clicking the asset that is already selected zooms in on it.
			if (Physics.Raycast(ActiveCam.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0)), out Hit, 50000))
			{
				if (Hit.collider.gameObject.layer == 11)
					return;

				if (SelectedAsset != null && PendingSaveTimer != -1)
					SaveDetails();

				if (Hit.collider.gameObject != SelectedAsset)
				{
					MD = Hit.collider.gameObject.GetComponent<MarkerDetail>();
					SelectedIdent = Hit.collider.gameObject.GetComponent<Identity>();
					SelectedAsset = Hit.collider.gameObject;
					HasAR = SelectedAsset.GetComponent<HasARTag>() != null;
					if (ARMarkerInstance != null)
					{
						Destroy(ARMarkerInstance);
						ARMarkerInstance = null;
					}
				}
				else if (!ZoomedIn)
				{
					ZoomIn();
				}
			}
		}

		if (Action == CurrentAction.Placing)
		{
			RaycastHit PlaceHit;
			if (Physics.Raycast(ActiveCam.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0)), out PlaceHit, 50000, PlacementHitMask))
			{
				if (!Visible)
				{
					MakeVisible(SelectedAsset, true);
					Visible = true;
				}
				SelectedAsset.transform.position = PlaceHit.point;
				// LookRotation points the object's forward axis along the surface normal. The
				// extra 90° turn about X brings its up axis onto the normal instead, so the asset
				// stands upright on the surface it hits.
				SelectedAsset.transform.rotation = Quaternion.LookRotation(PlaceHit.normal) * Quaternion.Euler(new Vector3(90, 0, 0));
				// A click commits the placement: the material and layer saved by StartPositioning
				// are put back, the transform is saved at once without the debounce, and the
				// camera frames the asset.
				if (Input.GetMouseButtonDown(0))
				{
					Action = CurrentAction.Tweaking;
					if (SelectedAsset.GetComponent<Renderer>() != null)
						SelectedAsset.GetComponent<Renderer>().material = Original;
					SelectedAsset.layer = OriginalLayer;
					SaveImmediate();
					ZoomIn();
					return;
				}
			}
			else if (Visible)
			{
				MakeVisible(SelectedAsset, false);
				Visible = false;
			}
		}

		if (Action == CurrentAction.ARPlacing)
		{
			RaycastHit ARHit;
			// Works like asset placement but moves the AR marker. A click saves the marker's pose
			// through the AR endpoint.
			if (Physics.Raycast(ActiveCam.ScreenPointToRay(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0)), out ARHit, 50000, PlacementHitMask))
			{
				if (!Visible)
				{
					ARMarkerInstance.SetActive(true);
					Debug.Log("Trying To Make Object Visible!");
					MakeVisible(ARMarkerInstance, true);
					Visible = true;
				}
				ARMarkerInstance.transform.position = ARHit.point;
				ARMarkerInstance.transform.rotation = Quaternion.LookRotation(ARHit.normal) * Quaternion.Euler(new Vector3(90, 0, 0));
				if (Input.GetMouseButtonDown(0))
				{
					Action = CurrentAction.Tweaking;
					SaveARImmediate();
					return;
				}
			}
			else if (Visible)
			{
				MakeVisible(ARMarkerInstance, false);
				Visible = false;
			}
		}

		// Right-click flushes a pending save, then drops the selection and any AR marker.
		if (Input.GetMouseButtonDown(1))
		{
			if (PendingSaveTimer != -1)
				SaveDetails();
			SelectedIdent = null;
			MD = null;
			SelectedAsset = null;
			if (ARMarkerInstance != null)
			{
				Destroy(ARMarkerInstance);
				ARMarkerInstance = null;
			}
		}

		// Ties the orthographic view size to the perspective camera's distance from its pivot, so
		// zooming in also tightens the ortho views.
		OrthoCam.orthographicSize = PerspectiveCam.transform.localPosition.magnitude;

		if (SelectedAsset != null && ZoomedIn)
		{
			bool TypingInField = false;
			// Arrow and WASD input is ignored while a UI InputField has focus, so typing is not
			// read as nudges.
			if (EventSystem.current.currentSelectedGameObject != null && EventSystem.current.currentSelectedGameObject.GetComponent<UnityEngine.UI.InputField>() != null)
				TypingInField = true;

			if (Action == CurrentAction.Tweaking && !Scenario.LockKeyboard && !TypingInField)
			{
				float Horizontal = Input.GetAxis("Horizontal");
				float Vertical = Input.GetAxis("Vertical");
				ControlSystem.ConsumeKeyboardInput();
				if (Horizontal != 0 || Vertical != 0)
				{
					if (CurrentTweak == TweakType.position)
					{
						// Moves a fixed 0.05 units per frame along the asset's own right and up
						// axes, not scaled by frame time.
						SelectedAsset.transform.localPosition += SelectedAsset.transform.right * Horizontal * 0.05f;
						SelectedAsset.transform.localPosition += SelectedAsset.transform.up * Vertical * 0.05f;
						SavePending();
					}
					if (CurrentTweak == TweakType.scaling)
					{
						// Multiplicative per frame: Horizontal = 1 at deltaTime 0.02 gives 1.02,
						// so holding the key grows the asset about 2% per frame. Negative input
						// shrinks it.
						float Factor = 1 + (Horizontal + Vertical) * Time.deltaTime;
						SelectedAsset.transform.localScale *= Factor;
						SavePending();
					}
					if (CurrentTweak == TweakType.rotation)
					{
						// Turns about the local Y axis at 12° per second at full input, e.g. 0.02s
						// × 12 = 0.24° in one frame.
						float Amount = (Horizontal + Vertical) * Time.deltaTime;
						SelectedAsset.transform.Rotate(new Vector3(0, Amount * 12, 0));
						SavePending();
					}
				}
			}
		}
	}

	/// <summary>
	/// Leaving Perspective turns off the perspective camera. An ortho view is placed 20 units from
	/// the camera pivot along the chosen axis and looks back toward it.
	/// </summary>
	void SelectCamera(CameraMode CM)
	{
		if (CM == CamMode)
			return;

		if (CamMode == CameraMode.Perspective)
			PerspectiveCam.enabled = false;

		if (CM == CameraMode.Perspective)
		{
			PerspectiveCam.enabled = true;
			OrthoCam.enabled = false;
			CamMode = CM;
			ActiveCam = PerspectiveCam;
			return;
		}

		OrthoCam.enabled = true;
		OrthoCam.transform.position = PerspectiveCam.transform.parent.position;
		switch (CM)
		{
			case CameraMode.Top:
				OrthoCam.gameObject.transform.position += new Vector3(0, 20, 0);
				OrthoCam.gameObject.transform.rotation = Quaternion.Euler(90, 0, 0);
				break;
			case CameraMode.Front:
				OrthoCam.gameObject.transform.position += new Vector3(0, 0, -20);
				OrthoCam.gameObject.transform.rotation = Quaternion.Euler(0, 0, 0);
				break;
			case CameraMode.Right:
				OrthoCam.gameObject.transform.position += new Vector3(-20, 0, 0);
				OrthoCam.gameObject.transform.rotation = Quaternion.Euler(0, 90, 0);
				break;
		}
		ActiveCam = OrthoCam;
		CamMode = CM;
	}

	/// <summary>
	/// Moves the camera pivot onto the asset and backs the camera off by 1.85 × the largest bounds
	/// dimension. For bounds of 2×1×4 the local offset is (0, 0, -7.4). Assets without a Renderer
	/// use a 1-unit box.
	/// </summary>
	void ZoomIn()
	{
		ZoomedIn = true;
		CurrentTweak = TweakType.none;
		PerspectiveCam.transform.parent.position = SelectedAsset.transform.position;
		// Read after the pivot moves, but moving the parent leaves localPosition unchanged, so
		// this is still the pre-zoom offset.
		PreZoom = PerspectiveCam.transform.localPosition;
		Renderer AssetRenderer = SelectedAsset.GetComponent<Renderer>();
		Bounds AssetBounds = AssetRenderer != null ? AssetRenderer.bounds : new Bounds(SelectedAsset.transform.position, Vector3.one);
		PerspectiveCam.transform.localPosition = new Vector3(0, 0, -Mathf.Max(Mathf.Max(AssetBounds.size.x, AssetBounds.size.y), AssetBounds.size.z) * 1.85f);
		Debug.Log("Initial Offset " + PerspectiveCam.transform.parent.rotation);
		// Faces the pivot opposite the asset's rotation, with roll (Z) removed so the view stays
		// level.
		Vector3 Angles = Quaternion.Inverse(SelectedAsset.transform.rotation).eulerAngles;
		Angles.z = 0;
		PerspectiveCam.transform.parent.rotation = Quaternion.Euler(Angles);
		Debug.Log("New Offset " + PerspectiveCam.transform.parent.rotation);

		HasARTag Tag = SelectedAsset.GetComponent<HasARTag>();
		if (Tag != null)
		{
			if (ARMarkerInstance != null)
			{
				Destroy(ARMarkerInstance);
				ARMarkerInstance = null;
			}
			// The marker is posed in world space from the tag's stored values while unparented,
			// then parented to the asset so it keeps that pose and follows the asset afterwards.
			ARMarkerInstance = Instantiate<GameObject>(ARMarkerPrefab);
			ARMarkerInstance.SetActive(true);
			ARMarkerInstance.transform.parent = null;
			ARMarkerInstance.transform.position = Tag.Position;
			ARMarkerInstance.transform.localScale = Tag.Scaling;
			ARMarkerInstance.transform.rotation = Tag.Rotation;
			ARMarkerInstance.transform.parent = SelectedAsset.transform;
			ARMarkerInstance.name = "AR Tag";
		}
	}

	/// <summary>
	/// Puts the editor back into Tweaking; OnGUI hides the panel for as long as the mode is
	/// Connecting.
	/// </summary>
	public void Return()
	{
		Action = CurrentAction.Tweaking;
	}

	void OnGUI()
	{
		if (SelectedIdent != null)
		{
			if (Action == CurrentAction.Connecting)
				return;

			// During placement only a caption and a Cancel button are drawn. Cancelling a
			// placement puts back the material, the layer and the visibility that StartPositioning
			// changed.
			if (Action != CurrentAction.Tweaking)
			{
				GUI.Box(new Rect(10, 10, 120, 60), "");
				string Caption = "Placing";
				if (Action == CurrentAction.ARPlacing)
					Caption = "AR Tagging";
				if (Action == CurrentAction.Connecting)
					Caption = "Connect";
				GUI.Label(new Rect(15, 15, 100, TextSplitter.TotalHeight), Caption);
				if (GUI.Button(new Rect(15, 35, 110, 25), "Cancel"))
				{
					Escapable.Escape();
					if (Action == CurrentAction.Placing)
					{
						if (SelectedAsset.GetComponent<Renderer>() != null)
							SelectedAsset.GetComponent<Renderer>().material = Original;
						SelectedAsset.layer = OriginalLayer;
						MakeVisible(SelectedAsset, true);
						Visible = true;
					}
					Action = CurrentAction.Tweaking;
				}
				ControlSystem.BlockoutRect(new Rect(10, 10, 120, 60));
				return;
			}

			// Panel height is 105 plus the wrapped title height, plus 120 when zoomed and 30 more
			// for the AR button. The same rect is passed to BlockoutRect, which Update tests
			// against the cursor.
			float BoxHeight = 105;
			string Title = TextSplitter.Split(SelectedIdent.Name, 100, GUI.skin.label);
			BoxHeight += TextSplitter.TotalHeight;
			if (ZoomedIn)
			{
				BoxHeight += 120;
				if (HasAR)
					BoxHeight += 30;
			}
			GUI.Box(new Rect(10, 10, 120, BoxHeight), "");
			ControlSystem.BlockoutRect(new Rect(10, 10, 120, BoxHeight));

			float Y = 25 + TextSplitter.TotalHeight;
			GUI.Label(new Rect(15, 15, 100, TextSplitter.TotalHeight), Title);

			if (!ZoomedIn)
			{
				if (GUI.Button(new Rect(15, Y, 110, 25), "Zoom In"))
					ZoomIn();
				Y += 30;
				if (GUI.Button(new Rect(15, Y, 110, 25), "Place"))
					StartPositioning();
				Y += 30;
				if (GUI.Button(new Rect(15, Y, 110, 25), "Cancel"))
					SelectedIdent = null;
			}
			else
			{
				if (GUI.Button(new Rect(15, Y, 110, 25), "Zoom Out"))
				{
					ZoomedIn = false;
					PerspectiveCam.transform.parent.position = new Vector3(0, 0, 0);
					PerspectiveCam.transform.localPosition = PreZoom;
				}
				Y += 30;
				// Placing from the zoomed view also restores the pre-zoom camera, so the placement
				// raycasts come from the overview.
				if (GUI.Button(new Rect(15, Y, 110, 25), "Place"))
				{
					StartPositioning();
					ZoomedIn = false;
					PerspectiveCam.transform.parent.position = new Vector3(0, 0, 0);
					PerspectiveCam.transform.localPosition = PreZoom;
				}
				Y += 30;

				int Selected = 0;
				if (CurrentTweak == TweakType.scaling)
					Selected = 1;
				if (CurrentTweak == TweakType.rotation)
					Selected = 2;
				Selected = GUI.SelectionGrid(new Rect(15, Y, 110, 30 * TweakOptions.Length), Selected, TweakOptions, 1);
				if (Selected == 0)
					CurrentTweak = TweakType.position;
				if (Selected == 1)
					CurrentTweak = TweakType.scaling;
				if (Selected == 2)
					CurrentTweak = TweakType.rotation;
				Y += TweakOptions.Length * 30;
				Y += 8;

				if (GUI.Button(new Rect(15, Y, 110, 25), "Connect"))
				{
					GetComponent<ConnectionEditor>().StartConnecting(SelectedAsset);
					Action = CurrentAction.Connecting;
				}
				if (HasAR)
				{
					Y += 30;
					if (GUI.Button(new Rect(15, Y, 110, 25), "Place AR Tag"))
					{
						gameObject.AddComponent<ARTagger>().TagObject(SelectedAsset);
						StartARPositioning();
					}
				}
			}

			// The preset buttons set an absolute world rotation about Y, which drops any tilt, and
			// queue a debounced save.
			if (CurrentTweak == TweakType.rotation)
			{
				GUI.Box(new Rect(130, 10, 40, 180), "");
				Y = 15;
				if (GUI.Button(new Rect(135, Y, 30, 30), "0"))
				{
					SelectedAsset.transform.rotation = Quaternion.Euler(0, 0, 0);
					SavePending();
				}
				Y += 35;
				if (GUI.Button(new Rect(135, Y, 30, 30), "90"))
				{
					SelectedAsset.transform.rotation = Quaternion.Euler(0, 90, 0);
					SavePending();
				}
				Y += 35;
				if (GUI.Button(new Rect(135, Y, 30, 30), "180"))
				{
					SelectedAsset.transform.rotation = Quaternion.Euler(0, 180, 0);
					SavePending();
				}
				Y += 35;
				if (GUI.Button(new Rect(135, Y, 30, 30), "-90"))
				{
					SelectedAsset.transform.rotation = Quaternion.Euler(0, -90, 0);
					SavePending();
				}
			}
		}

		// Each button creates the asset through OptimisedEnvBuild.Bob.Instantiate, selects it and
		// goes straight into placement mode. Buttons are 32 px apart.
		if (Unplaced != null && Unplaced.Count > 0)
		{
			GUI.Box(new Rect(Screen.width - 120, 0, 120, Screen.height), "");
			int ListY = 10;
			GUI.Label(new Rect(Screen.width - 110, ListY, 100, 30), "Unplaced");
			ListY += 20;
			foreach (UnplacedAsset Asset in Unplaced)
			{
				if (GUI.Button(new Rect(Screen.width - 110, ListY, 100, 30), Asset.Name))
				{
					Debug.Log("Requesting Runtime Creation of Asset " + Asset.ID + " / " + Asset.Name);
					GameObject Created = OptimisedEnvBuild.Bob.Instantiate(Asset.ID, Asset.Name, Asset.Model, Asset.Skin);
					SelectedIdent = Created.GetComponent<Identity>();
					SelectedAsset = Created;
					StartPositioning();
				}
				ListY += 32;
			}
		}
	}

	public void OnDrawGizmosSelected()
	{
		if (SelectedAsset != null)
		{
			Gizmos.DrawSphere(SelectedAsset.transform.position + SelectedAsset.transform.forward, 0.1f);
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(SelectedAsset.transform.position + SelectedAsset.transform.up, 0.1f);
		}
	}

	/// <summary>
	/// Saves the material and layer so the click or Cancel that ends placement can put them back.
	/// The asset stays hidden until the placement raycast first hits a surface.
	/// </summary>
	public void StartPositioning()
	{
		if (SelectedAsset.GetComponent<Renderer>() != null)
		{
			Original = SelectedAsset.GetComponent<Renderer>().material;
			SelectedAsset.GetComponent<Renderer>().material = PlacementMaterial;
		}
		MakeVisible(SelectedAsset, false);
		Visible = false;
		InitialScale = SelectedAsset.transform.localScale;
		OriginalLayer = SelectedAsset.layer;
		SelectedAsset.layer = 0;
		Action = CurrentAction.Placing;
	}

	/// <summary>
	/// Reuses a marker that ZoomIn already made for a tagged asset, or creates one at 0.2 scale.
	/// </summary>
	public void StartARPositioning()
	{
		if (ARMarkerInstance == null)
		{
			ARMarkerInstance = Instantiate<GameObject>(ARMarkerPrefab);
			ARMarkerInstance.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
		}
		MakeVisible(ARMarkerInstance, false);
		Visible = false;
		InitialScale = new Vector3(0.2f, 0.2f, 0.2f);
		Action = CurrentAction.ARPlacing;
	}

	/// <summary>
	/// Switches only Renderer.enabled, recursing through every child, so the object stays active
	/// and keeps its colliders.
	/// </summary>
	void MakeVisible(GameObject O, bool Vis)
	{
		if (O.GetComponent<Renderer>() != null)
			O.GetComponent<Renderer>().enabled = Vis;
		for (int i = 0; i < O.transform.childCount; i++)
			MakeVisible(O.transform.GetChild(i).gameObject, Vis);
	}

	/// <summary>
	/// Selects from outside the click path: drops any old AR marker, reads the asset's components
	/// and zooms in.
	/// </summary>
	public void Select(GameObject G)
	{
		if (ARMarkerInstance != null)
		{
			Destroy(ARMarkerInstance);
			ARMarkerInstance = null;
		}
		SelectedIdent = G.GetComponent<Identity>();
		SelectedAsset = G;
		MD = G.GetComponent<MarkerDetail>();
		HasAR = SelectedAsset.GetComponent<HasARTag>() != null;
		ZoomIn();
	}

	/// <summary>
	/// Debounces saves: each call resets the deadline to half a second from now.
	/// </summary>
	void SavePending()
	{
		PendingSaveTimer = Time.time + 0.5f;
	}

	void SaveImmediate()
	{
		SaveDetails();
	}

	/// <summary>
	/// Packs the marker's world pose the same way SaveDetails does and posts it through the AR
	/// endpoint.
	/// </summary>
	void SaveARImmediate()
	{
		Vector3 Position = ARMarkerInstance.transform.position;
		Quaternion Rotation = ARMarkerInstance.transform.rotation;
		Vector3 Scale = ARMarkerInstance.transform.lossyScale;
		object[] Parameters = new object[4];
		Identity Ident = SelectedAsset.GetComponent<Identity>();
		Parameters[0] = Ident.ARDIID;
		Parameters[1] = DynamicObjectPlacement.FormatValues(Position.x, Position.y, Position.z);
		Parameters[2] = DynamicObjectPlacement.FormatValues(Rotation.x, Rotation.y, Rotation.z, Rotation.w);
		Parameters[3] = DynamicObjectPlacement.FormatValues(Scale.x, Scale.y, Scale.z);
		StartCoroutine(SaveARPosition(Parameters));
	}

	/// <summary>
	/// Expects para in the order id (a boxed int), position, rotation, scale. The casts throw if
	/// the types differ.
	/// </summary>
	IEnumerator SavePosition(object[] para)
	{
		Debug.Log("Saving Position Information");
		string URL = DataCore.GetCore().GetComponent<ARDIServer>().FullURL;
		WWWForm Form = new WWWForm();
		Form.AddField("id", (int)para[0]);
		Form.AddField("position", (string)para[1]);
		Form.AddField("rotation", (string)para[2]);
		Form.AddField("scale", (string)para[3]);
		WWW www = new WWW(URL + "/api/setlocation.php", Form);
		yield return www;
		Debug.Log("Saved Item Position - " + www.text);
	}

	IEnumerator SaveARPosition(object[] para)
	{
		Debug.Log("Saving AR Position Information");
		string URL = DataCore.GetCore().GetComponent<ARDIServer>().FullURL;
		WWWForm Form = new WWWForm();
		Form.AddField("id", (int)para[0]);
		Form.AddField("position", (string)para[1]);
		Form.AddField("rotation", (string)para[2]);
		Form.AddField("scale", (string)para[3]);
		WWW www = new WWW(URL + "/api/setarlocation.php", Form);
		yield return www;
		Debug.Log("Saved AR Tag Position - " + www.text);
	}

	string Shave(string S)
	{
		return S.Substring(1, S.Length - 2);
	}

	/// <summary>
	/// Clears the pending timer first so Update does not save the same change again. Sends world
	/// position, rotation as raw quaternion x, y, z, w, and lossyScale (world scale).
	/// </summary>
	void SaveDetails()
	{
		PendingSaveTimer = -1;
		Vector3 Position = SelectedAsset.transform.position;
		Quaternion Rotation = SelectedAsset.transform.rotation;
		Vector3 Scale = SelectedAsset.transform.lossyScale;
		object[] Parameters = new object[4];
		Identity Ident = SelectedAsset.GetComponent<Identity>();
		Parameters[0] = Ident.ARDIID;
		Parameters[1] = DynamicObjectPlacement.FormatValues(Position.x, Position.y, Position.z);
		Parameters[2] = DynamicObjectPlacement.FormatValues(Rotation.x, Rotation.y, Rotation.z, Rotation.w);
		Parameters[3] = DynamicObjectPlacement.FormatValues(Scale.x, Scale.y, Scale.z);
		StartCoroutine(SavePosition(Parameters));
	}

	IEnumerator GetObjectEnvironment()
	{
		// Requests the unplaced items for the connected environment asset.
		WWW www = new WWW(Connection.FullURL + "/api/getunplaceditems.php?id=" + Connection.EnvironmentAsset.ToString());
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			LoadedUnplaced = false;
		}
		else
		{
			LoadedUnplaced = true;
			Unplaced = new List<UnplacedAsset>();
			XmlDocument Doc = new XmlDocument();
			// A null XmlResolver stops the parser from fetching any external entities or DTDs the
			// response refers to.
			Doc.XmlResolver = null;
			Doc.LoadXml(www.text);
			foreach (XmlNode Node in Doc.GetElementsByTagName("unplacedasset"))
			{
				// An element missing its id or name attribute, or with a non-numeric id, is
				// skipped and the rest are still loaded. Model and Skin are always 0.
				try
				{
					UnplacedAsset Asset = new UnplacedAsset();
					Asset.ID = int.Parse(Node.Attributes["id"].Value);
					Asset.Name = Node.Attributes["name"].Value;
					Asset.Model = 0;
					Asset.Skin = 0;
					Unplaced.Add(Asset);
				}
				catch
				{
					Debug.Log("Exception Processing Unplaced Asset");
				}
			}
		}
	}

	/// <summary>
	/// StartCoroutine returns at the first yield, so the list is filled in later by
	/// GetObjectEnvironment, not by the time this method returns.
	/// </summary>
	void LoadUnplacedAssetList()
	{
		Debug.LogWarning("Loading Unplaced Assets!");
		StartCoroutine(GetObjectEnvironment());
		Debug.Log("Unplaced Assets Returned");
	}
}
