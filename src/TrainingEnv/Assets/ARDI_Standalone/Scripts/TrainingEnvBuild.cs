using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
#if UNITY_EDITOR
using UnityEditor;
#endif
using System.Linq;
using System.Xml;

public partial class TrainingEnvBuild : MonoBehaviour {
    [HideInInspector]
    public bool IsLoading = true;
	string YAxis = "down";
	public string SkipLoading = "";
	public int AroundAsset = 1;
    public Color GroundColour = Color.grey;
	public bool EnableEffects = true;
	private string LastServerName = "";
	private Dictionary <int, PhysicalBinding> PhysicalBindings = new Dictionary <int, PhysicalBinding>();
	class PhysicalBinding {
		public string Position;
		public string Rotation;
		public string Scale;
	}
	List <ObjectIndex> Created = new List<ObjectIndex>();
	class ObjectIndex {
		public int ID;
		public GameObject G;
		public bool Bound = false;
		public Vector3 OriginalPosition = Vector3.zero;
		public ObjectIndex( int IDn, GameObject GO )
		{
			ID = IDn;
			G = GO;
            OriginalPosition = GO.transform.position;
		}
	}
	List <RelationInfo> Relationships = new List<RelationInfo>();
	class RelationInfo {
		public int ID;
		public string Name;
		public string UpName;
		public string DownName;
		public string Passes;
		public string TypeName;
		public Color Colour = new Color (1, 0, 0, 0);
		public bool Energy = false;
	}
    [HideInInspector]
    public static bool InvertY = false;

	[HideInInspector]
	public string AutoScript = "";
	int EnvironmentAsset = -1;
	public string EnvironmentName = "";
	Vector3 EnvironmentScaling = new Vector3 (1, 1, 1);
	List <GameObject> EnvironmentObjects = new List<GameObject>();
	float HumanScaling = 1.8f; // meters a human should be - use y coordinate

	string VEDetails = "";
	Dictionary<int, ModelCacheDetail> CachedModels = new Dictionary<int, ModelCacheDetail>();
	class ModelCacheDetail {
		public GameObject Model;
		public bool WasBundle;
		public Vector3 CompensatingScale = Vector3.one;
		public ModelCacheDetail (GameObject G, bool Bundle )
		{
			Model = G;
			WasBundle = Bundle;
		}
	}
	List <RescaleInfo> RS = new List<RescaleInfo>();
	class RescaleInfo {
		public GameObject G;
		public Vector3 NewScale;
		public RescaleInfo( GameObject A, Vector3 V )
		{
			G = A;
			NewScale = V;
		}
	}

	float VEFade = -1f;

	List <string> HiddenLevels = new List<string>();

	List <ObjectDetail> ObjectsPresent = new List<ObjectDetail>();
	class ObjectDetail {
		public string Name;
		public int ID;
		public int ModelID;
		public GameObject Temporary; // for bindings to specific property values
		public string ERN;
		public enum ObjectStyle { plain, assetbundle, bound };
		public ObjectStyle Style = ObjectStyle.plain;
		public XmlNode Data;
	}
	List <BindingAssetDetail> Assets = new List<BindingAssetDetail>();
	class BindingAssetProperty {
		public int ID;
		public string Value;
		public Vector2 Range;
		public string Format;
		public string Reference;
	}
	class BindingAssetDetail {
		public string Name;
		public string ERN;
		public int ID;
		public List <BindingAssetProperty> Properties = new List<BindingAssetProperty>();
	}
	List <BindingInstructions> ToBind = new List<BindingInstructions>();
	class BindingProperty {
		public string ModelProperty;
		public int ARDIProperty;
		public int ARDIAsset;
		public string Format;
		public float Min;
		public float Max;
	}
	class BindingInstructions {
		public int AssetID;
		public int BoundTo;
		public string SubComponent;
		public List <BindingProperty> BP;
		public bool CopyIdentity;
	}

	List <BehaviourDetails> Behaviours = new List<BehaviourDetails>();
	class ChildObjectInfo {
		public GameObject G;
		public Vector3 Pos;
		public Quaternion Rot;
		public Vector3 Scale;
		public int Parent;
	}
	class BehaviourDetails {
		public string Name;
		public int TargetAsset;
		public XmlNodeList ChildNodes;
		public Dictionary<string, string> Properties = new Dictionary<string, string>();
	}

	List <int> Occluders = new List<int>();

	float LoadWaitTimeout = -1f;

	public float SideToSideTiming = 30.0f;
	bool PassOne = true;

	List <PropertyInfo> PropertyList = new List<PropertyInfo>();
	class PropertyInfo {
		public int ID;
		public string Name;
		public string TypeName;
	}
    Dictionary<string, Vector2> IncomingRange = new Dictionary<string, Vector2>();

	List <LoadingIcon> LoadingIcons = new List<LoadingIcon>();
	class LoadingIcon {
		public TextureHub.Request Req;
		public DisplayModeInfo DMI;
		public int Index;
		public LoadingIcon (ref DisplayModeInfo D, int i, ref TextureHub.Request R )
		{
			Req = R;
			Index = i;
			DMI = D;
		}
	}

	IEnumerator LoadTags()
	{
		foreach( DisplayModeInfo DI in DataCore.GetCore().GetComponent<DisplayModeBase>().DisplayModes )
		{
            foreach( KeyValuePair<string,Vector2> KVP in IncomingRange )
			{
				if( DI.Name == KVP.Key )
				{
					if( DI.DefaultRange.x == DI.DefaultRange.y )
					{
						DI.DefaultRange = KVP.Value;
					}
				}
			}
		}

        WWW www = new WWW( "http://" + ServerName + "/api/getenvtags?id=" + EnvironmentAsset );
        yield return www;

        if (DataCore.GetCore().GetComponent<RelationshipPathCollection>() == null)
			DataCore.GetCore().AddComponent<RelationshipPathCollection>();

		if( !string.IsNullOrEmpty( www.error ) )
		{
			Debug.LogError( "Failed To Get Data" );
		} else {
			XmlDocument XD = new XmlDocument();
			XD.LoadXml (www.text);
			foreach( XmlNode N in XD.GetElementsByTagName( "tag" ) )
			{
				int nID = int.Parse(N.Attributes ["asset"].Value);
				GameObject G = null;
				foreach( ObjectIndex OI in Created )
				{
					if( OI.ID == nID )
					{
						G = OI.G;
						break;
					}
				}
				if( G != null )
				{
					Tagged TC = G.GetComponent<Tagged>();
					if( TC == null )
					{

						TC = G.AddComponent<Tagged>();
					}
					TC.Add( N.Attributes ["name"].Value );

				}
			}
			ARDIServer SR = DataCore.GetCore().GetComponent<ARDIServer>();
			foreach( XmlNode N in XD.GetElementsByTagName( "ref" ) ) // tag is built as part of a relationship
			{
				int nID = int.Parse(N.Attributes ["asset"].Value);
				GameObject G = null;
				foreach( ObjectIndex OI in Created )
				{
					if( OI.ID == nID )
					{
						G = OI.G;
						break;
					}
				}
				int childA = int.Parse(N.Attributes ["childasset"].Value);
				GameObject ChildO = null;
				foreach( ObjectIndex OI in Created )
				{
					if( OI.ID == childA )
					{
						ChildO = OI.G;
						break;
					}
				}
				if( ChildO == null )
				{
					Debug.LogWarning( "Unable to locate referenced asset!" );
					continue;
				}
				SharedVariable SV = null;
				ARDIServer.Prop ARP = SR.GetPropertyFromName( N.Attributes ["property"].Value );
				foreach( SharedVariable SV2 in ChildO.GetComponents<SharedVariable>() )
				{
					if( SV2.Name == ARP.Name )
					{
						SV = SV2;
						break;
					}
				}
				if( SV == null )
				{
					foreach( SharedVariable SV2 in ChildO.GetComponentsInChildren<SharedVariable>() )
					{
						if( SV2.Name == ARP.Name )
						{
							SV = SV2;
							break;
						}
					}
				}
				if( SV == null )
				{
					Debug.LogWarning( "Located Asset, But Could Not Find Property " + ARP.Name + " on " + ChildO.name );
					continue;
				}
				if( G != null )
				{
					DependentVariable DV = G.AddComponent<DependentVariable>();
					DV.Name = N.Attributes ["name"].Value;
					DV.Parent = ChildO.name + "." + SV.Name;
					DV.Minimum = SV.Minimum;
					DV.Maximum = SV.Maximum;
					DV.Format = SV.Format;
				}
			}
		}
		SearchIndex S = DataCore.GetCore().GetComponent<SearchIndex>();
		if( S != null )
			S.Reload();
	}
	Dictionary <int, List <TextureDetail>> TextureList = new Dictionary<int, List <TextureDetail>>();
	class TextureDetail {
		public GameObject Ob;
		public Color Colour;
	}
	void PrepareOriginalProperties( GameObject G, ObjectDetail OD )
	{
		BindLeftoverValuesToBase( G,  OD );
		Identity GOI = G.GetComponent<Identity>();
		if (GOI == null)
			GOI = G.AddComponent<Identity>();
		string PreviousName = GOI.Name;
		GOI.ARDIID = OD.ID;
		GOI.Name = OD.Name;
		GOI.TagName = OD.ERN;
		FocusOn FO = G.AddComponent<FocusOn>();
		FO.Name = "Focus";
		XmlNode InstanceXML = OD.Data;
		ShowDashboard GID = G.AddComponent<ShowDashboard>();
		GID.ItemID = InstanceXML.Attributes ["id"].Value;
		GID.Name = "Show Dashboard";
	}
	void CopyProperties( GameObject G, ObjectDetail OD )
	{
		XmlNode OrigOD = OD.Data;
		TextureDetail NewTD = new TextureDetail ();
		XmlNode ColAtt = OrigOD.Attributes.GetNamedItem ("colour");
		string Col = "#FFFFFF";
		if( ColAtt != null )
		{
			Col = ColAtt.Value;
		}

		NewTD.Colour = HexToRGB (Col.ToUpper ());
		NewTD.Ob = G;
		try {
			int SkinID = 0;
			try {
				SkinID = int.Parse (OrigOD.Attributes ["skin"].Value);
			} catch {
			}
			if (TextureList.ContainsKey (SkinID)) {
				TextureList [SkinID].Add (NewTD);
			} else {
				TextureList.Add (SkinID, new List<TextureDetail> ());
				TextureList [SkinID].Add (NewTD);
			}
		} catch {
		}

		bool CopyID = false;
		foreach( BindingInstructions BI in ToBind )
		{
			if( BI.AssetID == OD.ID )
			{
				if( BI.CopyIdentity == true )
				{
					if( BI.BoundTo != BI.AssetID )
					{
						CopyID = true;
						break;
					}
				}
			}
		}

		if (CopyID) {
			BindLeftoverValuesToBase( G,  OD );
			return;
		}

		SharedVariable[] SVs = G.GetComponents<SharedVariable>();
		foreach (SharedVariable SV in SVs)
		{
			Destroy (SV);
		}

		Interaction[] Is = G.GetComponents<Interaction>();
		foreach (Interaction I in Is)
		{
			Destroy (I);
		}
		IsolationPoint[] Ipts = G.GetComponents<IsolationPoint>();
		foreach (IsolationPoint I in Ipts)
		{
			Destroy (I);
		}
		
		NonReturnPoint[] NRPs = G.GetComponents<NonReturnPoint>();
		foreach (NonReturnPoint I in NRPs)
		{
			Destroy (I);
		}
		
		RingThing Rt = G.GetComponent<RingThing>();
		if (Rt != null) {
			Rt.Clear ();
		}
		Identity GOI = G.GetComponent<Identity>();
		if (GOI == null)
			GOI = G.AddComponent<Identity>();
		string PreviousName = GOI.Name;
		GOI.ARDIID = OD.ID;
		GOI.Name = OD.Name;
		GOI.TagName = OD.ERN;
		FocusOn FO = G.AddComponent<FocusOn>();
		FO.Name = "Focus";
		XmlNode InstanceXML = OrigOD;
		ShowDashboard GID = G.AddComponent<ShowDashboard>();
		GID.ItemID = OrigOD.Attributes ["id"].Value;
		GID.Name = "Show Dashboard";
		ApplyGOValues( G, OrigOD.ChildNodes, OrigOD.Attributes ["id"].Value, null );
	}

	void BindLeftoverValuesToBase( GameObject G, ObjectDetail OD )
	{
		List <int> L = new List<int> ();
		foreach (BindingInstructions BI in ToBind) {
			if (BI.AssetID == OD.ID && BI.BP != null) {
				foreach (BindingProperty BP in BI.BP) {
					L.Add (BP.ARDIProperty);
				}
			}
		}
		string O = "";
		foreach (int I in L) {
			O += " - " + I.ToString ();
		}
		ApplyGOValues (G, OD.Data.ChildNodes, OD.ID.ToString (), L);
	}

	void BindLeftoverValuesToFirstRenderer( GameObject G, ObjectDetail OD )
	{
		MeshRenderer MR = FindFirstRenderer (G);
		if (MR == null)
			return;
		List <int> L = new List<int> ();
		foreach (BindingInstructions BI in ToBind) {
			if (BI.AssetID == OD.ID && BI.BP != null) {
				foreach (BindingProperty BP in BI.BP) {
					L.Add (BP.ARDIProperty);
				}
			}
		}
		string O = "";
		foreach (int I in L) {
			O += " - " + I.ToString ();
		}
		ApplyGOValues (MR.gameObject, OD.Data.ChildNodes, OD.ID.ToString (), L);
	}
	MeshRenderer FindFirstRenderer( GameObject G )
	{
		MeshRenderer T = G.GetComponent <MeshRenderer>();
		if( T != null ) return T;
		for( int i=0; i<G.transform.childCount; i++ )
		{
			T = G.transform.GetChild(i).gameObject.GetComponent <MeshRenderer>();
			if( T != null ) return T;
		}
		for( int i=0; i<G.transform.childCount; i++ )
		{
			GameObject K = G.transform.GetChild(i).gameObject;
			MeshRenderer F = FindFirstRenderer (K);
			if (F != null) {
				return F;
			}
		}
		return null;
	}
	float DelayTimer = -1f;
	public List<string> PropertiesPresent = new List<string>();
	public List<ImageLookup> Images = new List<ImageLookup>();
	[System.Serializable]
	public class ImageLookup 
	{
		public string Lookup;
		public Texture2D Image;
	}
	Dictionary <string, List<GameObject>>SimpleTextures = new Dictionary<string, List<GameObject>>();
	List <RelInfo> Relations = new List<RelInfo>();
	class RelInfo {
		public int from;
		public int to;
		public int type;
	}

	class BURel {
		public GameObject Obj;
		public bool Upstream;
		public string Name = "";
	}

	List<UpdateQueueItem> UpdateQueue = new List<UpdateQueueItem>();
	class UpdateQueueItem{
		public int AssetID;
		public GameObject Asset;
		public UpdateQueueItem( int aid, GameObject Obj )
		{
			AssetID = aid;
			Asset = Obj;
		}
	}

	public Bounds GetEnvironmentObjectBounds()
	{
		Bounds EnvBounds = new Bounds( EnvironmentObjects [0].GetComponent <MeshRenderer>().bounds.center, EnvironmentObjects [0].GetComponent <MeshRenderer>().bounds.size );
		for (int i = 1; i < EnvironmentObjects.Count; i++) {
			EnvBounds.Encapsulate (EnvironmentObjects [i].GetComponent <MeshRenderer> ().bounds);
		}
		return EnvBounds;
	}
	public static Vector3 EnvBoundMin = Vector3.zero;
	public static Vector3 EnvBoundSize = Vector3.zero;
	public static Transform GetBaseTransform( Transform t )
	{
		while( t.parent != null )
		{
			t = t.parent;
		}
		return t;
	}
}
