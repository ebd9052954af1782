/*
 * Turns downloaded asset data into a live Unity scene. Update runs each frame as a staged loader:
 * it starts the load, then construction, fetches models one per frame, adds relationships, and
 * finally starts the ShowObjects coroutine. ShowObjects picks the rendering quality, sets up the
 * live-data source DSS and attaches position and rotation feeds to created objects. It then runs
 * ApplyBinding for each sorted instruction and rebuilds the search index. ApplyBinding gives a
 * GameObject an Identity, two-way Location relations and SharedVariables fed through DSS, so DSS
 * must be assigned before any binding runs. Created, IDMapping and PropertiesPresent collect
 * results across all bindings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public partial class OptimisedEnvBuild : MonoBehaviour
{
	/// <summary>
	/// Resolves the asset and its sub-object, then finds the bound detail. It then either updates
	/// an existing Identity on the target or creates one, and attaches the property variables. When
	/// the instruction has no property list, it applies every property of the detail.
	/// </summary>
	private void ApplyBinding(BindingInstructions BI)
	{
		GameObject asset = GetGameObjectFromID(BI.AssetID);
		if (asset == null)
		{
			Debug.LogWarning("Bound Object Unavailable - " + BI.AssetID);
			return;
		}

		GameObject target = asset;
		// Splitting an empty SubComponent gives a single "" element, so the target stays the asset
		// itself. "Pump/Motor" gives ["Pump","Motor"], which FollowPath walks from index 0.
		string[] path = BI.SubComponent.Split('/');
		if (path.Length > 1 || path[0] != "")
		{
			target = FollowPath(asset, 0, ref path);
		}
		if (target == null)
		{
			Debug.LogWarning("Unable To Find Bound Object " + BI.SubComponent + " On Asset " + BI.AssetID + " / " + asset.name);
			return;
		}

		BindingAssetDetail detail = null;
		foreach (BindingAssetDetail candidate in Assets)
		{
			if (candidate.ID == BI.BoundTo)
			{
				detail = candidate;
				break;
			}
		}

		// The fallback detail built from an already created object carries only ID and Name. If no
		// asset detail and no created object match BoundTo, the binding is dropped silently.
		if (detail == null)
		{
			GameObject existing = null;
			foreach (ObjectIndex index in Created)
			{
				if (index.ID == BI.BoundTo)
				{
					existing = index.G;
					break;
				}
			}
			if (existing == null)
			{
				return;
			}
			detail = new BindingAssetDetail();
			detail.ID = BI.BoundTo;
			detail.Name = existing.GetComponent<Identity>().Name;
		}

		Identity identity = target.GetComponent<Identity>();
		// A nonzero BoundTo with no property list forces identity copying, so the target still
		// gets the bound name and ID.
		if (BI.BoundTo != 0 && BI.BP == null)
		{
			BI.CopyIdentity = true;
		}

		if (BI.CopyIdentity)
		{
			if (identity != null)
			{
				if (detail != null)
				{
					// The identity first becomes a secondary, non-searchable alias. It is promoted
					// back to primary when it sits directly under Environment or already had the
					// bound name.
					string previousName = identity.Name;
					identity.Name = detail.Name;
					identity.Searchable = false;
					identity.Secondary = true;
					identity.ARDIID = detail.ID;
					// IDMapping keeps the first GameObject registered for an ID; later targets
					// with the same ID are not added.
					if (!IDMapping.ContainsKey(identity.ARDIID))
					{
						IDMapping.Add(detail.ID, target);
					}
					if (identity.gameObject.transform.parent == Environment.transform || detail.Name == previousName)
					{
						identity.Name = detail.Name;
						identity.Secondary = false;
					}
					if (asset != target)
					{
						RelatedTo.DefineRelationship("Location", asset, target);
					}
					// A missing FocusOn marks objects that have no actions yet, so the Focus and
					// Show Dashboard actions are added only once per object.
					if (identity.gameObject.GetComponent<FocusOn>() == null)
					{
						identity.gameObject.AddComponent<FocusOn>().Name = "Focus";
						ShowDashboard dashboard = identity.gameObject.AddComponent<ShowDashboard>();
						dashboard.ItemID = identity.ARDIID.ToString();
						dashboard.Name = "Show Dashboard";
					}
					Created.Add(new ObjectIndex(detail.ID, identity.gameObject, true));
				}
			}
			else
			{
				identity = target.AddComponent<Identity>();
				identity.Name = detail.Name;
				identity.ARDIID = detail.ID;
				identity.Searchable = true;
				identity.Secondary = true;
				identity.TagName = detail.ERN;
				if (!IDMapping.ContainsKey(identity.ARDIID))
				{
					IDMapping.Add(detail.ID, target);
				}
				if (asset != target)
				{
					RelatedTo.DefineRelationship("Location", asset, target);
				}
				Created.Add(new ObjectIndex(detail.ID, target, true));

				// Walks every ancestor without stopping. If several ancestors carry the same
				// ARDIID, Redirect ends up pointing at the one nearest the root, and no owner
				// relations are added later.
				bool redirected = false;
				GameObject walker = target;
				for (; walker.transform.parent != null; walker = walker.transform.parent.gameObject)
				{
					Identity parentIdentity = walker.transform.parent.GetComponent<Identity>();
					if (parentIdentity != null && parentIdentity.ARDIID == detail.ID)
					{
						identity.Searchable = false;
						identity.Secondary = true;
						identity.Redirect = parentIdentity.gameObject;
						redirected = true;
					}
				}

				// Checks ancestors from the parent upward but stops before the root transform. A
				// match means the ancestor held this ID first. Its Identity is removed, and this
				// new identity becomes the primary, searchable one, which undoes the redirect
				// above.
				for (Transform ancestor = identity.gameObject.transform.parent; ancestor.parent != null; ancestor = ancestor.parent)
				{
					Identity ancestorIdentity = ancestor.GetComponent<Identity>();
					if (ancestorIdentity != null && ancestorIdentity.ARDIID == identity.ARDIID)
					{
						Destroy(ancestorIdentity);
						identity.Secondary = false;
						identity.Name = detail.Name;
						identity.Searchable = true;
						identity.Redirect = null;
						// The ancestor's BoxCollider is disabled only when it has no MeshCollider.
						// The break after one Destroy means only its first SharedProperty is
						// removed.
						if (ancestor.GetComponent<MeshCollider>() == null)
						{
							BoxCollider box = ancestor.GetComponent<BoxCollider>();
							if (box != null)
							{
								box.enabled = false;
							}
						}
						SharedProperty[] inherited = ancestor.GetComponents<SharedProperty>();
						foreach (SharedProperty property in inherited)
						{
							Destroy(property);
							break;
						}
					}
				}

				target.layer = LayerNumber;
				// Location relations are added in both directions between target and owner:
				// Forwards false on the target, true on the owner. Each side is skipped if that
				// relation already exists, and both are skipped for redirected targets.
				GameObject owner = FindParent(target, true);
				if (owner != null)
				{
					RelatedTo[] relations = target.GetComponents<RelatedTo>();
					bool found = false;
					foreach (RelatedTo relation in relations)
					{
						if (relation.Relationship == "Location" && relation.Target == owner)
						{
							found = true;
							break;
						}
					}
					if (!found && !redirected)
					{
						RelatedTo toOwner = target.AddComponent<RelatedTo>();
						toOwner.Relationship = "Location";
						toOwner.Target = owner;
						toOwner.Forwards = false;
					}

					RelatedTo[] ownerRelations = owner.GetComponents<RelatedTo>();
					found = false;
					foreach (RelatedTo relation in ownerRelations)
					{
						if (relation.Relationship == "Location" && relation.Target == target)
						{
							found = true;
							break;
						}
					}
					if (!found && !redirected)
					{
						RelatedTo fromOwner = owner.AddComponent<RelatedTo>();
						fromOwner.Relationship = "Location";
						fromOwner.Target = target;
						fromOwner.Forwards = true;
					}
				}
			}
		}

		// These lists start from the components already on the target and grow as bindings add
		// more. Duplicate checks below therefore see both existing and newly added variables.
		List<SharedVariable> variables = new List<SharedVariable>();
		List<SVRenamer> renamers = new List<SVRenamer>();
		foreach (SharedVariable variable in target.GetComponents<SharedVariable>())
		{
			variables.Add(variable);
		}
		foreach (SVRenamer renamer in target.GetComponents<SVRenamer>())
		{
			renamers.Add(renamer);
		}

		if (BI.BP != null)
		{
			foreach (BindingProperty binding in BI.BP)
			{
				// A non-empty ModelProperty renames an existing model variable to the server
				// property name through an SVRenamer. An empty one creates a new SharedVariable
				// for that property instead.
				if (binding.ModelProperty != "")
				{
					foreach (SharedVariable variable in variables)
					{
						if (variable.Name != binding.ModelProperty)
						{
							continue;
						}
						PropertyInfo info = null;
						foreach (PropertyInfo candidate in PropertyList)
						{
							if (candidate.ID == binding.ARDIProperty)
							{
								info = candidate;
								break;
							}
						}
						if (info == null)
						{
							continue;
						}
						SVRenamer renamer = target.AddComponent<SVRenamer>();
						renamer.Property = variable;
						renamer.NewName = info.Name;
						renamers.Add(renamer);
						if (!PropertiesPresent.Contains(info.Name))
						{
							PropertiesPresent.Add(info.Name);
						}
						if (variable.gameObject.GetComponent<Identity>() != null)
						{
							AddBaseCollider(variable.gameObject);
						}
						foreach (BindingAssetProperty property in detail.Properties)
						{
							if (property.ID != binding.ARDIProperty)
							{
								continue;
							}
							// A Format beginning with '|' turns off animation for the variable.
							if (!string.IsNullOrEmpty(property.Format) && property.Format[0] == '|')
							{
								variable.Animatable = false;
							}
							// Values starting with '@' subscribe the variable to live data.
							// "@S:42" on detail 7, property 3 gives key "7:3:S" with initial value
							// "42". The four-part "@S:a:b:42" gives key "S:a:b" and initial value
							// "42".
							if (!string.IsNullOrEmpty(property.Value) && property.Value[0] == '@')
							{
								string[] parts = property.Value.Split(':');
								string source = parts[0].Substring(1);
								if (parts.Length == 2)
								{
									variable.Value = parts[1];
									DSS.AddData(variable, detail.ID + ":" + property.ID + ":" + source, true, 0d, false);
								}
								else
								{
									variable.Value = parts[3];
									DSS.AddData(variable, source + ":" + parts[1] + ":" + parts[2], true, 0d, false);
								}
							}
							else
							{
								variable.Value = property.Value;
							}
							variable.Format = property.Format;
							variable.Minimum = property.Range.x;
							variable.Maximum = property.Range.y;
							// A non-null Reference hides the variable. A non-empty one also
							// renames it to that reference.
							if (property.Reference != null)
							{
								if (property.Reference != "")
								{
									variable.Name = property.Reference;
								}
								variable.Visible = false;
							}
						}
					}
				}
				else
				{
					PropertyInfo info = null;
					foreach (PropertyInfo candidate in PropertyList)
					{
						if (candidate.ID == binding.ARDIProperty)
						{
							info = candidate;
							break;
						}
					}
					if (info == null)
					{
						continue;
					}
					// AOE properties create no variable. Min becomes the radius, and a Max of
					// exactly 1 turns clustering off.
					if (info.TypeName == "AOE")
					{
						ARDIAOEData area = target.AddComponent<ARDIAOEData>();
						area.Radius = binding.Min;
						if (binding.Max == 1f)
						{
							area.DontCluster = true;
						}
						continue;
					}

					// Skips properties that already exist under the same name, either as a
					// variable or as a renamer's new name, so re-binding does not duplicate them.
					bool exists = false;
					foreach (SharedVariable existing in target.GetComponents<SharedVariable>())
					{
						if (existing.Name == info.Name)
						{
							exists = true;
							break;
						}
					}
					foreach (SVRenamer renamer in renamers)
					{
						if (renamer.NewName == info.Name)
						{
							exists = true;
							break;
						}
					}
					if (exists)
					{
						continue;
					}

					// Hides same-named variables higher up so the value shows once. With an
					// Identity on the target, only the asset is checked; otherwise every Identity
					// from the target up to the root is checked.
					if (identity != null)
					{
						foreach (SharedVariable assetVariable in asset.GetComponents<SharedVariable>())
						{
							if (assetVariable.Name == info.Name)
							{
								assetVariable.Visible = false;
							}
						}
					}
					else
					{
						for (Transform level = target.transform; level != null; level = level.parent)
						{
							Identity levelIdentity = level.gameObject.GetComponent<Identity>();
							if (levelIdentity != null)
							{
								foreach (SharedVariable levelVariable in levelIdentity.gameObject.GetComponents<SharedVariable>())
								{
									if (levelVariable.Name == info.Name)
									{
										levelVariable.Visible = false;
									}
								}
							}
						}
					}

					target.tag = "Visualisation";
					target.layer = LayerNumber;
					SharedVariable added = target.AddComponent<SharedVariable>();
					variables.Add(added);
					// Every detail property with this ID overwrites the new variable's settings,
					// so the last match wins.
					foreach (BindingAssetProperty property in detail.Properties)
					{
						if (property.ID != binding.ARDIProperty)
						{
							continue;
						}
						added.Format = property.Format;
						added.Minimum = property.Range.x;
						added.Maximum = property.Range.y;
						added.Name = info.Name;
						added.Secondary = property.Secondary;
						if (!PropertiesPresent.Contains(added.Name))
						{
							PropertiesPresent.Add(added.Name);
						}
						if (!string.IsNullOrEmpty(property.Format) && property.Format[0] == '|')
						{
							added.Animatable = false;
						}
						if (!string.IsNullOrEmpty(property.Value) && property.Value[0] == '@')
						{
							string[] parts = property.Value.Split(':');
							string source = parts[0].Substring(1);
							if (parts.Length == 2)
							{
								added.Value = parts[1];
								DSS.AddData(added, detail.ID + ":" + property.ID + ":" + source, true, 0d, false);
							}
							else
							{
								added.Value = parts[3];
								DSS.AddData(added, source + ":" + parts[1] + ":" + parts[2], true, 0d, false);
							}
						}
						else
						{
							added.Value = property.Value;
						}
						if (property.Reference != null)
						{
							if (property.Reference != "")
							{
								added.Name = property.Reference;
							}
							added.Visible = false;
						}
						if (added.gameObject.GetComponent<Identity>() != null)
						{
							AddBaseCollider(added.gameObject);
						}
					}
				}
			}
		}

		if (detail != null && detail.ID > 0)
		{
			// Only instructions without explicit property bindings reach this path. An Identity is
			// created if missing, then every detail property is applied.
			if (BI.BP == null || BI.BP.Count == 0)
			{
				bool applyProperties = false;
				if (detail.Properties != null)
				{
					applyProperties = true;
				}
				if (identity != null && identity.Secondary && BI.BP != null)
				{
					applyProperties = false;
				}
				if (applyProperties)
				{
					if (target.GetComponent<Identity>() == null)
					{
						Identity newIdentity = target.AddComponent<Identity>();
						newIdentity.Name = detail.Name;
						newIdentity.ARDIID = detail.ID;
						newIdentity.Searchable = true;
						newIdentity.Redirect = null;
						if (!IDMapping.ContainsKey(newIdentity.ARDIID))
						{
							IDMapping.Add(detail.ID, target);
						}
					}
					target.layer = 8;
					foreach (BindingAssetProperty property in detail.Properties)
					{
						if (BI.BP != null)
						{
							bool alreadyBound = false;
							foreach (BindingProperty binding in BI.BP)
							{
								if (binding.ARDIProperty == property.ID)
								{
									alreadyBound = true;
									break;
								}
							}
							if (alreadyBound)
							{
								continue;
							}
						}

						SharedVariable variable = null;
						// The server component is looked up once and cached in Srv.
						if (Srv == null)
						{
							Srv = DataCore.GetCore().GetComponent<ARDIServer>();
						}
						string propertyName = "";
						ARDIServer.Prop serverProperty = null;
						foreach (ARDIServer.Prop candidate in Srv.ARDIProperties)
						{
							if (property.ID == candidate.ID)
							{
								propertyName = candidate.Name;
								serverProperty = candidate;
								break;
							}
						}

						if (serverProperty.Type == "AOE")
						{
							ARDIAOEData area = target.AddComponent<ARDIAOEData>();
							area.Radius = property.Range[0];
							if (property.Range[1] == 1f)
							{
								area.DontCluster = true;
							}
							continue;
						}

						// Reuses an existing same-named SharedProperty, cast to SharedVariable,
						// before adding a new component.
						foreach (SharedProperty shared in target.GetComponents<SharedProperty>())
						{
							if (shared.Name == propertyName)
							{
								variable = (SharedVariable)shared;
								break;
							}
						}
						if (variable == null)
						{
							variable = target.AddComponent<SharedVariable>();
						}
						target.tag = "Visualisation";
						// A null Value is replaced with "" so the '@' check below can index it.
						if (property.Value == null)
						{
							property.Value = "";
						}
						if (property.Format != "" && property.Format[0] == '|')
						{
							variable.Animatable = false;
						}
						if (property.Secondary)
						{
							variable.Secondary = true;
						}
						variable.Name = propertyName;
						variable.Format = property.Format;
						if (property.Value != "" && property.Value[0] == '@')
						{
							string[] parts = property.Value.Split(':');
							string source = parts[0].Substring(1);
							if (parts.Length == 2)
							{
								variable.Value = parts[1];
								DSS.AddData(variable, detail.ID + ":" + property.ID + ":" + source, true, 0d, false);
							}
							else
							{
								variable.Value = parts[3];
								DSS.AddData(variable, source + ":" + parts[1] + ":" + parts[2], true, 0d, false);
							}
						}
						else
						{
							variable.Value = property.Value;
						}
						variable.Minimum = property.Range.x;
						variable.Maximum = property.Range.y;
						if (!PropertiesPresent.Contains(variable.Name))
						{
							PropertiesPresent.Add(variable.Name);
						}
						if (property.Reference != null)
						{
							if (property.Reference != "")
							{
								variable.Name = property.Reference;
							}
							variable.Visible = false;
						}
						// Each applied property is registered with the interaction system and adds
						// its own Created entry for the target.
						DataCore.GetCore().GetComponent<InteractionSystem>().Properties.Add(variable);
						Created.Add(new ObjectIndex(detail.ID, target, true));
					}
				}
			}
		}
	}

	public void ClearCache()
	{
	}

	/// <summary>
	/// Yields between stages so status text can update. The "ShowObjects" entry in Running marks
	/// the coroutine as active until its last line.
	/// </summary>
	private IEnumerator ShowObjects()
	{
		Running.Add("ShowObjects");
		Diagnostics("Showing Objects");
		if (!Reloaded)
		{
			ConnectionDetails.SetMessage("Making Assets Mobile");
		}
		VEText.text = "Processing Complex Objects";

		// Forward rendering or a forced low-spec flag switches to minimal lighting. All listed
		// light sources are destroyed, low-quality models are used, and distant objects are hidden
		// with doubled distance scaling.
		bool lowSpec = false;
		if (Camera.main.renderingPath == RenderingPath.Forward)
		{
			lowSpec = true;
		}
		if (VRCameraState.Instance.ForceLowSpec)
		{
			lowSpec = true;
		}
		if (lowSpec)
		{
			VRCameraState.Instance.LowSpecHardware = true;
			Debug.LogWarning("Low-End Hardware Detected - Switching to Forward Rendering w/ Minimal Lighting");
			VRCameraState.EnableForwardRendering();
			foreach (Light light in VRCameraState.Instance.LightSources)
			{
				Destroy(light);
			}
			LQModels = true;
			VRCameraState.Instance.PrimaryDirectionalLight.intensity = 0.9f;
			DataCore.GetCore().GetComponent<AdvancedLOD>().LongDistance = AdvancedLOD.LongDistanceMod.hide;
			DataCore.GetCore().GetComponent<AdvancedLOD>().DistanceScaling = 2f;
		}

		Debug.Log("Setting Up Live Data");
		yield return true;

		// DSS must be assigned here, before ApplyBinding below calls DSS.AddData. A setting that
		// fails to parse leaves the current timing unchanged.
		DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
		if (Srv.Settings.ContainsKey("ve_max_anim_timing"))
		{
			try
			{
				DSS.MaxInterpTiming = float.Parse(Srv.Settings["ve_max_anim_timing"]);
			}
			catch
			{
			}
		}
		if (Srv.Settings.ContainsKey("ve_min_anim_timing"))
		{
			try
			{
				DSS.MinInterpTiming = float.Parse(Srv.Settings["ve_min_anim_timing"]);
			}
			catch
			{
			}
		}

		Debug.Log("Displaying Objects");
		// ObjectsShown keeps the object pass to one run, while the loading flags and fade below
		// still run on later calls.
		if (!ObjectsShown)
		{
			ObjectsShown = true;
			InteractionSystem interaction = DataCore.GetCore().GetComponent<InteractionSystem>();
			foreach (ObjectIndex index in Created)
			{
				// Unbound created objects get physical feeds from PhysicalBindings with the
				// matching ID. Whole Position values are offset by EnvBoundMin. Only position
				// feeds mark the asset mobile; rotation feeds do not.
				if (!index.Bound)
				{
					foreach (KeyValuePair<int, PhysicalBinding> pair in PhysicalBindings)
					{
						if (pair.Key != index.ID)
						{
							continue;
						}
						if (!string.IsNullOrEmpty(pair.Value.Position))
						{
							SharedProperty position = index.G.AddComponent<SharedProperty>();
							position.Name = "Position";
							interaction.UpdateListUnder(index.G);
							DSS.AddData(position, pair.Value.Position, true, 0d, false);
							PositionBindingCombined positionBinding = index.G.AddComponent<PositionBindingCombined>();
							positionBinding.xoffset = EnvBoundMin.x;
							positionBinding.yoffset = EnvBoundMin.y;
							positionBinding.zoffset = EnvBoundMin.z;
							positionBinding.PropertyName = "Position";
							MarkAssetMobile(index.G);
						}
						if (!string.IsNullOrEmpty(pair.Value.Rotation))
						{
							SharedProperty rotation = index.G.AddComponent<SharedProperty>();
							rotation.Name = "Rotation";
							interaction.UpdateListUnder(index.G);
							DSS.AddData(rotation, pair.Value.Rotation, true, 0d, false);
							index.G.AddComponent<RotationBindingCombined>().PropertyName = "Rotation";
						}
						if (!string.IsNullOrEmpty(pair.Value.X))
						{
							ApplySinglePosition(index.G, pair.Value.X, "Position_X");
							MarkAssetMobile(index.G);
						}
						if (!string.IsNullOrEmpty(pair.Value.Y))
						{
							ApplySinglePosition(index.G, pair.Value.Y, "Position_Y");
							MarkAssetMobile(index.G);
						}
						if (!string.IsNullOrEmpty(pair.Value.Z))
						{
							ApplySinglePosition(index.G, pair.Value.Z, "Position_Z");
							MarkAssetMobile(index.G);
						}
						if (!string.IsNullOrEmpty(pair.Value.Roll))
						{
							ApplySinglePosition(index.G, pair.Value.Roll, "Rotation_R");
						}
						if (!string.IsNullOrEmpty(pair.Value.Pitch))
						{
							ApplySinglePosition(index.G, pair.Value.Pitch, "Rotation_P");
						}
						if (!string.IsNullOrEmpty(pair.Value.Yaw))
						{
							ApplySinglePosition(index.G, pair.Value.Yaw, "Rotation_Y");
						}
					}
				}
				// Every created object is activated, bound or not.
				index.G.SetActive(true);
			}

			Debug.Log("Objects Loaded");
			if (!Reloaded)
			{
				ConnectionDetails.SetMessage("Adding Asset Dynamics");
			}
			VEText.text = "Adding Asset Dynamics";
			yield return true;

			Debug.Log("Refreshing Interaction System Properties & Binding");
			ApplyPreBehaviours();
			Debug.Log("Applied Pre-Behaviours");
			Diagnostics("Pre-Behaviours Connected");
			if (!Reloaded)
			{
				ConnectionDetails.SetMessage("Assigning Sub-Assets");
			}
			yield return true;

			// Sorting uses BindingInstructions' own ordering. A binding that throws is logged and
			// skipped, so the rest still apply.
			ToBind.Sort();
			foreach (BindingInstructions instructions in ToBind)
			{
				try
				{
					ApplyBinding(instructions);
				}
				catch (Exception ex)
				{
					Debug.LogError("Exception while attempting to apply binding: " + instructions.AssetID + " - " + ex.Message + " / " + ex.StackTrace);
				}
			}
			Debug.Log("Bindings Complete!");
			Diagnostics("Bindings Established");
			yield return true;

			if (!Reloaded)
			{
				ConnectionDetails.SetMessage("Creating Search Index");
			}
			yield return true;

			// Rebuilt after binding because bindings add identities and variables that the lists
			// and search index must include.
			InteractionSystem interactionSystem = DataCore.GetCore().GetComponent<InteractionSystem>();
			if (interactionSystem != null)
			{
				interactionSystem.UpdateList();
			}
			DataCore.GetCore().GetComponent<DisplayModeBase>().ReloadObjectList();
			SearchIndex.Refresh();
			Diagnostics("Rebuilt Search Index");
		}

		LoadingComplete = true;
		if (!Reloaded)
		{
			ConnectionDetails.SetMessage("Updating Environments");
		}
		yield return true;

		// Extra objects and the environment list load only on the first pass. The fade runs on the
		// first pass or when a fade is pending.
		if (!Faded)
		{
			foreach (GameObject item in EnableWhenDone)
			{
				item.SetActive(true);
			}
			LoadEnvironmentList();
		}
		Diagnostics("Environment List Loaded");
		if (!Faded || AwaitingFade)
		{
			Debug.Log("Starting Scane Fade-In");
			StartCoroutine(StartFade());
			Faded = true;
		}
		Running.Remove("ShowObjects");
	}

	private void ReloadEverything()
	{
		ReloadAround("", "");
	}

	/// <summary>
	/// Runs every frame. The indicator, reload and fade checks come before the AllDone exit, so
	/// they keep working after loading ends.
	/// </summary>
	private void Update()
	{
		// Starts UpdateCameraPosition on every frame that FirstDataPulse is still false while DSS
		// is subscribed.
		if (!FirstDataPulse && DataCore.GetCore().GetComponent<DynamicServerSource>().Subscribed)
		{
			StartCoroutine(UpdateCameraPosition());
		}

		// Both checks test activeSelf, so the indicator switches only when the count of background
		// loads crosses zero. The VR indicator follows only when Style is nonzero.
		if (BGLoads > 0 && !BGLoadingIndicator.gameObject.activeSelf)
		{
			BGLoadingIndicator.gameObject.SetActive(true);
			BGLoadingIndicator.SetBool("Loading", true);
			if (VRCameraState.Style != 0)
			{
				VRBGLoadingIndicator.SetActive(true);
			}
		}
		if (BGLoads <= 0 && BGLoadingIndicator.gameObject.activeSelf)
		{
			BGLoadingIndicator.gameObject.SetActive(false);
			BGLoadingIndicator.SetBool("Loading", false);
			if (VRCameraState.Style != 0)
			{
				VRBGLoadingIndicator.SetActive(false);
			}
		}

		// The first non-empty check records the server URL. A later change reloads everything and
		// sets Reloaded, which stops ShowObjects from posting connection messages.
		if (Srv != null)
		{
			if (LastSrvName != "")
			{
				if (Srv.WebServerURL != LastSrvName)
				{
					Debug.LogError("Reloading - '" + Srv.WebServerURL + "' != '" + LastSrvName + "'");
					ReloadEverything();
					Reloaded = true;
					LastSrvName = Srv.WebServerURL;
				}
			}
			else
			{
				LastSrvName = Srv.WebServerURL;
			}
		}

		// VEFade holds a start time, and -1 means no fade is pending. The UI hides after half a
		// second: with VEFade 10, the time 10.6 gives 1.2 > 1.
		if (VEFade != -1f && (Time.time - VEFade) * 2f > 1f)
		{
			VEFade = -1f;
			VEUI.SetActive(false);
		}

		if (AllDone)
		{
			return;
		}

		if (ServerName == "")
		{
			ServerName = DataCore.GetCore().GetComponent<ARDIServer>().WebURL;
		}
		// Load starts only once the server name is known and AroundAsset is positive. Until
		// Initialised, the stages below wait.
		if (ServerName != "" && !Initialised && AroundAsset > 0)
		{
			Debug.Log("Loading...");
			Load();
		}
		else if (!Initialised)
		{
			return;
		}

		// Construction from VEDetails starts once, and later stages wait for ConstructionComplete.
		if (VEDetails != "" && !ConstructionStarted)
		{
			ConstructionStarted = true;
			StartCoroutine(StartConstruction(VEDetails));
		}
		if (ConstructionStarted && !ConstructionComplete)
		{
			return;
		}

		// Models load one per frame while Loading is false. On the first pass with a cache folder,
		// a bundle request is made instead. Entries without Temporary are dropped unfetched, and
		// an empty list marks loading complete.
		if (Loadable)
		{
			if (!Loading && ObjectsPresent.Count == 0)
			{
				Loadable = false;
				Complete = true;
				ConnectionDetails.SetMessage("Building Scene");
				VEText.text = "Building Scene";
				Debug.Log("Load Complete!");
				Diagnostics("Load Successful");
			}
			else if (!Loading)
			{
				if (!TriedToGrabAll && CacheFolder != "")
				{
					Loading = true;
					TriedToGrabAll = true;
					StartCoroutine(RequestModelBundle());
					return;
				}
				Loading = true;
				if (ObjectsPresent[0].Temporary != null)
				{
					GetObjectModel(ObjectsPresent[0]);
				}
				ObjectsPresent.RemoveAt(0);
			}
		}

		// Disabling the component stops later Update calls. The ShowObjects check below still runs
		// in this same call, and starts the coroutine here if alerts and environments are already
		// loaded.
		if (Complete && !RelationshipsAdded)
		{
			RelationshipsAdded = true;
			LoadRelationships(0);
			enabled = false;
		}

		if (Complete && RelationshipsAdded && AlertsAdded && EnvironmentsLoaded && !Showing)
		{
			Showing = true;
			StartCoroutine(ShowObjects());
		}

		if (LoadingIcons.Count > 0)
		{
			// Iterates backwards so RemoveAt does not skip entries. Failed icons are dropped with
			// a warning, loaded icons are stored in IconLookup under their index, and pending ones
			// stay for the next frame.
			for (int i = LoadingIcons.Count - 1; i >= 0; i--)
			{
				if (LoadingIcons[i].Req.Texture.Loaded == TextureHub.TextureBank.TexStatus.failed)
				{
					Debug.LogWarning("Could not load icon for " + LoadingIcons[i].DMI.Name + " / " + LoadingIcons[i].Index);
					LoadingIcons.RemoveAt(i);
				}
				else if (LoadingIcons[i].Req.Texture.Loaded == TextureHub.TextureBank.TexStatus.loaded)
				{
					Debug.Log("Loaded " + LoadingIcons[i].DMI.Name + " Icon for Value " + LoadingIcons[i].Index);
					LoadingIcons[i].DMI.IconLookup.Set(LoadingIcons[i].Index, "", LoadingIcons[i].Req.Texture.Tex);
					LoadingIcons.RemoveAt(i);
				}
			}
		}
	}
}
