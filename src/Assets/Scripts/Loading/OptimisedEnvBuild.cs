/*
 * Builds the loaded environment from an XML description. StartConstruction is a coroutine: it
 * hands the raw text to LoadXml on a worker thread and waits until XmlProcessThread is cleared,
 * then reads the result from ProcessedXML. From that document it records referenced assets and
 * occluders, creates a placeholder cube for each positioned model asset, and fills the shared
 * PhysicalBindings, Behaviours, ToBind, Assets and ObjectsPresent collections. It then re-parents
 * relatively placed children and sets ConstructionComplete. CorrectPlacement runs its body only
 * once, guarded by PlacementCorrected; it works over the Created list and sizes the camera to
 * EnvBoundSize.
 */
using UnityEngine;
using System.Collections;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System;

public partial class OptimisedEnvBuild : MonoBehaviour {
		
	/// <summary>
	/// S is the raw XML text, which is passed unchanged to the worker thread. The "Construction"
	/// entry in Running and the BGLoads counter are only removed and decremented at the end of the
	/// method, so both stay set for the whole parse.
	/// </summary>
	System.Collections.IEnumerator StartConstruction(string S) {
		Running.Add("Construction");

		BGLoads++;
		ConstructionStarted = true;
			
		Debug.Log("Pre-Model Construction Started");
		
		// This empty document is replaced by ProcessedXML once the worker thread is done.
		XmlDocument X1 = new XmlDocument();
		
		
		// The message uses LQModels as it stands before the renderer checks further down, which
		// can still force low-resolution models on.
		if (LQModels == true) {
			ConnectionDetails.SetMessage("Loading Low-Res Assets");
			VEText.text = "Loading Low-Res Assets";
		} else {
			ConnectionDetails.SetMessage("Loading Assets");
			VEText.text = "Loading Assets";
		}
		// The coroutine gives up its frame on each poll until LoadXml clears XmlProcessThread, so
		// parsing does not block the main thread.
		XmlProcessThread = new Thread(LoadXml);
		XmlProcessThread.Start(S);
		
		while (XmlProcessThread != null) yield return false;

		X1 = ProcessedXML;
		LoadingDoc = X1;
		// Each referenced element maps its integer id to its name. If the parse or the Add throws
		// for one entry, only that entry is skipped.
		try {
        	foreach (XmlNode T1 in X1.GetElementsByTagName("referenced")) {
                try {
                   ReferencedAssets.Add(int.Parse(T1.Attributes["id"].Value),T1.Attributes["name"].Value);
				  } catch {
				}
                
            }
           
            
		} catch {}
		List<ChildObjectInfo> RelativeOrientations = new List<ChildObjectInfo>();
		bool PBRSkipTestBinding = false;
		bool HighSpecRenderer = false;
		// The forward rendering path, a forced low spec, or low-spec hardware each set this flag.
		// When it is set, LQModels is forced on.
		if (Camera.main.renderingPath == RenderingPath.Forward) {
			HighSpecRenderer = true;
		}
		if (VRCameraState.Instance.ForceLowSpec) HighSpecRenderer = true;
		if (VRCameraState.Instance.LowSpecHardware == true) HighSpecRenderer = true;
		
		if (HighSpecRenderer == true) {
			LQModels = true;
		}
				
			XmlNodeList L1 = null;
		// Each occluder is added both as a SubAsset playlist item and as an id in Occluders. A
		// non-numeric id throws and ends the loop for every occluder after it.
		try {
			 L1 = X1.GetElementsByTagName("occluder");
			if (L1 != null) {
				if (L1.Count > 0) {
				foreach (XmlNode T1 in L1) {
                		PlayUI.PlayListItem P1 = new PlayUI.PlayListItem();
					P1.File = T1.Attributes["id"].Value;
					P1.Name = T1.Attributes["name"].Value;
					P1.ItemType = PlayUI.PlayListItem.PlayListItemType.SubAsset;
					this.UIPlayList.Playlist.Add(P1);
					int OccludeUsID = int.Parse(P1.File);
					// Occluders is created lazily, so it stays null when the document has no
					// occluder elements.
					if (this.Occluders == null) this.Occluders = new List<int>();
					this.Occluders.Add(OccludeUsID);
                }
				}
			}
            
		}	catch {}
				// S1 holds the asset ids to skip. A hyphen gives an inclusive range, so "5-8"
				// yields 5, 6, 7 and 8. Otherwise the text is a comma list, so "3,7" yields 3 and
				// 7, and a lone "5" yields 5.
				List<int> S1 = new List<int>();				
				if (this.SkipLoading != "") {
			string[] Sx = this.SkipLoading.Split('-');
			if (Sx.Length > 1) {
				for (int xC = int.Parse(Sx[0]); xC <= int.Parse(Sx[1]); xC++) {
					S1.Add(xC);
				}
			} else {
				Sx = this.SkipLoading.Split(',');
				foreach (string sX in Sx) S1.Add(int.Parse(sX));
			}
			
		}
		try {
            L1 = X1.GetElementsByTagName("asset");
			Debug.Log("Total Asset Count: " + L1.Count);
            // Each asset element is handled in turn. A placeholder cube is made only when the
            // asset has a non-empty model and position, but its behaviours, bindings and value
            // properties are read either way.
            foreach (XmlNode T1 in L1) {
                // This flag is reset for every asset. It decides whether the asset's value
                // children become a BindingAssetDetail in Assets.
                PBRSkipTestBinding = false;
            
                ObjectDetail ObjectInfo = new ObjectDetail();
                ObjectInfo.Name = T1.Attributes["name"].Value;
                ObjectInfo.Data = T1;
                // When the id does not parse, TryParse leaves ID at 0.
                int.TryParse(T1.Attributes["id"].Value, out ObjectInfo.ID);
				if (S1.Contains(ObjectInfo.ID)) continue;
				// A missing or empty model attribute means no cube is made for this asset, and it
				// is not added to ObjectsPresent.
				XmlNode ModelProp = T1.Attributes.GetNamedItem("model");
                bool CreatePrimitive = true;
				
				
				if (ModelProp == null) {
					CreatePrimitive = false;
				} else {
					if(ModelProp.Value == null) {
						CreatePrimitive = false;
					}
					if (ModelProp.Value == "") {
						CreatePrimitive = false;
					}
				}
				string P1 = "";
				if (CreatePrimitive == true) {
					try {
						P1 = T1.Attributes["position"].Value;
					} catch {
						CreatePrimitive = false;
					}
					
						
				} else {
					// An asset without a model is treated as a pure data asset, so its values are
					// still collected below.
					PBRSkipTestBinding = true;
				}
				// A missing position attribute is caught above and leaves P1 empty. This check
				// then also marks the asset as a data asset.
				if (P1 == null) {
					CreatePrimitive = false;
					PBRSkipTestBinding = true;
				} else {
					if (P1 == "") {
						CreatePrimitive = false;
						PBRSkipTestBinding = true;
					}
				}
				if (CreatePrimitive == true) {
                // The cube is only a placeholder. It uses the shared Asset material and is kept in
                // ObjectInfo.Temporary.
                GameObject G1 = GameObject.CreatePrimitive(PrimitiveType.Cube);
                G1.name = ObjectInfo.Name;
                G1.transform.parent = null;
                G1.GetComponent<MeshRenderer>().sharedMaterial = Asset;
                
					// A position beginning with '@' is bound to live data. The text after the
					// first colon is kept as the static value, so "@x:1,2,3" becomes "1,2,3", and
					// a binding entry keyed "ID:13:position" is recorded.
					if (P1 != null) if (P1 != "") if (P1[0] == '@') {
						try {
						P1 = P1.Split(':')[1];
						PhysicalBindings.Add(ObjectInfo.ID, new PhysicalBinding());
						PhysicalBindings[ObjectInfo.ID].Position = ObjectInfo.ID + ":13:" + "position";
						} catch {
							// If the colon is missing or the Add throws, the cube is destroyed and
							// the rest of this asset is skipped, including its behaviours and
							// bindings.
							Destroy(G1);
							continue;
						}
					}
					string[] Z1 = P1.Split(',');
					Vector3 P = Vector3.zero;
					// Two values are x and z, and the whole vector is divided by 10, so "12,34"
					// gives (1.2, 0, 3.4). Three values are read as x, z, y with no scaling, so
					// "1,2,3" gives (1, 3, 2).
					if (Z1.Length == 2) {
						float.TryParse( Z1[0], out P.x );
						float.TryParse( Z1[1], out P.z ); P /= 10;
					} else {
					 // With a single value, indexing Z1[1] throws. The catch keeps whatever was
					 // parsed, here only x.
					 try {
						float.TryParse( Z1[0], out P.x );
						float.TryParse( Z1[1], out P.z );
						float.TryParse( Z1[2], out P.y );
					 } catch {}
					}
					Quaternion Q = Quaternion.identity;
                // A missing rotation attribute becomes an empty string. That splits into one
                // element, fails the parse below, and falls back to identity.
                P1 = (T1.Attributes["rotation"] != null) ? T1.Attributes["rotation"].Value : "";    
									// A '@' rotation adds a rotation key to this asset's binding,
									// creating the binding if needed. If that fails, the rotation
									// becomes "0,0,0".
									if (P1 != null) if (P1 != "") if (P1[0] == '@') {
						try {
						P1 = P1.Split(':')[1];
						bool WasExisting = false;
						PhysicalBinding PB = null;
						if (PhysicalBindings.ContainsKey(ObjectInfo.ID)) {
							PB = PhysicalBindings[ObjectInfo.ID];
							
						} else {
							PB = new PhysicalBinding();
							// WasExisting is set only when the binding was just created. The Add
							// below therefore runs only for a new entry and never re-adds an
							// existing id.
							WasExisting = true;
						}
						PB.Rotation = ObjectInfo.ID + ":13:" + "rotation";
						
						if (WasExisting == true) PhysicalBindings.Add (ObjectInfo.ID, PB);
						} catch {
							P1 = "0,0,0";
						}
						}

                Z1 = P1.Split(',');
				    try {
				  // Three values are Euler angles in degrees. Four values are raw quaternion
				  // components x, y, z, w. Any parse failure gives identity.
				  if (Z1.Length == 3) {
				     Q = Quaternion.Euler(float.Parse(Z1[0]), float.Parse(Z1[1]), float.Parse(Z1[2]));
				  } else {
				     Q = new Quaternion(float.Parse(Z1[0]), float.Parse(Z1[1]), float.Parse(Z1[2]), float.Parse(Z1[3]));
				   }
				  } catch {
					  Q = Quaternion.identity;
				  }
				 // A missing scale attribute throws inside the outer try, and a malformed one
				 // inside the inner try. Both leave the scale at (1,1,1).
				 Vector3 Scale = new Vector3(1,1,1); try {
                P1 = T1.Attributes["scale"].Value; 
                Z1 = P1.Split(',');
                try {
                  Scale = new Vector3(float.Parse(Z1[0]), float.Parse(Z1[1]), float.Parse(Z1[2]));
				 } catch {
					 Scale = new Vector3( 1,1,1);
				 }
				} catch {}
				
                // Single-axis attributes bind one component each to live data. For example,
                // attribute "x" on asset 42 stores "42:13:pos-x" in the binding's X field. Other
                // attribute names leave Key empty and are ignored.
                foreach (XmlAttribute R1 in T1.Attributes) {
                 string Key = "";
                    switch (R1.Name) {
                        case "x":       Key = "pos-x";  break;
                        case "y":       Key = "pos-y";  break;
                        case "z":       Key = "pos-z";  break;
                        case "r":       Key = "rot-r";  break;
                        case "p":       Key = "rot-p";  break;
                        case "ya":      Key = "rot-y";  break;
                }
                if (Key != "") {
						bool WasExisting = false;
						PhysicalBinding PB = null;
						if (PhysicalBindings.ContainsKey(ObjectInfo.ID)) {
							PB = PhysicalBindings[ObjectInfo.ID];
							
						} else {
							PB = new PhysicalBinding();
							WasExisting = true;
						}
						string PBE = ObjectInfo.ID + ":13:" + Key;
						switch (R1.Name) {
                        case "x":       PB.X = PBE;  break;
                        case "y":       PB.Y = PBE;  break;
                        case "z":       PB.Z = PBE;  break;
                        case "r":       PB.Roll = PBE;  break;
                        case "p":       PB.Pitch = PBE;  break;
                        case "ya":      PB.Yaw = PBE;  break;
						}
				if (WasExisting == true) PhysicalBindings.Add (ObjectInfo.ID, PB);
				}
				}	
				// The "Dynamic Objects" object is created only once, when the first cube is
				// placed, and always at the origin with unit scale.
				if (Environment == null) {
					Environment = new GameObject();
					Environment.transform.position = Vector3.zero;
					Environment.transform.rotation = Quaternion.identity;
					Environment.transform.localScale = new Vector3(1,1,1);
					Environment.name = "Dynamic Objects";
				}
                G1.transform.localScale = Scale;
                G1.transform.rotation = Q;
                G1.transform.position = P;
				
				// A positive relativeto value names the id of the parent asset. The cube's values
				// are saved so they can be reapplied as local values once every asset exists,
				// since the parent may appear later in the document.
				int relativeTo = 0;
				try {
					XmlNode RelTo = T1.Attributes.GetNamedItem("relativeto");
					if (RelTo != null) { 
						relativeTo = int.Parse(RelTo.Value);
					}
				} catch {}
				if (relativeTo > 0) {
					ChildObjectInfo I = new ChildObjectInfo();
					I.G = G1;
					I.Parent = relativeTo;
					I.Pos = P;
					I.Rot = Q;
					I.Scale = Scale;
					RelativeOrientations.Add(I);
					
				}
				
				// The shared "Dynamic Object Base" is created on first use. It is handed to
				// LocalIPCServer and InteractionSystem before any cube is parented to it.
				if (ObjectBase == null) {
					ObjectBase = new GameObject();
					ObjectBase.transform.position = Vector3.zero;
					ObjectBase.transform.localScale = new Vector3(1,1,1);
					ObjectBase.transform.rotation = Quaternion.identity;
					ObjectBase.name = "Dynamic Object Base";
					LocalIPCServer.Instance.BaseObject = ObjectBase;
					
					InteractionSystem.SetBaseObject(ObjectBase);
					
				}
				// The parent is set after the world transform, and Unity keeps the world placement
				// when a parent is assigned.
				G1.transform.parent = ObjectBase.transform;
				G1.tag = "Visualisation";
                G1.layer = this.LayerNumber;
                try {
                // ModelID falls back to 0 when the model attribute does not parse as an integer.
                if (ModelProp != null) {
                 ObjectInfo.ModelID = int.Parse(T1.Attributes.GetNamedItem("model").Value);
				} else {
					ObjectInfo.ModelID = 0;
				}
               } catch {
				   	ObjectInfo.ModelID = 0;
			   }
				
					ObjectInfo.Temporary = G1;
				ObjectInfo.ERN = "";
				// ERN takes the optional tag attribute and is otherwise empty. It is copied into
				// the BindingAssetDetail further down.
				XmlNode Tag = T1.Attributes.GetNamedItem("tag");
				if (Tag != null) ObjectInfo.ERN = Tag.Value;
               this.ObjectsPresent.Add(ObjectInfo);
					}
               
               // This runs for every asset that was not skipped, whether or not a cube was made.
               foreach (XmlNode ModelNodes in T1.ChildNodes) {

                    // Each child of a behaviour or behaviours node becomes one BehaviourDetails
                    // entry. Its element name is the behaviour name, its attributes become
                    // properties, and its child nodes are kept as they are.
                    if ((ModelNodes.Name == "behaviours") || (ModelNodes.Name == "behaviour")) {
                        foreach (XmlNode ModelBehavioursNodes in ModelNodes.ChildNodes) {
                            BehaviourDetails Deets = new BehaviourDetails();
                            Deets.Name = ModelBehavioursNodes.Name;
                            Deets.TargetAsset = ObjectInfo.ID;
                            if (ModelBehavioursNodes.Attributes != null) foreach (XmlAttribute Att in ModelBehavioursNodes.Attributes) {
                                Deets.Properties.Add(Att.Name, Att.Value);
                            }
                            if ((ModelBehavioursNodes.ChildNodes != null) && (ModelBehavioursNodes.ChildNodes.Count > 0)) {
                                Deets.ChildNodes = ModelBehavioursNodes.ChildNodes;
                            }
                            Behaviours.Add(Deets);
                        }
                    }

                    // Any binding node also marks the asset as a data asset, so its values are
                    // collected below.
                    if (ModelNodes.Name == "binding") {
                        PBRSkipTestBinding = true;
                        foreach (XmlNode VNode in ModelNodes.ChildNodes) {
                            try {
                                BindingInstructions NewBinding = new BindingInstructions();

                                NewBinding.AssetID = ObjectInfo.ID;
                                NewBinding.SubComponent = VNode.Attributes["path"].Value;
                                NewBinding.BoundTo = 0;
                                // An identity binding copies identity unless a non-empty
                                // boundasset is given. Each child then adds a property. If BoundTo
                                // is still 0, it takes the first child's asset.
                                if (VNode.Name == "identity") {
                                    try {
                                        XmlNode SNode = VNode.Attributes.GetNamedItem("boundasset");
                                        NewBinding.CopyIdentity = true;
                                        if (SNode != null) {
                                            if (SNode.Value != "") {
                                                NewBinding.BoundTo = int.Parse(SNode.Value);
                                                NewBinding.CopyIdentity = false;
                                            }
                                        }
                                    } catch {}
                                    // A child missing boundasset or boundproperty is logged and
                                    // skipped, and the other children are still read.
                                    foreach (XmlNode BNode in VNode.ChildNodes) {
                                        try {
                                            BindingProperty BP = new BindingProperty();
                                            BP.ARDIAsset = int.Parse(BNode.Attributes["boundasset"].Value);
                                            BP.ARDIProperty = int.Parse(BNode.Attributes["boundproperty"].Value);
                                            try {
                                                BP.ModelProperty = BNode.Attributes["fromname"].Value;
                                            } catch {
                                                BP.ModelProperty = "";
                                            }
                                            if (NewBinding.BP == null) {
                                                NewBinding.BP = new List<BindingProperty>();
                                            }
                                            NewBinding.BP.Add(BP);
                                            if (NewBinding.BoundTo == 0) {
                                                NewBinding.BoundTo = BP.ARDIAsset;
                                            }
                                        } catch {
                                            Debug.Log("Unable To Interpret Binding Rule For " + BNode.Attributes["fromname"].Value + " On " + ObjectInfo.ID + "...");
                                        }
                                    }
                                    // The identity binding is queued even when none of its
                                    // children parsed. continue stops it from being read as a
                                    // single-property binding.
                                    ToBind.Add(NewBinding);
                                    continue;
                                }
                                // Any other node is a single-property binding. It needs boundasset
                                // and boundproperty, while fromname is optional and defaults to
                                // empty.
                                BindingProperty VP = new BindingProperty();
                                VP.ARDIAsset = int.Parse(VNode.Attributes["boundasset"].Value);
                                VP.ARDIProperty = int.Parse(VNode.Attributes["boundproperty"].Value);
                                try {
                                    VP.ModelProperty = VNode.Attributes["fromname"].Value;
                                } catch {
                                    VP.ModelProperty = "";
                                }
                                if (NewBinding.BP == null) {
                                    NewBinding.BP = new List<BindingProperty>();
                                }
                                NewBinding.BP.Add(VP);
                                if (NewBinding.BoundTo == 0) {
                                    NewBinding.BoundTo = VP.ARDIAsset;
                                }
                                ToBind.Add(NewBinding);
                            } catch (Exception BEx) {
                                // The log message depends on which attributes exist. Each path
                                // moves on to the next binding node without queuing this one.
                                try {
                                    try {
                                        if ((VNode.Attributes["boundasset"].Value != "") && (VNode.Attributes["boundproperty"].Value != "")) {
                                            Debug.Log("Unable To Process Binding for " + ObjectInfo.ID + " " + VNode.Attributes["path"].Value + " @ " + VNode.Attributes["boundasset"].Value + " , " + VNode.Attributes["boundproperty"].Value + " - " + BEx.Message + " / " + BEx.StackTrace);
                                        }
                                        continue;
                                    } catch {
                                        Debug.Log("Failed To Process Binding for " + ObjectInfo.ID + " " + VNode.Attributes["path"].Value + " @ " + BEx.Message + " / " + BEx.StackTrace);
                                        continue;
                                    }
                                } catch {
                                    Debug.Log("Invalid Binding Rule For " + ObjectInfo.ID + "!");
                                    continue;
                                }
                            }
                        }
                    }
                }

                try {
                    // Value children of a data asset become BindingAssetProperty entries. An
                    // exception here abandons all of this asset's properties, and the asset is not
                    // added to Assets.
                    if (PBRSkipTestBinding == true) {
                        BindingAssetDetail AD = new BindingAssetDetail();
                        AD.ID = ObjectInfo.ID;
                        AD.Name = ObjectInfo.Name;
						AD.ERN = ObjectInfo.ERN;
                        foreach (XmlNode VNode in T1.ChildNodes) {
                            if (VNode.Name == "value") {
                                XmlNode PropID = VNode.Attributes.GetNamedItem("id");
                                if (PropID != null) {
                                    BindingAssetProperty BAP = new BindingAssetProperty();
                                    BAP.ID = int.Parse(PropID.Value);
                                    // proptype is required. A value node without it throws and
                                    // ends processing for the whole asset.
                                    string BAPType = VNode.Attributes["proptype"].Value;
                                    // The source attribute is chosen in order: measurement, then
                                    // status, then state, then text, then value. When both value
                                    // and text exist, text wins.
                                    PropID = VNode.Attributes.GetNamedItem("measurement");
                                    if (PropID != null) {
                                        BAP.Value = PropID.Value;
                                    } else {
                                        PropID = VNode.Attributes.GetNamedItem("status");
                                        if (PropID != null) {
                                            BAP.Value = PropID.Value;
                                        } else {
                                            PropID = VNode.Attributes.GetNamedItem("state");
                                            if (PropID != null) {
                                                BAP.Value = PropID.Value;
                                            } else {
                                                PropID = VNode.Attributes.GetNamedItem("value");
                                                if (PropID != null) {
                                                    BAP.Value = PropID.Value;
                                                    PropID = VNode.Attributes.GetNamedItem("text");
                                                    if (PropID != null) {
                                                        BAP.Value = PropID.Value;
                                                    }
                                                } else {
                                                    PropID = VNode.Attributes.GetNamedItem("text");
                                                    if (PropID != null) {
                                                        BAP.Value = PropID.Value;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // A min without measurement turns the value into a range
                                    // label. For example, min "10", max "20" and units "C" give
                                    // "10-20C". A missing max or units throws.
                                    PropID = VNode.Attributes.GetNamedItem("min");
                                    if ((PropID != null) && (VNode.Attributes.GetNamedItem("measurement") == null)) {
                                        XmlNode MaxNode = VNode.Attributes.GetNamedItem("max");
                                        BAP.Value = PropID.Value + "-" + MaxNode.Value + VNode.Attributes["units"].Value;
                                    }
                                    // An AOE property stores its radius in Range.x and its cluster
                                    // in Range.y. If either is missing, the property is dropped.
                                    if (BAPType == "AOE") {
                                        try {
                                            BAP.Range.x = float.Parse(VNode.Attributes.GetNamedItem("radius").Value);
                                            BAP.Range.y = float.Parse(VNode.Attributes.GetNamedItem("cluster").Value);
                                            AD.Properties.Add(BAP);
                                            continue;
                                        } catch {
                                            continue;
                                        }
                                    }
                                    // Properties that ended up with no value are left out.
                                    if (BAP.Value != null) {
                                        // places defaults to 2 and sets the decimal count in the
                                        // unit format. For example, places "1" with units "kW"
                                        // gives "{0:f1}kW".
                                        int places = 2;
                                        PropID = VNode.Attributes.GetNamedItem("places");
                                        if (PropID != null) {
                                            places = int.Parse(PropID.Value);
                                        }
                                        PropID = VNode.Attributes.GetNamedItem("origin");
                                        if (PropID != null) {
                                            if (PropID.Value == "secondary") {
                                                BAP.Secondary = true;
                                            }
                                        }
                                        PropID = VNode.Attributes.GetNamedItem("units");
                                        if (PropID != null) {
                                            BAP.Format = "{0:f" + places + "}" + PropID.Value;
                                        } else if (BAPType == "STATUS") {
                                            // A STATUS property maps 0 and 1 to its off and on
                                            // labels. For example, off "Closed" and on "Open" give
                                            // "|0=Closed|1=Open".
                                            BAP.Format = "|0=" + VNode.Attributes["off"].Value + "|1=" + VNode.Attributes["on"].Value;
                                        } else {
                                            if (BAPType == "ENUM") {
                                                string SFormat = "";
                                                try {
                                                    // The enum is split on '^' into key=label pairs.
                                                    // When EnumRange returns two bounds, such as 1 and 3
                                                    // for label "Low", every value in between gets the
                                                    // label: "|1=Low|2=Low|3=Low".
                                                    string[] EnumValues = VNode.Attributes["enum"].Value.Split('^');
                                                    foreach (string ValueSet in EnumValues) {
                                                        string[] Split = ValueSet.Split('=');
                                                        if (Split.Length > 1) {
                                                            string[] Ranges = EnumRange(Split[0]);
                                                            if (Ranges.Length == 1) {
                                                                SFormat = SFormat + "|" + Ranges[0] + "=" + Split[1];
                                                            } else {
                                                                int Low = int.Parse(Ranges[0]);
                                                                for (int r = Low; r <= int.Parse(Ranges[1]); r++) {
                                                                    SFormat = SFormat + "|" + r.ToString() + "=" + Split[1];
                                                                }
                                                            }
                                                        }
                                                    }
                                                    BAP.Format = SFormat;
                                                } catch {
                                                    Debug.LogWarning("Unable to create property format - enum member not found on " + BAPType + " on asset " + BAP.ID);
                                                }
                                            } else {
                                                BAP.Format = "{0}";
                                            }
                                        }
                                        // min and max default to 0. STATUS is the exception: its
                                        // max defaults to 1, matching its two states.
                                        PropID = VNode.Attributes.GetNamedItem("min");
                                        if (PropID != null) {
                                            BAP.Range.x = float.Parse(PropID.Value);
                                        } else {
                                            BAP.Range.x = 0f;
                                        }
                                        PropID = VNode.Attributes.GetNamedItem("max");
                                        if (PropID != null) {
                                            BAP.Range.y = float.Parse(PropID.Value);
                                        } else if (BAPType == "STATUS") {
                                            BAP.Range.y = 1f;
                                        } else {
                                            BAP.Range.y = 0f;
                                        }
                                        AD.Properties.Add(BAP);
                                    }
                                }
                            }
                        }
                        this.Assets.Add(AD);
                    }
                } catch (Exception DEx) {
                    Debug.LogWarning("Exception Occured When Processing Bindings: " + DEx.Message + " / " + DEx.StackTrace);
                    Debug.LogWarning(DEx.Message + " / " + DEx.StackTrace);
                }
			}

			Debug.Log("Basic Asset Info Loaded");
			// Children are attached only after every asset is read, because a parent can appear
			// later in the document. A child whose parent id has no cube keeps its world placement
			// under the base object.
			foreach(ChildObjectInfo ChildInfo in RelativeOrientations) {
				ObjectDetail Parent = null;
				foreach (ObjectDetail PObj in ObjectsPresent) {
					if (PObj.ID == ChildInfo.Parent) {
						Parent = PObj;
						break;
					}
				}
				if (Parent != null) {
					// Once parented, the saved position, rotation and scale are applied as local
					// values relative to the parent cube.
					ChildInfo.G.transform.parent = Parent.Temporary.transform;
					ChildInfo.G.transform.localPosition = ChildInfo.Pos;
					ChildInfo.G.transform.localRotation = ChildInfo.Rot;
					ChildInfo.G.transform.localScale = ChildInfo.Scale;
				}
			}
			
			// InitialTotal counts only the assets that received a cube.
			this.InitialTotal = this.ObjectsPresent.Count;
			this.Loadable = true;
			this.Loading = false;
			
			
			
			// Behaviours under an environment element get TargetAsset 0, which sets them apart
			// from asset behaviours that carry an asset id.
			foreach (object L2 in X1.GetElementsByTagName("environment")) {
				foreach (XmlNode ModelNodes in ((XmlNode)L2).ChildNodes) {
                    if ((ModelNodes.Name == "behaviour") || (ModelNodes.Name == "behaviours")) {
                        foreach (XmlNode ModelBehavioursNodes in ModelNodes.ChildNodes) {
                            BehaviourDetails Deets = new BehaviourDetails();
                            Deets.Name = ModelBehavioursNodes.Name;
                            Deets.TargetAsset = 0;
                            if (ModelBehavioursNodes.Attributes != null) foreach (XmlAttribute Att in ModelBehavioursNodes.Attributes) {
                                Deets.Properties.Add(Att.Name, Att.Value);
                            }
                            if ((ModelBehavioursNodes.ChildNodes != null) && (ModelBehavioursNodes.ChildNodes.Count > 0)) {
                                Deets.ChildNodes = ModelBehavioursNodes.ChildNodes;
                            }
                            Behaviours.Add(Deets);
                        }
                    }
				}
			}
		} catch {
			ConnectionDetails.SetMessage("No Assets or Valid License Available");
			this.enabled = false;
		}
		Debug.Log("Triggering Object Loads for " + ObjectsPresent.Count + " Physical Assets");
		ConstructionComplete = true;

        // This matches the increment at the start and the Running entry added there.
        BGLoads--;
				
		Running.Remove("Construction");


	}
	
	void CorrectPlacement() {
		// PlacementCorrected is set only at the end, so the body runs once per load.
		if (PlacementCorrected == true) return;

		Diagnostics("Placement Corrected");

		LevelUI l_UI;
		// Every created object is simplified before AllEnvironmentsComplete runs.
		foreach (ObjectIndex O in this.Created) {
			SimplifyBundleObject(O.G);
		}
		this.AllEnvironmentsComplete();

		l_UI = LevelControl.GetComponent<LevelUI>();
      		// TotalTravel is the length of the component-wise product of MovementDir and
      		// EnvBoundSize. For example, direction (0,0,1) with bounds (50,10,200) gives 200.
      		l_UI.TotalTravel = new Vector3(l_UI.MovementDir.x * EnvBoundSize.x , l_UI.MovementDir.y * EnvBoundSize.y, l_UI.MovementDir.z * EnvBoundSize.z).magnitude; 
		foreach (ObjectIndex O in this.Created) {
			// Only unbound objects whose parent has no parent, and that have not moved from
			// OriginalPosition, are converted. This relies on every created object having a
			// parent.
			if ((O.Bound == false) && (O.G.transform.parent.parent == null)) {
				if (O.OriginalPosition == O.G.transform.position) {

				Vector3 V = O.G.transform.position;
				// y and z are swapped before conversion, so (1,2,3) is passed as (1,3,2).
				Vector3 V1 = new Vector3( V.x , V.z , V.y );
				O.G.transform.position = EnvironmentConstraints.ARDIToUnity(V1);
				}
			}
		}
		
		Camera Cam = Camera.main;
		// The far clip plane is three times the bound diagonal, with a floor of 1000. A diagonal
		// of 200 gives 600, raised to 1000, while 500 gives 1500.
		float D = EnvBoundSize.magnitude * 3;
		if (D < 1000f) D = 1000;
		Cam.farClipPlane = D;

		// The mouse UI distance uses the same factor of three but has no floor.
		if (VEMouseUI.Instance != null) {
			VEMouseUI.Instance.Distance = EnvBoundSize.magnitude * 3f;
		}
		// The current time is stored in LoadWaitTimeout.
		LoadWaitTimeout = Time.time;
		this.PlacementCorrected = true;
	}


}
