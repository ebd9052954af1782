/*
 * Builds scene GameObjects from model data plus an XML item node, then adds components that later
 * show or drive values. LoadObject (model text) and LoadObjectBinary (FBX bytes) create, clone or
 * substitute a placeholder cube, set layers, name meshes and may enable instancing before calling
 * ApplyObjectXML. ApplyObjectXML adds focus and dashboard components, applies or queues a skin and
 * binds an '@' position to live data. It finishes with ApplyGOValues, which turns each child value
 * node into components by property type. Live '@' addresses reach the lazily fetched DSS only in
 * GENERATE mode, and PropertiesPresent, IncomingRange, TextureList and SimpleTextures accumulate
 * across every object loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class OptimisedEnvBuild : MonoBehaviour
{
	/// <summary>
	/// Walks the child nodes, and for each "value" node finds the first PropertyList entry whose ID
	/// equals the node's "id", then acts on that entry's TypeName. Skip lists property IDs to
	/// ignore; null skips none. An exception on one node is logged and abandons only that node, so
	/// components it already added stay on G.
	/// </summary>
	private void ApplyGOValues(GameObject G, XmlNodeList Nx, string AssetID, List<int> Skip = null)
	{
		foreach (XmlNode ValueNode in Nx)
		{
			// Text, comment and differently named element nodes are ignored.
			if (!(ValueNode.Name == "value"))
			{
				continue;
			}
			try
			{
				// A missing or non-integer id throws here and is reported by the catch at the end
				// of the loop.
				int PropID = int.Parse(ValueNode.Attributes["id"].Value);
				if (Skip != null && Skip.Contains(PropID))
				{
					continue;
				}
				foreach (PropertyInfo property in PropertyList)
				{
					if (property.ID != PropID)
					{
						continue;
					}
					if (property.TypeName == "AOE")
					{
						// Each AOE node adds a new ARDIAOEData rather than reusing one; a missing
						// radius or cluster attribute throws, and DontCluster is only set when
						// cluster is exactly "1".
						ARDIAOEData AOE = G.AddComponent<ARDIAOEData>();
						AOE.Radius = float.Parse(ValueNode.Attributes["radius"].Value);
						if (ValueNode.Attributes["cluster"].Value == "1")
						{
							AOE.DontCluster = true;
						}
					}
					if (property.TypeName == "URL")
					{
						// Like AOE, every URL node adds its own AssetWebLink, labelled with the
						// property name.
						AssetWebLink WebLink = G.AddComponent<AssetWebLink>();
						WebLink.URL = ValueNode.Attributes["address"].Value;
						WebLink.LinkName = property.Name;
					}
					if (property.TypeName == "MEASUREMENT")
					{
						// Reuses a SharedVariable already named after this property, so a repeated
						// node updates it instead of adding a duplicate. A variable renamed
						// through origin="reference" below no longer matches property.Name, so a
						// later node for that property adds a new component.
						SharedVariable Shared = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable Existing in components)
						{
							if (Existing.Name == property.Name)
							{
								Shared = Existing;
								break;
							}
						}
						if (Shared == null)
						{
							Shared = G.AddComponent<SharedVariable>();
						}
						// Unity throws when a tag is not defined in the project; that would land
						// in the per-node catch.
						G.tag = "Visualisation";
						Shared.Name = property.Name;
						// PropertiesPresent keeps each property name once, whichever object it
						// came from.
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						try
						{
							string Value = ValueNode.Attributes["measurement"].Value;
							if (Value.Length > 0)
							{
								// A leading '@' marks a live-data address. The shown value starts
								// at "0" and stays so outside GENERATE mode, where nothing is
								// registered.
								if (Value[0] == '@')
								{
									Shared.Value = "0";
									if (DSS == null)
									{
										DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
									}
									if (Mode == BuildMode.GENERATE)
									{
										// With two parts the address is local to this asset: the
										// first character of the first part is dropped and the key
										// is built from AssetID and the node id. Example: AssetID
										// "A1", id "7", value "@Ptemp:20" give parts
										// ["Ptemp","20"], key "A1:7:temp" and initial value "20".
										// An empty first part makes Substring(1) throw, and the
										// outer catch turns that into "0".
										string[] AddressParts = Value.Substring(1).Split(':');
										if (AddressParts.Length == 2)
										{
											DSS.AddData(Shared, AssetID + ":" + ValueNode.Attributes["id"].Value + ":" + AddressParts[0].Substring(1), true);
											if (AddressParts.Length > 1)
											{
												Shared.Value = AddressParts[1];
											}
										}
										else
										{
											// Three or more parts are a full address:
											// "@src:dev:pt:12" registers "src:dev:pt" with initial
											// value "12", while a fourth part of "^" leaves the
											// value at "0". A single part, including a bare "@",
											// fails on AddressParts[1] and is only logged.
											try
											{
												DSS.AddData(Shared, AddressParts[0] + ":" + AddressParts[1] + ":" + AddressParts[2], true);
												if (AddressParts.Length > 3 && AddressParts[3] != "^")
												{
													Shared.Value = AddressParts[3];
												}
											}
											catch
											{
												Debug.LogError("Unable To Link To Live Data Value: " + Value);
											}
										}
									}
								}
								else
								{
									Shared.Value = Value;
								}
							}
						}
						catch
						{
							// Reached when the measurement attribute is missing.
							Shared.Value = "0";
						}
						try
						{
							// IncomingRange keeps, per variable name, x as the lowest minimum and
							// y as the highest maximum seen. Example: a first object with min 0,
							// max 10 adds (0, float.MinValue), and the second check then raises y,
							// giving (0, 10); a later object with min -5, max 8 turns it into (-5,
							// 10). The second ContainsKey test is always true by then, so it only
							// updates y.
							Shared.Minimum = float.Parse(ValueNode.Attributes["min"].Value);
							Shared.Maximum = float.Parse(ValueNode.Attributes["max"].Value);
							if (!IncomingRange.ContainsKey(Shared.Name))
							{
								IncomingRange.Add(Shared.Name, new Vector2(Shared.Minimum, float.MinValue));
							}
							else if (IncomingRange[Shared.Name].x > Shared.Minimum)
							{
								IncomingRange[Shared.Name] = new Vector2(Shared.Minimum, IncomingRange[Shared.Name].y);
							}
							if (!IncomingRange.ContainsKey(Shared.Name))
							{
								IncomingRange.Add(Shared.Name, new Vector2(Shared.Minimum, float.MinValue));
							}
							else if (IncomingRange[Shared.Name].y < Shared.Maximum)
							{
								IncomingRange[Shared.Name] = new Vector2(IncomingRange[Shared.Name].x, Shared.Maximum);
							}
							// Example: places "2" and units "°C" give "{0:f2}°C", so 3.14159 shows
							// as "3.14°C".
							Shared.Format = "{0:f" + ValueNode.Attributes["places"].Value + "}" + ValueNode.Attributes["units"].Value;
							XmlNode Origin = ValueNode.Attributes.GetNamedItem("origin");
							if (Origin != null)
							{
								// A reference-origin variable is hidden and, when name is
								// non-empty, renamed; a missing name attribute throws, and the
								// catch below destroys the component.
								if (Origin.Value == "reference")
								{
									Shared.Visible = false;
									if (ValueNode.Attributes["name"].Value != "")
									{
										Shared.Name = ValueNode.Attributes["name"].Value;
									}
								}
								if (Origin.Value == "secondary")
								{
									Shared.Secondary = true;
								}
							}
						}
						catch
						{
							// Any missing min, max, places or units attribute, or an unparsable
							// number, also ends here. PropertiesPresent keeps the name,
							// IncomingRange keeps what was recorded before the failure, and
							// Object.Destroy takes effect only after the current update.
							Object.Destroy(Shared);
						}
					}
					// LOOKUP follows the MEASUREMENT steps but reads the text attribute, falls
					// back to an empty string, records no range and always uses the plain "{0}"
					// format with a 0 to 0 range.
					if (property.TypeName == "LOOKUP")
					{
						SharedVariable Shared = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable Existing in components)
						{
							if (Existing.Name == property.Name)
							{
								Shared = Existing;
								break;
							}
						}
						if (Shared == null)
						{
							Shared = G.AddComponent<SharedVariable>();
						}
						G.tag = "Visualisation";
						Shared.Name = property.Name;
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						try
						{
							string Value = ValueNode.Attributes["text"].Value;
							if (Value.Length > 0)
							{
								if (Value[0] == '@')
								{
									Shared.Value = "0";
									if (DSS == null)
									{
										DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
									}
									if (Mode == BuildMode.GENERATE)
									{
										string[] AddressParts = Value.Substring(1).Split(':');
										if (AddressParts.Length == 2)
										{
											DSS.AddData(Shared, AssetID + ":" + ValueNode.Attributes["id"].Value + ":" + AddressParts[0].Substring(1), true);
											if (AddressParts.Length > 1)
											{
												Shared.Value = AddressParts[1];
											}
										}
										else
										{
											try
											{
												DSS.AddData(Shared, AddressParts[0] + ":" + AddressParts[1] + ":" + AddressParts[2], true);
												if (AddressParts.Length > 3 && AddressParts[3] != "^")
												{
													Shared.Value = AddressParts[3];
												}
											}
											catch
											{
												Debug.LogError("Unable To Link To Live Data Value: " + Value);
											}
										}
									}
								}
								else
								{
									Shared.Value = Value;
								}
							}
						}
						catch
						{
							Shared.Value = "";
						}
						try
						{
							Shared.Minimum = 0f;
							Shared.Maximum = 0f;
							Shared.Format = "{0}";
							XmlNode Origin = ValueNode.Attributes.GetNamedItem("origin");
							if (Origin != null)
							{
								if (Origin.Value == "reference")
								{
									Shared.Visible = false;
									if (ValueNode.Attributes["name"].Value != "")
									{
										Shared.Name = ValueNode.Attributes["name"].Value;
									}
								}
								if (Origin.Value == "secondary")
								{
									Shared.Secondary = true;
								}
							}
						}
						catch
						{
							Object.Destroy(Shared);
						}
					}
					// TEXT matches LOOKUP except that origin="secondary" is not handled, so
					// Secondary is never set for text values.
					if (property.TypeName == "TEXT")
					{
						SharedVariable Shared = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable Existing in components)
						{
							if (Existing.Name == property.Name)
							{
								Shared = Existing;
								break;
							}
						}
						if (Shared == null)
						{
							Shared = G.AddComponent<SharedVariable>();
						}
						G.tag = "Visualisation";
						Shared.Name = property.Name;
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						try
						{
							string Value = ValueNode.Attributes["text"].Value;
							if (Value.Length > 0)
							{
								if (Value[0] == '@')
								{
									Shared.Value = "0";
									if (DSS == null)
									{
										DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
									}
									if (Mode == BuildMode.GENERATE)
									{
										string[] AddressParts = Value.Substring(1).Split(':');
										if (AddressParts.Length == 2)
										{
											DSS.AddData(Shared, AssetID + ":" + ValueNode.Attributes["id"].Value + ":" + AddressParts[0].Substring(1), true);
											if (AddressParts.Length > 1)
											{
												Shared.Value = AddressParts[1];
											}
										}
										else
										{
											try
											{
												DSS.AddData(Shared, AddressParts[0] + ":" + AddressParts[1] + ":" + AddressParts[2], true);
												if (AddressParts.Length > 3 && AddressParts[3] != "^")
												{
													Shared.Value = AddressParts[3];
												}
											}
											catch
											{
												Debug.LogError("Unable To Link To Live Data Value: " + Value);
											}
										}
									}
								}
								else
								{
									Shared.Value = Value;
								}
							}
						}
						catch
						{
							Shared.Value = "";
						}
						try
						{
							Shared.Minimum = 0f;
							Shared.Maximum = 0f;
							Shared.Format = "{0}";
							XmlNode Origin = ValueNode.Attributes.GetNamedItem("origin");
							if (Origin != null && Origin.Value == "reference")
							{
								Shared.Visible = false;
								if (ValueNode.Attributes["name"].Value != "")
								{
									Shared.Name = ValueNode.Attributes["name"].Value;
								}
							}
						}
						catch
						{
							Object.Destroy(Shared);
						}
					}
					// RANGE has no live-data form: min "2", max "8" and units "bar" give the fixed
					// text "2-8bar", and any missing attribute gives "".
					if (property.TypeName == "RANGE")
					{
						SharedVariable Shared = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable Existing in components)
						{
							if (Existing.Name == property.Name)
							{
								Shared = Existing;
								break;
							}
						}
						if (Shared == null)
						{
							Shared = G.AddComponent<SharedVariable>();
						}
						G.tag = "Visualisation";
						Shared.Name = property.Name;
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						try
						{
							Shared.Value = ValueNode.Attributes["min"].Value + "-" + ValueNode.Attributes["max"].Value + ValueNode.Attributes["units"].Value;
						}
						catch
						{
							Shared.Value = "";
						}
						try
						{
							Shared.Minimum = 0f;
							Shared.Maximum = 0f;
							Shared.Format = "{0}";
							XmlNode Origin = ValueNode.Attributes.GetNamedItem("origin");
							if (Origin != null && Origin.Value == "reference")
							{
								Shared.Visible = false;
								if (ValueNode.Attributes["name"].Value != "")
								{
									Shared.Name = ValueNode.Attributes["name"].Value;
								}
							}
						}
						catch
						{
							Object.Destroy(Shared);
						}
					}
					// STATUS variables are marked not animatable. Unlike the types above, reading
					// state, off, on and name is not wrapped, so a missing attribute goes to the
					// per-node catch and leaves the partly set component on G.
					if (property.TypeName == "STATUS")
					{
						SharedVariable Shared = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable Existing in components)
						{
							if (Existing.Name == property.Name)
							{
								Shared = Existing;
								break;
							}
						}
						if (Shared == null)
						{
							Shared = G.AddComponent<SharedVariable>();
						}
						G.tag = "Visualisation";
						Shared.Name = property.Name;
						Shared.Animatable = false;
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						string Value = ValueNode.Attributes["state"].Value;
						if (Value.Length > 0)
						{
							if (Value[0] == '@')
							{
								Shared.Value = "0";
								if (DSS == null)
								{
									DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
								}
								// A bare "@" is excluded here and keeps the value "0". AddData is
								// called without the true argument the earlier types pass, and a
								// fourth part of "^" is stored as the value unchanged.
								if (Mode == BuildMode.GENERATE && Value != "@")
								{
									string[] AddressParts = Value.Substring(1).Split(':');
									try
									{
										if (AddressParts.Length == 2)
										{
											DSS.AddData(Shared, AssetID + ":" + ValueNode.Attributes["id"].Value + ":" + AddressParts[0].Substring(1));
											if (AddressParts.Length > 1)
											{
												Shared.Value = AddressParts[1];
											}
										}
										else
										{
											DSS.AddData(Shared, AddressParts[0] + ":" + AddressParts[1] + ":" + AddressParts[2]);
											if (AddressParts.Length > 3)
											{
												Shared.Value = AddressParts[3];
											}
										}
									}
									catch
									{
										Debug.LogError("Unable To Link To Live Data Value: " + Value);
									}
								}
							}
							else
							{
								Shared.Value = Value;
							}
						}
						Shared.Minimum = 0f;
						Shared.Maximum = 1f;
						// Example: off "Closed" and on "Open" give "|0=Closed|1=Open", matching
						// the 0 to 1 range set above.
						Shared.Format = "|0=" + ValueNode.Attributes["off"].Value + "|1=" + ValueNode.Attributes["on"].Value;
						XmlNode Origin = ValueNode.Attributes.GetNamedItem("origin");
						if (Origin != null && Origin.Value == "reference")
						{
							Shared.Visible = false;
							if (ValueNode.Attributes["name"].Value != "")
							{
								Shared.Name = ValueNode.Attributes["name"].Value;
							}
						}
					}
					if (property.TypeName == "ENUM")
					{
						SharedVariable Shared = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable Existing in components)
						{
							if (Existing.Name == property.Name)
							{
								Shared = Existing;
								break;
							}
						}
						if (Shared == null)
						{
							Shared = G.AddComponent<SharedVariable>();
						}
						G.tag = "Visualisation";
						Shared.Name = property.Name;
						Shared.Animatable = false;
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						// ENUM reads the value attribute and sets the default before registering,
						// the reverse order of the other types.
						string Value = ValueNode.Attributes["value"].Value;
						if (Value.Length > 0)
						{
							if (Value[0] == '@')
							{
								Shared.Value = "0";
								if (DSS == null)
								{
									DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
								}
								if (Mode == BuildMode.GENERATE)
								{
									try
									{
										string[] AddressParts = Value.Substring(1).Split(':');
										if (AddressParts.Length == 2)
										{
											if (AddressParts.Length > 1)
											{
												Shared.Value = AddressParts[1];
											}
											DSS.AddData(Shared, AssetID + ":" + ValueNode.Attributes["id"].Value + ":" + AddressParts[0].Substring(1));
										}
										else
										{
											if (AddressParts.Length > 3)
											{
												Shared.Value = AddressParts[3];
											}
											DSS.AddData(Shared, AddressParts[0] + ":" + AddressParts[1] + ":" + AddressParts[2]);
										}
									}
									catch
									{
										Debug.LogError("Unable To Link To Live Data Value: " + Value);
									}
								}
							}
							else
							{
								Shared.Value = Value;
							}
						}
						// Maximum starts at 1 and only grows, so it ends at the larger of 1 and
						// the highest enum key.
						Shared.Minimum = 0f;
						Shared.Maximum = 1f;
						string EnumFormat = "";
						try
						{
							// The enum attribute is a '^'-separated list of key=label entries;
							// entries without '=' are skipped, and a label containing '=' keeps
							// only the text up to that '='.
							string[] Entries = ValueNode.Attributes["enum"].Value.Split('^');
							foreach (string EnumEntry in Entries)
							{
								string[] Pair = EnumEntry.Split('=');
								if (Pair.Length <= 1)
								{
									continue;
								}
								// A single-element result from EnumRange is one key; otherwise
								// elements 0 and 1 are inclusive bounds. Example: ["1","3"] with
								// label "Run" appends "|1=Run|2=Run|3=Run" and raises Maximum to
								// 3.
								string[] RangeEnds = EnumRange(Pair[0]);
								if (RangeEnds.Length == 1)
								{
									string EnumValue = RangeEnds[RangeEnds.Length - 1];
									EnumFormat = EnumFormat + "|" + EnumValue + "=" + Pair[1];
									if (Shared.Maximum < (float)int.Parse(EnumValue))
									{
										Shared.Maximum = int.Parse(EnumValue);
									}
								}
								else
								{
									for (int k = int.Parse(RangeEnds[0]); k <= int.Parse(RangeEnds[1]); k++)
									{
										EnumFormat = EnumFormat + "|" + k + "=" + Pair[1];
										if (Shared.Maximum < (float)k)
										{
											Shared.Maximum = k;
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							// A non-integer key stops the parse here; the format assigned below
							// keeps every entry appended before the failure.
							Debug.LogError(ex.Message + " when loading values for enumeration '" + property.Name + "' on " + G.name + ".");
						}
						Shared.Format = EnumFormat;
						XmlNode Origin = ValueNode.Attributes.GetNamedItem("origin");
						if (Origin != null && Origin.Value == "reference")
						{
							Shared.Visible = false;
							if (ValueNode.Attributes["name"].Value != "")
							{
								Shared.Name = ValueNode.Attributes["name"].Value;
							}
						}
					}
					if (property.TypeName == "NRPOINT")
					{
						NonReturnPoint nonReturnPoint = G.AddComponent<NonReturnPoint>();
						// The type attribute is a comma-separated list; a missing attribute throws
						// into the per-node catch.
						nonReturnPoint.Relationships = ValueNode.Attributes.GetNamedItem("type").Value.Split(',');
					}
					if (property.TypeName == "ISOPOINT")
					{
						G.AddComponent<IsolationPoint>();
					}
					// Only the first PropertyList entry with this ID is used.
					break;
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Unable to load property on " + G.name + " - " + ex.Message);
			}
		}
	}

	/// <summary>
	/// Names each mesh under G "ID_index" in GetComponentsInChildren order, e.g. ID "P12" with
	/// three filters gives P12_0, P12_1 and P12_2. It renames sharedMesh, so every object sharing
	/// that mesh sees the new name.
	/// </summary>
	private void SetMeshNames(GameObject G, string ID)
	{
		MeshFilter[] componentsInChildren = G.GetComponentsInChildren<MeshFilter>();
		int MeshIndex = -1;
		MeshFilter[] array = componentsInChildren;
		foreach (MeshFilter meshFilter in array)
		{
			MeshIndex++;
			meshFilter.sharedMesh.name = ID + "_" + MeshIndex;
		}
	}

	/// <summary>
	/// Builds an object from model text: a leading '#' selects OBJCreator, anything else
	/// FBXCreator. A failed parse is logged and replaced by a cube so the item still appears. An
	/// empty S clones CloneFrom; with no CloneFrom the result is null, and ApplyObjectXML returns
	/// at once for it.
	/// </summary>
	private GameObject LoadObject(string S, string ID, XmlNode Data, GameObject CloneFrom = null)
	{
		GameObject NewObject = null;
		if (S != "")
		{
			try
			{
				if (S[0] == '#')
				{
					NewObject = OBJCreator.CreateFromText(S, "AssetInfo");
				}
				else
				{
					NewObject = FBXCreator.CreateFromText(S);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Unable to load 3D model due to exception - " + ex.Message + " / " + ex.StackTrace);
				Debug.Log(S);
				NewObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
			}
		}
		else if (CloneFrom == null)
		{
			Debug.LogError("Unable to clone an empty object - no model text loaded!");
		}
		else
		{
			NewObject = Instantiate(CloneFrom);
			Debug.Log("Cloning!");
		}
		if (NewObject != null)
		{
			// These steps also run on clones, whose meshes are shared with the source, so the
			// source's mesh names change to this ID.
			SetChildLayers(NewObject, LayerNumber);
			SetMeshNames(NewObject, ID);
			if (ShaderHistory.Instance.RenderQueueTweaking)
			{
				EnableInstancing(NewObject);
			}
		}
		ApplyObjectXML(NewObject, Data, CloneFrom);
		return NewObject;
	}

	/// <summary>
	/// Recursively sets the layer on G and every descendant, depth first.
	/// </summary>
	private void SetChildLayers(GameObject G, int Layer)
	{
		G.layer = Layer;
		foreach (Transform Child in G.transform)
		{
			SetChildLayers(Child.gameObject, Layer);
		}
	}

	/// <summary>
	/// Turns on GPU instancing for every material slot under G, skipping empty slots; these are
	/// shared materials, so every renderer using them is affected.
	/// </summary>
	private void EnableInstancing(GameObject G)
	{
		MeshRenderer[] componentsInChildren = G.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer meshRenderer in componentsInChildren)
		{
			Material[] sharedMaterials = meshRenderer.sharedMaterials;
			foreach (Material material in sharedMaterials)
			{
				if (!(material == null))
				{
					material.enableInstancing = true;
				}
			}
		}
	}

	/// <summary>
	/// Binary counterpart of LoadObject: non-empty bytes are read as FBX from a memory stream, with
	/// the same cube fallback, and empty bytes clone CloneFrom. Unlike LoadObject, ApplyObjectXML
	/// runs only when an object exists.
	/// </summary>
	private GameObject LoadObjectBinary(byte[] buf, string ID, XmlNode Data, GameObject CloneFrom = null)
	{
		MemoryStream stream = new MemoryStream(buf);
		GameObject NewObject = null;
		if (buf.Length != 0)
		{
			try
			{
				NewObject = FBXCreator.CreateFromBinary(stream);
			}
			catch (Exception ex)
			{
				Debug.LogError("Unable to load 3D model due to exception - " + ex.Message + " / " + ex.StackTrace);
				NewObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
			}
		}
		else
		{
			NewObject = Instantiate(CloneFrom);
			Debug.Log("Cloning!");
		}
		if (NewObject != null)
		{
			SetChildLayers(NewObject, LayerNumber);
			SetMeshNames(NewObject, ID);
			if (ShaderHistory.Instance.RenderQueueTweaking)
			{
				EnableInstancing(NewObject);
			}
			ApplyObjectXML(NewObject, Data, CloneFrom);
		}
		return NewObject;
	}

	/// <summary>
	/// Binds one position, rotation or scale component of G to a live address "a:b:c", with an
	/// optional fourth part as the initial value. All such calls on one object share a single
	/// SinglePositionResponse, whose offsets are zeroed only when it is created. Any failure, such
	/// as fewer than three address parts, is swallowed, and the SharedVariable added here stays on
	/// G.
	/// </summary>
	private void ApplySinglePosition(GameObject G, string Address, string PropertyName)
	{
		try
		{
			SharedVariable Shared = G.AddComponent<SharedVariable>();
			Shared.Name = PropertyName;
			Shared.Format = "{0}";
			double AxisMin = 0.0;
			if (DSS == null)
			{
				DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
			}
			string[] AddressParts = Address.Split(':');
			Shared.Value = "0";
			if (AddressParts.Length > 3)
			{
				Shared.Value = AddressParts[3];
			}
			SinglePositionResponse singlePositionResponse = G.GetComponent<SinglePositionResponse>();
			if (singlePositionResponse == null)
			{
				singlePositionResponse = G.AddComponent<SinglePositionResponse>();
				singlePositionResponse.xoffset = 0.0;
				singlePositionResponse.yoffset = 0.0;
				singlePositionResponse.zoffset = 0.0;
			}
			// Y and Z are crossed: Position_Y fills the PosZ slot and uses EnvBoundMin.z, and
			// Position_Z fills PosY with EnvBoundMin.y. Rotation, scale and unknown names keep
			// AxisMin at 0; an unknown name still registers the variable but fills no slot.
			switch (PropertyName)
			{
			case "Position_X":
				singlePositionResponse.PosX = PropertyName;
				AxisMin = EnvBoundMin.x;
				break;
			case "Position_Y":
				singlePositionResponse.PosZ = PropertyName;
				AxisMin = EnvBoundMin.z;
				break;
			case "Position_Z":
				singlePositionResponse.PosY = PropertyName;
				AxisMin = EnvBoundMin.y;
				break;
			case "Rotation_R":
				singlePositionResponse.RotX = PropertyName;
				break;
			case "Rotation_P":
				singlePositionResponse.RotY = PropertyName;
				break;
			case "Rotation_Y":
				singlePositionResponse.RotZ = PropertyName;
				break;
			case "Scale_X":
				singlePositionResponse.ScaleX = PropertyName;
				break;
			case "Scale_Y":
				singlePositionResponse.ScaleY = PropertyName;
				break;
			case "Scale_Z":
				singlePositionResponse.ScaleZ = PropertyName;
				break;
			}
			// The last argument is minus the axis minimum; with EnvBoundMin.x of 120, a Position_X
			// binding passes -120.
			DSS.AddData(Shared, AddressParts[0] + ":" + AddressParts[1] + ":" + AddressParts[2], true, 0.0 - AxisMin);
		}
		catch
		{
		}
	}

	/// <summary>
	/// Applies the item node's attributes to G, then its child value nodes; a null G is ignored,
	/// and a missing colour defaults to white before HexToRGB.
	/// </summary>
	private void ApplyObjectXML(GameObject G, XmlNode Data, GameObject CloneFrom = null)
	{
		if (G == null)
		{
			return;
		}
		XmlNode ColourAttribute = Data.Attributes.GetNamedItem("colour");
		string HexCode = "#FFFFFF";
		if (ColourAttribute != null)
		{
			HexCode = ColourAttribute.Value;
		}
		// Only an object without FocusOn gets these; a clone of an object that already has them
		// keeps the copied components, ItemID included.
		if (G.GetComponent<FocusOn>() == null)
		{
			G.AddComponent<FocusOn>().Name = "Focus";
			ShowDashboard showDashboard = G.AddComponent<ShowDashboard>();
			showDashboard.ItemID = Data.Attributes["id"].Value;
			showDashboard.Name = "Show Dashboard";
		}
		TextureDetail textureDetail = new TextureDetail();
		int SkinID = 0;
		textureDetail.Colour = HexToRGB(HexCode.ToUpper());
		textureDetail.Ob = G;
		// A missing or non-integer skin leaves SkinID at 0. Positive IDs queue this object in
		// TextureList under that ID, -2 and -1 replace every material slot with Glassy or
		// Translucent, and 0 or other negatives change nothing.
		try
		{
			try
			{
				SkinID = int.Parse(Data.Attributes["skin"].Value);
			}
			catch
			{
			}
			if (SkinID > 0)
			{
				if (TextureList.ContainsKey(SkinID))
				{
					TextureList[SkinID].Add(textureDetail);
				}
				else
				{
					TextureList.Add(SkinID, new List<TextureDetail>());
					TextureList[SkinID].Add(textureDetail);
				}
			}
			else
			{
				if (SkinID == -2)
				{
					Debug.LogError("Using Holographic Skin");
					MeshRenderer[] componentsInChildren = G.GetComponentsInChildren<MeshRenderer>();
					foreach (MeshRenderer meshRenderer in componentsInChildren)
					{
						// Every slot gets the same material, keeping the renderer's slot count.
						Material[] Materials = new Material[meshRenderer.sharedMaterials.Length];
						for (int j = 0; j < Materials.Length; j++)
						{
							Materials[j] = Glassy;
						}
						meshRenderer.materials = Materials;
						meshRenderer.sharedMaterials = Materials;
						try
						{
							ShaderHistory.UpdateBaseMaterials(meshRenderer.gameObject, doTranslucencyShift: true);
						}
						catch
						{
							Debug.LogError("Couldn't Update Shader History.");
						}
						Debug.LogError("Setting Holographic Shader: " + meshRenderer.materials[0].shader.name + " / " + meshRenderer.materials[0].name + " on " + G.name);
					}
				}
				if (SkinID == -1)
				{
					Debug.LogError("Using Translucent Skin");
					MeshRenderer[] componentsInChildren = G.GetComponentsInChildren<MeshRenderer>();
					foreach (MeshRenderer meshRenderer in componentsInChildren)
					{
						Material[] Materials = new Material[meshRenderer.sharedMaterials.Length];
						for (int j = 0; j < Materials.Length; j++)
						{
							Materials[j] = Translucent;
						}
						meshRenderer.materials = Materials;
						meshRenderer.sharedMaterials = Materials;
						try
						{
							ShaderHistory.UpdateBaseMaterials(meshRenderer.gameObject, doTranslucencyShift: true);
						}
						catch
						{
							Debug.LogError("Couldn't Update Shader History.");
						}
						Debug.LogError("Setting Translucent Shader: " + meshRenderer.materials[0].shader.name + " / " + meshRenderer.materials[0].name + " on " + G.name);
					}
				}
			}
		}
		catch
		{
			// Reached only if the skin handling throws, for instance a renderer with no material
			// slots failing on materials[0]. Falls back to the tinted Holographic material on G's
			// own renderer; a path starting with '#' looks up Images by the text before the first
			// '+', and any other path queues G in SimpleTextures. Failures here are ignored.
			try
			{
				MeshRenderer MainRenderer = G.GetComponent<MeshRenderer>();
				MainRenderer.material = Holographic;
				MainRenderer.material.SetColor("_TintColor", textureDetail.Colour);
				string TexturePath = Data.Attributes["path"].Value;
				if (TexturePath[0] == '#')
				{
					string[] ImageParts = TexturePath.Substring(1).Split('+');
					foreach (ImageLookup image in Images)
					{
						if (image.Lookup == ImageParts[0])
						{
							MainRenderer.material.SetTexture("_MainTex", image.Image);
							ShaderHistory.UpdateBaseMaterials(MainRenderer.gameObject);
						}
					}
				}
				else
				{
					if (!SimpleTextures.ContainsKey(TexturePath))
					{
						SimpleTextures.Add(TexturePath, new List<GameObject>());
					}
					SimpleTextures[TexturePath].Add(G);
				}
			}
			catch
			{
			}
		}
		// A missing or empty position attribute throws out of this method, and the value nodes
		// below are then not applied. DynamicPositions is set in every mode, but the binding is
		// made only in GENERATE.
		if (Data.Attributes["position"].Value[0] == '@')
		{
			DynamicPositions = true;
			if (Mode == BuildMode.GENERATE)
			{
				SharedVariable Shared = G.AddComponent<SharedVariable>();
				Shared.Name = "Position";
				Shared.Format = "{0}";
				string PositionAddress = Data.Attributes["position"].Value.Substring(1);
				if (DSS == null)
				{
					DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
				}
				if (Mode == BuildMode.GENERATE)
				{
					// Unlike value addresses, a short position address keeps its first part whole
					// and is keyed by the item id twice: id "42" with "@p1:5" registers "42:42:p1"
					// with initial value "5". Three or more parts register "a:b:c" with any fourth
					// part as the value.
					string[] AddressParts = PositionAddress.Split(':');
					if (AddressParts.Length <= 2)
					{
						DSS.AddData(Shared, Data.Attributes["id"].Value + ":" + Data.Attributes["id"].Value + ":" + AddressParts[0], true);
						if (AddressParts.Length > 1)
						{
							Shared.Value = AddressParts[1];
						}
					}
					else
					{
						DSS.AddData(Shared, AddressParts[0] + ":" + AddressParts[1] + ":" + AddressParts[2], true);
						if (AddressParts.Length > 3)
						{
							Shared.Value = AddressParts[3];
						}
					}
				}
				// PositionResponse reads the variable named "Position" added above.
				G.AddComponent<PositionResponse>().Property = "Position";
			}
		}
		// Value nodes are applied last, with no Skip list, so every property ID is processed.
		ApplyGOValues(G, Data.ChildNodes, Data.Attributes["id"].Value);
	}
}
