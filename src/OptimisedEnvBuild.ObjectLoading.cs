using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;

public partial class OptimisedEnvBuild : MonoBehaviour
{
	private void ApplyGOValues(GameObject G, XmlNodeList Nx, string AssetID, List<int> Skip = null)
	{
		foreach (XmlNode item in Nx)
		{
			if (!(item.Name == "value"))
			{
				continue;
			}
			try
			{
				int result = int.Parse(item.Attributes["id"].Value);
				if (Skip != null && Skip.Contains(result))
				{
					continue;
				}
				foreach (PropertyInfo property in PropertyList)
				{
					if (property.ID != result)
					{
						continue;
					}
					if (property.TypeName == "AOE")
					{
						ARDIAOEData aRDIAOEData = G.AddComponent<ARDIAOEData>();
						aRDIAOEData.Radius = float.Parse(item.Attributes["radius"].Value);
						if (item.Attributes["cluster"].Value == "1")
						{
							aRDIAOEData.DontCluster = true;
						}
					}
					if (property.TypeName == "URL")
					{
						AssetWebLink assetWebLink = G.AddComponent<AssetWebLink>();
						assetWebLink.URL = item.Attributes["address"].Value;
						assetWebLink.LinkName = property.Name;
					}
					if (property.TypeName == "MEASUREMENT")
					{
						SharedVariable component = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable sharedVariable in components)
						{
							if (sharedVariable.Name == property.Name)
							{
								component = sharedVariable;
								break;
							}
						}
						if (component == null)
						{
							component = G.AddComponent<SharedVariable>();
						}
						G.tag = "Visualisation";
						component.Name = property.Name;
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						try
						{
							string value = item.Attributes["measurement"].Value;
							if (value.Length > 0)
							{
								if (value[0] == '@')
								{
									component.Value = "0";
									if (DSS == null)
									{
										DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
									}
									if (Mode == BuildMode.GENERATE)
									{
										string[] array = value.Substring(1).Split(':');
										if (array.Length == 2)
										{
											DSS.AddData(component, AssetID + ":" + item.Attributes["id"].Value + ":" + array[0].Substring(1), true);
											if (array.Length > 1)
											{
												component.Value = array[1];
											}
										}
										else
										{
											try
											{
												DSS.AddData(component, array[0] + ":" + array[1] + ":" + array[2], true);
												if (array.Length > 3 && array[3] != "^")
												{
													component.Value = array[3];
												}
											}
											catch
											{
												Debug.LogError("Unable To Link To Live Data Value: " + value);
											}
										}
									}
								}
								else
								{
									component.Value = value;
								}
							}
						}
						catch
						{
							component.Value = "0";
						}
						try
						{
							component.Minimum = float.Parse(item.Attributes["min"].Value);
							component.Maximum = float.Parse(item.Attributes["max"].Value);
							if (!IncomingRange.ContainsKey(component.Name))
							{
								IncomingRange.Add(component.Name, new Vector2(component.Minimum, float.MinValue));
							}
							else if (IncomingRange[component.Name].x > component.Minimum)
							{
								IncomingRange[component.Name] = new Vector2(component.Minimum, IncomingRange[component.Name].y);
							}
							if (!IncomingRange.ContainsKey(component.Name))
							{
								IncomingRange.Add(component.Name, new Vector2(component.Minimum, float.MinValue));
							}
							else if (IncomingRange[component.Name].y < component.Maximum)
							{
								IncomingRange[component.Name] = new Vector2(IncomingRange[component.Name].x, component.Maximum);
							}
							component.Format = "{0:f" + item.Attributes["places"].Value + "}" + item.Attributes["units"].Value;
							XmlNode namedItem = item.Attributes.GetNamedItem("origin");
							if (namedItem != null)
							{
								if (namedItem.Value == "reference")
								{
									component.Visible = false;
									if (item.Attributes["name"].Value != "")
									{
										component.Name = item.Attributes["name"].Value;
									}
								}
								if (namedItem.Value == "secondary")
								{
									component.Secondary = true;
								}
							}
						}
						catch
						{
							Object.Destroy(component);
						}
					}
					if (property.TypeName == "LOOKUP")
					{
						SharedVariable sharedVariable2 = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable sharedVariable3 in components)
						{
							if (sharedVariable3.Name == property.Name)
							{
								sharedVariable2 = sharedVariable3;
								break;
							}
						}
						if (sharedVariable2 == null)
						{
							sharedVariable2 = G.AddComponent<SharedVariable>();
						}
						G.tag = "Visualisation";
						sharedVariable2.Name = property.Name;
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						try
						{
							string value2 = item.Attributes["text"].Value;
							if (value2.Length > 0)
							{
								if (value2[0] == '@')
								{
									sharedVariable2.Value = "0";
									if (DSS == null)
									{
										DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
									}
									if (Mode == BuildMode.GENERATE)
									{
										string[] array2 = value2.Substring(1).Split(':');
										if (array2.Length == 2)
										{
											DSS.AddData(sharedVariable2, AssetID + ":" + item.Attributes["id"].Value + ":" + array2[0].Substring(1), true);
											if (array2.Length > 1)
											{
												sharedVariable2.Value = array2[1];
											}
										}
										else
										{
											try
											{
												DSS.AddData(sharedVariable2, array2[0] + ":" + array2[1] + ":" + array2[2], true);
												if (array2.Length > 3 && array2[3] != "^")
												{
													sharedVariable2.Value = array2[3];
												}
											}
											catch
											{
												Debug.LogError("Unable To Link To Live Data Value: " + value2);
											}
										}
									}
								}
								else
								{
									sharedVariable2.Value = value2;
								}
							}
						}
						catch
						{
							sharedVariable2.Value = "";
						}
						try
						{
							sharedVariable2.Minimum = 0f;
							sharedVariable2.Maximum = 0f;
							sharedVariable2.Format = "{0}";
							XmlNode namedItem2 = item.Attributes.GetNamedItem("origin");
							if (namedItem2 != null)
							{
								if (namedItem2.Value == "reference")
								{
									sharedVariable2.Visible = false;
									if (item.Attributes["name"].Value != "")
									{
										sharedVariable2.Name = item.Attributes["name"].Value;
									}
								}
								if (namedItem2.Value == "secondary")
								{
									sharedVariable2.Secondary = true;
								}
							}
						}
						catch
						{
							Object.Destroy(sharedVariable2);
						}
					}
					if (property.TypeName == "TEXT")
					{
						SharedVariable sharedVariable4 = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable sharedVariable5 in components)
						{
							if (sharedVariable5.Name == property.Name)
							{
								sharedVariable4 = sharedVariable5;
								break;
							}
						}
						if (sharedVariable4 == null)
						{
							sharedVariable4 = G.AddComponent<SharedVariable>();
						}
						G.tag = "Visualisation";
						sharedVariable4.Name = property.Name;
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						try
						{
							string value3 = item.Attributes["text"].Value;
							if (value3.Length > 0)
							{
								if (value3[0] == '@')
								{
									sharedVariable4.Value = "0";
									if (DSS == null)
									{
										DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
									}
									if (Mode == BuildMode.GENERATE)
									{
										string[] array3 = value3.Substring(1).Split(':');
										if (array3.Length == 2)
										{
											DSS.AddData(sharedVariable4, AssetID + ":" + item.Attributes["id"].Value + ":" + array3[0].Substring(1), true);
											if (array3.Length > 1)
											{
												sharedVariable4.Value = array3[1];
											}
										}
										else
										{
											try
											{
												DSS.AddData(sharedVariable4, array3[0] + ":" + array3[1] + ":" + array3[2], true);
												if (array3.Length > 3 && array3[3] != "^")
												{
													sharedVariable4.Value = array3[3];
												}
											}
											catch
											{
												Debug.LogError("Unable To Link To Live Data Value: " + value3);
											}
										}
									}
								}
								else
								{
									sharedVariable4.Value = value3;
								}
							}
						}
						catch
						{
							sharedVariable4.Value = "";
						}
						try
						{
							sharedVariable4.Minimum = 0f;
							sharedVariable4.Maximum = 0f;
							sharedVariable4.Format = "{0}";
							XmlNode namedItem3 = item.Attributes.GetNamedItem("origin");
							if (namedItem3 != null && namedItem3.Value == "reference")
							{
								sharedVariable4.Visible = false;
								if (item.Attributes["name"].Value != "")
								{
									sharedVariable4.Name = item.Attributes["name"].Value;
								}
							}
						}
						catch
						{
							Object.Destroy(sharedVariable4);
						}
					}
					if (property.TypeName == "RANGE")
					{
						SharedVariable sharedVariable6 = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable sharedVariable7 in components)
						{
							if (sharedVariable7.Name == property.Name)
							{
								sharedVariable6 = sharedVariable7;
								break;
							}
						}
						if (sharedVariable6 == null)
						{
							sharedVariable6 = G.AddComponent<SharedVariable>();
						}
						G.tag = "Visualisation";
						sharedVariable6.Name = property.Name;
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						try
						{
							sharedVariable6.Value = item.Attributes["min"].Value + "-" + item.Attributes["max"].Value + item.Attributes["units"].Value;
						}
						catch
						{
							sharedVariable6.Value = "";
						}
						try
						{
							sharedVariable6.Minimum = 0f;
							sharedVariable6.Maximum = 0f;
							sharedVariable6.Format = "{0}";
							XmlNode namedItem4 = item.Attributes.GetNamedItem("origin");
							if (namedItem4 != null && namedItem4.Value == "reference")
							{
								sharedVariable6.Visible = false;
								if (item.Attributes["name"].Value != "")
								{
									sharedVariable6.Name = item.Attributes["name"].Value;
								}
							}
						}
						catch
						{
							Object.Destroy(sharedVariable6);
						}
					}
					if (property.TypeName == "STATUS")
					{
						SharedVariable sharedVariable8 = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable sharedVariable9 in components)
						{
							if (sharedVariable9.Name == property.Name)
							{
								sharedVariable8 = sharedVariable9;
								break;
							}
						}
						if (sharedVariable8 == null)
						{
							sharedVariable8 = G.AddComponent<SharedVariable>();
						}
						G.tag = "Visualisation";
						sharedVariable8.Name = property.Name;
						sharedVariable8.Animatable = false;
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						string value4 = item.Attributes["state"].Value;
						if (value4.Length > 0)
						{
							if (value4[0] == '@')
							{
								sharedVariable8.Value = "0";
								if (DSS == null)
								{
									DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
								}
								if (Mode == BuildMode.GENERATE && value4 != "@")
								{
									string[] array4 = value4.Substring(1).Split(':');
									try
									{
										if (array4.Length == 2)
										{
											DSS.AddData(sharedVariable8, AssetID + ":" + item.Attributes["id"].Value + ":" + array4[0].Substring(1));
											if (array4.Length > 1)
											{
												sharedVariable8.Value = array4[1];
											}
										}
										else
										{
											DSS.AddData(sharedVariable8, array4[0] + ":" + array4[1] + ":" + array4[2]);
											if (array4.Length > 3)
											{
												sharedVariable8.Value = array4[3];
											}
										}
									}
									catch
									{
										Debug.LogError("Unable To Link To Live Data Value: " + value4);
									}
								}
							}
							else
							{
								sharedVariable8.Value = value4;
							}
						}
						sharedVariable8.Minimum = 0f;
						sharedVariable8.Maximum = 1f;
						sharedVariable8.Format = "|0=" + item.Attributes["off"].Value + "|1=" + item.Attributes["on"].Value;
						XmlNode namedItem5 = item.Attributes.GetNamedItem("origin");
						if (namedItem5 != null && namedItem5.Value == "reference")
						{
							sharedVariable8.Visible = false;
							if (item.Attributes["name"].Value != "")
							{
								sharedVariable8.Name = item.Attributes["name"].Value;
							}
						}
					}
					if (property.TypeName == "ENUM")
					{
						SharedVariable sharedVariable10 = null;
						SharedVariable[] components = G.GetComponents<SharedVariable>();
						foreach (SharedVariable sharedVariable11 in components)
						{
							if (sharedVariable11.Name == property.Name)
							{
								sharedVariable10 = sharedVariable11;
								break;
							}
						}
						if (sharedVariable10 == null)
						{
							sharedVariable10 = G.AddComponent<SharedVariable>();
						}
						G.tag = "Visualisation";
						sharedVariable10.Name = property.Name;
						sharedVariable10.Animatable = false;
						if (!PropertiesPresent.Contains(property.Name))
						{
							PropertiesPresent.Add(property.Name);
						}
						string value5 = item.Attributes["value"].Value;
						if (value5.Length > 0)
						{
							if (value5[0] == '@')
							{
								sharedVariable10.Value = "0";
								if (DSS == null)
								{
									DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
								}
								if (Mode == BuildMode.GENERATE)
								{
									try
									{
										string[] array5 = value5.Substring(1).Split(':');
										if (array5.Length == 2)
										{
											if (array5.Length > 1)
											{
												sharedVariable10.Value = array5[1];
											}
											DSS.AddData(sharedVariable10, AssetID + ":" + item.Attributes["id"].Value + ":" + array5[0].Substring(1));
										}
										else
										{
											if (array5.Length > 3)
											{
												sharedVariable10.Value = array5[3];
											}
											DSS.AddData(sharedVariable10, array5[0] + ":" + array5[1] + ":" + array5[2]);
										}
									}
									catch
									{
										Debug.LogError("Unable To Link To Live Data Value: " + value5);
									}
								}
							}
							else
							{
								sharedVariable10.Value = value5;
							}
						}
						sharedVariable10.Minimum = 0f;
						sharedVariable10.Maximum = 1f;
						string text = "";
						try
						{
							string[] array6 = item.Attributes["enum"].Value.Split('^');
							foreach (string text2 in array6)
							{
								string[] array7 = text2.Split('=');
								if (array7.Length <= 1)
								{
									continue;
								}
								string[] array8 = EnumRange(array7[0]);
								if (array8.Length == 1)
								{
									string text3 = array8[array8.Length - 1];
									text = text + "|" + text3 + "=" + array7[1];
									if (sharedVariable10.Maximum < (float)int.Parse(text3))
									{
										sharedVariable10.Maximum = int.Parse(text3);
									}
								}
								else
								{
									for (int k = int.Parse(array8[0]); k <= int.Parse(array8[1]); k++)
									{
										text = text + "|" + k + "=" + array7[1];
										if (sharedVariable10.Maximum < (float)k)
										{
											sharedVariable10.Maximum = k;
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							Debug.LogError(ex.Message + " when loading values for enumeration '" + property.Name + "' on " + G.name + ".");
						}
						sharedVariable10.Format = text;
						XmlNode namedItem6 = item.Attributes.GetNamedItem("origin");
						if (namedItem6 != null && namedItem6.Value == "reference")
						{
							sharedVariable10.Visible = false;
							if (item.Attributes["name"].Value != "")
							{
								sharedVariable10.Name = item.Attributes["name"].Value;
							}
						}
					}
					if (property.TypeName == "NRPOINT")
					{
						NonReturnPoint nonReturnPoint = G.AddComponent<NonReturnPoint>();
						nonReturnPoint.Relationships = item.Attributes.GetNamedItem("type").Value.Split(',');
					}
					if (property.TypeName == "ISOPOINT")
					{
						G.AddComponent<IsolationPoint>();
					}
					break;
				}
			}
			catch (Exception ex2)
			{
				Debug.LogError("Unable to load property on " + G.name + " - " + ex2.Message);
			}
		}
	}

	private void SetMeshNames(GameObject G, string ID)
	{
		MeshFilter[] componentsInChildren = G.GetComponentsInChildren<MeshFilter>();
		int num = -1;
		MeshFilter[] array = componentsInChildren;
		foreach (MeshFilter meshFilter in array)
		{
			num++;
			meshFilter.sharedMesh.name = ID + "_" + num;
		}
	}

	private GameObject LoadObject(string S, string ID, XmlNode Data, GameObject CloneFrom = null)
	{
		GameObject gameObject = null;
		if (S != "")
		{
			try
			{
				if (S[0] == '#')
				{
					gameObject = OBJCreator.CreateFromText(S, "AssetInfo");
				}
				else
				{
					gameObject = FBXCreator.CreateFromText(S);
				}
			}
			catch (Exception ex)
			{
				Debug.LogError("Unable to load 3D model due to exception - " + ex.Message + " / " + ex.StackTrace);
				Debug.Log(S);
				gameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
			}
		}
		else if (CloneFrom == null)
		{
			Debug.LogError("Unable to clone an empty object - no model text loaded!");
		}
		else
		{
			gameObject = Instantiate(CloneFrom);
			Debug.Log("Cloning!");
		}
		if (gameObject != null)
		{
			SetChildLayers(gameObject, LayerNumber);
			SetMeshNames(gameObject, ID);
			if (ShaderHistory.Instance.RenderQueueTweaking)
			{
				EnableInstancing(gameObject);
			}
		}
		ApplyObjectXML(gameObject, Data, CloneFrom);
		return gameObject;
	}

	private void SetChildLayers(GameObject G, int Layer)
	{
		G.layer = Layer;
		foreach (Transform item in G.transform)
		{
			SetChildLayers(item.gameObject, Layer);
		}
	}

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

	private GameObject LoadObjectBinary(byte[] buf, string ID, XmlNode Data, GameObject CloneFrom = null)
	{
		MemoryStream stream = new MemoryStream(buf);
		GameObject gameObject = null;
		if (buf.Length != 0)
		{
			try
			{
				gameObject = FBXCreator.CreateFromBinary(stream);
			}
			catch (Exception ex)
			{
				Debug.LogError("Unable to load 3D model due to exception - " + ex.Message + " / " + ex.StackTrace);
				gameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
			}
		}
		else
		{
			gameObject = Instantiate(CloneFrom);
			Debug.Log("Cloning!");
		}
		if (gameObject != null)
		{
			SetChildLayers(gameObject, LayerNumber);
			SetMeshNames(gameObject, ID);
			if (ShaderHistory.Instance.RenderQueueTweaking)
			{
				EnableInstancing(gameObject);
			}
			ApplyObjectXML(gameObject, Data, CloneFrom);
		}
		return gameObject;
	}

	private void ApplySinglePosition(GameObject G, string Address, string PropertyName)
	{
		try
		{
			SharedVariable sharedVariable = G.AddComponent<SharedVariable>();
			sharedVariable.Name = PropertyName;
			sharedVariable.Format = "{0}";
			double num = 0.0;
			if (DSS == null)
			{
				DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
			}
			string[] array = Address.Split(':');
			sharedVariable.Value = "0";
			if (array.Length > 3)
			{
				sharedVariable.Value = array[3];
			}
			SinglePositionResponse singlePositionResponse = G.GetComponent<SinglePositionResponse>();
			if (singlePositionResponse == null)
			{
				singlePositionResponse = G.AddComponent<SinglePositionResponse>();
				singlePositionResponse.xoffset = 0.0;
				singlePositionResponse.yoffset = 0.0;
				singlePositionResponse.zoffset = 0.0;
			}
			switch (PropertyName)
			{
			case "Position_X":
				singlePositionResponse.PosX = PropertyName;
				num = EnvBoundMin.x;
				break;
			case "Position_Y":
				singlePositionResponse.PosZ = PropertyName;
				num = EnvBoundMin.z;
				break;
			case "Position_Z":
				singlePositionResponse.PosY = PropertyName;
				num = EnvBoundMin.y;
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
			DSS.AddData(sharedVariable, array[0] + ":" + array[1] + ":" + array[2], true, 0.0 - num);
		}
		catch
		{
		}
	}

	private void ApplyObjectXML(GameObject G, XmlNode Data, GameObject CloneFrom = null)
	{
		if (G == null)
		{
			return;
		}
		XmlNode namedItem = Data.Attributes.GetNamedItem("colour");
		string text = "#FFFFFF";
		if (namedItem != null)
		{
			text = namedItem.Value;
		}
		if (G.GetComponent<FocusOn>() == null)
		{
			G.AddComponent<FocusOn>().Name = "Focus";
			ShowDashboard showDashboard = G.AddComponent<ShowDashboard>();
			showDashboard.ItemID = Data.Attributes["id"].Value;
			showDashboard.Name = "Show Dashboard";
		}
		TextureDetail textureDetail = new TextureDetail();
		int num = 0;
		textureDetail.Colour = HexToRGB(text.ToUpper());
		textureDetail.Ob = G;
		try
		{
			try
			{
				num = int.Parse(Data.Attributes["skin"].Value);
			}
			catch
			{
			}
			if (num > 0)
			{
				if (TextureList.ContainsKey(num))
				{
					TextureList[num].Add(textureDetail);
				}
				else
				{
					TextureList.Add(num, new List<TextureDetail>());
					TextureList[num].Add(textureDetail);
				}
			}
			else
			{
				if (num == -2)
				{
					Debug.LogError("Using Holographic Skin");
					MeshRenderer[] componentsInChildren = G.GetComponentsInChildren<MeshRenderer>();
					foreach (MeshRenderer meshRenderer in componentsInChildren)
					{
						Material[] array = new Material[meshRenderer.sharedMaterials.Length];
						for (int j = 0; j < array.Length; j++)
						{
							array[j] = Glassy;
						}
						meshRenderer.materials = array;
						meshRenderer.sharedMaterials = array;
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
				if (num == -1)
				{
					Debug.LogError("Using Translucent Skin");
					MeshRenderer[] componentsInChildren = G.GetComponentsInChildren<MeshRenderer>();
					foreach (MeshRenderer meshRenderer2 in componentsInChildren)
					{
						Material[] array2 = new Material[meshRenderer2.sharedMaterials.Length];
						for (int j = 0; j < array2.Length; j++)
						{
							array2[j] = Translucent;
						}
						meshRenderer2.materials = array2;
						meshRenderer2.sharedMaterials = array2;
						try
						{
							ShaderHistory.UpdateBaseMaterials(meshRenderer2.gameObject, doTranslucencyShift: true);
						}
						catch
						{
							Debug.LogError("Couldn't Update Shader History.");
						}
						Debug.LogError("Setting Translucent Shader: " + meshRenderer2.materials[0].shader.name + " / " + meshRenderer2.materials[0].name + " on " + G.name);
					}
				}
			}
		}
		catch
		{
			try
			{
				MeshRenderer component = G.GetComponent<MeshRenderer>();
				component.material = Holographic;
				component.material.SetColor("_TintColor", textureDetail.Colour);
				string value = Data.Attributes["path"].Value;
				if (value[0] == '#')
				{
					string[] array3 = value.Substring(1).Split('+');
					foreach (ImageLookup image in Images)
					{
						if (image.Lookup == array3[0])
						{
							component.material.SetTexture("_MainTex", image.Image);
							ShaderHistory.UpdateBaseMaterials(component.gameObject);
						}
					}
				}
				else
				{
					if (!SimpleTextures.ContainsKey(value))
					{
						SimpleTextures.Add(value, new List<GameObject>());
					}
					SimpleTextures[value].Add(G);
				}
			}
			catch
			{
			}
		}
		if (Data.Attributes["position"].Value[0] == '@')
		{
			DynamicPositions = true;
			if (Mode == BuildMode.GENERATE)
			{
				SharedVariable sharedVariable = G.AddComponent<SharedVariable>();
				sharedVariable.Name = "Position";
				sharedVariable.Format = "{0}";
				string text2 = Data.Attributes["position"].Value.Substring(1);
				if (DSS == null)
				{
					DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
				}
				if (Mode == BuildMode.GENERATE)
				{
					string[] array4 = text2.Split(':');
					if (array4.Length <= 2)
					{
						DSS.AddData(sharedVariable, Data.Attributes["id"].Value + ":" + Data.Attributes["id"].Value + ":" + array4[0], true);
						if (array4.Length > 1)
						{
							sharedVariable.Value = array4[1];
						}
					}
					else
					{
						DSS.AddData(sharedVariable, array4[0] + ":" + array4[1] + ":" + array4[2], true);
						if (array4.Length > 3)
						{
							sharedVariable.Value = array4[3];
						}
					}
				}
				G.AddComponent<PositionResponse>().Property = "Position";
			}
		}
		ApplyGOValues(G, Data.ChildNodes, Data.Attributes["id"].Value);
	}
}
