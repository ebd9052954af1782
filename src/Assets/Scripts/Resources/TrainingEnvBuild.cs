/*
 * Decorates the assets already built and indexed in Created. It fetches alerts and registers them
 * with the core's DynamicServerSource as SharedProperty entries, and it applies behaviour
 * definitions through reflection. It also loads colours and textures, rebuilds single assets in
 * place through a queue, and reads relationship chains into a RelationshipPathCollection. Assets
 * are looked up by scanning Created linearly for a matching ID. The coroutines share the class
 * flags AlertsAdded, Reloaded, Updating and InPlaceLoading, and the per-load collections that
 * UpdateAssetInPlace clears before each rebuild.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Random=UnityEngine.Random;
using System.Linq;
using System.Reflection;

public partial class TrainingEnvBuild : MonoBehaviour {

	// Attach Alerts to the Constructed Assets

	IEnumerator LoadAlerts()
	{
		// Cleared here and set only on the last line, so other code can poll it to learn that this
		// coroutine has run to completion, including the failed-download path.
		AlertsAdded = false;
		ConnectionDetails.SetMessage("Loading Alerts");
		VEText.text = "Loading Alerts";

        // Yielding the WWW suspends the coroutine until the download finishes.
        WWW www = new WWW("http://" + ServerName + "/api/getenvalerts?id=" + EnvironmentAsset);
        yield return www;

		// The collection is created here if absent, so it exists before relationships are fetched.
		if (DataCore.GetCore().GetComponent<RelationshipPathCollection>() == null)
			DataCore.GetCore().AddComponent<RelationshipPathCollection>();

		int acount = 0;

		// On a failed download no alerts are attached, but the status updates below still run and
		// AlertsAdded still becomes true.
		if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Failed To Get Alert Data");
        }
        else
        {
			XmlDocument document = new XmlDocument();
			document.LoadXml(www.text);

			// This local is the core object's source; the field this.DSS used further down is a
			// separate reference.
			DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();

			foreach (XmlNode node in document.GetElementsByTagName("alert"))
			{
				// A missing attribute or a non-numeric asset id throws, and the empty catch skips
				// just that alert.
				try {
					int ID = int.Parse(node.Attributes["asset"].Value);
					GameObject G = null;

					// InPlaceLoading is nonzero during an in-place rebuild, and then only alerts
					// for that one asset are attached; zero means a full load.
					if (InPlaceLoading != 0 && ID != InPlaceLoading)
						continue;

					foreach(ObjectIndex GR in Created)
					{
						if (GR.ID == ID)
						{
							G = GR.G;
							break;
						}
					}

					if (G != null)
					{
						// When the alert has a numeric from asset that is present in Created with
						// a live object, the alert is skipped here. A non-numeric from fails to
						// parse silently, and the alert is attached.
						XmlNode nx = node.Attributes.GetNamedItem("from");
						if (nx != null)
						{
							bool MidFlow = false;
							try {
								int AssetID = int.Parse(nx.Value);

								foreach(ObjectIndex GR in Created)
								{
									if (GR.ID == AssetID && GR.G != null) {
										MidFlow = true;
										break;
									}

								}
							} catch {
							}

							if (MidFlow)
								continue;
						}

						SharedProperty SP = G.AddComponent<SharedProperty>();
                		G.tag = "Visualisation";
						SP.Name = node.Attributes["name"].Value;
						SP.Value = node.Attributes["state"].Value;

						// The tag is the source asset, then ":-1:", then the alert id, and the
						// from asset replaces the asset when present. For example, asset 12 with
						// no from and id 7 gives "12:-1:7".
						string Tag = node.Attributes["asset"].Value;
						if (nx != null)
							Tag = nx.Value;
						Tag = Tag + ":-1:" + node.Attributes["id"].Value;

						DSS.AddData(SP, Tag);
					}
				} catch {
				}

				// Nodes left by continue skip this counter. The counter resets and the coroutine
				// yields a frame after each 101 counted nodes.
				acount++;
				if (acount > 100) {
		            acount = 0;
		            yield return 0;
		        }
			}
		}

		var RIS = DataCore.GetCore().GetComponent<InteractionSystem>();
		if (RIS != null)
			RIS.UpdateList();

		if (!EnvironmentsLoaded) {
			if (!Reloaded)
				ConnectionDetails.SetMessage("Loading Environments");
			VEText.text = "Loading Environments";
		}

		// The class's own source is enabled only after the alert properties have been registered.
		if (this.DSS!=null)
		{
			Debug.Log("Enabling Dynamic Server Data");
			this.DSS.enabled = true;
		}

		if (VEText.text != "") {
			ConnectionDetails.SetMessage("Waiting for Completion");
			VEText.text = "Waiting for Completion";
		}

		// This status is shown when the source is in neither Waiting nor Processing status.
		if (this.DSS != null && this.DSS.Stat != DynamicServerSource.Status.Waiting && this.DSS.Stat != DynamicServerSource.Status.Processing) {
        	ConnectionDetails.SetMessage("Waiting for Live Data");
			VEText.text = "Waiting for Live Data";
		}

		AlertsAdded = true;
	}

	// Support for replacing [ID] references with Property Names

	string TranslateProperties(string S)
	{
		// The early return guards the S[0] index below; any string not starting with '[' is
		// returned unchanged.
		if (S == "")
			return "";

		if (S[0] == '[') {

			bool NULLALLOWED = false;
			// A leading "[!" marks null-allowed. It is reduced to "[" for translation and restored
			// at the end, so "[!5]" with property 5 named Temp becomes "[!Temp]".
			if (S[1] == '!') {
				S = "[" + S.Substring(2);
				NULLALLOWED = true;
			}

			// This assumes the last character is the closing bracket; the inner text is split on
			// '|'.
			string[] Data = S.Substring(1, S.Length-2).Split('|');

			// Without '|', only the part before the first ':' is translated, and the colon
			// suffixes are appended again. For example, "[5:max]" becomes "[5]", then "[Temp]",
			// then "[Temp:max]".
			if (Data.Length == 1)
			{
				string[] Seperated = S.Substring(1, S.Length-2).Split(':');
				if (Seperated.Length > 1) {
					S = "[" + Seperated[0] + "]";
				}

                // The replacement is textual and runs for every known property over the whole
                // string.
                foreach(PropertyInfo I in PropertyList)
                {
                    S = S.Replace("[" + I.ID + "]", "[" + I.Name + "]");
                }


                if (Seperated.Length > 1) {
                    S = S.Substring(0, S.Length - 1);
                    for (int i=1;i<Seperated.Length;i++) {
                        S += ":" + Seperated[i];
                    }
                    S += "]";
				}
			} else {
				// With '|', only the first segment is treated as an ID. A non-numeric first
				// segment is left as is, so "[5|x]" becomes "[Temp|x]" and "[a|x]" stays
				// unchanged.
				try {
					int PID = int.Parse(Data[0]);

					foreach(PropertyInfo I in PropertyList)
					{
						if (PID == I.ID)
							Data[0] = I.Name;
					}
				} catch {

				}

				S = "[";
				for (int i=0;i<Data.Length;i++)
				{
					if (i != 0)
						S += "|";
					S += Data[i];
				}
				S += "]";
			}

			if (NULLALLOWED) {
				S = "[!" + S.Substring(1);
			}
		}

		return S;
	}

	// Apply Pre-Behaviours

	void ApplyPreBehaviours()
	{
		// Only entries named "Name" are acted on. Each gives the addressed sub-object a secondary,
		// non-searchable Identity named after the root object plus the name property, and a
		// BoxCollider if it has none.
		foreach(BehaviourDetails B in Behaviours)
		{
			var FullName = B.Name;

			switch(FullName)
			{
				case "Name":

					GameObject Root = null;
					
					foreach(ObjectIndex OI in Created)
					{
						if (OI.ID == B.TargetAsset) {
							Root = OI.G;
							break;
						}
					}

					GameObject Start = Root;

					var RootNode = Root;

					if (Root != null)
					{
						GameObject End = Start;

						if (B.Properties.ContainsKey("appliesto"))
						{
							var Components = B.Properties["appliesto"].Split('/');
							// FollowPath walks the slash-separated path from the root; a null
							// result means nothing is added.
							End = FollowPath(Start, 0, ref Components);
						}

						// An object that already has an Identity keeps it untouched.
						if (B.Name == "Name" && End != null && End.GetComponent<Identity>() == null)
						{
							Identity ID = End.AddComponent<Identity>();
							ID.Name = RootNode.name + " " + B.Properties["name"];
							ID.Secondary = true;
							ID.Searchable = false;
							ID.ARDIID = B.TargetAsset;

							if (End.GetComponent<Collider>() == null) {
								End.AddComponent<BoxCollider>();
							}
						}
					}

					break;
			}
		}
	}

	void ApplyBehaviours()
	{
		// Every created object first gets the built-in model behaviours, before any server-defined
		// behaviour runs.
		foreach(ObjectIndex OIG in Created)
		{
			new ModelInternalBehaviours(null).Apply(OIG.G, false);
		}

		// Apply Behaviours

		foreach(BehaviourDetails B in Behaviours)
		{
			GameObject Start = null;

			foreach(ObjectIndex OI in Created)
			{
				if (OI.ID == B.TargetAsset) {
					Start = OI.G;
					break;
				}
			}

			if (Start == null)
			{
				// A target asset of 0 addresses the environment object itself; other targets
				// missing from Created are skipped.
				if (B.TargetAsset == 0)
				{
					Debug.Log("Applying Environmental Behaviours");
					Start = Environment;
				} else 
					continue;
			}

			var FullName = B.Name;

			if (FullName == "#text")
				continue;

			// Override creates nothing. It sets a public field, matched case-insensitively to
			// "property", on the first existing component of the "behaviour" type, using "value".
			// When no such component exists, no field is set.
			if (FullName == "Override") 
			{
				try {
					var BehaviourType = System.Type.GetType(B.Properties["behaviour"]);

					GameObject End = Start;

					if (B.Properties.ContainsKey("appliesto"))
					{
						var Components = B.Properties["appliesto"].Split('/');
						End = FollowPath(Start, 0, ref Components);
					}

					if (End != null)
					{
						MonoBehaviour[] Comps = End.GetComponents<MonoBehaviour>();

						object Obj = null;

						foreach(MonoBehaviour C in Comps)
						{
							if (BehaviourType.IsInstanceOfType(C)) {
								Obj = C;
								break;
							}
						}

						FieldInfo[] OverrideFields = Obj != null ? BehaviourType.GetFields(BindingFlags.Public | BindingFlags.Instance) : new FieldInfo[0];

						var Prop = B.Properties["property"].ToLower();

						foreach(var PI in OverrideFields)
						{
							if (PI.Name.ToLower() == Prop)
							{
								var STR = B.Properties["value"];
								try
								{
									// Conversion is chosen by the CLR type name. Booleans accept
									// "0" and "1" as well as true and false, and any other type
									// receives the raw string. Any conversion or assignment error
									// is ignored for that field only.
									switch(PI.FieldType.Name)
									{
										case "Single":
											PI.SetValue(Obj, float.Parse(STR));
											break;
										case "Double":
											PI.SetValue(Obj, double.Parse(STR));
											break;
										case "Int32":
											PI.SetValue(Obj, int.Parse(STR));
											break;
										case "Boolean":
											bool BVAL;
											if (STR == "0")
												BVAL = false;
											else if (STR == "1")
												BVAL = true;
											else
												BVAL = bool.Parse(STR);
											PI.SetValue(Obj, BVAL);
											break;
										default:
											PI.SetValue(Obj, STR);
											break;
									}
								}catch {
								}
							}
						}
					}
					continue;
				} catch (Exception BadEx) {
					Debug.LogWarning("Override Failed - " + BadEx.Message + " @ " + BadEx.Source + " / " + BadEx.StackTrace);
					continue;
				}
			}

			Type BehaviourT;
			
			try {
				// The name is tried as given and then with a "Dynamic" prefix, so "Spin" can
				// resolve to DynamicSpin. The type must derive from DynamicBehaviour or the entry
				// is skipped.
				BehaviourT = Type.GetType(FullName);

				if (BehaviourT == null) {
					BehaviourT = Type.GetType("Dynamic" + FullName);

					if (BehaviourT == null) {
						Debug.LogError("Type Not Found: " + FullName + " - Behaviour Will Be Skipped");
						continue;
					}
				}

				if (!typeof(DynamicBehaviour).IsAssignableFrom(BehaviourT)) {
					Debug.LogError("Type Is Not A Behaviour: " + FullName + " - Behaviour Will Be Skipped");
					continue;
				}
			} catch {
				continue;
			}

			// G keeps the original target so the error below can name it after Start has been
			// replaced by the path result.
			GameObject G = Start;

			if (B.Properties.ContainsKey("appliesto"))
			{
				var Components = B.Properties["appliesto"].Split('/');
				Start = FollowPath(Start, 0, ref Components);
			}

			if (Start == null) {
				Debug.LogError("Couldn't find 'appliesto' asset when applying options to " + B.Properties["appliesto"] + " on " + G.name);
				continue;
			}

			if (B.Properties.ContainsKey("conditionsource"))
			{
				int CondSource = int.Parse(B.Properties["conditionsource"]);
			}

			// The target object is assigned before any settings, and Apply is called last, after
			// properties, fields and EnabledValue are filled.
			DynamicBehaviour DB = (DynamicBehaviour)Activator.CreateInstance(BehaviourT);
			DB.gameObject = Start;

			// Public properties matched case-insensitively to a key receive the translated string
			// directly, with no type conversion.
			System.Reflection.PropertyInfo[] Props = BehaviourT.GetProperties();

			foreach(var PI in Props)
			{
				var PName = PI.Name.ToLower();

				foreach(var KV in B.Properties)
				{
					if (KV.Key.ToLower() == PName)
					{
						PI.SetValue(DB, TranslateProperties(KV.Value), null);
						break;
					}
				}
			}

			// Every raw, untranslated key and value is also copied into other, including those
			// already bound to properties or fields.
			foreach(var KV in B.Properties)
			{
				DB.other.Add(KV.Key, KV.Value);
			}

			// Public fields are converted as in Override, but from the translated value.
			FieldInfo[] Fields = BehaviourT.GetFields();

			foreach(var PI in Fields)
			{
				var PName = PI.Name.ToLower();

				foreach(var KV in B.Properties)
				{
					if (KV.Key.ToLower() == PName)
					{
						var STR = TranslateProperties(KV.Value);
						try
						{
							switch(PI.FieldType.Name)
							{
								case "Single":
									PI.SetValue(DB, float.Parse(STR));
									break;
								case "Double":
									PI.SetValue(DB, double.Parse(STR));
									break;
								case "Int32":
									PI.SetValue(DB, int.Parse(STR));
									break;
								case "Boolean":
									bool BVAL;
									if (STR == "0")
										BVAL = false;
									else if (STR == "1")
										BVAL = true;
									else
										BVAL = bool.Parse(STR);
									PI.SetValue(DB, BVAL);
									break;
								default:
									PI.SetValue(DB, STR);
									break;
							}
						}catch {
						}
						break;
					}
				}
			}

			if (B.Properties.ContainsKey("enabled")) {
				var CVarName = TranslateProperties(B.Properties["enabled"]);
				DB.EnabledValue = CVarName;
			}

			// A failing Apply is logged, and the loop goes on with the remaining behaviours.
			try {
				DB.Apply();
			} catch (Exception BLAH) {
				Debug.LogError("Problem Applying Behaviour " + FullName + " to asset " + DB.gameObject + " : " + BLAH.Message + " / " + BLAH.StackTrace);
			}

		}
	}

	// Ignore Local Position

	void IgnorePosition(GameObject G)
	{
		// Recurses through the whole hierarchy, so G and every descendant get the component.
		G.AddComponent<IgnorePosition>();

		for(int i=0;i<G.transform.childCount;i++)
		{
			IgnorePosition(G.transform.GetChild(i).gameObject);
		}
	}

	// Texture Loader

	IEnumerator RequestSkinDiffuse(object[] para) {
		// para holds the asset id at index 0 and its TextureDetail list at index 1, because
		// StartCoroutine here is given a single object array.
		int ID = (int)para[0];
		List<TextureDetail> G = (List<TextureDetail>)para[1];

		Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
		WWW www = new WWW("http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
        yield return www;

		if (string.IsNullOrEmpty(www.error)) {
            Texture2D thisTex = www.texture;
			// The diffuse skin is compressed with highQuality false, whereas the board and surface
			// textures pass true.
			thisTex.Compress(false);

			foreach(TextureDetail TD in G)
			{
				// The try sits inside the loop, so one failing entry does not stop the others;
				// renderers on layer 14 are left untouched.
				try {
					foreach(Renderer R in TD.Ob.GetComponentsInChildren<Renderer>())
					{
						if (R.gameObject.layer != 14)
						{
							R.material.SetTexture("_MainTex", thisTex);
						}
					}
				} catch {
				}
			}
		} else {
			Debug.LogWarning("Failed To Load Texture http://" + ServerName + "/media/models/skins/diffuse/" + ID + ".png");
		}
	}

	IEnumerator LoadBoardTexture(GameObject[] G, string Path) {
        Debug.Log("Loading Simple Object Texture: http://" + ServerName + "/" + Path);
		// Path is relative to the server root and is the SimpleTextures key. A failed download is
		// ignored without a log.
		WWW www = new WWW("http://" + ServerName + "/" + Path);
        yield return www;

		if (string.IsNullOrEmpty(www.error)) {
            Texture2D thisTex = www.texture;
			thisTex.Compress(true);

			foreach(GameObject O in G) {
				foreach(Renderer R in O.GetComponentsInChildren<Renderer>())
				{
					if (R.gameObject.layer != 14)
					{
						R.material.SetTexture("_MainTex", thisTex);
					}
				}
			}
		}
	}

	IEnumerator RequestSkinSurface(object[] para) {
		int ID = (int)para[0];
		List<TextureDetail> G = (List<TextureDetail>)para[1];

		Debug.Log("Loading Object Texture: http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");
		WWW www = new WWW("http://" + ServerName + "/media/models/skins/surface/" + ID + ".png");
        yield return www;

		if (string.IsNullOrEmpty(www.error)) {
            Texture2D thisTex = www.texture;
			thisTex.Compress(true);

			// Here the try wraps the whole loop, so an exception stops the remaining entries of
			// this list.
			try {
				foreach(TextureDetail TD in G)
				{
					foreach(Renderer R in TD.Ob.GetComponentsInChildren<Renderer>()) {
						if (R.gameObject.layer != 14)
						{
							R.material.SetTexture("_Surfacing", thisTex);
						}
					}
				}
			} catch {
			}
		}
	}

	void LoadTextures()
	{
		Debug.Log("Loading Textures for Objects");

		// Each coroutine started here runs independently, so textures arrive in no fixed order.
		foreach(var KV in SimpleTextures)
		{
			StartCoroutine(LoadBoardTexture(KV.Value.ToArray(), KV.Key));
		}

		foreach(var KV in TextureList) {

			// Key 0 is skipped and gets neither colour nor skins.
			if (KV.Key == 0)
				continue;

			try {
				foreach(TextureDetail TD in KV.Value)
				{
					foreach(Renderer R in TD.Ob.GetComponentsInChildren<Renderer>()) {
						// The colour is applied immediately, to whichever of _Colour and _Paint
						// the material's shader has, before the two skin downloads are started.
						if (R.material.HasProperty("_Colour"))
							R.material.SetColor("_Colour", TD.Colour);

						if (R.material.HasProperty("_Paint"))
							R.material.SetColor("_Paint", TD.Colour);
					}
				}

				object[] p = new object[2];
				p[0] = KV.Key;
				p[1] = KV.Value;
				StartCoroutine(RequestSkinDiffuse(p));

				p = new object[2];
				p[0] = KV.Key;
				p[1] = KV.Value;
				StartCoroutine(RequestSkinSurface(p));

					
			} catch {
				Debug.Log("Unable To Load Texture for Item");
			}
		}
		
	}

	// Get Object For ID

	public GameObject GetObjectForID(int ID)
	{
		// Returns the first match, or null when the ID is not in Created.
		foreach(ObjectIndex O in Created) {
			if (O.ID == ID)
				return O.G;
		}
		return null;
	}

	// Get ID For Name

	public int GetIDForName(string Name)
	{
		// Names are compared exactly; the first match wins, and -1 means none.
		foreach(ObjectIndex O in Created) {
			if (O.G.name == Name)
				return O.ID;
		}
		return -1;
	}

	// Update an Asset In Place

	IEnumerator UpdateAssetInPlace(GameObject G, int AssetID)
	{
		// The current item stays at index 0 until it is finished, so calls to UpdateInPlace during
		// processing append behind it.
		Updating = true;

		UpdateQueue.Add(new UpdateQueueItem(AssetID, G));

		while(UpdateQueue.Count > 0)
		{
			AssetID = UpdateQueue[0].AssetID;
			G = UpdateQueue[0].Asset;

			Debug.LogWarning("Updating Asset " + AssetID + " In Place!");

			Reloaded = true;

			List<BURel> EasyRels = new List<BURel>();

			// Records each relationship of the old object (target, name, and direction, with
			// Upstream as the inverse of Forwards) and removes the reverse RelatedTo components on
			// targets that point back at it.
			if (G != null)
			foreach(RelatedTo RT in G.GetComponents<RelatedTo>())
			{
				BURel BR = new BURel();
				BR.Obj = RT.Target;
				BR.Name = RT.Relationship;
				BR.Upstream = !RT.Forwards;
				foreach(RelatedTo RUp in RT.Target.GetComponents<RelatedTo>())
				{
					if (RUp.Target == G) {
						Destroy(RUp);
					}
				}
				EasyRels.Add(BR);
			}

			if (G != null) {
				Debug.LogWarning("Destroy Existing Item");

				// Unity destroys at the end of the frame; the matching Created entry is found by
				// reference, with the last match kept.
				Destroy(G);

				ObjectIndex MatchingObj = null;

				foreach(ObjectIndex OI in Created)
				{
					if (OI.G == G)
					{
						MatchingObj = OI;
					}
				}

				if (MatchingObj != null) {
					Created.Remove(MatchingObj);
				}
			}

			GameObject G2 = GameObject.CreatePrimitive(PrimitiveType.Sphere);
			Destroy(G2);
			// Yielding a frame lets the deferred Destroy calls take effect before the rebuild
			// starts.
			yield return true;

			// Only this asset is requested, with values and without relationships, within the
			// current environment.
			WWW www = new WWW("http://" + ServerName + "/api/getvedetail?rels=no&val=yes&onlyid=" + AssetID + "&inenv=" + EnvironmentAsset);
        	yield return www;

			// Extra Stuff
			Behaviours.Clear();
			// The per-load collections are emptied so that StartConstruction and later steps see
			// only this asset. InPlaceLoading restricts later alert loading to it.
			CachedModels.Clear();
			ObjectsPresent.Clear();
			ToBind.Clear();

			SimpleTextures.Clear();
			TextureList.Clear();

			InPlaceLoading = AssetID;

			// When the reply contains no asset element, nothing is rebuilt and the item is simply
			// dequeued.
			if (www.text.IndexOf("<asset ") != -1) {
				StartConstruction(www.text);

				if (ObjectsPresent != null) {
					if (ObjectsPresent.Count > 0)
					{
						ObjectDetail OD = ObjectsPresent[0];

						// The coroutine polls a frame at a time until GetObjectModel adds an entry
						// to Created; the new object is taken to be the last entry.
						int CreatedPoints = Created.Count;
						GetObjectModel(ObjectsPresent[0]);

						while(CreatedPoints == Created.Count)
							yield return true;
					}
				}

				var G3 = Created[Created.Count-1].G;

				ApplyBehaviours();
				Relations.Clear();

				Reloaded = true;
				G3.SetActive(true);
				// The saved relationships are redefined on the new object in their original
				// direction.
				foreach (BURel BR in EasyRels)
					if (BR.Upstream) RelatedTo.DefineRelationship(BR.Name, BR.Obj, G3);
					else RelatedTo.DefineRelationship(BR.Name, G3, BR.Obj);
				Debug.LogWarning("Updating In-Place Asset...");

				InteractionSystem RIB = DataCore.GetCore().GetComponent<InteractionSystem>();
				if (RIB != null)
				{
					RIB.UpdateList();
				}

				var ES = DataCore.GetCore().GetComponent<DynamicServerSource>();

				var DB = DataCore.GetCore().GetComponent<DisplayModeBase>();
				DB.ReloadObjectList();

				SearchIndex.Refresh();

				// The y and z components are swapped before conversion, so a position (1, 2, 3) is
				// passed as (1, 3, 2).
				var NPos = EnvironmentConstraints.ARDIToUnity(new Vector3(G3.transform.position.x, G3.transform.position.z, G3.transform.position.y));

				G3.transform.position = NPos;

				LoadTextures();
				Debug.Log("Placement Complete");


			}

			UpdateQueue.RemoveAt(0);
		}

		Updating = false;
	}

	public void UpdateInPlace(GameObject G, int AssetID)
	{
		// Updating is set before the coroutine starts, so a second call in the same frame queues
		// instead of starting a second coroutine; the coroutine enqueues the first item itself.
		if (!Updating) {
			Updating = true;
			StartCoroutine(UpdateAssetInPlace(G, AssetID));
		} else {
			UpdateQueue.Add(new UpdateQueueItem(AssetID, G));
		}
	}

	// Find the Anchor Child for a Relationship

	GameObject GetAnchor(GameObject To, bool Forwards, string Relationship)
	{
		// Only the first word of the relationship is searched, in upper case; for example, "Water
		// Supply" searches for WATER.
		string Find = Relationship.ToUpper().Split(' ')[0];

		GameObject DefaultRet = To;

		for(int i=0;i<To.transform.childCount;i++)
		{
			string Details = To.transform.GetChild(i).name.ToUpper();

			// A child is marked 1 for inlet words and -1 for outlet words; the last marking word
			// in the name wins, and 0 means unmarked.
			string[] DetailBits = Details.Split(' ');
			int InOut = 0;

			foreach(string s in DetailBits)
			{
				switch(s)
				{
					case "IN":
					case "INLET":
					case "ENTRY":
					case "SOURCE":
					case "SUPPLY":
					case "INPUT":
						InOut = 1;
						break;

					case "OUT":
					case "OUTLET":
					case "EXIT":
					case "OUTPUT":
					case "REGULATED":
						InOut = -1;
						break;
				}
			}

			// Forward links accept children that are not outlets, and backward links accept
			// children that are not inlets. The first accepted child whose name contains the word
			// is returned. For example, forward with children "Water Outlet" and "Water Inlet"
			// returns "Water Inlet".
			if (Details.IndexOf(Find) != -1)
			{
				if ((Forwards && InOut != -1) || (!Forwards && InOut != 1))
				{
					return To.transform.GetChild(i).gameObject;
				}
			}

			// Without a name match, the last accepted child is the fallback, and To itself is
			// returned when no child is accepted.
			if ((Forwards && InOut != -1) || (!Forwards && InOut != 1)) {
				DefaultRet = To.transform.GetChild(i).gameObject;
			}
		}

		return DefaultRet;
	}


	void LoadRelationships(int ardiid = 0)
	{
		// Zero stands for the whole environment.
		if (ardiid == 0)
			ardiid = EnvironmentAsset;

		if (!Reloaded) {
			ConnectionDetails.SetMessage("Connecting Assets");
			VEText.text = "Connecting Assets";
		}

		Debug.Log("Loading All Relationships...");

		StartCoroutine(FetchRelationships(ardiid));
	}

	IEnumerator FetchRelationships(int ardiid)
	{
		if (!Reloaded) {
			ConnectionDetails.SetMessage("Connecting Assets");
			VEText.text = "Connecting Assets";
		}

		string Option = "http://" + ServerName + "/api/getverelationships?id=" + ardiid;

		// individual=true is appended when a single asset rather than the whole environment is
		// requested.
		if (ardiid != EnvironmentAsset)
		{
			Option += "&individual=true";
		}

		Debug.Log("Querying... " + Option);

		WWW www = new WWW(Option);
        yield return www;

		RelationshipPathCollection RPC = DataCore.GetCore().GetComponent<RelationshipPathCollection>();
		if (RPC == null)
		{
			RPC = DataCore.GetCore().AddComponent<RelationshipPathCollection>();
			// The pipe material is assigned only when the collection is created here.
			RPC.PipeMaterial = DrawnIn;
		}

		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogError("Failed To Get Data");
		}
		else
		{
			XmlDocument document = new XmlDocument();
			// When the XML cannot be parsed, relationship construction still continues through
			// AddRelationships.
			try {
				document.LoadXml(www.text);
			} catch {
				Debug.LogError("Failed To Read XML Feed: " + www.text);
				StartCoroutine(AddRelationships());
				yield break;
			}

			foreach (XmlNode node in document.GetElementsByTagName("asset"))
			{
				GameObject At = null;
				int OID = int.Parse(node.Attributes["id"].Value);

				foreach(ObjectIndex OI in Created)
				{
					if (OI.ID == OID)
					{
						At = OI.G;
						break;
					}
				}

				if (At != null)
				{

					bool HasEnergy = false;

					foreach (XmlNode nd in node.ChildNodes)
					{
						if (nd.Name == "relationship")
						{
							RelInfo RI = new RelInfo();

							// Only entries without a "to" attribute have their from, type and
							// chains read; the owning asset becomes the to end.
							if (nd.Attributes["to"] == null) {
								RI.from = int.Parse(nd.Attributes["from"].Value);
								RI.to = OID;
								RI.type = int.Parse(nd.Attributes["rel"].Value);

								if (nd.ChildNodes.Count > 0) {
									foreach(XmlNode ND in nd.ChildNodes)
									{
										try {
											// Each chain child is a point. An empty anchor means
											// pos is a scene position, while "A:<id>" makes pos
											// local to that asset, which is converted through
											// TransformPoint.
											if (ND.Name == "chain") {
												int Indx = -1;
												int[] PntIDs = new int[ND.ChildNodes.Count];

												foreach(XmlNode Chain in ND.ChildNodes) {
													
													Indx++;
													
													string AnchorIndx = Chain.Attributes["anchor"].Value;
													GameObject Anchor = null;
													int Ardi = -1;

													Vector3 FinalPos = new Vector3(0,0,0);

													int Pnt = int.Parse(Chain.Attributes["id"].Value);
													
													PntIDs[Indx] = Pnt;

													string Options = null;

													// Options are read from the first point of the chain
													// and are used for every point.
													XmlNode opts = ND.ChildNodes[0].Attributes.GetNamedItem("options");	
													if (opts != null) {
														Options = opts.Value;
													}

													if (AnchorIndx.Trim() == "") {
														FinalPos = StrToVector(Chain.Attributes["pos"].Value);

													} else {

														string[] Anchors = AnchorIndx.Split(':');

														if (Anchors[0] == "A") {

															GameObject UseG = null;

															Ardi = int.Parse(Anchors[1]);

															if (Ardi != OID)
															{
																foreach(ObjectIndex OI in Created)
																{
																	if (OI.ID == Ardi)
																	{
																		UseG = OI.G;
																		break;
																	}
																}
															} else {
																UseG = At;
															}

															if (UseG != null)
															{
																FinalPos = UseG.transform.TransformPoint(StrToVector(Chain.Attributes["pos"].Value));
															}
															else
															{
																Debug.LogError("ERROR - Unable To Add Relative Chain Link - Parent Object ( " + Anchors[1] + " ) Not Found");
															}
															Anchor = UseG;
														}
													}

													// Point roles follow position. For points 10, 11 and
													// 12, point 10 becomes an output linked to 11, point
													// 11 a point linked to 12, and point 12 an input on
													// its anchor asset, or a plain point with next 0
													// when no anchor was resolved.
													if (Indx == 0) {
														try {
															int NextP1 = int.Parse(ND.ChildNodes[Indx+1].Attributes["id"].Value);
															RPC.AddOutput(Pnt, RI.type, FinalPos, NextP1, At, Options);
														} catch (Exception BlahBlah) {
															Debug.LogError("Cound Not Add First Point - " + BlahBlah.Message + " / " + BlahBlah.StackTrace);
															Debug.Log(ND.InnerXml);
														}
													} else if (Indx == ND.ChildNodes.Count - 1)
													{
														if (Anchor != null) {
															RPC.AddInput(Pnt, RI.type, FinalPos, Ardi, Anchor, Options);
														} else {
															RPC.AddPoint(Pnt, RI.type, FinalPos, 0, Options);
														}
													} else {
														int NextP1 = int.Parse(ND.ChildNodes[Indx+1].Attributes["id"].Value);
														RPC.AddPoint(Pnt, RI.type, FinalPos, NextP1, Options);
													}
												}

												// Solidify receives all point ids in chain order. An
												// exception anywhere in the chain skips the rest of
												// that chain, including this call.
												RPC.Solidify(PntIDs);
											}
										} catch {
										}
									}
								}
							}

							Relations.Add(RI);

							// At most one ShowIsolation is added per asset, triggered by the first
							// relationship whose type is marked as energy.
							if (!HasEnergy) {
								foreach(RelationInfo RE in Relationships)
								{
									if (RE.ID == RI.type && RE.Energy)
									{
										var SI = At.AddComponent<ShowIsolation>();
										SI.Name = "Show Isolation Points";
										HasEnergy = true;
									}
								}
							}
						}

						if (nd.Name == "isolationpoint")
						{
							foreach(XmlNode ND in nd.ChildNodes)
							{
								// One IsolationPoint is added per child. Its relationship name
								// stays empty when the text is not numeric or matches no known
								// relationship.
								IsolationPoint IP = At.AddComponent<IsolationPoint>();
								IP.Relationship = "";

								try {
									int RelID = int.Parse(ND.InnerText);

									foreach(RelationInfo RE in Relationships)
									{
										if (RE.ID == RelID)
										{
											IP.Relationship = RE.Name;
											break;
										}
									}
								} catch {
								}
							}
						}
					}
				}
			}
		}

		// Afterwards AddRelationships is started to continue relationship construction.
		StartCoroutine(AddRelationships());
	}
}
