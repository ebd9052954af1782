/*
 * Runs the later stages of building a visualised environment as Unity coroutines. It links related
 * objects, sets layers, effects and occluders, and then starts texture, alert and additional-data
 * loading. AddRelationships first turns Relationships into RelDetail entries for
 * RelationshipDetails. It then pairs objects with RelatedTo components, yielding regularly so
 * frames keep rendering. LoadAlerts starts LoadRealAlerts, which parses downloaded alert XML on a
 * worker thread and attaches alarm components that are registered with the dynamic server source.
 * Shared state includes Running (names of active coroutines), FinishCounter, BGLoads and Reloaded,
 * which suppresses the progress messages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System;
using Debug = UnityEngine.Debug;

public partial class OptimisedEnvBuild : MonoBehaviour {

	/// <summary>
	/// ShowObjects is awaited before any linking, so every created object is visible and placed
	/// before RelatedTo components are added.
	/// </summary>
	IEnumerator AddRelationships()
	{
		Running.Add("AddRelationships");
		RelationshipsAdded = true;

		yield return null;

		CorrectPlacement();

		yield return StartCoroutine(ShowObjects());

		Diagnostics("Beginning Relationship Assignment");

		RelationshipDetails RD = DataCore.GetCore().GetComponent<RelationshipDetails>();

		// Details is filled by index x in the same order as Relationships, one entry per
		// relationship type.
		RelDetail[] Details = new RelDetail[Relationships.Count];

		if (!Reloaded)
		{
			ConnectionDetails.SetMessage("Assigning Relationships");
			VEText.text = "Assigning Relationships";
		}
		yield return null;

		int x = 0;

		foreach (RelationInfo R in Relationships)
		{
			RelDetail D = new RelDetail();

			D.Name = R.Name;
			D.Forwards = R.DownName;
			D.ForwardsString = R.DownName;
			D.Backwards = R.UpName;
			D.BackwardsString = R.UpName;
			D.Colour = R.Colour;
			D.ID = R.ID;

			// Passes is a comma-separated list of property IDs, and each is replaced by the
			// matching PropertyInfo name at the same position. For example, "3,7" with only ID 7
			// named "Flow" gives [null, "Flow"]. A parse failure is swallowed, leaving
			// FlowVariables as far as it was filled.
			if (R.Passes != "")
			{
				try
				{
					string[] Passes = R.Passes.Split(',');

					string[] TrueNames = new string[Passes.Length];
					int TNi = -1;
					foreach (string S in Passes)
					{
						TNi++;
						if (S != "")
						{
							string Line = "";
							int V = int.Parse(S);
							foreach (PropertyInfo PI in PropertyList)
							{
								if (PI.ID == V)
								{
									Line = PI.Name;
									break;
								}
							}

							if (Line != "")
							{
								TrueNames[TNi] = Line;
							}
							D.FlowVariables = TrueNames;
						}
					}
				}
				catch
				{
				}
			}
			// Any type name other than "physical", including an empty one, marks the relationship
			// as thin.
			if (R.TypeName != "physical")
			{
				D.Thin = true;
			}
			Details[x] = D;

			x++;
		}	
		RD.Relationships = Details;

		Debug.Log("There are " + Relations.Count + " Relationships To Be Added Across " + Created.Count + " Objects");

		Diagnostics("Adding Relationships");

		// Relationship types named "Model" are collected so their instances are skipped in the
		// loop below.
		List<int> Excluded = new List<int>();

		foreach (RelationInfo R in Relationships)
		{
			if (R.Name == "Model")
			{
				Excluded.Add(R.ID);
			}
		}

		RelInfo Working = null;

		int acount = 0;

		int TotalCount = Relations.Count;

		// Walks backwards because resolved entries are removed with RemoveAt(z), and descending
		// indices stay valid after a removal.
		for (int z = Relations.Count -1; z >= 0; z--)
		{			
			GameObject Upper = null;
			GameObject Lower = null;

			Working = Relations[z];

			// IDMapping is checked first, then Created is scanned, and a Created match overwrites
			// the mapped object. The scan stops once both ends are non-null.
			if (IDMapping.ContainsKey(Working.from))
			{
				Upper = IDMapping[Working.from];
			}
			if (IDMapping.ContainsKey(Working.to))
			{
				Lower = IDMapping[Working.to];
			}

			foreach (ObjectIndex Ind in Created)
			{
				if (Ind.ID == Working.from)
				{
					Upper = Ind.G;
				}
				if (Ind.ID == Working.to)
				{
					Lower = Ind.G;
				}
				if (Upper != null & Lower != null)
				{
					break;
				}
			}

			// Entries with type 0 are skipped entirely and do not count toward the yield counter.
			if (Working.type != 0)
			{
				RelationInfo Rel = null;
				foreach (RelationInfo R in Relationships)
				{
					if (R.ID == Working.type)
					{
						Rel = R;
						break;
					}
				}

				// An unknown type is logged and its entry stays in Relations.
				if (Rel == null)
				{
					Debug.LogError("ERROR - Relationship Information Not Found For " + Working.type);
					continue;
				}

				if (Excluded.Contains(Rel.ID))
				{
					continue;
				}


				// Only entries whose two ends both resolved are removed from Relations. Unresolved
				// and excluded entries remain in the list.
				if (Upper != null && Lower != null)
				{
					Relations.RemoveAt(z);
					bool AlreadyRelated = false;

					// Checking Upper for the same target and relationship name stops a duplicate
					// pair of components from being added. A duplicate also skips the acount
					// increment.
					foreach (RelatedTo RT in Upper.GetComponents<RelatedTo>())
					{
						if (RT.Target == Lower && RT.Relationship == Rel.Name)
						{
							AlreadyRelated = true;
							break;
						}
					}
					if (AlreadyRelated)
					{
						continue;
					}

					// The pair is symmetric: Upper points at Lower with Forwards false, and Lower
					// points back at Upper with Forwards true.
					RelatedTo TempL = Upper.AddComponent<RelatedTo>();
					TempL.Target = Lower;
					TempL.Relationship = Rel.Name;

					TempL.Forwards = false;

					RelatedTo TempT = Lower.AddComponent<RelatedTo>();
					TempT.Target = Upper;
					TempT.Relationship = Rel.Name;
					TempT.Forwards = true;

					string[] Parts = Rel.Name.ToUpper().Split(' ');

					GameObject Next = GetAnchor(Lower, true, Rel.Name);
					GameObject Prev = GetAnchor(Upper, false, Rel.Name);
				}
				// Yields one frame after every 100 counted relations to spread the work over
				// frames.
				acount++;
				if (acount % 100 == 0)
				{
					yield return null;
				}
			}
		}

		if (!Reloaded)
		{
			ConnectionDetails.SetMessage("Finalising World Sizing");
			VEText.text = "Finalising World Sizing";
		}
		yield return null;

		foreach (ObjectIndex Ind in Created)
		{
			SetChildLayers(Ind.G, LayerNumber);
		}

		if (!Reloaded)
		{
			ConnectionDetails.SetMessage("Preparing Effects");
			VEText.text = "Preparing Effects";
		}
		yield return null;

		if (EnableEffects)
		{
			yield return StartCoroutine(ApplyBehaviours());
		}

		if (!Reloaded)
		{
			ConnectionDetails.SetMessage("Preparing Scene Data");
			VEText.text = "Preparing Scene Data";
		}
		yield return null;

		acount = 0;

		TotalCount = Occluders.Count;

		// Each occluder ID gives every Created entry with that ID an OpenChildren component.
		// Progress is reported every 100 IDs.
		foreach (int O in Occluders)
		{
			foreach (ObjectIndex OI in Created)
			{
				if (OI.ID == O)
				{
					OpenChildren Oc = OI.G.AddComponent<OpenChildren>();
					Oc.Name = "Look Inside";
					Oc.AssetName = OI.G.name;
					Oc.ARDIID = O;
					Oc.Builder = this;
				}
			}
			acount++;
			if (acount % 100 == 0)
			{
				ConnectionDetails.SetPercentage((float)acount / (float)TotalCount);
				yield return null;
			}
		}

		InteractionSystem Interact = DataCore.GetCore().GetComponent<InteractionSystem>();
		if (Interact != null)
		{
			Interact.UpdateList();
		}

		SearchIndex Indexer = DataCore.GetCore().GetComponent<SearchIndex>();
		if (Indexer != null)
		{
			Indexer.Reload();
		}

		if (!Reloaded)
		{
			ConnectionDetails.SetMessage("Optimising Scene");
			VEText.text = "Optimising Scene";
		}
		yield return null;

		// InPlaceLoading of 0 means a full build. Otherwise only the colliders under the last
		// Created object get kinematic, zero-mass rigidbodies.
		if (InPlaceLoading == 0)
		{
			OptimiseRigidBodies();
		}
		else
		{
			Collider[] Cols = Created[Created.Count-1].G.GetComponentsInChildren<Collider>();

			for (int z = 0; z < Cols.Length; z++)
			{
				Rigidbody Temp = Cols[z].GetComponent<Rigidbody>();
				if (Temp == null)
				{
					Temp = Cols[z].gameObject.AddComponent<Rigidbody>();
				}
				Temp.mass = 0;
				Temp.isKinematic = true;
			}
		}



		DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

		if (DMB != null)
		{
			DMB.ReloadObjectList();

			DMB.ProcessSubModes();
		}

		// Any exception from PropertyFlowManager.Apply is swallowed so loading continues.
		try
		{
			PropertyFlowManager PFM = DataCore.GetCore().GetComponent<PropertyFlowManager>();
			if (PFM != null)
			{
				PFM.Apply();
			}
		}
		catch
		{
		}

		if (!Reloaded)
		{
			ConnectionDetails.SetMessage("Loading Textures");
			VEText.text = "Loading Textures";
		}
		yield return null;

		Diagnostics("Loading Textures");

		// Textures load in a separate coroutine that is not awaited, so IsLoading is cleared
		// straight away.
		StartCoroutine(LoadAllTextures());

		IsLoading = false;

		// Alerts and additional data are only loaded in Primary mode.
		if (Mode == BuildMode.Primary)
		{		
			StartCoroutine(LoadAlerts());

			StartCoroutine(LoadAdditionalData());
		}
		
		Debug.LogWarning("Relationships Complete");

		// FinishCounter is also incremented by LoadRealAlerts, but only this check acts on it. At
		// exactly 2 it shows the background indicator and starts the camera update; above 2 it
		// turns the indicator off.
		FinishCounter++;

		if (FinishCounter >= 2)
		{
			AllLoadingComplete = true;
			FadeVEUI();
			ConnectionDetails.SetMessage("");
			VEText.text = "";
			if (FinishCounter == 2)
			{
				BGLoadingIndicator.gameObject.SetActive(true);
				BGLoadingIndicator.SetBool("Loading", true);

				StartCoroutine(UpdateCameraPosition());
			}
			else
			{
				BGLoadingIndicator.SetBool("Loading", false);
			}
		}

		Running.Remove("AddRelationships");
	}

	/// <summary>
	/// Each "available" node's propertyname is matched to display modes by name, and matches are
	/// flagged AdditionalData. An unmatched name becomes a new sub-mode under "Others", which is
	/// created first if absent.
	/// </summary>
	IEnumerator LoadAdditionalData()
	{
		Running.Add("LoadAdditionalData");

		WWW AProperties = new WWW(ServerName + "/api/ve/getadditionalproperties?env=" + EnvironmentAsset);

		yield return AProperties;

		if (string.IsNullOrEmpty(AProperties.error))
		{
			XmlDocument Doc = new XmlDocument();
			// With no resolver, no external resources are fetched while the XML is parsed.
			Doc.XmlResolver = null;
			Doc.LoadXml(AProperties.text);

			XmlNodeList Available = Doc.GetElementsByTagName("available");

			DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();

			foreach (XmlNode N in Available)
			{
				bool Found = false;

				string PointingAt = N.Attributes["propertyname"].Value;

				foreach (DisplayModeInfo DMI in DMB.DisplayModes)
				{
					if (DMI.Name == PointingAt)
					{
						DMI.AdditionalData = true;

						Debug.Log("Display mode " + DMI.Name + " includes additional server-side data.");

						Found = true;
					}
				}

				if (!Found)
				{
					DisplayModeInfo Parent = null;

					foreach (DisplayModeInfo DMI in DMB.DisplayModes)
					{
						if (DMI.Name == "Others")
						{
							Parent = DMI;
							break;
						}
					}

					DisplayModeInfo Unknowns = null;
					List<DisplayModeInfo> Temp = new List<DisplayModeInfo>();

					// DisplayModes is an array, so adding a mode means copying it into a list,
					// appending and converting back.
					if (Parent == null)
					{
						foreach (DisplayModeInfo DMI in DMB.DisplayModes)
						{
							Temp.Add(DMI);
						}
						Unknowns = new DisplayModeInfo();
						Unknowns.Name = "Others";
						Unknowns.RangeStyle = DisplayModeInfo.RangeType.floating;
						Unknowns.ScaleImage = DMB.DefaultScale;
						Unknowns.VariableMaterial = DMB.DefaultVariableMaterial;
						Unknowns.DefaultRange = new Vector3(0, 100);
						Unknowns.ReplaceOthers = true;
						Temp.Add(Unknowns);
						Parent = Unknowns;
						DMB.DisplayModes = Temp.ToArray();
					}

					Temp = new List<DisplayModeInfo>();

					foreach (DisplayModeInfo DMI in DMB.DisplayModes)
					{
						Temp.Add(DMI);
					}
					Unknowns = new DisplayModeInfo();
					Unknowns.Name = N.Attributes["propertyname"].Value;
					Unknowns.RangeStyle = DisplayModeInfo.RangeType.floating;
					Unknowns.ScaleImage = DMB.DefaultScale;
					Unknowns.VariableMaterial = DMB.DefaultVariableMaterial;
					Unknowns.DefaultRange = new Vector3(0, 100);
					Unknowns.ReplaceOthers = true;
					Unknowns.SubModeOf = "Others";
					Unknowns.AdditionalData = true;
					Unknowns.DifferentialScaleImage = DMB.DefaultDiffScale;
					Unknowns.Title = Unknowns.Name;
					Unknowns.Overlay = DisplayModeInfo.OverlayMode.scale;

					Temp.Add(Unknowns);

					DMB.DisplayModes = Temp.ToArray();

					// The new mode's name is appended to the parent's SubModes, starting from an
					// empty list when SubModes is null.
					List<string> Sub = new List<string>();
					if (Parent.SubModes != null)
					{
						foreach (string S in Parent.SubModes)
						{
							Sub.Add(S);
						}
					}
					Sub.Add(N.Attributes["propertyname"].Value);
					Parent.SubModes = Sub.ToArray();
				}
			}
		}
		else
		{
			Debug.LogError("Couldn't Get Additional Data List");
		}

		Running.Remove("LoadAdditionalData");
	}

	IEnumerator LoadRealAlerts()
	{
		Running.Add("LoadRealAlerts");

		// BGLoads counts background loads in progress and is decremented at the end of this
		// coroutine.
		BGLoads++;

		Stopwatch Watcher = new Stopwatch();

		Watcher.Start();

		Debug.Log("Querying... " + ServerName + "/api/getenvalerts?id=" + EnvironmentAsset);

		WWW AlertProperties = new WWW(ServerName + "/api/getenvalerts?id=" + EnvironmentAsset);

		yield return AlertProperties;

		// Updates stay inhibited while alert components are added and are re-enabled only after
		// both alert loops finish.
		this.DSS.InhibitUpdates = true;

		Watcher.Stop();

		Debug.Log("Loaded Alerts - Time Elpapsed: " + Watcher.Elapsed);

		if (DataCore.GetCore().GetComponent<RelationshipPathCollection>() == null)
		{
			DataCore.GetCore().AddComponent<RelationshipPathCollection>();
		}

		// A "--kiosk" command-line argument enables OrbitalAttract and starts it at once.
		foreach (string S in System.Environment.GetCommandLineArgs())
		{
			if (S.CompareTo("--kiosk") == 0)
			{
				OrbitalAttract OA = DataCore.GetCore().GetComponent<OrbitalAttract>();
				OA.enabled = true;
				OA.StartImmediately();
			}
		}

		int acount = 0;

		if (!string.IsNullOrEmpty(AlertProperties.error))
		{
			Debug.LogError("Failed To Get Alert Data");
		}
		else
		{
			XmlDocument Doc = new XmlDocument();
			// Parsing runs on a worker thread. This loop yields each frame until XmlProcessThread
			// becomes null and only then reads ProcessedXML.
			XmlProcessThread = new Thread(LoadXml);
			XmlProcessThread.Start(AlertProperties.text);

			while (XmlProcessThread != null)
			{
				yield return false;
			}
			Doc = ProcessedXML;

			// This local DSS shadows the field for the alert loop below. The dynamic alert loop
			// uses this.DSS.
			DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();

			yield return null;

			XmlNodeList Alerts = Doc.GetElementsByTagName("alert");

			int TotalAlertCount = Alerts.Count;

			acount = 0;

			foreach (XmlNode A in Alerts)
			{
				GameObject Tobj = null;

				try
				{
					int i = int.Parse(A.Attributes["asset"].Value);

					// During in-place loading, alerts for any asset other than InPlaceLoading are
					// skipped.
					if (InPlaceLoading != 0 && i != InPlaceLoading)
					{
						continue;
					}

					foreach (ObjectIndex O in Created)
					{
						if (O.ID == i)
						{
							Tobj = O.G;
							break;
						}
					}

					// Falls back to IDMapping, and a missing key is caught and ignored.
					if (Tobj == null)
					{
						try
						{
							Tobj = IDMapping[i];
						}
						catch{}
					}

					if (Tobj != null)
					{
						XmlNode From = A.Attributes.GetNamedItem("from");

						// An alert with a "from" asset that exists among Created objects with a
						// live GameObject is skipped. Otherwise the "from" value becomes the data
						// target.
						if (From != null)
						{
							bool Found = false;

							try
							{
								int ID = int.Parse(From.Value);

								foreach (ObjectIndex O in Created)
								{
									if (O.ID == ID && O.G != null)
									{
										Found = true;
										break;
									}
								}
							}
							catch{}



							if (Found)
							{
								continue;
							}
						}

						
						SharedProperty SP = Tobj.AddComponent<SharedProperty>();
						Tobj.tag = "Visualisation";
						SP.Name = A.Attributes["name"].Value;
						SP.Value = A.Attributes["state"].Value;

						DigitalAlarmResponse DAR = Tobj.AddComponent<DigitalAlarmResponse>();

						DAR.Property = SP.Name;
						DAR.AlarmName = A.Attributes["name"].Value;
						DAR.AlarmShader = DefaultAlarmShader;
						DAR.AlarmAnimation = DefaultAlarmAnimation;
						DAR.AlarmIf = 1.0f;
						DAR.ARDIID = A.Attributes["id"].Value;

						string target = A.Attributes["asset"].Value;

						if (From != null)
						{
							target = From.Value;
						}

						// The data key is target:-1:alertid. For example, asset 42 with alert 9
						// gives "42:-1:9", or "17:-1:9" when "from" is 17.
						string IDEntry = target + ":-1:" + A.Attributes["id"].Value;
						
						DSS.AddData(SP, IDEntry);
					}
				}
				catch (Exception E)
				{
					Debug.LogWarning("Error parsing alert - " + E.Message + " / " + E.StackTrace);
				}
				// Progress is updated and a frame yielded every 10 alerts.
				acount++;
				if (acount % 10 == 0)
				{
					ConnectionDetails.SetPercentage((float)acount / (float)TotalAlertCount);
					yield return null;
				}
			}
		}

		// For each dynamic alert source, every distinct created GameObject gets a textual alarm
		// keyed objectid:-10:sourcevalue. For example, object 42 and value 5 give "42:-10:5".
		// Processed stops a GameObject listed twice from getting two components for the same
		// source.
		foreach(KeyValuePair<string, int> Kv in DataCore.GetCore().GetComponent<ARDIServer>().DynamicAlertSources)
		{
			List<GameObject> Processed = new List<GameObject>();

			foreach (ObjectIndex O in Created)
			{
				GameObject G = O.G;

				if (!Processed.Contains(G))
				{
					Processed.Add(G);

					SharedProperty SP = G.AddComponent<SharedProperty>();
					G.tag = "Visualisation";
					SP.Name = "Dynamic "  + Kv.Key + " Alert";
					SP.Value = "";

					TextualAlarmResponse TAR = G.AddComponent<TextualAlarmResponse>();

					TAR.Property = SP.Name;
					TAR.AlarmName = Kv.Key;
					TAR.AlarmShader = DefaultAlarmShader;
					TAR.AlarmAnimation = DefaultAlarmAnimation;
					TAR.AlarmIf = 1.0f;
					TAR.ARDIID = Kv.Value.ToString();

					this.DSS.AddData(SP, O.ID + ":-10:" + Kv.Value, false, 0, true);
				}				
			}
		}



		InteractionSystem Interact = DataCore.GetCore().GetComponent<InteractionSystem>();
		if (Interact != null)
		{
			Interact.UpdateList();
		}

		this.DSS.InhibitUpdates = false;

		FinishCounter++;

		BGLoads--;

		Running.Remove("LoadRealAlerts");
	}

	/// <summary>
	/// LoadRealAlerts is started but not awaited, so AlertsAdded becomes true after one frame
	/// whether or not the alerts have arrived.
	/// </summary>
	IEnumerator LoadAlerts()
	{
		Running.Add("LoadAlerts");

		AlertsAdded = false;

		StartCoroutine(LoadRealAlerts());

		InteractionSystem Interact = DataCore.GetCore().GetComponent<InteractionSystem>();
		if (Interact != null)
		{
			Interact.UpdateList();
		}

		if (!EnvironmentsLoaded)
		{
			if (!Reloaded)
			{
				ConnectionDetails.SetMessage("Loading Environments");
			}
			VEText.text = "Loading Environments";
		}
		if (DSS != null)
		{
			Debug.Log("Enabling Dynamic Server Data");

			// With no registered data, a hidden placeholder variable is added before subscribing,
			// so the subscription has at least one entry.
			if (DSS.DataList.Count == 0)
			{
				GameObject DR = new GameObject("Data Reciever");
				SharedVariable SPV = DR.AddComponent<SharedVariable>();
				SPV.Name = "Temporary";
				SPV.Value = "0";
				SPV.Visible = false;
				SPV.Minimum = 0;
				SPV.Maximum = 0;
				DSS.AddData(SPV, "1:1:na");
			}

			DSS.enabled = true;
			DSS.Subscribe();
		}

		yield return null;

		AlertsAdded = true;

		Running.Remove("LoadAlerts");
	}

	/// <summary>
	/// Waits five seconds, then enables and subscribes the DSS field.
	/// </summary>
	IEnumerator DelayedDSSConnection(DynamicServerSource Src)
	{
		Debug.LogError("USING DELAYED CONNECTION");

		yield return new WaitForSeconds(5);

		DSS.enabled = true;
		DSS.Subscribe();

		Debug.LogError("Now Connecting (Delayed)");
	}







	#region ARDI Data Builder

	/// <summary>
	/// Replaces numeric property IDs inside a bracketed expression with property names, and returns
	/// other strings unchanged. A leading "[!" is stripped and restored. With one part, text after
	/// ':' is kept as overloads: "[5:x]" with property 5 named "Temp" becomes "[5]", then "[Temp]",
	/// then "[Temp:x]". With '|' parts only the first is translated, so "[5|a]" becomes "[Temp|a]".
	/// </summary>
	string TranslateProperties(string S)
	{
		if (S == "")
		{
			return "";
		}

		if (S[0] == '[')
		{
			bool NotEnding = false;
			if (S[1] == '!')
			{
				S = "[" + S.Substring(2);
				NotEnding = true;
			}
			string[] Parts = S.Substring(1, S.Length - 2).Split('|');
			if (Parts.Length == 1)
			{

				string[] Overloads = S.Substring(1, S.Length - 2).Split(':');
				if (Overloads.Length > 1)
				{
					S = "[" + Overloads[0] + "]";
				}
				foreach (PropertyInfo I in PropertyList)
				{
					S = S.Replace("[" + I.ID + "]", "[" + I.Name + "]");
				}


				if (Overloads.Length > 1)
				{
					S = S.Substring(0, S.Length -1);
					for (int i =1; i < Overloads.Length; i++)
					{
						S = S + ":" + Overloads[i];
					}
					S = S + "]";
				}
			}
			else
			{
				try
				{
					// A non-numeric first part throws here and is left unchanged.
					int ID = int.Parse(Parts[0]);
					foreach (PropertyInfo PI in PropertyList)
					{
						if (ID == PI.ID)
						{
							Parts[0] = PI.Name;
						}
					}						
				}
				catch{}

				S = "[";


				for (int i = 0; i < Parts.Length; i++)
				{
					if (i != 0)
					{
						S = S + "|";
					}
					S = S + Parts[i];
				}
				S = S + "]";
			}
			if (NotEnding)
			{
				S = "[!" + S.Substring(1);
			}
		}

		return S;
	}



	/// <summary>
	/// Only "Name" behaviours are handled. The target is found in Created, optionally by following
	/// the '/'-separated "appliesto" path. A missing Identity is added as secondary and
	/// unsearchable, named after the object plus the "name" property, and given a collider if it
	/// has none. An existing Identity is left untouched.
	/// </summary>
	void ApplyPreBehaviours()
	{
		foreach (BehaviourDetails BD in Behaviours)
		{
			string s = BD.Name;

			if (s == "Name")
			{
				GameObject To = null;
				foreach (ObjectIndex Ot in Created)
				{
					if (Ot.ID == BD.TargetAsset)
					{
						To = Ot.G;
						break;
					}
				}

				GameObject TObj = To;

				if (To == null)
				{
					continue;
				}

				GameObject TargetS = To;
				if (BD.Properties.ContainsKey("appliesto"))
				{
					string[] Path = BD.Properties["appliesto"].Split('/');

					TargetS = FollowPath(To, 0, ref Path);
				}

				if (BD.Name == "Name")
				{
					Identity TheID = TargetS.GetComponent<Identity>();

					if (TheID == null)
					{
						TheID = TargetS.AddComponent<Identity>();
						TheID.Name = TObj.name + " " + BD.Properties["name"];
						TheID.Secondary = true;
						TheID.Searchable = false;
						TheID.ARDIID = BD.TargetAsset;

						// IDMapping keeps the first object registered for an asset ID; later ones
						// are not added.
						if (!IDMapping.ContainsKey(TheID.ARDIID))
						{
							IDMapping.Add(BD.TargetAsset, TheID.gameObject);
						}

						if (TargetS.GetComponent<Collider>() == null)
						{
							TargetS.AddComponent<BoxCollider>();
						}
					}
				}
			}
		}
	}

	#endregion
}
