/*
 * Shows asset information over a tracked marker, or over a simulated scan placed in front of the
 * main camera. MarkerActive and Fake record which transform and ID to refresh, and RequestIdentity
 * downloads an XML description from getall.php, keyed by "artag" or "asset". It then rebuilds the
 * content prefab under that transform and fills its text meshes. RequestIdentity also sets
 * RefreshTimer, and Update requests again once that time passes. Update also rebuilds ServerName
 * from the collaboration component's discovered address and port. The static entry points work
 * through UMT, which Start assigns, so they need Start to have run. Escaped and MarkerInactive
 * undo tracking and stop refreshes.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

public class UnifiedMarkerTracking : MonoBehaviour, EscapableAction {

	public class MarkerInfo {
		public int ID;
		public string Name;
		public string Desc;
		public GameObject Target;
		public GameObject Marker;
	}

	private ARCCCollaboration Collab;

	/// <summary>
	/// Incremented by MarkerActive and Fake, and decremented by MarkerInactive and Escaped.
	/// </summary>
	public int CurrentlyTracking = 0;
	public int TotalTrackers = 5;
	public GameObject ContentPrefab;
	public GameObject LoadingPrefab;
	public GameObject ImagePrefab;
	public GameObject SecondaryCamera;
	public static List<MarkerInfo> Markers = new List<MarkerInfo>();
	/// <summary>
	/// A value of -1 means no refresh is pending; otherwise it is the Time.time after which Update
	/// calls RequestRefresh.
	/// </summary>
	float RefreshTimer = -1;
	List<TrackMarker> ActiveTracks = new List<TrackMarker>();
	/// <summary>
	/// Start sets Multiplier to its reciprocal, so 750 gives about 0.00133.
	/// </summary>
	public float ARToModelSize = 750;
	public static UnifiedMarkerTracking UMT=null;
	[HideInInspector]
	public static float Multiplier=1;
	Transform RefreshTransform;
	/// <summary>
	/// Splits is set by StringSplitter to the number of lines it produced, and RequestIdentity
	/// reads it to compute vertical offsets.
	/// </summary>
	int RefreshID,Splits=1;
	/// <summary>
	/// Host, with optional port, used in HTTP requests, and overwritten by Update once a server
	/// address is known.
	/// </summary>
	public string ServerName = "10.0.0.12";
	string RefreshMethod="artag";
	GameObject FakeScanRoot,FakeScanImage;
	bool Initialised;

	/// <summary>
	/// Calls MarkerInactive with null to reuse its timer reset, then removes the simulated scan
	/// objects so the next Fake creates them again.
	/// </summary>
	public void Escaped(){
		Escapable.RemoveEscapable (this);
		CurrentlyTracking--;
		MarkerInactive (null,-1);
		RefreshTimer = -1;
		Destroy(FakeScanRoot);
		Destroy (FakeScanImage);
		FakeScanRoot = null;
		FakeScanImage = null;
	}

	public class TrackMarker {
		public int ID;
		public GameObject Point;
		public TrackMarker(int id,GameObject point){
			ID = id;
			Point = point;
		}
	}

	/// <summary>
	/// A second activation of the same object returns early. Otherwise a loading placeholder is
	/// parented to it, and RequestIdentity later destroys it and replaces it with the real content.
	/// </summary>
	public static void MarkerActive(GameObject G,int ID){
		//Manager Check
		bool Found =false;
		foreach (TrackMarker T in UMT.ActiveTracks) {
			if (T.Point == G) {
				Found = true;
				break;
			}
		}
		if (Found) {
			return;
		}

		//Actual Code
		UMT.CurrentlyTracking++;
		UMT.ActiveTracks.Add (new TrackMarker (ID,G));
		GameObject L = (GameObject)Instantiate(UMT.LoadingPrefab);
		L.transform.parent = G.transform;
		L.transform.localPosition = new Vector3(0,0,0);
		L.transform.localRotation = Quaternion.identity;
		L.transform.localScale = new Vector3(1, 1, 1);
		L.SetActiveRecursively(true);
		UMT.RefreshMethod = "artag";
		object[] pkg = new object [2];
		pkg[0]=G.transform;
		pkg[1]=ID;
		UMT.StartCoroutine(UMT.RequestIdentity(pkg));
		// The most recently activated marker becomes the target of timed refreshes.
		UMT.RefreshTransform = G.transform;
		UMT.RefreshID = ID;
	}

	/// <summary>
	/// Uses whatever transform, ID and RefreshMethod were recorded last.
	/// </summary>
	public void RequestRefresh(){
		object[] pkg = new object [2];
		pkg[0]=RefreshTransform;
		pkg[1]=RefreshID;
		UMT.StartCoroutine(UMT.RequestIdentity(pkg));
	}


    void OnGUI()
    {
        // Shows a banner while the collaboration component has not yet found a server.
        if (Collab != null && Collab.WebServerURL == "")
        {
            GUI.skin.box.alignment = TextAnchor.MiddleCenter;
            GUI.Box(new Rect(10, Screen.height / 2 - 30, Screen.width - 20, 60), "Searching For Server...");
        }
    }

	public static void Register(MarkerInfo I){
		Markers.Add (I);
		Debug.Log ("Marker " + I.Name + " Registered for ID# " + I.ID);
	}

	/// <summary>
	/// Replaces the first space at or after Threshold-5 with a newline, then moves the search start
	/// up by the original threshold each time. With Threshold 20, breaks fall at the first spaces
	/// from index 15, 35 and 55, and a string of 20 characters or fewer stays one line.
	/// </summary>
	string StringSplitter(string S,int Threshold=30){
		Splits = 1;
		int OriginalThreshold = Threshold;
		S = S.Trim ();
		if (S.Length > Threshold) {
			for (int i = Threshold-5; i < S.Length; i++) {
				if (S[i] == ' ') {
					Threshold = OriginalThreshold + Threshold;
					S = S.Substring(0,i)+"\n"+S.Substring(i+1,S.Length-(i+1));
					Splits++;
					i = Threshold-6;
				}
			}
		}
		return S;
	}

	/// <summary>
	/// Returns the text of the first direct child with that name, or an empty string if there is
	/// none.
	/// </summary>
	string GetChild(XmlNode Nd,string Match){
		foreach (XmlNode N in Nd) {
			if (N.Name == Match) {
				return N.InnerText;
			}
		}
		return "";
	}

	public static void FakeScan(int AssetID,Texture Tex){
		UMT.Fake (AssetID,Tex);
	}

	/// <summary>
	/// The request starts before Fake creates FakeScanImage, but this coroutine yields first, so
	/// the image exists by the time the texture is applied.
	/// </summary>
	public IEnumerator LoadPhoto(int AssetID){
		WWW www = new WWW("http://"+UMT.ServerName+"/media/thumb.php?asset="+AssetID);
		yield return www;
		Texture tex = www.texture;
		if (tex != null) {
			FakeScanImage.transform.GetChild (0).gameObject.GetComponent<Renderer> ().material.SetTexture ("_MainTex",tex);
		}
	}

	/// <summary>
	/// Reuses existing scan objects and places them 8.5 units along a ray through screen point
	/// (width/4, height - height/4), so 1920x1080 gives (480, 810), in the upper-left quadrant. It
	/// then refreshes at once by asset ID.
	/// </summary>
	public void Fake(int AssetID,Texture Tex){
		CurrentlyTracking++;
		Debug.Log ("Attempting Fake Scan on "+AssetID);
		if (FakeScanRoot == null) {
			FakeScanRoot = new GameObject ();
			FakeScanRoot.name = "False Scan";
			FakeScanRoot.transform.parent = Camera.main.transform;
			
		}
		if (Tex == null) {
			StartCoroutine (LoadPhoto (AssetID));
		}
		if (FakeScanImage == null) {
			FakeScanImage = (GameObject)Instantiate(ImagePrefab);
			FakeScanImage.name = "False Scan Indicator";
			FakeScanImage.transform.parent = Camera.main.transform;
			FakeScanImage.SetActive (true);
			if (Tex != null) {
				FakeScanImage.transform.GetChild (0).gameObject.GetComponent<Renderer> ().material.SetTexture ("_MainTex",Tex);
			}
		}
		Escapable.AddEscapable (this,true);
		Ray R=Camera.main.ScreenPointToRay (new Vector3(Screen.width/4,Screen.height-(Screen.height/4),0));
		Vector3 Dest = R.origin + (R.direction * 8.5f);
		FakeScanRoot.transform.position = Dest;
		FakeScanRoot.transform.localRotation = Quaternion.Euler(new Vector3(-90,0,0));
		FakeScanImage.transform.position = Dest;
		FakeScanImage.transform.localScale = new Vector3(0.1f,0.1f,0.1f);
		RefreshMethod = "asset";
		RefreshID = AssetID;

		RefreshTransform  = FakeScanRoot.transform;
		RefreshTimer = -1;
		RequestRefresh ();
	}

	/// <summary>
	/// para holds the target Transform and the integer ID, giving a query such as "?artag=5".
	/// Destroy is deferred until the frame ends, so the loop can index children while clearing the
	/// placeholder or earlier content.
	/// </summary>
	IEnumerator RequestIdentity(object [] para){
		int id = (int)para [1];
		WWW www = new WWW("http://"+ServerName+"/api/getall.php?"+RefreshMethod+"="+id);
		yield return www;
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml (www.text);
		Transform T = (Transform)para [0];
		float Height = 0;
		for(int cc=0;cc<T.childCount;cc++){
			Destroy(T.GetChild(cc).gameObject);
		}
		GameObject Content = (GameObject)Instantiate(UMT.ContentPrefab);
		Content.transform.parent = T;
		Content.transform.localPosition = new Vector3(0,0,0);
		Content.transform.localRotation = Quaternion.identity;
		Content.transform.localScale = new Vector3(1, 1, 1);
		Content.SetActiveRecursively(true);
		// A missing EquipmentTag is swallowed, leaving the prefab's text in place.
		GameObject Target = GetObjectByName (Content,"Tag");
		if (Target != null) {
			TextMesh TM = Target.GetComponent<TextMesh> ();
			XmlNodeList BaseNodes = doc.GetElementsByTagName("EquipmentTag");
			try{
				TM.text = BaseNodes[0].InnerText;
			}catch{}
		}
		string AssetName = "";
		int AssetIdentity=0;

		// The name is wrapped at 20 characters, and each extra line pushes later items down by
		// 0.5, so three lines give a Height of 1.0. The scan is registered even when the name or
		// id is missing, using "" and 0.
		Target = GetObjectByName (Content,"Name");
		if (Target != null) {
			TextMesh TM = Target.GetComponent<TextMesh> ();
			XmlNodeList BaseNodes = doc.GetElementsByTagName("name");
			try{
				TM.text = StringSplitter(BaseNodes[0].InnerText,20);
				AssetName = BaseNodes[0].InnerText;
			}catch{}
			BaseNodes = doc.GetElementsByTagName("id");
			try{
				AssetIdentity = int.Parse(BaseNodes[0].InnerText);
			}catch{}

			Height = (Splits-1) * 0.5f;

			SearchUI.RegisterScan(AssetName,AssetIdentity);
		}
		// Counts the MEASUREMENT children of the first properties element, so the response must
		// contain one.
		XmlNodeList nodes = doc.GetElementsByTagName("properties");
		int PropCounter = 0;
		foreach (XmlNode N in nodes[0].ChildNodes) {
			if (N.Attributes != null) {
				XmlNode Att = N.Attributes ["type"];
				if (Att != null) {
					if (Att.Value == "MEASUREMENT") {
						PropCounter++;
					}
				}
			}
		}
		// With no measurements, the description is wrapped at 40 characters and moved down by
		// Height, and the Measure template is removed. Otherwise the description is hidden and the
		// following rows move up by 0.2.
		if (PropCounter == 0) {
			Target = GetObjectByName (Content,"Description");
			if (Target != null) {
				TextMesh TM = Target.GetComponent<TextMesh> ();
				XmlNodeList BaseNodes = doc.GetElementsByTagName("description");
				TM.text = StringSplitter(BaseNodes[0].InnerText,40);
				TM.gameObject.transform.localPosition += new Vector3(0,0,-Height);
				Height += ((Splits-1) * 0.25f);

				Target = GetObjectByName (Content,"Measure");
				if (Target != null) {
					Destroy(Target);
				}
			}
		} else {
			Target = GetObjectByName (Content,"Description");
			Target.GetComponent<Renderer> ().enabled = false;
			Height -= 0.2f;
		}


		// IncompleteMin is the delay before the next refresh: 10 seconds, or 2 seconds when any
		// measurement value starts with '#'.
		float IncompleteMin = 10;
		int CountersCounter = 0;
		Vector3 OriginalPosition=Vector3.zero;
		foreach (XmlNode N in nodes[0].ChildNodes) {
			if (N.Attributes != null) {
				XmlNode Att = N.Attributes ["type"];
				if (Att != null) {
					if (Att.Value == "MEASUREMENT") {
						// The first measurement uses the template and records its position, and
						// later ones are clones placed at that position. Each row is then lowered
						// by Height, which grows by 1 per row, so with Height 0.5 rows sit at -0.5
						// and -1.5. Child 1 shows the name, and child 0 shows the value with
						// units, or ERROR for "^".
						Target = GetObjectByName (Content,"Measure");
						if(CountersCounter>=1){
							GameObject NextMeasure = (GameObject)Instantiate(Target);
							NextMeasure.name = "Measure #"+(CountersCounter+1);
							NextMeasure.transform.parent = Target.transform.parent;
							NextMeasure.transform.localPosition = OriginalPosition;
							NextMeasure.transform.rotation = Target.transform.rotation;
							NextMeasure.transform.localScale = Target.transform.localScale;
							Target = NextMeasure;
						}else{
							OriginalPosition = Target.transform.localPosition;
						}
						Target.transform.localPosition += new Vector3(0,0,-Height);
						TextMesh TM = Target.transform.GetChild(1).GetComponent<TextMesh>();
						TM.text = N.Attributes["name"].Value;
						TM = Target.transform.GetChild(0).GetComponent<TextMesh>();
						string Measure = GetChild(N,"measurement");
						if (Measure == "^") {
							TM.text = "ERROR";
						} else {
							TM.text = Measure+GetChild (N, "units");
						}
						if (Measure.Length > 0) {
							if (Measure[0] == '#') {
								IncompleteMin = 2.0f;
							}
						}
						Height+=1;
						CountersCounter++;
					}
				}
			}
		}

		//Work on isolation plaques
		string IsolationStatus="";
		// The last status child of the first isolation element wins, and an empty status removes
		// the IsoStatus plaque.
		nodes = doc.GetElementsByTagName("isolation");
		if (nodes.Count > 0) {
			foreach (XmlNode xN in nodes[0].ChildNodes) {
				if (xN.Name == "status") {
					IsolationStatus = xN.InnerText;
				}
			}
		}
		if (IsolationStatus == "") {
			Target = GetObjectByName (Content,"IsoStatus");
			if (Target != null) {
				Destroy(Target);
			}
		} else {
			Target = GetObjectByName (Content,"Isolation");
			Target.GetComponent<TextMesh> ().text = IsolationStatus;
		}


		//Add marker detail information component
		MarkerDetail MD = Content.GetComponent<MarkerDetail>();
		if (MD == null) {
			MD = Content.AddComponent<MarkerDetail> ();
		}
		MD.XmlProperties = doc;
		MD.AssetID = AssetIdentity;

		nodes = doc.GetElementsByTagName ("secondaries");
		if (nodes.Count > 0) {
			if (nodes [0].ChildNodes.Count > 0) {
				MD.SecondariesAvailable = true;
			}
		}

		//All done!
		if (IncompleteMin != 0) {
			RefreshTimer = Time.time + IncompleteMin;
		} else {
			RefreshTimer = -1;
		}
	}

	/// <summary>
	/// Checks all direct children before recursing into each child in turn, and returns null when
	/// nothing matches.
	/// </summary>
	static GameObject GetObjectByName(GameObject Base,string Name){
		for (int cc = 0; cc < Base.transform.childCount; cc++) {
			GameObject C = Base.transform.GetChild(cc).gameObject;
			if (C.name == Name) {
				return C;
			}
		}
		for (int cc = 0; cc < Base.transform.childCount; cc++) {
			GameObject C = GetObjectByName(Base.transform.GetChild(cc).gameObject,Name);
			if (C != null) {
				return C;
			}
		}
		return null;
	}

	/// <summary>
	/// Always clears the pending refresh, then removes the first track for G and destroys its first
	/// child. It returns right after Remove so the list is not enumerated again, and exceptions are
	/// swallowed.
	/// </summary>
	public static void MarkerInactive(GameObject G,int ID){
		UMT.RefreshTimer = -1;
		try{
		foreach (TrackMarker TM in UMT.ActiveTracks) {
			if (TM.Point == G) {
				UMT.CurrentlyTracking--;
				G.transform.GetChild (0).gameObject.SetActiveRecursively(false);
				Destroy(G.transform.GetChild(0).gameObject);
				UMT.ActiveTracks.Remove(TM);
				return;
			}
		}
		}catch{}
	}

	void Start(){
		UMT = this;
		Multiplier = 1.0f / ARToModelSize;
		Collab = DataCore.GetCore ().GetComponent<ARCCCollaboration> ();
	}

    /// <summary>
    /// Port 80 is left out of the host, while for example port 8080 gives "host:8080".
    /// </summary>
    void Update() {

		if(Collab!=null&&Collab.WebServerURL!=""){
			if(Collab.WebPortNumber==80){
				ServerName = Collab.WebServerURL;
			}else{
				ServerName = Collab.WebServerURL+":"+Collab.WebPortNumber;
			}
		}
		if (!Initialised) {
			Initialised = true;
		}
		if (RefreshTimer != -1) {
			if (Time.time > RefreshTimer) {
				RefreshTimer = -1;
				RequestRefresh ();
			}
		}
    }

}
