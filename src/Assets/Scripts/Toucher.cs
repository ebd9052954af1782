/*
 * Handles clicks on marker objects in a Unity scene and drives the animated menu, chart and escape
 * behaviour around them. A left click raycasts into the scene, reads the hit object's MarkerDetail
 * XML, and starts coroutines that fetch object and environment models over HTTP. Fetching an
 * environment sets Transitioning, and later Update passes then fade in the environment and place
 * the target object from the marker's Location value. The menu methods share ItemID as a state
 * code and Tmr as an animation deadline. Escaped reactivates the saved cameras and fades the scene
 * back out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class Toucher : MonoBehaviour, EscapableAction {

	/// <summary>
	/// Holds either a menu option index or a negative state code: -1 popped out, -2 document shown,
	/// -3 chart shown, -9 leaving.
	/// </summary>
	int ItemID = 0;
	public GameObject[] MenuOptions;
	public GameObject ChartObject;
	int TransitionStage = 0;
	GameObject ARCamera = null;
	GameObject BGCamera = null;
	GameObject EmuCamera = null;
	public Material DrawMaterial;
	Quaternion OriginalRotation;
	Quaternion TargetRotation;
	GameObject Environment;
	GameObject TargetObject;
	bool Transitioning = false;
	bool TransitionComplete = false;

	MarkerDetail MD;
	void Start() {
	}

	IEnumerator RequestEnvironmentModel(object[] para) {
		// para[0] must be a boxed int, because the cast throws for any other type.
		int AssetID = (int)para[0];
		string S = "http://localhost/api/getenvmodel.php?id=" + AssetID;
		if (OptimisedEnvBuild.LQModels) {
			S += "&lq=true";
		}
		WWW request = new WWW(S);
		// Suspends the coroutine until the download finishes, then hands the response body to
		// LoadEnvironment.
		yield return request;
		LoadEnvironment(request.text);
	}

	IEnumerator RequestObjectModel(object[] para) {
		string AssetID = (string)para[0];
		string POS = (string)para[1];
		string S = "http://localhost/api/getobjmodel.php?id=" + AssetID;
		if (OptimisedEnvBuild.LQModels) {
			S += "&lq=true";
		}
		WWW request = new WWW(S);
		yield return request;
		LoadObject(request.text);
	}

	void LoadObject(string S) {
		Debug.Log ("Loading Object Model from OBJ Model File...");
	}

	void LoadEnvironment(string S) {
		Debug.Log ("Loading Environment from OBJ Model File...");
		Debug.Log (S);
	}

	/// <summary>
	/// Returns the bounds of the first MeshFilter on Environment. If it has none, it returns a
	/// 10-unit cube centred on the origin.
	/// </summary>
	Bounds GetEnvironmentBounds() {
		MeshFilter[] FM = Environment.GetComponents<MeshFilter>();
		Bounds B;
		for (int a=0; a<FM.Length; a++) {
			B = FM[a].mesh.bounds;
			return B;
		}
		return new Bounds(Vector3.zero, new Vector3(10,10,10));
	}

	void Update() {

		if (Transitioning) {
			if (!TransitionComplete) {
				// Placement waits until both Environment and TargetObject exist.
				// TransitionComplete then keeps it from running again on later frames.
				if (Environment != null) {
					if (TargetObject != null) {
						FaderSystem FS;
						FS = DataCore.GetCore ().GetComponent<FaderSystem> ();

						FS.FadeItem(Environment, 1.0f, true, false, 250);

						Bounds B;
						B = GetEnvironmentBounds();
						Debug.Log ("Environment Boundaries - " + B.ToString());

						float X, Y, Z;
						X = 0.0f;
						Y = 0.0f;
						Z = 0.0f;
						XmlNodeList XNL;
						XNL = MD.XmlProperties.GetElementsByTagName("Location");
						if (XNL != null) {
							if (XNL.Count > 0) {
								Debug.Log ("Location Value " + XNL[0].InnerText);
								string[] LocParts;
								// Location is a comma-separated list of two or three numbers on a
								// 0–100 scale. Each is divided by 100, and a missing third value
								// leaves Z at 0.
								LocParts = XNL[0].InnerText.Split(',');
								if (LocParts.Length > 1) {
									X = (float.Parse(LocParts[0])) / 100;
									Y = (float.Parse(LocParts[1])) / 100;
									if (LocParts.Length > 2) {
										Z = (float.Parse(LocParts[2])) / 100;
									}
								}
							}
						}

						// Maps the 0–1 values onto a 20-unit area centred on the origin, with x
						// and z flipped. For example, Location "50,25,10" gives X=0.5, Y=0.25,
						// Z=0.1, so the position is (0, 2, 5).
						TargetObject.transform.position = new Vector3 (-((X*20)-10), Z*20, -((Y*20)-10));
						FS.FadeItem (TargetObject, 1.0f, true, false, 250);
						TransitionComplete = true;

					}
				}
			}
		}
		RaycastHit Hit;

		// Raycasts up to 50000 units along the ray from the main camera through the mouse
		// position. MD keeps the hit marker so that later Update passes can read its Location.
		if (Input.GetMouseButtonDown (0) && Physics.Raycast (Camera.main.ScreenPointToRay (new Vector3 (Input.mousePosition.x, Input.mousePosition.y, 0)), out Hit, 50000)) {
			MD = Hit.collider.gameObject.GetComponent<MarkerDetail>();

			int ModelID = -1;
			XmlNodeList XNL;
			XNL = MD.XmlProperties.GetElementsByTagName("modelid");
			if (XNL != null) {
				if (XNL.Count > 0) {
					string ModelIDS;
					ModelIDS = XNL[0].InnerText;
					XNL = MD.XmlProperties.GetElementsByTagName("Location");
					object[] Parameters = { ModelIDS, XNL[0].InnerText};
					StartCoroutine(RequestObjectModel(Parameters));
				}
			}


			XNL = MD.XmlProperties.GetElementsByTagName("environment");
			ModelID = -1;
			if (XNL != null) {
				if (XNL.Count > 0) {
					// If several assetid children are present, the last one wins.
					for (int a=0; a<XNL[0].ChildNodes.Count; a++) {
						if (XNL[0].ChildNodes[a].Name == "assetid") {
							ModelID = int.Parse (XNL[0].ChildNodes[a].InnerText);
						}
					}
				}
			}


			// Without an environment asset id, the method returns before Transitioning is set, so
			// no transition starts. An object model request may still have been started above.
			if (ModelID == -1) {
				Debug.Log ("Failed To Find Asset Number for Search");
				return;
			}
			Debug.Log ("Getting Details for Asset #" + ModelID);
			object[] parameters = { ModelID };
			// Fetch Environment Model...
			// Set Transitioning Mode...
			StartCoroutine (RequestEnvironmentModel(parameters));

			Transitioning = true;
		}


	}

	void OnGUI() {

	}

	// Animations...
	float Tmr = -1.0f;
	float TransitionTiming = -1.0f;

	void DocIn() {
		for (int a=0; a<MenuOptions.Length; a++) {
			MenuOptions[a].GetComponent<Animation>().Play ("Transition");
		}
		ItemID = -2;
		Tmr = Time.time + 0.45f;
	}

	void DocOut() {
		for (int a=0; a<MenuOptions.Length; a++) {
			MenuOptions[a].GetComponent<Animation>().Play ("Transition");
		}
		ItemID = -9;
		Tmr = Time.time + 0.45f;
	}

	/// <summary>
	/// Option 0 plays its Transition animation. The other options play Popin backwards, starting
	/// from the end, while the chart's Appear animation plays forwards from the start.
	/// </summary>
	void ChartIn() {
		EnableObjects (ChartObject);
		for (int a=1; a<MenuOptions.Length; a++) {
			MenuOptions[a].GetComponent<Animation>()["Popin"].speed = -1.0f;
			MenuOptions[a].GetComponent<Animation>()["Popin"].normalizedTime = 1.0f;
			MenuOptions[a].GetComponent<Animation>().Play ("Popin");
			MenuOptions[a].GetComponent<Animation>()["Popin"].speed = -1.0f;
			MenuOptions[a].GetComponent<Animation>()["Popin"].normalizedTime = 1.0f;
		}
		MenuOptions[0].GetComponent<Animation>().Play ("Transition");
		ChartObject.GetComponent<Animation>()["Appear"].speed = 1.0f;
		ChartObject.GetComponent<Animation>()["Appear"].normalizedTime = 0;
		ChartObject.GetComponent<Animation>().Play ("Appear");
		
		ItemID = -3;
		Tmr=Time.time+0.45f;
	}
	
	/// <summary>
	/// Reverses ChartIn: options 1 and up pop back in, and the chart's Appear animation runs
	/// backwards from its end.
	/// </summary>
	void ChartOut() {

		for (int a=1; a<MenuOptions.Length; a++) {
			MenuOptions[a].GetComponent<Animation>()["Popin"].speed = 1.0f;
			MenuOptions[a].GetComponent<Animation>()["Popin"].normalizedTime = 0;
			MenuOptions[a].GetComponent<Animation>().Play ("Popin");
		}
		MenuOptions[0].GetComponent<Animation>().Play ("Transition");
		ChartObject.GetComponent<Animation>()["Appear"].speed = -1.0f;
		ChartObject.GetComponent<Animation>()["Appear"].normalizedTime = 1.0f;
		ChartObject.GetComponent<Animation>().Play ("Appear");
		ItemID = -9;
		Tmr=Time.time+0.45f;
	}
	
	/// <summary>
	/// Pops in only the first option, then advances ItemID to 1.
	/// </summary>
	void PopIn() {
		ItemID = 0;
		EnableObjects (MenuOptions [ItemID]);
		MenuOptions[ItemID].GetComponent<Animation>()["Popin"].speed = 1.0f;
		MenuOptions[ItemID].GetComponent<Animation>()["Popin"].normalizedTime = 0;
		MenuOptions[ItemID].GetComponent<Animation>().Play ("Popin");
		ItemID++;
		Tmr=Time.time+0.25f;
	}
	
	void PopOut() {
		// When the document is shown, closing goes through DocOut instead.
		if (ItemID == -2) {
			DocOut();
			return;
		}
		for (int a=0; a<MenuOptions.Length; a++) {
			MenuOptions[a].GetComponent<Animation>()["Popin"].speed = -1.0f;
			MenuOptions[a].GetComponent<Animation>()["Popin"].normalizedTime = 1.0f;
			MenuOptions[a].GetComponent<Animation>().Play ("Popin");
			MenuOptions[a].GetComponent<Animation>()["Popin"].speed = -1.0f;
			MenuOptions[a].GetComponent<Animation>()["Popin"].normalizedTime = 1.0f;
		}
		Tmr=Time.time+1.1f;
		ItemID = -1;
	}

	/// <summary>
	/// Activates the parent before its children. DisableObjects works in the opposite order,
	/// children first.
	/// </summary>
	void EnableObjects(GameObject G) {
		G.active = true;
		for (int a=0; a<G.transform.childCount; a++) {
			EnableObjects(G.transform.GetChild(a).gameObject);
		}
	}
	
	void DisableObjects(GameObject G) {
		for (int a=0; a<G.transform.childCount; a++) {
			DisableObjects(G.transform.GetChild(a).gameObject);
		}
		G.active = false;
	}


	// EscapableAction Components...
	public void Escaped() {
		// Unregisters itself first, so one escape press is handled only once.
		Escapable.RemoveEscapable (this);
		if (ARCamera != null) {
			ARCamera.SetActiveRecursively (true);
		}
		if (BGCamera != null) {
			BGCamera.SetActiveRecursively (true);
		}
		if (EmuCamera != null) {
			EmuCamera.SetActiveRecursively (true);
		}
		UnifiedMarkerTracking.UMT.SecondaryCamera.SetActiveRecursively (false);
		FaderSystem FS;
		FS = DataCore.GetCore().GetComponent<FaderSystem> ();
		GameObject T3 = GameObject.Find ("T3");
		Debug.Log ("Escaping From Details");

		// Each teardown step is wrapped in its own try block, so a failure is logged without
		// stopping the fade and camera reset that follow.
		try {
			DataCore.GetCore().GetComponent<RelationshipDetails> ().Escaped ();
		}
		catch (System.Exception E) {
			Debug.LogError (E.Message + " - " + E.StackTrace);
		}

		Debug.Log ("Relationship Info Removed");
		try {
			Debug.Log ("Fading T3");
			FS.FadeItem (T3, 0.0f, true, false, 250);
		}
		catch (System.Exception E) {
			Debug.LogError (E.Message + " - " + E.StackTrace);
		}
		// Applies the fades queued above.
		FS.Commit ();
		UnifiedMarkerTracking.UMT.SecondaryCamera.GetComponent<Camera>().clearFlags = CameraClearFlags.Depth;
	}


}
