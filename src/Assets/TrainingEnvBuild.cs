/*
 * Builds a training scene from an XML description and prepares it for display. StartConstruction
 * parses the XML and registers occluders in the playlist. It then creates a cube placeholder for
 * each non-skipped asset that has a model and a position, and fills the shared ObjectsPresent,
 * Behaviours, ToBind, Assets and PhysicalBindings collections from the asset elements.
 * CorrectPlacement, guarded by PlacementCorrected, remaps top-level unmoved objects and sizes the
 * camera clip plane and light from the environment bounds. StartFade may return early and be
 * called again while live data is awaited; once it passes, it sets camera speeds and focus,
 * configures VR, adds colliders and sets AllDone. FindChildCollider searches a hierarchy for a
 * collider.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System;
using UnityEngine.UI;

public partial class TrainingEnvBuild : MonoBehaviour
{
    /// <summary>
    /// Works in a fixed order: occluders, then the skip set, then one pass over the asset elements,
    /// then reparenting of relative children, then environment-level behaviours. Loadable and
    /// Loading are switched only after every asset has been processed and relative children
    /// reparented.
    /// </summary>
    void StartConstruction(string S)
    {
        // The flag is set before any parsing, so it is true even when the XML text fails to load.
        ConstructionStarted = true;
        Debug.Log("Pre-Model Construction Started");
        XmlDocument Doc = new XmlDocument();
        // With no resolver, LoadXml does not fetch external resources such as DTDs referenced by
        // the text.
        Doc.XmlResolver = null;
        try
        {
            // A parse failure is only logged; the method carries on and queries Doc regardless.
            Doc.LoadXml(S);
        }
        catch (Exception E)
        {
            Debug.Log(E.Message + " in " + S);
        }
        // Relative children are collected here and attached after the asset loop, because a parent
        // asset may appear later in the document than its child.
        List<ChildObjectInfo> ChildObjects = new List<ChildObjectInfo>();
        bool ShowBindingsInfo = false;

        // Each occluder becomes a SubAsset playlist entry whose File is the id attribute, and that
        // id is also stored as an int in Occluders.
        XmlNodeList xMLNodeList = Doc.GetElementsByTagName("occluder");
        if (xMLNodeList != null && xMLNodeList.Count > 0)
        {
            foreach (XmlNode N in xMLNodeList)
            {
                PlayUI.PlayListItem PLI = new PlayUI.PlayListItem();
                PLI.File = N.Attributes["id"].Value;
                PLI.Name = N.Attributes["name"].Value;
                PLI.ItemType = PlayUI.PlayListItem.PlayListItemType.SubAsset;
                UIPlayList.Playlist.Add(PLI);
                // A non-numeric occluder id throws here, and nothing in this method catches it, so
                // construction stops at this point.
                int OccId = int.Parse(PLI.File);
                Occluders.Add(OccId);
            }
        }

        // SkipLoading is either an inclusive range "a-b" or a comma list. For example, "5-8" skips
        // 5, 6, 7 and 8, and "3,9" skips 3 and 9. A single id such as "7" has no '-' and goes
        // through the comma branch as a one-item list.
        List<int> SkipIDs = new List<int>();
        if (SkipLoading != "")
        {
            string[] Bits = SkipLoading.Split('-');
            if (Bits.Length > 1)
            {
                // The upper bound is parsed again on each iteration; with "8-5" the start already
                // exceeds the end and nothing is added.
                for (int i = int.Parse(Bits[0]); i <= int.Parse(Bits[1]); i ++)
                {
                    SkipIDs.Add(i);
                }
            }
            else
            {
                Bits = SkipLoading.Split(',');
                foreach (string B in Bits)
                {
                    SkipIDs.Add(int.Parse(B));
                }
            }
        }

        xMLNodeList = Doc.GetElementsByTagName("asset");
        Debug.Log("Total Asset Count: " + xMLNodeList.Count);

        foreach (XmlNode N in xMLNodeList)
        {
            // Reset for each asset. It is set when the asset lacks a usable model or position, or
            // when it has a binding child, and it decides whether a BindingAssetDetail is built
            // for the asset below.
            ShowBindingsInfo = false;
            ObjectDetail Details = new ObjectDetail();
            Details.Name = N.Attributes["name"].Value;
            Details.Data = N;
            // A non-integer id leaves Details.ID at 0 through TryParse, while a missing id
            // attribute throws because the indexer returns null.
            int.TryParse(N.Attributes["id"].Value, out Details.ID);

            // A skipped asset produces nothing at all: no placeholder, no behaviours and no
            // bindings info.
            if (SkipIDs.Contains(Details.ID))
                continue;

            // A usable model needs a model attribute with a non-empty value; the value itself is
            // only parsed later into ModelID.
            XmlNode ModelNode = N.Attributes.GetNamedItem("model");
            bool ValidModel = true;
            if (ModelNode == null)
                ValidModel = false;
            else if (ModelNode.Value == null)
                ValidModel = false;
            else if (ModelNode.Value == "")
                ValidModel = false;

            string Position = "";
            if (ValidModel)
            {
                try
                {
                    // The attribute indexer returns null for a missing position, so .Value throws
                    // and the catch marks the model unusable.
                    Position = N.Attributes["position"].Value;
                }
                catch
                {
                    ValidModel = false;
                }
            }
            else
                ShowBindingsInfo = true;

            // Position is still empty when the model was unusable or the position attribute was
            // empty, so such an asset gets only bindings info and no placeholder.
            if (Position == null || Position == "")
            {
                ValidModel = false;
                ShowBindingsInfo = true;
            }

            if (ValidModel)
            {
                // The cube stands in for the asset's model and is stored later as
                // Details.Temporary.
                GameObject G = GameObject.CreatePrimitive(PrimitiveType.Cube);
                G.name = Details.Name;
                G.transform.parent = null;
                G.GetComponent<MeshRenderer>().material = Asset;

                // A leading '@' marks a physically bound position. The text after the first ':'
                // becomes the coordinates, and this ID gets a PhysicalBinding keyed
                // "ID:13:position". With ID 42 and "@x:1,2,3", Position becomes "1,2,3" and the
                // key "42:13:position". Text with no ':', or an ID already in PhysicalBindings,
                // throws; the catch then destroys the cube and skips the asset entirely.
                if (Position != null && Position != "" && Position[0] == '@')
                {
                    try
                    {
                        Position = Position.Split(':')[1];
                        PhysicalBindings.Add(Details.ID, new PhysicalBinding());
                        PhysicalBindings[Details.ID].Position = Details.ID + ":13:position";
                    }
                    catch
                    {
                        Destroy(G);
                        continue;
                    }
                }

                // Two values are x and z on the ground plane with y left at 0, and both are
                // divided by 10: "25,40" gives (2.5, 0, 4). Three values are read in x, z, y
                // order: "1,2,3" gives (1, 3, 2). Unparseable numbers become 0 through TryParse. A
                // single value throws at Bits[1] after x is set, and the empty catch keeps that x.
                string[] Bits = Position.Split(',');
                Vector3 Pos = Vector3.zero;
                if (Bits.Length == 2)
                {
                    float.TryParse(Bits[0], out Pos.x);
                    float.TryParse(Bits[1], out Pos.z);
                    Pos /= 10;
                }
                else
                {
                    try
                    {
                        float.TryParse(Bits[0], out Pos.x);
                        float.TryParse(Bits[1], out Pos.z);
                        float.TryParse(Bits[2], out Pos.y);
                    }
                    catch
                    {
                    }
                }
                Quaternion Rot = Quaternion.identity;
                // The Position variable is reused for the rotation text; a missing rotation
                // attribute gives an empty string.
                Position = N.Attributes["rotation"] != null ? N.Attributes["rotation"].Value : "";

                // A '@' rotation records "ID:13:rotation" on the PhysicalBinding made for the
                // position if one exists; otherwise it creates and adds a new one. Malformed '@'
                // text falls back to a zero rotation.
                if (Position != null && Position != "" && Position[0] == '@')
                {
                    try
                    {
                        Position = Position.Split(':')[1];
                        bool NewBinding = false;
                        PhysicalBinding PB = null;
                        if (PhysicalBindings.ContainsKey(Details.ID))
                            PB = PhysicalBindings[Details.ID];
                        else
                        {
                            PB = new PhysicalBinding();
                            NewBinding = true;
                        }
                        PB.Rotation = Details.ID + ":13:rotation";
                        if (NewBinding)
                            PhysicalBindings.Add(Details.ID, PB);
                    }
                    catch
                    {
                        Position = "0,0,0";
                    }
                }

                // Three values are Euler angles in degrees; any other count is read as raw
                // quaternion x, y, z, w. An empty rotation splits into one empty element, so the
                // parse throws, a warning is logged and identity is used.
                Bits = Position.Split(',');
                try
                {
                    if (Bits.Length == 3)
                    {
                        Rot = Quaternion.Euler(float.Parse(Bits[0]), float.Parse(Bits[1]), float.Parse(Bits[2]));
                    }
                    else
                    {
                        Rot = new Quaternion(float.Parse(Bits[0]), float.Parse(Bits[1]), float.Parse(Bits[2]), float.Parse(Bits[3]));
                    }
                }
                catch
                {
                    Debug.LogWarning("Failed To Parse Euler Rotation - " + Position);
                    Rot = Quaternion.identity;
                }

                // Scale defaults to one. A missing scale attribute throws into the outer empty
                // catch, and malformed numbers reset the scale to one.
                Vector3 Scale = new Vector3(1.0f, 1.0f, 1.0f);
                try
                {
                    Position = N.Attributes["scale"].Value;
                    Bits = Position.Split(',');
                    try
                    {
                        Scale = new Vector3(float.Parse(Bits[0]), float.Parse(Bits[1]), float.Parse(Bits[2]));
                    }
                    catch
                    {
                        Scale = Vector3.one;
                    }
                }
                catch { }

                // Created lazily by the first placeholder. MaskMobileBehaviours uses it as the
                // target for behaviours with TargetAsset 0.
                if (Environment == null)
                {
                    Environment = new GameObject();
                    Environment.transform.position = Vector3.zero;
                    Environment.transform.rotation = Quaternion.identity;
                    Environment.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    Environment.name = "Dynamic Objects";
                }

                // The pose is set while G still has no parent; for relative children it is applied
                // again as a local pose after reparenting at the end of the method.
                G.transform.localScale = Scale;
                G.transform.rotation = Rot;
                G.transform.position = Pos;

                // Only a positive relativeto id queues the asset as a child; an unparseable value
                // is swallowed and leaves RelTo at 0.
                int RelTo = 0;
                try
                {
                    XmlNode N2 = N.Attributes.GetNamedItem("relativeto");
                    if (N2 != null)
                        RelTo = int.Parse(N2.Value);
                }
                catch { }
                if (RelTo > 0)
                {
                    ChildObjectInfo COI = new ChildObjectInfo();
                    COI.G = G;
                    COI.Parent = RelTo;
                    COI.Pos = Pos;
                    COI.Rot = Rot;
                    COI.Scale = Scale;
                    ChildObjects.Add(COI);
                }

                // Created lazily once and handed to LocalIPCServer and InteractionSystem, which
                // share it as the base object for the placeholders.
                if (ObjectBase == null)
                {
                    ObjectBase = new GameObject();
                    ObjectBase.transform.position = Vector3.zero;
                    ObjectBase.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    ObjectBase.transform.rotation = Quaternion.identity;
                    ObjectBase.transform.name = "Dynamic Object Base";
                    LocalIPCServer.Instance.BaseObject = ObjectBase;
                    InteractionSystem.SetBaseObject(ObjectBase);
                }

                G.transform.parent = ObjectBase.transform;
                G.tag = "Visualisation";
                G.layer = LayerNumber;

                // ModelNode is non-null whenever this branch runs, so a non-numeric model value is
                // the case that sets ModelID to 0.
                try
                {
                    if (ModelNode != null)
                        Details.ModelID = int.Parse(N.Attributes.GetNamedItem("model").Value);
                    else
                        Details.ModelID = 0;
                }
                catch
                {
                    Details.ModelID = 0;
                }
                Details.Temporary = G;
                Details.ERN = "";

                // The optional tag attribute becomes ERN; without it ERN stays empty.
                XmlNode ERN_Node = N.Attributes.GetNamedItem("tag");
                if (ERN_Node != null)
                {
                    Details.ERN = ERN_Node.Value;
                }

                ObjectsPresent.Add(Details);

                // Only behaviour(s) and binding children are read here; value children are read
                // later in the bindings-info step.
                foreach (XmlNode N2 in N.ChildNodes)
                {
                    if (N2.Name == "behaviours" || N2.Name == "behaviour")
                    {
                        // Each grandchild element becomes one behaviour aimed at this asset: its
                        // element name is the behaviour name and its attributes are the
                        // properties. Nested content is kept as the node list itself.
                        foreach (XmlNode N3 in N2.ChildNodes)
                        {
                            BehaviourDetails BD = new BehaviourDetails();
                            BD.Name = N3.Name;
                            BD.TargetAsset = Details.ID;
                            if (N3.Attributes != null)
                            {
                                foreach (XmlAttribute XA in N3.Attributes)
                                {
                                    BD.Properties.Add(XA.Name, XA.Value);
                                }
                            }
                            if (N3.ChildNodes != null && N3.ChildNodes.Count > 0)
                            {
                                BD.ChildNodes = N3.ChildNodes;
                            }
                            Behaviours.Add(BD);
                        }
                    }
                    // Any binding child marks the asset for bindings info. Each of its elements
                    // becomes a BindingInstructions entry in ToBind whose SubComponent is taken
                    // from the path attribute.
                    if (N2.Name == "binding")
                    {
                        ShowBindingsInfo = true;
                        foreach (XmlNode N3 in N2.ChildNodes)
                        {
                            try
                            {
                                BindingInstructions BI = new BindingInstructions();
                                BI.AssetID = Details.ID;
                                BI.SubComponent = N3.Attributes["path"].Value;
                                BI.BoundTo = 0;
                                // For an identity element, CopyIdentity stays true unless a
                                // non-empty boundasset is given, in which case BoundTo is that id.
                                // Each nested element adds a BindingProperty, and if BoundTo is
                                // still 0 the first property's asset becomes the target. For
                                // example, no boundasset and a first child with boundasset 7 gives
                                // BoundTo 7 with CopyIdentity still true.
                                if (N3.Name == "identity")
                                {
                                    try
                                    {
                                        XmlNode BA = N3.Attributes.GetNamedItem("boundasset");
                                        BI.CopyIdentity = true;
                                        if (BA != null)
                                        {
                                            if (BA.Value != "")
                                            {
                                                BI.BoundTo = int.Parse(BA.Value);
                                                BI.CopyIdentity = false;
                                            }
                                        }
                                    }
                                    catch { }
                                    foreach (XmlNode N4 in N3.ChildNodes)
                                    {
                                        try
                                        {
                                            BindingProperty BP = new BindingProperty();
                                            // A nested element without a parsable boundasset or
                                            // boundproperty is logged and skipped. The log reads
                                            // fromname, so if that attribute is also missing, the
                                            // exception reaches the outer catch and the whole
                                            // identity instruction is dropped.
                                            BP.ARDIAsset = int.Parse(N4.Attributes["boundasset"].Value);
                                            BP.ARDIProperty = int.Parse(N4.Attributes["boundproperty"].Value);
                                            try
                                            {
                                                BP.ModelProperty = N4.Attributes["fromname"].Value;
                                            }
                                            catch
                                            {
                                                BP.ModelProperty = "";
                                            }
                                            if (BI.BP == null)
                                                BI.BP = new List<BindingProperty>();
                                            BI.BP.Add(BP);
                                            if (BI.BoundTo == 0)
                                                BI.BoundTo = BP.ARDIAsset;
                                        }
                                        catch
                                        {
                                            Debug.Log("Unable To Interpret Binding Rule For " + N4.Attributes["fromname"].Value + " On " + Details.ID + "...");
                                        }
                                    }
                                    ToBind.Add(BI);
                                }
                                else
                                {
                                    // Any other element name is a single-property binding:
                                    // boundasset and boundproperty must parse, and fromname is
                                    // optional.
                                    BindingProperty BP = new BindingProperty();
                                    BP.ARDIAsset = int.Parse(N3.Attributes["boundasset"].Value);
                                    BP.ARDIProperty = int.Parse(N3.Attributes["boundproperty"].Value);
                                    try
                                    {
                                        BP.ModelProperty = N3.Attributes["fromname"].Value;
                                    }
                                    catch
                                    {
                                        BP.ModelProperty = "";
                                    }
                                    if (BI.BP == null)
                                        BI.BP = new List<BindingProperty>();
                                    BI.BP.Add(BP);
                                    if (BI.BoundTo == 0)
                                        BI.BoundTo = BP.ARDIAsset;
                                    ToBind.Add(BI);
                                }
                            }
                            catch
                            {
                                // The dropped instruction is logged with its path when that
                                // attribute exists, or with a generic message when the path itself
                                // is missing.
                                try
                                {
                                    Debug.Log("Unable To Process Binding for " + Details.ID + " " + N3.Attributes["path"].Value);
                                }
                                catch
                                {
                                    Debug.Log("Invalid Binding Rule For " + Details.ID + "!");
                                }
                            }
                        }
                    }
                }
            }
            // This step runs for every non-skipped asset, whether or not a placeholder was built.
            // An exception here loses only this asset's BindingAssetDetail.
            try
            {
                if (ShowBindingsInfo)
                {

                    BindingAssetDetail BAD = new BindingAssetDetail();
                    BAD.ID = Details.ID;
                    BAD.Name = Details.Name;
                    BAD.ERN = Details.ERN;
                    foreach (XmlNode N3 in N.ChildNodes)
                    {
                        // Only value children with an id attribute become properties. Type starts
                        // from proptype; a missing proptype throws and drops the whole detail for
                        // this asset.
                        if (N3.Name == "value")
                        {
                            XmlNode NamedItem = N3.Attributes.GetNamedItem("id");
                            if (NamedItem != null)
                            {
                                BindingAssetProperty BAP = new BindingAssetProperty();
                                BAP.ID = int.Parse(NamedItem.Value);
                                string Type = N3.Attributes["proptype"].Value;
                                // The first attribute present among measurement, status, state and
                                // value supplies the value. A status attribute sets the type to
                                // STATE, a state attribute sets it to STATUS, and a value
                                // attribute sets it to ENUM.
                                NamedItem = N3.Attributes.GetNamedItem("measurement");
                                if (NamedItem != null)
                                {
                                    BAP.Value = NamedItem.Value;
                                }
                                else
                                {
                                    NamedItem = N3.Attributes.GetNamedItem("status");
                                    if (NamedItem != null)
                                    {
                                        BAP.Value = NamedItem.Value;
                                        Type = "STATE";
                                    }
                                    else
                                    {
                                        NamedItem = N3.Attributes.GetNamedItem("state");
                                        if (NamedItem != null)
                                        {
                                            BAP.Value = NamedItem.Value;
                                            Type = "STATUS";
                                        }
                                        else
                                        {
                                            NamedItem = N3.Attributes.GetNamedItem("value");
                                            if (NamedItem != null)
                                            {
                                                BAP.Value = NamedItem.Value;
                                                Type = "ENUM";
                                            }
                                        }
                                    }
                                }

                                // An AOE property stores radius and cluster in Range and is added
                                // only when both parse; otherwise it is silently left out.
                                if (Type == "AOE")
                                {
                                    try
                                    {
                                        BAP.Range.x = float.Parse(N3.Attributes.GetNamedItem("radius").Value);
                                        BAP.Range.y = float.Parse(N3.Attributes.GetNamedItem("cluster").Value);
                                        BAD.Properties.Add(BAP);
                                    }
                                    catch
                                    {

                                    }
                                }
                                else if (BAP.Value != null)
                                {
                                    // A non-AOE property with none of the four value attributes is
                                    // left out. Decimals defaults to 2 and is used only when units
                                    // are given.
                                    int Decimals = 2;
                                    NamedItem = N3.Attributes.GetNamedItem("places");
                                    if (NamedItem != null)
                                        Decimals = int.Parse(NamedItem.Value);

                                    NamedItem = N3.Attributes.GetNamedItem("origin");
                                    // A property marked as a reference takes its name as Reference
                                    // and queues a DynamicShowProperty behaviour on this asset.
                                    // That behaviour reads the property id from the asset named in
                                    // the from attribute.
                                    if (NamedItem != null && NamedItem.Value == "reference")
                                    {
                                        BAP.Reference = N3.Attributes["name"].Value;
                                        BehaviourDetails BD = new BehaviourDetails();
                                        BD.Name = "DynamicShowProperty";
                                        BD.TargetAsset = Details.ID;
                                        BD.Properties.Add("asset", N3.Attributes["from"].Value);
                                        BD.Properties.Add("property", N3.Attributes["id"].Value);
                                        Behaviours.Add(BD);
                                    }

                                    NamedItem = N3.Attributes.GetNamedItem("units");
                                    if (NamedItem != null)
                                    {
                                        // Units take precedence over the type when building the
                                        // format. For example, places "1" and units "°C" give
                                        // "{0:f1}°C".
                                        BAP.Format = "{0:f" + Decimals + "}" + NamedItem.Value;
                                    }
                                    else if (Type == "STATUS")
                                    {
                                        // For example, off "Closed" and on "Open" give
                                        // "|0=Closed|1=Open".
                                        BAP.Format = "|0=" + N3.Attributes["off"].Value + "|1=" + N3.Attributes["on"].Value;
                                    }
                                    else if (Type == "ENUM")
                                    {
                                        // The enum attribute holds '^'-separated "key=label"
                                        // pairs, and a key may be an inclusive range. For example,
                                        // "0=Idle^1-3=Run" builds "|0=Idle|1=Run|2=Run|3=Run".
                                        // Pairs without '=' are ignored.
                                        string Build = "";
                                        foreach (string Pair in N3.Attributes["enum"].Value.Split('^'))
                                        {
                                            string[] Bits = Pair.Split('=');
                                            if (Bits.Length > 1)
                                            {
                                                string[] Keys = Bits[0].Split('-');
                                                if (Keys.Length == 1)
                                                {
                                                    Build += "|" + Keys[0] + "=" + Bits[1];
                                                }
                                                else
                                                {
                                                    for (int i = int.Parse(Keys[0]); i <= int.Parse(Keys[1]); i++)
                                                    {
                                                        Build += "|" + i + "=" + Bits[1];
                                                    }
                                                }
                                            }
                                        }
                                        BAP.Format = Build;
                                    }
                                    else
                                    {
                                        BAP.Format = "{0}";
                                    }

                                    // Range.x comes from min, defaulting to 0. Range.y comes from
                                    // max, defaulting to 1 for STATUS and 0 otherwise.
                                    NamedItem = N3.Attributes.GetNamedItem("min");
                                    if (NamedItem != null)
                                    {
                                        BAP.Range.x = float.Parse(NamedItem.Value);
                                    }
                                    else
                                    {
                                        BAP.Range.x = 0.0f;
                                    }

                                    NamedItem = N3.Attributes.GetNamedItem("max");
                                    if (NamedItem != null)
                                    {
                                        BAP.Range.y = float.Parse(NamedItem.Value);
                                    }
                                    else if (Type == "STATUS")
                                    {
                                        BAP.Range.y = 1.0f;
                                    }
                                    else
                                    {
                                        BAP.Range.y = 0.0f;
                                    }
                                    BAD.Properties.Add(BAP);
                                }

                            }
                        }
                    }
                    Assets.Add(BAD);
                }
            }
            catch (Exception E)
            {
                Debug.LogWarning("Exception Occured When Processing Bindings: " + E.Message + " / " + E.StackTrace);
            }
        }

        Debug.Log("Basic Asset Info Loaded");
        // Each queued child goes under the first ObjectsPresent entry with the matching ID, and
        // its stored pose is reapplied as a local pose. If the parent was skipped or had no
        // placeholder, the child stays under ObjectBase with its world pose.
        foreach (ChildObjectInfo COI in ChildObjects)
        {
            ObjectDetail Parent = null;
            foreach (ObjectDetail D in ObjectsPresent)
            {
                if (D.ID == COI.Parent)
                {
                    Parent = D;
                    break;
                }
            }
            if (Parent != null)
            {
                COI.G.transform.parent = Parent.Temporary.transform;
                COI.G.transform.localPosition = COI.Pos;
                COI.G.transform.localRotation = COI.Rot;
                COI.G.transform.localScale = COI.Scale;
            }
        }

        // InitialTotal counts only the placeholders built, not skipped or binding-only assets.
        InitialTotal = ObjectsPresent.Count;
        Loadable = true;
        Loading = false;

        // Behaviours under environment elements get TargetAsset 0, which MaskMobileBehaviours maps
        // to the Environment object.
        foreach (XmlNode N2 in Doc.GetElementsByTagName("environment"))
        {
            foreach (XmlNode N3 in N2.ChildNodes)
            {
                if (N3.Name == "behaviour" || N3.Name == "behaviours")
                {
                    foreach (XmlNode N4 in N3.ChildNodes)
                    {
                        BehaviourDetails BD = new BehaviourDetails();
                        BD.Name = N4.Name;
                        BD.TargetAsset = 0;
                        if (N4.Attributes != null)
                        {
                            foreach (XmlAttribute XA in N4.Attributes)
                            {
                                BD.Properties.Add(XA.Name, XA.Value);
                            }
                        }
                        if (N4.ChildNodes != null && N4.ChildNodes.Count > 0)
                        {
                            BD.ChildNodes = N4.ChildNodes;
                        }
                        Behaviours.Add(BD);
                    }
                }
            }
        }
        Debug.Log("Triggering Object Loads for " + ObjectsPresent.Count + " Physical Assets");
    }

    /// <summary>
    /// Does its work only while PlacementCorrected is false and sets it at the end.
    /// AllEnvironmentsComplete runs first; the steps below then read EnvBoundSize and EnvBoundMin.
    /// </summary>
    void CorrectPlacement()
    {
        if (PlacementCorrected)
            return;

        AllEnvironmentsComplete();

        LevelUI LUI = LevelControl.GetComponent<LevelUI>();
        // Travel distance is MovementDir scaled component-wise by the bound size. For example,
        // direction (1,0,0) and size (200,10,50) give 200.
        LUI.TotalTravel = new Vector3(LUI.MovementDir.x * EnvBoundSize.x, LUI.MovementDir.y * EnvBoundSize.y, LUI.MovementDir.z * EnvBoundSize.z).magnitude;

        Debug.LogError("Rescaling Based On Zero Point Of " + EnvBoundMin);

        // Only top-level objects still at their OriginalPosition are remapped. Y and z are swapped
        // before ARDIToUnity, so (1,2,3) is passed as (1,3,2).
        foreach (ObjectIndex OI in Created)
        {
            if (OI.G.transform.parent.parent != null)
                continue;
            if (OI.OriginalPosition != OI.G.transform.position) //Moving Object
                continue;
            Vector3 OriginalPos = OI.G.transform.position;
            Vector3 Swapped = new Vector3(OriginalPos.x, OriginalPos.z, OriginalPos.y);
            OI.G.transform.position = EnvironmentConstraints.ARDIToUnity(Swapped);
        }

        Camera C = Camera.main;

        // The far plane is three times the bound diagonal, with a floor of 1000. A diagonal of 500
        // gives 1500, and a diagonal of 200 gives 600, which is raised to 1000.
        float FarSet = EnvBoundSize.magnitude * 3;
        if (FarSet < 1000)
            FarSet = 1000;
        C.farClipPlane = FarSet;

        VEMouseUI VEM = C.gameObject.GetComponent<VEMouseUI>();
        if (VEM != null)
            VEM.Distance = EnvBoundSize.magnitude * 3;

        // This timestamp starts the five-second live-data wait checked in StartFade.
        LoadWaitTimeout = Time.time;

        // Within this method, Assets names this local Bounds, not the Assets list filled by
        // StartConstruction.
        Bounds Assets = scriptperspective.GetAssetBounds();
        // The light sits above the assets' centre by a fiftieth of their diagonal and reaches
        // twice the diagonal. A diagonal of 100 gives 2 units up and a range of 200.
        Lightbulb.transform.position = Assets.center + (Vector3.up * (Assets.size.magnitude / 50f));
        Lightbulb.GetComponent<Light>().range = Assets.size.magnitude * 2f;
        PlacementCorrected = true;
    }

    /// <summary>
    /// Returns at once after AllDone is set. While live data is awaited it returns early with
    /// AwaitingFade set, so it can be called again until it completes.
    /// </summary>
    void StartFade()
    {
        if (AllDone)
            return;
        Faded = true;
        GameObject FT = null;
        // Logs only on the first call of a waiting period, because AwaitingFade is set right
        // after.
        if (!AwaitingFade && Created != null && Created.Count > 0)
            Debug.Log("Ready for display. Item #0 is at " + Created[0].G.transform.position);
        AwaitingFade = true;
        if (DSS != null && !IgnoreNoLive)
        {
            // Waits only during the five seconds after CorrectPlacement set LoadWaitTimeout, and
            // only while DSS has no data and is neither Waiting nor Processing. After that window,
            // LoadWaitTimeout becomes -1 and later calls no longer wait. A non-positive
            // LoadWaitTimeout never waits.
            if (LoadWaitTimeout > 0 && Time.time - LoadWaitTimeout < 5)
            { 
                if (!DSS.GotData && DSS.Stat != DynamicServerSource.Status.Waiting && DSS.Stat != DynamicServerSource.Status.Processing)
                {
                    ConnectionDetails.SetMessage("Waiting For Live Data");
                    VEText.text = "Waiting for Live Data";
                    WaitingForLiveData = true;
                    return;
                }
            }
            else if (LoadWaitTimeout > 0)
                LoadWaitTimeout = -1;
        }
        AwaitingFade = false;
        ConnectionDetails.SetMessage("");
        FadeVEUI();
        Debug.Log("Calculating Camera Speed");
        // TL and BR collect the x/z extent of top-level objects, leaving out objects with
        // IgnorePosition, DynamicPath or FollowPosition. With no qualifying object they keep their
        // MaxValue/MinValue starts.
        Vector2 TL = new Vector2(float.MaxValue, float.MaxValue);
        Vector2 BR = new Vector2(float.MinValue, float.MinValue);        

        foreach (ObjectIndex O in Created)
        {
            Vector3 Pos = O.G.transform.position;
            if (O.G.GetComponent<IgnorePosition>() != null)
                continue;
            if (O.G.GetComponent<DynamicPath>() != null || O.G.GetComponent<FollowPosition>() != null)
                continue;
            if (O.G.transform.parent.parent != null)
                continue;
            if (Pos.x < TL.x)
            {
                TL.x = Pos.x;
            }
            if (Pos.z < TL.y)
            {
                TL.y = Pos.z;
            }
            if (Pos.x > BR.x)
            {
                BR.x = Pos.x;
            }
            if (Pos.z > BR.y)
            {
                BR.y = Pos.z;
            }
        }

        Bounds TotalBound = scriptperspective.GetAssetBounds();
        if (TotalBound.size.magnitude > 10f)
        {
            // When the asset bounds have a diagonal above 10, they replace the loop's extent. The
            // implicit Vector3-to-Vector2 conversion keeps their x and y components.
            TL = TotalBound.min;
            BR = TotalBound.max;
        }

        Debug.Log("Total World Size: " + TL + " / " + BR + " = " + (BR - TL).magnitude);
        // Speed is the extent diagonal divided by SideToSideTiming, and it can only lower
        // FlightSpeed. A diagonal of 300 with a timing of 30 gives 10, which replaces a flight
        // speed of 15 but leaves one of 8.
        float Speed = ((BR - TL).magnitude / SideToSideTiming);
        OrbitalCamera OC = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
        if (OC != null && Speed < OC.FlightSpeed)
        {
            OC.FlightSpeed = Speed;
        }

        if (VR.Mode == VR.VRMode.steamvr)
        {
            VRNavigation VRN = VR.Cam.transform.parent.gameObject.GetComponentInChildren<VRNavigation>();
            float dist = (BR - TL).magnitude;
            // For example, a distance of 500 and HumanScaling 4 give 500 / (25·2) = 10 max speed
            // and 15 max acceleration.
            VRN.MaxSpeed = dist / (25 * Mathf.Sqrt(HumanScaling));
            VRN.MaxAcc = VRN.MaxSpeed * 1.5f;
        }

        Debug.LogWarning("Starting Fade - Checking For Focus Object");
        // The focus is the first created object whose ID equals AroundAsset.
        foreach (ObjectIndex O in Created)
        {
            if (O.ID == AroundAsset)
            {
                FT = O.G;
                break;
            }
        }
        FocusTarget = FT;

        // Without a focus object, follow-type behaviours are masked before the camera is chosen.
        // The perspective is applied to "all", or to "everything" when nothing was created, only
        // in non-VR mode and only if ActivateDefaultCamera returns false.
        if (FocusTarget == null)
        {
            Debug.Log("Unable to locate Focus asset - focusing camera on the ASSETS instead");
            string ToLook = "all";
            if (Created == null || Created.Count == 0)
            {
                ToLook = "everything";
            }
            // This runs after the extent loop above, so IgnorePosition components added here do
            // not affect this call's speed calculation.
            MaskMobileBehaviours();
            if (!UIPersp.ActivateDefaultCamera())
            {
                if (Reloaded)
                {
                    if (VR.Mode == VR.VRMode.none)
                    {
                        scriptperspective.Apply(ToLook, "auto");
                    }
                }
                else
                {
                    if (VR.Mode == VR.VRMode.none)
                    {
                        scriptperspective.Apply(ToLook, "auto");
                    }
                }
            }
        }
        else
        {
            if (VR.Mode == VR.VRMode.none)
                scriptperspective.Apply(FocusTarget, "auto");
        }

        if (VR.Mode != VR.VRMode.none)
        {
            Debug.Log("VR Active");
            Debug.LogWarning("SteamVR is active - adjusting camera scale and size once it is available.");
            // The VRRestoreLost component on the camera rig's base is enabled and given the
            // environment size, the minimum, InvertY and a height of HumanScaling × 35.
            VRRestoreLost VRL = GetBaseTransform(VR.Cam.transform).gameObject.GetComponent<VRRestoreLost>();
            VRL.enabled = true;
            VRL.EnvironmentSize = EnvBoundSize;
            VRL.EnvironmentMin = EnvBoundMin;
            VRL.FlipY = InvertY;
            VRL.Height = HumanScaling * 35f;
        }

        // Final steps: LOD refresh, a base collider for each created object, fade-in time and
        // AllDone, so later calls return at the top. Tag loading then starts as a coroutine,
        // followed by the optional AutoScript.
        AdvancedLOD.GlobalRefresh();
        foreach (ObjectIndex O in Created)
        {
            AddBaseCollider(O.G);
        }

        FadeIn = Time.time;
        AllDone = true;
        AwaitingFade = false;

        StartCoroutine(LoadTags());

        if (AutoScript != null && AutoScript != "")
        {
            Camera.main.GetComponent<DisplayUI>().RunWebScript(AutoScript);
        }
    }

    /// <summary>
    /// Each behaviour targets the first created object with its TargetAsset ID. If none matches,
    /// TargetAsset 0 falls back to Environment and any other ID is skipped. Follow-type behaviours
    /// then get one IgnorePosition component, so the camera extent calculation in StartFade leaves
    /// those objects out.
    /// </summary>
    void MaskMobileBehaviours()
    {
        foreach (BehaviourDetails BD in Behaviours)
        {
            GameObject GuineaPig = null;
            foreach (ObjectIndex OI in Created)
            {
                if (OI.ID == BD.TargetAsset)
                {
                    GuineaPig = OI.G;
                    break;
                }
            }

            if (GuineaPig == null)
            {
                if (BD.TargetAsset == 0)
                {
                    Debug.Log("Applying Environmental Behaviours");
                    GuineaPig = Environment;
                }
                else
                {
                    continue;
                }
            }

            string N = BD.Name;
            
            if (N == "FollowARelationship" || N == "FollowParent" || N == "FollowPosition")
            {
                // The check keeps an object that several follow behaviours target from getting
                // more than one IgnorePosition component.
                if (GuineaPig.GetComponent<IgnorePosition>() == null)
                    GuineaPig.AddComponent<IgnorePosition>();
            }
        }
    }

    /// <summary>
    /// Searches level by level: first any immediate child without an Identity component that has a
    /// collider, then a recursive search under each child in order, including Identity children.
    /// Returns null when nothing is found.
    /// </summary>
    Collider FindChildCollider(GameObject G)
    {
        foreach (Transform T in G.transform) //Immediate Children
        {
            if (T.gameObject.GetComponent<Identity>() == null) //Don't want children of children of children of children...
            {
                Collider C = T.gameObject.GetComponent<Collider>();
                if (C != null)
                {
                    return C;
                }
            }
        }
        // The recursion looks at a child's children rather than the child itself. So an Identity
        // child's own collider is never returned, although colliders deeper under it can be.
        foreach (Transform T in G.transform) //Immediate Children
        {
            Collider C = FindChildCollider(T.gameObject);
            if (C != null)
            {
                return C;
            }
        }
        return null;
    }
}
