/*
 * Turns asset bundles, or clones of existing objects, into scene objects ready for visualisation,
 * and fills their data properties from XML. LoadBundleObject instantiates the object, then sets
 * its layers and shaders, and adds the Identity components it needs. LoadObjectBindings finds
 * bound children by path through FollowPath. On each one it adds an AssetBindingDetail and appends
 * a bound ObjectDetail to ObjectsPresent. LoadBoundDetails reads that binding detail while parsing
 * an object's XML into SharedVariable values, then removes the head of ObjectsPresent and updates
 * the Complete, Loadable and Loading flags. PropertiesPresent and IncomingRange collect property
 * names and value ranges across all objects loaded.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;

public partial class OptimisedEnvBuild : MonoBehaviour
{
	/// <summary>
	/// Parses a six-digit hex colour, with or without a leading '#', into an opaque Color; an empty
	/// string gives white. Each channel is high digit times 16 plus low digit, over 255: "#FF8000"
	/// gives r = 255/255 = 1, g = (8*16 + 0)/255 ≈ 0.502, b = 0. Alpha is always 1.
	/// </summary>
	Color HexToRGB(string color)
	{
		if (color == "")
			color = "FFFFFF";
		if (color[0] == '#')
			color = color.Substring(1);
		float r = (HexToInt(color[1]) + HexToInt(color[0]) * 16) / 255.0f;
		float g = (HexToInt(color[3]) + HexToInt(color[2]) * 16) / 255.0f;
		float b = (HexToInt(color[5]) + HexToInt(color[4]) * 16) / 255.0f;
		Color newColor = new Color();
		newColor.r = r;
		newColor.g = g;
		newColor.b = b;
		newColor.a = 1.0f;
		return newColor;
		
	}

	/// <summary>
	/// Depth-first, sets LayerNumber on G and on every descendant.
	/// </summary>
	void SetChildLayer(GameObject G)
	{
		G.layer = LayerNumber;
		for (int i = 0; i < G.transform.childCount; i++)
		{
			SetChildLayer(G.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Lowers _GlossMapScale to Max on the shared materials of each MeshRenderer under G. This only
	/// touches materials with a render queue below 2980 whose shader name contains "standard" in
	/// any case. Because sharedMaterials are edited, every renderer using the same material asset
	/// sees the change. A null slot logs an error and deactivates that renderer's GameObject, and
	/// the loop goes on with the remaining slots.
	/// </summary>
	void LimitSmoothness(GameObject G, float Max)
	{
		var renderers = G.GetComponentsInChildren<MeshRenderer>();
		foreach (var renderer in renderers)
		{
			foreach (var material in renderer.sharedMaterials)
			{
				if (material != null)
				{
					if (material.renderQueue < 2980 && material.shader.name.ToLower().Contains("standard") && material.GetFloat("_GlossMapScale") > Max)
						material.SetFloat("_GlossMapScale", Max);
				}
				else
				{
					Debug.LogError("Warning: Object with Null Material Slot @ " + renderer.gameObject.name);
					renderer.gameObject.SetActive (false);
				}
			}
		}
	}

	/// <summary>
	/// With a bundle, instantiates its main asset; without one, clones CloneFrom, or logs and
	/// returns null if that is also null. A bundle with no main asset is fully unloaded and
	/// replaced by a cube, which still goes through all the preparation below.
	/// </summary>
	GameObject LoadBundleObject(AssetBundle Bundle, ObjectDetail OD, GameObject CloneFrom = null)
	{
		GameObject Obj = null;
		if (Bundle != null)
		{
			Bundle.LoadAllAssets();
			if (Bundle.mainAsset == null)
			{
				Debug.LogError("Can Not Load: No Main Asset Detected In AssetBundle");
				Bundle.Unload(true);
				Obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
			}
			else
			{
				// Identities that came inside the bundle asset are all marked Secondary.
				Obj = (GameObject)Instantiate(Bundle.mainAsset);
				Identity[] identities = Obj.GetComponentsInChildren<Identity>();
				foreach (Identity I in identities)
				{
					I.Secondary = true;
				}
				// Unload(false) releases the bundle but keeps the assets the new instance already
				// uses.
				Bundle.Unload(false);

				LimitSmoothness(Obj, 0.6f);
			}
		}
		else
		{
			if (CloneFrom == null)
			{
				Debug.LogError("Asset Bundle Load Failed. Bundle Invalid.");
				return null;
			}
			Obj = Instantiate(CloneFrom);
		}

		// The shader upgrade runs on bundle instances and clones alike, before layers and
		// instancing are set.
		DynamicShaderUpgrade dynamicUpgrade = new DynamicShaderUpgrade();
		dynamicUpgrade.gameObject = Obj;
		dynamicUpgrade.Apply();

		// Each object carrying a SharedProperty is tagged "Visualisation". If it has no Identity,
		// it gets a secondary one named after the GameObject, with ARDIID -99.
		SharedProperty[] propertiesFromFBX = Obj.GetComponentsInChildren<SharedProperty>();
		foreach (SharedProperty S in propertiesFromFBX)
		{
			S.gameObject.layer = LayerNumber;
			S.gameObject.tag = "Visualisation";
			if (S.gameObject.GetComponent<Identity>() == null)
			{
				Identity NewID = S.gameObject.AddComponent<Identity>();
				NewID.Secondary = true;
				NewID.Name = S.gameObject.name;
				NewID.ARDIID = -99;
			}
		}
		
		Obj.layer = LayerNumber;
		SetChildLayer(Obj);
		// Instancing is enabled only while ShaderHistory.Instance.RenderQueueTweaking is on.
		if (ShaderHistory.Instance.RenderQueueTweaking)
			EnableInstancing(Obj);
		
		// This also sees the Identities added above. When an Identity's own object has no
		// MeshRenderer but a direct child has one, that child gets a secondary Identity that
		// redirects back, unless it already has an Identity.
		Identity[] SubIdentities = Obj.GetComponentsInChildren<Identity>();
		foreach (Identity I in SubIdentities)
		{
			GameObject MG = I.gameObject;

			MeshRenderer NewMR = GetNextMeshRenderer(MG);
			if (NewMR != null && NewMR.gameObject != MG)
			{
				if (NewMR.gameObject.GetComponent<Identity>() == null)
				{
					Identity nI = NewMR.gameObject.AddComponent<Identity>();
					nI.Redirect = MG;
					nI.Name = I.Name;
					nI.Secondary = true;

				}
			}
		}

		PrepareOriginalProperties(Obj, OD);
		return Obj;
	}
	
	/// <summary>
	/// Returns G's own MeshRenderer if there is one. Otherwise it returns the first direct child,
	/// not a deeper descendant, that has one, or null. With no renderer on G and children A (none)
	/// and B (has one), B's renderer is returned.
	/// </summary>
	MeshRenderer GetNextMeshRenderer(GameObject G)
	{
		MeshRenderer MR = G.GetComponent<MeshRenderer>();
		if (MR == null)
		{
			for (int i = 0; i < G.transform.childCount; i++)
			{
				MR = G.transform.GetChild(i).gameObject.GetComponent<MeshRenderer>();
				if (MR != null)
					return MR;
			}
			return null;
		}
		return MR;
	}
	
	/// <summary>
	/// Copies &lt;name&gt; and &lt;description&gt; from the XML into G's Identity, then turns each
	/// child of the first &lt;properties&gt; element into a property value. Any failure in the
	/// outer try is swallowed silently, and the queue bookkeeping at the end still runs. Each
	/// property node has its own try, so one bad node is logged and the next is processed.
	/// </summary>
	void LoadBoundDetails(GameObject G, string S) //Loads Name And Description on Bound Object
	{
		Debug.LogError("Loading Bound Details for " + G.name);
		XmlDocument XMLDoc = new XmlDocument();
		try
		{
			XMLDoc.LoadXml(S);
			String ObjName = XMLDoc.GetElementsByTagName("name")[0].InnerText;
			String ObjDescription = XMLDoc.GetElementsByTagName("description")[0].InnerText;

			Identity ID = G.GetComponent<Identity>();
			if (ID != null)
			{
				ID.Name = ObjName;
				ID.Description = ObjDescription;
			}

			DynamicServerSource connector = DataCore.GetCore().GetComponent<DynamicServerSource>();
			AssetBindingDetail bindingDetail = G.GetComponent<AssetBindingDetail>();
			SharedProperty[] properties = G.GetComponents<SharedProperty>();
			XmlNodeList propNodes = XMLDoc.GetElementsByTagName("properties")[0].ChildNodes;
			foreach (XmlNode node in propNodes)
			{
				try
				{
					SharedVariable propertyComponent = null;
					try
					{
						string PropertyType = node.Attributes["type"].Value;
						int PropertyID = int.Parse(node.Attributes["id"].Value);
						string PropertyName = node.Attributes["name"].Value;
						
						// With binding details, this reuses the SharedProperty whose Name equals
						// the FromName of a binding with this property's ID; if several match, the
						// last one wins.
						if (bindingDetail != null)
						{
							foreach (AssetBindingDetail.PropertyBinding bindProp in bindingDetail.PropBindings)
							{
								if (bindProp.ARDIPropID == PropertyID)
								{
									foreach (SharedProperty prop in properties)
									{
										if (prop.Name == bindProp.FromName)
										{
											Debug.Log("Reusing existing property " + bindProp.FromName + " as " + bindProp.ToName);
											propertyComponent = (SharedVariable)prop;
										}
									}
								}
							}
						}
						else
						{
							Debug.Log("Object Does Not Have Binding Details.");
						}

						// Without binding details, each node gets a new SharedVariable. Its name
						// is recorded once in PropertiesPresent and G is tagged for visualisation.
						if (bindingDetail == null && propertyComponent == null)
						{
							propertyComponent = G.AddComponent<SharedVariable>();
							propertyComponent.Name = PropertyName;

							if (!PropertiesPresent.Contains(PropertyName))
								PropertiesPresent.Add(PropertyName);
							G.tag = "Visualisation";
						}

						if (PropertyType == "MEASUREMENT")
						{
							// Decimal places are read in a first pass so the units format uses
							// them whatever the child order. The default is 2; places 3 with units
							// " kg" gives "{0:f3} kg".
							int DPs = 2;
							foreach (XmlNode N in node.ChildNodes)
							{
								if (N.Name == "places")
									DPs = int.Parse(N.InnerText);
							}
							foreach (XmlNode N in node.ChildNodes)
							{
								if (N.Name == "units")
								{
									//Format according to places
									propertyComponent.Format = "{0:f"+DPs+"}" + N.InnerText;
								}
								if (N.Name == "measurement")
								{
									// A value starting with '@' is split on ':'. The first three
									// parts, without the '@', rejoin as the connector id, and the
									// fourth is the initial value: "@a:b:c:5" gives id "a:b:c" and
									// value "5".
									if (N.InnerText[0] == '@')
									{
										//Connector!
										string[] Vars = N.InnerText.Split(':');
										Debug.Log("Using Old Live Data Connector");
										string id = Vars[0].Substring(1) + ":" + Vars[1] + ":" + Vars[2];
										propertyComponent.Set(Vars[3],true);
										connector.AddData(propertyComponent, id, true, 0.0d, false);
									}
									else
									{
										propertyComponent.Set(N.InnerText,true);
									}
								
								}
								// IncomingRange keeps, for each property name, the lowest minimum
								// in x and the highest maximum in y across all objects. The first
								// entry seeds the other bound with float.MinValue or
								// float.MaxValue, so the first real value on that side replaces
								// it.
								if (N.Name == "min" || N.Name == "minimum")
								{
									propertyComponent.Minimum = float.Parse(N.InnerText);
									if (!IncomingRange.ContainsKey(PropertyName))
										IncomingRange.Add(PropertyName, new Vector2 (propertyComponent.Minimum, float.MinValue));
									else if (IncomingRange[PropertyName].x > propertyComponent.Minimum)
										IncomingRange[PropertyName] = new Vector2 (propertyComponent.Minimum, IncomingRange[PropertyName].y);
								}
								if (N.Name == "max" || N.Name == "maximum")
								{
									propertyComponent.Maximum = float.Parse(N.InnerText);
									if (!IncomingRange.ContainsKey(PropertyName))
										IncomingRange.Add(PropertyName, new Vector2 (float.MaxValue, propertyComponent.Maximum));
									else if (IncomingRange[PropertyName].y < propertyComponent.Maximum)
										IncomingRange[PropertyName] = new Vector2 (IncomingRange[PropertyName].x, propertyComponent.Maximum);
								}
							}
						}
						// TEXT and LOOKUP take the same '@' connector path as measurements; only
						// TEXT logs it.
						if (PropertyType == "TEXT")
						{
							foreach (XmlNode N in node.ChildNodes)
							{
								if (N.Name == "text")
								{
									if (N.InnerText[0] == '@')
									{
										//Connector!
										string[] Vars = N.InnerText.Split(':');
										Debug.Log("Using Old Live Data Connector");
										string id = Vars[0].Substring(1) + ":" + Vars[1] + ":" + Vars[2];
										propertyComponent.Set(Vars[3],true);
										connector.AddData(propertyComponent, id,true,0.0d,false);
									}
									else
									{
										propertyComponent.Set(N.InnerText,true);
									}
								}
							}
						}
						if (PropertyType == "RANGE")
						{
							Debug.LogError("Trying to load range information!");
						}
						if (PropertyType == "LOOKUP")
						{
							foreach (XmlNode N in node.ChildNodes)
							{
								if (N.Name == "text")
								{
									if (N.InnerText[0] == '@')
									{
										//Connector!
										string[] Vars = N.InnerText.Split(':');
										string id = Vars[0].Substring(1) + ":" + Vars[1] + ":" + Vars[2];
										propertyComponent.Set(Vars[3],true);
										connector.AddData(propertyComponent, id,true,0.0d,false);
									}
									else
									{
										propertyComponent.Set(N.InnerText,true);
									}
								}
							}
						}
						if (PropertyType == "STATUS")
						{
							// The default mapping is "|0=Off|1=On". It is replaced only when both
							// labels are given: on "Run" and off "Stop" give "|0=Stop|1=Run".
							// Minimum and maximum are both 0 and the value is not animatable.
							string RemapFormat = "|0=Off|1=On";
							string On = "";
							string Off = "";
							propertyComponent.Animatable = false;
							foreach (XmlNode N in node.ChildNodes)
							{
								if (N.Name == "on")
									On = N.InnerText;
								if (N.Name == "off")
									Off = N.InnerText;
								if (N.Name == "state")
								{
									propertyComponent.Set(N.InnerText,true);
								}
							}
							if (On != "" && Off != "")
								RemapFormat = "|0=" + Off + "|1=" + On;
							propertyComponent.Format = RemapFormat;
							propertyComponent.Minimum = 0.0f;
							propertyComponent.Maximum = 0.0f;
						}
						if (PropertyType == "ENUM")
						{
							string EnumStyle = "";
							propertyComponent.Maximum = 0.0f;
							propertyComponent.Animatable = false;
							// The enum attribute holds '^'-separated key=label pairs. A key that
							// EnumRange returns as one part maps directly. One returned as two
							// parts, say 1 and 3, expands inclusively to "|1=Open|2=Open|3=Open".
							// Maximum starts at 0 and rises to the largest key.
							string[] Format = node.Attributes["enum"].Value.Split ('^');
							foreach (string S2 in Format)
							{
								string[] ParseEnum = S2.Split('=');
								if (ParseEnum.Length > 1)
								{
									string[] ENum = EnumRange(ParseEnum[0]);
									if (ENum.Length == 1)
									{
										EnumStyle = EnumStyle + "|" + ENum[ENum.Length-1] + "=" + ParseEnum[1];
										if (propertyComponent.Maximum < int.Parse (ENum[0]))
											propertyComponent.Maximum = (int.Parse (ENum[0]));
									}
									else
									{
										for (int j = int.Parse(ENum[0]); j <= int.Parse(ENum[1]); j++)
										{
											EnumStyle = EnumStyle + "|" + j + "=" + ParseEnum[1];
											if (propertyComponent.Maximum < j)
												propertyComponent.Maximum = (j);
										}
									}
								}
							}
							propertyComponent.Format = EnumStyle;

							propertyComponent.Value = node.Attributes["value"].Value;
						}
					}
					catch (Exception e)
					{
						Debug.Log("EXCEPTION - " + e.Message);
					}
				}
				catch (Exception ex)
				{
					Debug.LogError("Unable to load property from asset " + ID.Name + " due to " + ex.Message);
				}
			}
		}
		catch {
		}
		// The head of ObjectsPresent is removed whether or not parsing succeeded; once the list is
		// empty, loading is marked complete.
		ObjectsPresent.RemoveAt(0);
		if (ObjectsPresent.Count == 0)
		{
			Complete = true;
			Loadable = false;
		}
		Loading = false;
	}
	
	/// <summary>
	/// 0 gives "{0}"; any other n gives a fixed-point format, e.g. 2 gives "{0:f2}".
	/// </summary>
	string FormatPlaces(int n = 0)
	{
		if (n == 0)
			return "{0}";
		return "{0:f" + n + "}";
	}

	/// <summary>
	/// Resolves Route from Base, one segment per Depth. A blank segment returns the current object,
	/// so "Root/Pump/" ends at Pump; "." is skipped. Children with a matching name are tried in
	/// order and the search backtracks when a branch fails. At Depth 0, if nothing matched, the
	/// whole hierarchy is searched for the last segment's name.
	/// </summary>
	GameObject FollowPath(GameObject Base, int Depth, ref string[] Route)
	{
		if (Route[Depth].Trim () == "")
			return Base;
		if (Route[Depth].Trim () == ".")
			return FollowPath (Base, Depth + 1, ref Route);
		// "@n" picks the 1-based child n ("@2" gives GetChild(1)) and returns it without following
		// later segments. An out-of-range index falls through to name matching.
		if (Route [Depth] [0] == '@') 
		{
			int Get = int.Parse (Route [Depth].Substring (1)) - 1;
			try
			{
				Transform T = Base.transform.GetChild (Get);
				if (T != null)
					return T.gameObject;
			}
			catch
			{
			}
		}
		for (int i = 0; i < Base.transform.childCount; i++) 
		{
			if (Base.transform.GetChild (i).name == Route [Depth]) 
			{
				Depth++;
				if (Depth >= Route.Length) 
				{					
					return Base.transform.GetChild (i).gameObject;
				}
				GameObject Found = FollowPath(Base.transform.GetChild (i).gameObject, Depth, ref Route);
				Depth--;
				if (Found != null) 
				{
					return Found;	
				}
			}
		}
		if (Depth == 0) 
		{
			//Search in deeper detail to see if found object at deeper level
			return SearchForName(Base, Route[Route.Length-1]);
		}
		return null;
	}
	
	
	/// <summary>
	/// Pre-order, depth-first search that returns the first object named Name, Base included, or
	/// null.
	/// </summary>
	GameObject SearchForName(GameObject Base, string Name)
	{
		if (Base.name == Name)
			return Base;
		for (int i = 0; i < Base.transform.childCount; i++) 
		{
			GameObject Found = SearchForName(Base.transform.GetChild(i).gameObject, Name);
			if (Found != null)
				return Found;
		}
		return null;
	}
	
	/// <summary>
	/// Each &lt;identity&gt; child names a path resolved from G; paths that cannot be found are
	/// logged and skipped. A nonzero integer boundasset (non-numeric text parses to 0 and is
	/// skipped) gives the target an AssetBindingDetail. Property children with a nonzero boundto
	/// become its PropertyBindings, and a bound ObjectDetail is queued on ObjectsPresent.
	/// </summary>
	void LoadObjectBindings(GameObject G, XmlNode N)
	{
		Debug.Log("Loading Bindings & Connecting to ARDI");
		foreach (XmlNode X in N.ChildNodes)
		{
			if (X.Name == "identity")
			{
				string[] Route = X.Attributes["path"].Value.Split ('/');
				GameObject Target = FollowPath(G, 0, ref Route);
				if (Target == null)
				{
					Debug.Log("Unable To Find Bound Object " + X.Attributes["path"].Value);
					continue;
				}
				Debug.Log("Found Bound Object!");
				string B = X.Attributes["boundasset"].Value;
				int Bind = 0;
				int.TryParse(B, out Bind);
				if (Bind != 0)
				{
					string FromName = X.Attributes["fromname"].Value;
					string ToName = X.Attributes["toname"].Value;
					// BIndex keeps the asset ID because Bind is reused for each property's
					// boundto.
					int BIndex = Bind;
					//Build List of binding details for this Asset
					AssetBindingDetail BD = Target.AddComponent<AssetBindingDetail>();
					BD.NewIdentity = ToName;
					SharedProperty[] PresetProperties = Target.GetComponents<SharedProperty>();
					foreach (XmlNode PropertyBinding in X.ChildNodes)
					{
						if (PropertyBinding.Name == "property")
						{
							string PB = PropertyBinding.Attributes["boundto"].Value;
							Bind = 0;
							int.TryParse(PB, out Bind);
							if (Bind != 0)
							{
								int BPIndex = Bind;
								string FromName2 = PropertyBinding.Attributes["fromname"].Value;
								string ToName2 = PropertyBinding.Attributes["toname"].Value;
								AssetBindingDetail.PropertyBinding PB2 = new AssetBindingDetail.PropertyBinding();
								PB2.FromName = FromName2;
								PB2.ToName = ToName2;
								PB2.ARDIPropID = BPIndex;
								BD.PropBindings.Add(PB2);
							}
						}
					}
					ObjectDetail O1 = new ObjectDetail();
					O1.Style = ObjectDetail.ObjectStyle.bound;
					O1.ID = BIndex;
					O1.Temporary = Target;
					O1.Name = FromName;
					ObjectsPresent.Add(O1);
				}
			}
		}
	}

	/// <summary>
	/// Does nothing unless DiagnosticAssetName is set. The asset is looked up until found, then its
	/// transform is cached. Each call logs Q with that asset's local position.
	/// </summary>
	void Diagnostics(string Q)
	{
		if (DiagnosticAssetName != "")
		{
			if (DiagnosticAsset == null)
			{
				Debug.LogWarning("Searching For Asset: " + DiagnosticAssetName);
				GameObject FoundGO = VEAssetHierarchy.Find(DiagnosticAssetName, null);
				if (FoundGO != null)
				{
					DiagnosticAsset = FoundGO.transform;
				}
				else
				{
					Debug.LogWarning("Unable to Find Asset");
				}
			}
			if (DiagnosticAsset != null)
			{
				Debug.LogWarning("Diagnostic: " + Q + " - " + DiagnosticAsset.name + " / " + DiagnosticAsset.localPosition.x + "," + DiagnosticAsset.localPosition.y + "," + DiagnosticAsset.localPosition.z);
			}
		}
	}
}
