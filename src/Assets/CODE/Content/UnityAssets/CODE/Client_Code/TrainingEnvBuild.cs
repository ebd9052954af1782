/*
 * Builds Unity scene objects for a training environment from XML asset descriptions. LoadObject
 * and LoadObjectBinary create a mesh from text or binary model data, or clone an existing object.
 * ApplyObjectXML then sets materials, interaction components, texture requests and live position
 * data, and ApplyGOValues turns value nodes into components such as SharedVariable, area,
 * non-return and isolation markers. LoadObjectDetails reads location, scale, rotation and
 * model/skin data into shared fields, and LoadObjectBindings attaches binding records to child
 * objects found by FollowPath. Partial-class members act as state shared between these methods:
 * ObjectsPresent, TextureList, SimpleTextures, PropertiesPresent, IncomingRange and the lazily
 * fetched DSS source.
 */
using UnityEngine;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Xml;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System;
using System.Globalization;

public partial class TrainingEnvBuild : MonoBehaviour
{
    //Link A Relationship
    GameObject FollowPath(GameObject Base, int Depth, ref string[] Route)
    {
        // Resolves a '/'-split path one segment per recursion level, starting at Base with Depth
        // 0. An empty or blank segment, such as the one produced by a trailing '/', ends the walk
        // and returns the current object.
        if (Route[Depth].Trim() == "")
        {
            return Base;
        }

        // A '.' segment stays on the current object and moves on to the next segment, so "./Valve"
        // resolves the same as "Valve".
        if (Route[Depth].Trim() == ".") //Localised
        {
            return FollowPath(Base, Depth + 1, ref Route);
        }
        // Children are compared by exact name without trimming, although the blank and '.' tests
        // above do trim. Several children may share a name. If the walk below one of them fails,
        // the loop tries the next sibling, so the search backtracks. Example: Route
        // ["Pump","Valve"] returns the Valve under whichever Pump child has one.
        for (int Scan = 0; Scan < Base.transform.childCount; Scan++)
        {
            if(Base.transform.GetChild(Scan).name == Route[Depth])
            {
                int Next = Depth + 1;
                // On the last segment the matching child itself is the result, and no further
                // recursion is needed.
                if(Next >= Route.Length)
                {
                    return Base.transform.GetChild(Scan).gameObject;
                }
                GameObject Search = FollowPath(Base.transform.GetChild(Scan).gameObject, Next, ref Route);
                if(Search != null)
                {
                    return Search;
                }
            }
        }
        // This runs only at the top level, when no direct path matched. It searches the whole
        // subtree for the first segment alone, so a bare name still resolves even when it is not a
        // direct child. Deeper failures return null so that the caller can try other siblings.
        if(Depth == 0)
        {
            return SearchForName(Base, Route[0]);
        }
        return null;
    }

    GameObject SearchForName(GameObject Base, string Name)
    {
        // Depth-first, pre-order search that tests Base itself before its children and returns the
        // first match. With duplicate names the earliest child branch wins, and the result is null
        // when nothing in the subtree matches.
        if (Base.name == Name)
        {
            return Base;
        }
        for(int Look = 0; Look < Base.transform.childCount; Look++)
        {
            GameObject G = SearchForName(Base.transform.GetChild(Look).gameObject, Name);
            if(G != null)
            {
                return G;
            }
        }
        return null;
    }

    void LoadObjectBindings(GameObject G, XmlNode N)
    {
        // Each identity node names a child path relative to G. Attribute lookups use the name
        // indexer, which yields null for a missing attribute. A missing path, boundasset, fromname
        // or toname attribute therefore throws here.
        Debug.Log("Loading Bindings & Connecting to ARDI");
        foreach (XmlNode Childs in N.ChildNodes)
        {
            if (Childs.Name == "identity")
            {
                string[] RefPath = Childs.Attributes["path"].Value.Split('/');
                GameObject Ref = FollowPath(G, 0, ref RefPath);
                // An unresolved path leaves the method at once, so identity nodes after it in the
                // same list are not processed.
                if(Ref == null)
                {
                    Debug.Log("Unable To Find Bound Object " + Childs.Attributes["path"].Value);
                    return;
                }
                Debug.Log("Found Bound Object!");
                string AssetNeedsConnection = Childs.Attributes["boundasset"].Value;
                int WhichAsset = 0;
                // TryParse leaves WhichAsset at 0 for empty or non-numeric text, so only a nonzero
                // numeric boundasset creates a binding.
                int.TryParse(AssetNeedsConnection, out WhichAsset);
                if(WhichAsset != 0)
                {
                    string FromName = Childs.Attributes["fromname"].Value;
                    string ToName = Childs.Attributes["toname"].Value;
                    int ARDI = WhichAsset;
                    // The binding component records the new identity name, and property bindings
                    // are appended to it below.
                    AssetBindingDetail ABD = Ref.AddComponent<AssetBindingDetail>();
                    ABD.NewIdentity = ToName;
                    SharedProperty[] Props = Ref.GetComponents<SharedProperty>();
                    foreach(XmlNode PropChild in Childs.ChildNodes)
                    {
                        if(PropChild.Name == "property")
                        {
                            string PropNeedsConnection = PropChild.Attributes["boundto"].Value;
                            WhichAsset = 0;
                            // Property nodes follow the same rule as the asset: only those whose
                            // boundto parses to a nonzero id become PropertyBinding entries. Each
                            // entry carries its from/to names and that id.
                            int.TryParse(PropNeedsConnection, out WhichAsset);
                            if (WhichAsset != 0)
                            {
                                int ARDIProp = WhichAsset;
                                string PropFrom = PropChild.Attributes["fromname"].Value;
                                string PropTo = PropChild.Attributes["toname"].Value;
                                AssetBindingDetail.PropertyBinding NewBinding = new AssetBindingDetail.PropertyBinding();
                                NewBinding.FromName = PropFrom;
                                NewBinding.ToName = PropTo;
                                NewBinding.ARDIPropID = ARDIProp;
                                ABD.PropBindings.Add(NewBinding);
                            }
                        }
                    }
                    // The bound object is also listed in ObjectsPresent with the bound style, the
                    // asset id, the scene object and the fromname.
                    ObjectDetail O = new ObjectDetail();
                    O.Style = ObjectDetail.ObjectStyle.bound;
                    O.ID = ARDI;
                    O.Temporary = Ref;
                    O.Name = FromName;
                    ObjectsPresent.Add(O);
                }
            }
        }
    }

    void ApplyGOValues(GameObject G, XmlNodeList Nx, string AssetID, List<int> Skip = null)
    {
        // Only child nodes named value are used. Each carries an id that must parse as an integer,
        // or int.Parse throws and the remaining nodes are not handled. Ids listed in Skip are
        // ignored.
        foreach (XmlNode N in Nx)
        {
            if (N.Name == "value")
            {
                int ID = int.Parse(N.Attributes["id"].Value);
                if((Skip == null) || (!Skip.Contains(ID)))
                {
                    // Linear search of PropertyList for the definition with this id. Its TypeName
                    // decides which components are added, and the break at the end stops after the
                    // first match.
                    for (int PNum = 0; PNum < PropertyList.Count; PNum++)
                    {
                        if (PropertyList[PNum].ID == ID)
                        {
                            if (PropertyList[PNum].TypeName == "AOE")
                            {
                                ARDIAOEData AOE = G.AddComponent<ARDIAOEData>();
                                // The radius is parsed with the current culture, unlike the
                                // location values in LoadObjectDetails, which use the invariant
                                // culture. A cluster value of exactly "1" sets DontCluster, and
                                // any other value leaves it unset.
                                AOE.Radius = float.Parse(N.Attributes["radius"].Value);
                                if (N.Attributes["cluster"].Value == "1")
                                {
                                    AOE.DontCluster = true;
                                }
                            }
                            if (PropertyList[PNum].TypeName == "MEASUREMENT")
                            {
                                // Each measurement gets its own SharedVariable tagged
                                // Visualisation. Its property name is recorded once in
                                // PropertiesPresent, however many objects carry it.
                                SharedVariable Shared = G.AddComponent<SharedVariable>();
                                G.tag = "Visualisation";
                                Shared.Name = PropertyList[PNum].Name;
                                if (!PropertiesPresent.Contains(Shared.Name))
                                {
                                    PropertiesPresent.Add(Shared.Name);
                                }
                                try
                                {
                                    string Value = N.Attributes["measurement"].Value;
                                    if (Value.Length > 0)
                                    {
                                        // A leading '@' marks a live value. The text after it is
                                        // split on ':' and registered with DSS, which is fetched
                                        // from the DataCore object on first use and cached in the
                                        // shared field.
                                        if (Value[0] == '@')
                                        {
                                            Shared.Value = "0";    //On Screen Value Will Be Overydden by Live Data
                                            if (DSS == null)
                                            {
                                                DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                            }
                                            string[] NumAndData = Value.Substring(1).Split(':');
                                            // Two fields mean a property of this asset item.
                                            // Example: "@Xflow:12" gives the key AssetID + ":" +
                                            // item id + ":flow", dropping the first character of
                                            // the first field, and sets 12 as the initial value.
                                            if (NumAndData.Length == 2)
                                            {
                                                DSS.AddData(Shared, AssetID + ":" + N.Attributes["id"].Value + ":" + NumAndData[0].Substring(1), true);
                                                //Asset-ID:Item-ID:Property
                                                if (NumAndData.Length > 1)
                                                {
                                                    Shared.Value = NumAndData[1];
                                                }
                                            }
                                            else
                                            {
                                                // Three or more fields give the full key directly.
                                                // Example: "@7:3:flow:5" registers "7:3:flow" with
                                                // initial value 5, while a fourth field of "^" keeps
                                                // the placeholder 0. A single field indexes past the
                                                // array and is logged instead.
                                                try
                                                {
                                                    DSS.AddData(Shared, NumAndData[0] + ":" + NumAndData[1] + ":" + NumAndData[2], true);
                                                    if (NumAndData.Length > 3)
                                                    {
                                                        if(NumAndData[3] != ("^"))
                                                        {
                                                            Shared.Value = NumAndData[3];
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
                                }
                                catch
                                {
                                    // Reached when the measurement attribute is missing, leaving a
                                    // value of 0.
                                    Shared.Value = "0";
                                }
                                try
                                {
                                    // IncomingRange keeps the widest range seen across all objects
                                    // for each property name. Its x holds the lowest minimum and
                                    // its y the highest maximum.
                                    Shared.Minimum = float.Parse(N.Attributes["min"].Value);
                                    Shared.Maximum = float.Parse(N.Attributes["max"].Value);
                                    if (!IncomingRange.ContainsKey(Shared.Name))
                                    {
                                        // A new entry starts with y at float.MinValue, so the
                                        // second block below then raises y to this maximum.
                                        // Example: min 0 and max 10 store (0, 10), and a later
                                        // object with min -5 and max 5 makes it (-5, 10).
                                        IncomingRange.Add(Shared.Name, new Vector2(Shared.Minimum, float.MinValue));
                                    }
                                    else if (IncomingRange[Shared.Name].x > Shared.Minimum)
                                    {
                                        IncomingRange[Shared.Name] = new Vector2(Shared.Minimum, IncomingRange[Shared.Name].y); //Extend Range
                                    }
                                    if (!IncomingRange.ContainsKey(Shared.Name))
                                    {
                                        IncomingRange.Add(Shared.Name, new Vector2(Shared.Minimum, float.MinValue));
                                    }
                                    else if (IncomingRange[Shared.Name].y < Shared.Maximum)
                                    {
                                        IncomingRange[Shared.Name] = new Vector2(IncomingRange[Shared.Name].x, Shared.Maximum); //Extend Range
                                    }
                                    // Builds a numeric format string from the places and units
                                    // attributes. Example: places "2" and units "kPa" give
                                    // "{0:f2}kPa".
                                    Shared.Format = "{0:f" + N.Attributes["places"].Value + "}" + N.Attributes["units"].Value;
                                    XmlNode Origin = N.Attributes.GetNamedItem("origin");
                                    if (Origin != null)
                                    {
                                        // A reference value is hidden from display. When a name
                                        // attribute is given, the variable is renamed to it, which
                                        // the code's own comment calls the master.
                                        if (Origin.Value == "reference")
                                        {
                                            Shared.Visible = false;
                                            if (N.Attributes["name"].Value != "")
                                            {
                                                Shared.Name = N.Attributes["name"].Value;       //Master
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                    // Reached when a min, max, places or units attribute is
                                    // missing or unparsable, or when a reference has no name
                                    // attribute. In those cases the SharedVariable is removed
                                    // again.
                                    Destroy(Shared);    //Bad Combination of Data : Probably Reference To Remote Asset Value
                                }
                            }
                            if (PropertyList[PNum].TypeName == "STATUS")
                            {
                                SharedVariable Shared = G.AddComponent<SharedVariable>();
                                G.tag = "Visualisation";
                                Shared.Name = PropertyList[PNum].Name;
                                if (!PropertiesPresent.Contains(Shared.Name))
                                {
                                    PropertiesPresent.Add(Shared.Name);
                                }
                                // Unlike the measurement branch, nothing here is wrapped in try. A
                                // missing state, off or on attribute throws out of ApplyGOValues
                                // and skips the remaining value nodes.
                                string Value = N.Attributes["state"].Value;
                                if (Value.Length > 0)
                                {
                                    if (Value[0] == '@')
                                    {
                                        Shared.Value = "0";    //On Screen Value Will Be Overydden by Live Data
                                        if (DSS == null)
                                        {
                                            DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                        }
                                        string[] NumAndData = Value.Substring(1).Split(':');
                                        // Uses the same live-data key rules as the measurement
                                        // branch, but registers with false as the last argument. A
                                        // fourth field is copied even when it is "^".
                                        if (NumAndData.Length == 2)
                                        {
                                            DSS.AddData(Shared, AssetID + ":" + N.Attributes["id"].Value + ":" + NumAndData[0].Substring(1), false);
                                            //Asset-ID:Item-ID:Property
                                            if (NumAndData.Length > 1)
                                            {
                                                Shared.Value = NumAndData[1];
                                            }
                                        }
                                        else
                                        {
                                            DSS.AddData(Shared, NumAndData[0] + ":" + NumAndData[1] + ":" + NumAndData[2], false);
                                            if (NumAndData.Length > 3)
                                            {
                                                Shared.Value = NumAndData[3];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Shared.Value = Value;
                                    }
                                }
                                // States are two-valued, so the range is fixed at 0 to 1 and the
                                // format maps each value to its label. Example: off "Closed" and
                                // on "Open" give "|0=Closed|1=Open".
                                Shared.Minimum = 0;
                                Shared.Maximum = 1;
                                Shared.Format = "|0=" + N.Attributes["off"].Value + "|1=" + N.Attributes["on"].Value;
                                XmlNode Origin = N.Attributes.GetNamedItem("origin");
                                if (Origin != null)
                                {
                                    if (Origin.Value == "reference")
                                    {
                                        Shared.Visible = false;
                                        if (N.Attributes["name"].Value != "")
                                        {
                                            Shared.Name = N.Attributes["name"].Value;       //Master
                                        }
                                    }
                                }
                            }
                            if (PropertyList[PNum].TypeName == "ENUM")
                            {
                                SharedVariable Shared = G.AddComponent<SharedVariable>();
                                G.tag = "Visualisation";
                                Shared.Name = PropertyList[PNum].Name;
                                if (!PropertiesPresent.Contains(Shared.Name))
                                {
                                    PropertiesPresent.Add(Shared.Name);
                                }
                                // Uses the same live-data parsing as the status branch, except
                                // that the initial value is set before the key is registered with
                                // DSS.
                                string Value = N.Attributes["value"].Value;
                                if (Value.Length > 0)
                                {
                                    if (Value[0] == '@')
                                    {
                                        Shared.Value = "0";    //On Screen Value Will Be Overydden by Live Data
                                        if (DSS == null)
                                        {
                                            DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                                        }
                                        string[] NumAndData = Value.Substring(1).Split(':');
                                        if (NumAndData.Length == 2)
                                        {
                                            if (NumAndData.Length > 1)
                                            {
                                                Shared.Value = NumAndData[1];
                                            }
                                            DSS.AddData(Shared, AssetID + ":" + N.Attributes["id"].Value + ":" + NumAndData[0].Substring(1), false);
                                            //Asset-ID:Item-ID:Property
                                        }
                                        else
                                        {
                                            if (NumAndData.Length > 3)
                                            {
                                                Shared.Value = NumAndData[3];
                                            }
                                            DSS.AddData(Shared, NumAndData[0] + ":" + NumAndData[1] + ":" + NumAndData[2], false);
                                        }
                                    }
                                    else
                                    {
                                        Shared.Value = Value;
                                    }
                                }
                                // Maximum starts at 1 and only grows, so it ends at the largest
                                // listed value or 1, whichever is larger.
                                Shared.Minimum = 0;
                                Shared.Maximum = 1;
                                string EnumList = "";
                                try
                                {
                                    // The enum attribute is a '^'-separated list of value=label
                                    // pairs, where the value may be a range. Example:
                                    // "0=Off^1=On^2-4=Fault" builds
                                    // "|0=Off|1=On|2=Fault|3=Fault|4=Fault" and sets Maximum to 4.
                                    // Items without '=' are skipped.
                                    foreach (string EItem in N.Attributes["enum"].Value.Split('^'))
                                    {
                                        string[] OnePair = EItem.Split('=');        //Pair for assignment
                                        if (OnePair.Length > 1)
                                        {
                                            string[] Partitions = OnePair[0].Split('-');
                                            if (Partitions.Length == 1)
                                            {
                                                EnumList = EnumList + "|" + Partitions[0] + "=" + OnePair[1];
                                                if (Shared.Maximum < int.Parse(Partitions[0]))
                                                {
                                                    Shared.Maximum = int.Parse(Partitions[0]);
                                                }
                                            }
                                            else
                                            {
                                                for (int S = int.Parse(Partitions[0]); S <= int.Parse(Partitions[1]); S++)
                                                {
                                                    EnumList = EnumList + "|" + S.ToString() + "=" + OnePair[1];
                                                    if (Shared.Maximum < S)
                                                    {
                                                        Shared.Maximum = S;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                catch(Exception e)
                                {
                                    // A parse failure or a missing enum attribute is logged, and
                                    // the pairs read before it are still used as the format.
                                    Debug.LogError(e.Message + " when loading values for enumeration '" + PropertyList[PNum].Name + "' on " + G.name + ".");
                                }
                                Shared.Format = EnumList;
                                XmlNode Origin = N.Attributes.GetNamedItem("origin");
                                if (Origin != null)
                                {
                                    if (Origin.Value == "reference")
                                    {
                                        Shared.Visible = false;
                                        if (N.Attributes["name"].Value != "")
                                        {
                                            Shared.Name = N.Attributes["name"].Value;       //Master
                                        }
                                    }
                                }
                            }
                            if(PropertyList[PNum].TypeName == "NRPOINT")
                            {
                                NonReturnPoint NRP = G.AddComponent<NonReturnPoint>();
                                // The type attribute is a comma-separated list stored as the
                                // point's relationships. A missing attribute throws here.
                                NRP.Relationships = N.Attributes.GetNamedItem("type").Value.Split(',');
                            }
                            if (PropertyList[PNum].TypeName == "ISOPOINT")
                            {
                                // Only the marker component is added, and no attributes are read.
                                IsolationPoint IP = G.AddComponent<IsolationPoint>();
                            }
                            break;
                        }
                    }
                }
            }
        }
    }

    GameObject LoadObject(string S, XmlNode Data, GameObject CloneFrom = null)
    {
        // Text model data starting with '#' goes to the OBJ creator with the "AssetInfo" argument,
        // and any other non-empty text goes to the FBX text creator. A load exception is logged
        // with the source text, and a primitive cube is created instead so that the rest of the
        // setup still runs.
        GameObject New = null;
        if (S != "")
        {
            try
            {
                if (S[0] == '#')
                {
                    New = OBJCreator.CreateFromText(S, "AssetInfo", false);
                }
                else
                {
                    New = FBXCreator.CreateFromText(S, false);
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to load 3D model due to exception - " + e.Message + " / " + e.StackTrace);
                Debug.Log(S);
                New = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
        }
        else
        {
            // Empty text means the object is copied from CloneFrom, which must then be set.
            New = GameObject.Instantiate(CloneFrom);
            Debug.Log("Cloning!");
        }
        // Every new or cloned object, with its whole hierarchy, is moved to LayerNumber before the
        // XML data is applied.
        SetChildLayers(New, LayerNumber);
        ApplyObjectXML(New, Data, CloneFrom);
        return New;
    }

    void SetChildLayers(GameObject G, int Layer)
    {
        // Recursively assigns Layer to G and to all of its descendants.
        G.layer = Layer;
        foreach (Transform C in G.transform)
        {
            SetChildLayers(C.gameObject, Layer);
        }
    }

    GameObject LoadObjectBinary(byte[] buf, XmlNode Data, GameObject CloneFrom = null)
    {
        // Binary counterpart of LoadObject. A non-empty buffer is parsed as FBX data, an empty one
        // clones CloneFrom, and a failure yields a cube. Layering and XML setup follow in the same
        // order.
        MemoryStream MS = new MemoryStream(buf);
        GameObject New = null;
        if (buf.Length != 0)
        {
            try
            {
                New = FBXCreator.CreateFromBinary(MS, false);
            }
            catch (Exception e)
            {
                Debug.LogError("Unable to load 3D model due to exception - " + e.Message + " / " + e.StackTrace);
                New = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
        }
        else
        {
            New = GameObject.Instantiate(CloneFrom);
            Debug.Log("Cloning!");
        }
        SetChildLayers(New, LayerNumber);
        ApplyObjectXML(New, Data, CloneFrom);
        return New;
    }

    void ApplyObjectXML(GameObject G, XmlNode Data, GameObject CloneFrom = null)
    {
        // A null object is ignored, so callers may pass a failed load without checking it first.
        if (G == null)
        {
            return;
        }
        // Every mesh renderer in the hierarchy, including those copied from a clone, is given the
        // shared Asset material.
        MeshRenderer[] Renderers = G.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer MR in Renderers)
        {
            MR.material = Asset;    //Use Provided Material !
        }
        XmlNode TempColour = Data.Attributes.GetNamedItem("colour");
        // Objects without a colour attribute default to white.
        string HexCode = "#FFFFFF";
        if (TempColour != null)
        {
            HexCode = TempColour.Value;
        }

        // The FocusOn check keeps clones, which may already carry these components from CloneFrom,
        // from getting a second FocusOn and ShowDashboard. ShowDashboard is linked to the item by
        // its id attribute.
        if(G.GetComponent<FocusOn>() == null)
        {
            FocusOn F = G.AddComponent<FocusOn>();
            F.Name = "Focus";
            ShowDashboard D = G.AddComponent<ShowDashboard>();
            D.ItemID = Data.Attributes["id"].Value;
            D.Name = "Show Dashboard";
        }
        Debug.Log("Loading Object " + Data.Attributes["name"].Value + " from OBJ Model File...");
        TextureDetail TD = new TextureDetail();
        int SkinID = 0;
        TD.Colour = HexToRGB(HexCode.ToUpper());
        TD.Ob = G;
        try
        {
            // A missing or non-numeric skin attribute leaves SkinID at 0, and the object is then
            // not queued for a skin.
            try
            {
                SkinID = int.Parse(Data.Attributes["skin"].Value);
            }
            catch
            {

            }
            // Objects that share a skin id are collected under that id in TextureList, each with
            // its colour and object. The list is created on first use.
            if (SkinID > 0)
            {
                if (TextureList.ContainsKey(SkinID))
                {
                    TextureList[SkinID].Add(TD);
                }
                else
                {
                    TextureList.Add(SkinID, new List<TextureDetail>());
                    TextureList[SkinID].Add(TD);
                }
            }
        }
        catch
        {
            // This block runs only if the skin registration above throws. It gives the root
            // renderer the Holographic material tinted with the colour, then either applies a
            // listed image or queues a texture path. Any failure inside it, such as a root without
            // a MeshRenderer, is ignored.
            try
            {
                MeshRenderer MG = G.GetComponent<MeshRenderer>();
                MG.material = Holographic;
                MG.material.SetColor("_TintColor", TD.Colour);
                
                //Texture Work
                string Pathr = Data.Attributes["path"].Value;
                if(Pathr[0] == '#')
                {
                    // A '#' path names an image from Images, and only the text before the first
                    // '+' is compared. Example: "#panel+x" matches Lookup "panel". Every matching
                    // entry is applied in turn, so the last match wins.
                    string[] ImageName = Pathr.Substring(1).Split('+');      //Find Definition
                    foreach (ImageLookup I in Images)
                    {
                        if (I.Lookup == ImageName[0])
                        {
                            MG.material.SetTexture("_MainTex", I.Image);        //Set Texture!
                        }
                    }
                }
                else
                {
                    // Any other path is queued in SimpleTextures, which groups every object that
                    // asked for the same path.
                    if (!SimpleTextures.ContainsKey(Pathr))
                    {
                        SimpleTextures.Add(Pathr, new List<GameObject>());
                    }
                    SimpleTextures[Pathr].Add(G);       //Request Image Load
                }
            }
            catch
            {

            }
        }

        //Dynamic Check
        if (Data.Attributes["position"].Value[0] == '@')
        {
            // The position attribute must be present and non-empty, since its first character is
            // read above. A leading '@' makes the position live: DynamicPositions is set, and a
            // Position SharedVariable is registered with DSS.
            DynamicPositions = true;
            SharedVariable Shared = G.AddComponent<SharedVariable>();
            Shared.Name = "Position";
            Shared.Format = "{0}";
            string Value = Data.Attributes["position"].Value.Substring(1);
            if (DSS == null)
            {
                DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
            }
            string[] NumAndData = Value.Split(':');
            // With two fields, the object's id fills both the first and second parts of the key,
            // and the first field keeps its first character, unlike value nodes. Example: id 42
            // and "@pos:0,0,0" register "42:42:pos" with initial value "0,0,0". Three or more
            // fields form the full key, with an optional fourth as the initial value.
            if (NumAndData.Length == 2)
            {
                DSS.AddData(Shared, Data.Attributes["id"].Value + ":" + Data.Attributes["id"].Value + ":" + NumAndData[0], true);
                //OBJECT NUMBER:OBJECT NUMBER:PROPERTY NAME
                if (NumAndData.Length > 1)
                {
                    Shared.Value = NumAndData[1];
                }
            }
            else
            {
                DSS.AddData(Shared, NumAndData[0] + ":" + NumAndData[1] + ":" + NumAndData[2], true);
                if (NumAndData.Length > 3)
                {
                    Shared.Value = NumAndData[3];
                }
            }
            // PositionResponse is pointed at the variable by the name Position, matching the Name
            // set above.
            PositionResponse PR = G.AddComponent<PositionResponse>();
            PR.Property = "Position";
        }
        //End

        ApplyGOValues(G, Data.ChildNodes, Data.Attributes["id"].Value);
    }

    void LoadObjectDetails(string S)
    {
        XmlDocument MDoc = new XmlDocument();
        try
        {
            Debug.Log("Loading Details...");
            // Parses one object's detail document and keeps it in LoadingDoc. It then fills the
            // shared Location, Facing and Scaling fields, plus TextureList, from its properties.
            MDoc.LoadXml(S);
            string Route = "";
            string ModelID = "";
            LoadingDoc = MDoc;

            // Only the first id element and the first properties element are read. If either is
            // absent an exception is thrown and then logged below.
            string ObjectID = MDoc.GetElementsByTagName("id")[0].InnerText;
            XmlNodeList Properties = MDoc.GetElementsByTagName("properties");
            foreach (XmlNode N in Properties[0].ChildNodes)
            {
                // Property children without a type attribute are skipped.
                XmlNode PropertyType = N.Attributes.GetNamedItem("type");
                if(PropertyType != null)
                {
                    if(PropertyType.Value == "LOCATION")
                    {
                        Route = N.InnerText;
                        Debug.Log("Found Location: " + Route);
                        string[] Records = Route.Split('|');
                        // The detailed form is position|scale|rotation, each part comma-separated
                        // and parsed with the invariant culture. Example: "1,2,3|1,1,1|0,0,0,1"
                        // gives Location (1,2,3), Scaling (1,1,1) and an identity rotation, since
                        // the rotation fields are in x,y,z,w order.
                        if(Records.Length > 2)
                        {
                            Debug.Log("Detailed Location Found: " + Route);
                            string LStr = Records[0];        //Location //Location Data
                            string SStr = Records[1];        //Scale
                            string FStr = Records[2];        //Facing     //Rotation
                            string[] Divs = LStr.Split(',');
                            Location = new Vector3(float.Parse(Divs[0], CultureInfo.InvariantCulture),float.Parse(Divs[1], CultureInfo.InvariantCulture),float.Parse(Divs[2], CultureInfo.InvariantCulture));
                            Divs = FStr.Split(',');
                            Facing = new Quaternion(float.Parse(Divs[0], CultureInfo.InvariantCulture), float.Parse(Divs[1], CultureInfo.InvariantCulture), float.Parse(Divs[2], CultureInfo.InvariantCulture), float.Parse(Divs[3], CultureInfo.InvariantCulture));
                            Divs = SStr.Split(',');
                            Scaling = new Vector3(float.Parse(Divs[0], CultureInfo.InvariantCulture), float.Parse(Divs[1], CultureInfo.InvariantCulture), float.Parse(Divs[2], CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            //Break At Commas
                            string[] Data = Route.Split(',');
                            // The short form is a comma list of which only the first two numbers
                            // are used, with z set to 0. With fewer than two fields the location
                            // becomes the origin, and Route is replaced so that the final check
                            // below still treats the location as found.
                            if (Data.Length < 2)
                            {
                                Debug.Log("Invalid Location " + Route);
                                Location = new Vector3(0, 0);
                                Route = "0,0,0";
                            }
                            else
                            {
                                // Each of the first two fields is cut to five characters before
                                // parsing. Example: "12.34567" becomes "12.34".
                                if (Data[0].Length > 5)
                                {
                                    Data[0] = Data[0].Substring(0, 5);
                                }
                                if (Data[1].Length > 5)
                                {
                                    Data[1] = Data[1].Substring(0, 5);
                                }
                              
                                Location = new Vector3(float.Parse(Data[0], CultureInfo.InvariantCulture), float.Parse(Data[1], CultureInfo.InvariantCulture), 0);
                            }
                            // The short form carries no rotation or scale, so identity rotation
                            // and unit scale are used.
                            Facing = Quaternion.identity;
                            Scaling = new Vector3(1, 1, 1);
                        }
                    }
                    if(PropertyType.Value == "MODEL")
                    {
                        // A model property supplies the model id, an optional skin id and an
                        // optional colour. The colour's first character is dropped before
                        // HexToRGB, and bad skin or colour text is ignored.
                        int SkinID = 0;
                        TextureDetail Change = new TextureDetail();
                        foreach (XmlNode E in N)
                        {
                            if(E.Name == "modelid")
                            {
                                ModelID = E.InnerText;
                                Debug.Log("Got A Model ID!");
                            }
                            if(E.Name == "skinid")
                            {
                                try
                                {
                                    SkinID = int.Parse(E.InnerText);
                                }
                                catch
                                {

                                }
                            }
                            if(E.Name == "colour")
                            {
                                try
                                {
                                    Change.Colour = HexToRGB(E.InnerText.Substring(1).ToUpper());
                                }
                                catch
                                {

                                }
                            }
                        }
                        // Only a nonzero skin id queues this colour in TextureList, under that id.
                        if(SkinID != 0)
                        {
                            if (TextureList.ContainsKey(SkinID))
                            {
                                TextureList[SkinID].Add(Change);
                            }
                            else
                            {
                                TextureList.Add(SkinID, new List<TextureDetail>());
                                TextureList[SkinID].Add(Change);
                            }
                        }
                    }
                }
            }

            // Both a model id and a location are needed. Otherwise the first entry of
            // ObjectsPresent is removed, whichever object that is at the moment. An exception
            // anywhere above skips this step and is only logged.
            if (ModelID != "" && Route != "")
            {
                Debug.Log("Loading Object Model # " + ModelID + " For Object " + ObjectID);
            }
            else
            {
                //Failure!
                ObjectsPresent.RemoveAt(0);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
        }
    }

    GameObject FindParent(GameObject G, bool first = true)
    {
        // Walks up from G's parent to the nearest ancestor carrying an Identity; G's own Identity
        // is skipped through the first flag. Returns null when no ancestor has one.
        if ((!first) && (G.GetComponent<Identity>() != null))
        {
            return G;
        }
        if (G.transform.parent != null)
        {
            return FindParent(G.transform.parent.gameObject, false);
        }
        return null;
    }

    public static Identity GetContainingObjectIdentity(GameObject G)
    {
        // Unlike FindParent, this keeps climbing and returns the outermost Identity, falling back
        // to G's own. Example: for Root(Identity) > Pump(Identity) > Bolt, it returns Root's
        // Identity for Bolt, for Pump and for Root. The result is null when none exists.
        Identity Found = G.GetComponent<Identity>();
        Transform Scan = G.transform.parent;
        while (Scan != null)
        {
            Identity ScanID = Scan.gameObject.GetComponent<Identity>();
            if (ScanID != null)
            {
                Found = ScanID;
            }
            Scan = Scan.parent;
        }
        return Found;
    }

    bool FindMemberMeshRenderer(GameObject G)
    {
        // A renderer on G ends the search at G. It counts only if G is not on UnfadedLayer and has
        // no Identity of its own, and G's children are not examined. Without a renderer, the
        // children are searched depth-first and the first hit returns true.
        if (G.GetComponent<MeshRenderer>() != null)
        {
            Identity ID = G.GetComponent<Identity>();   //Make sure we have no uplink - that could cause confusion
            if (G.layer == UnfadedLayer) //DO NOT CONSIDER ANYTHING PART OF SOLO INTERFCE!
            {
                return false;
            }
            if (ID == null)
            {
                return true; //Found one!
            }
            else
            {
                return false; //Part of a larger object we look for separately
            }
        }
        foreach (Transform C in G.transform)
        {
            if (FindMemberMeshRenderer(C.gameObject))
            {
                return true;    //WE FOUND SOMETHING!
            }
        }
      
        return false;    //Not Found
    }

    bool HasValidMeshRenderers(GameObject G)
    {
        // A renderer on the root counts regardless of its layer or Identity. Below the root,
        // FindMemberMeshRenderer excludes independent objects and UnfadedLayer parts.
        if(G.GetComponent<MeshRenderer>())
        {
            return true;
        }
        foreach (Transform C in G.transform)
        {
            if (FindMemberMeshRenderer(C.gameObject))   //Do Not Process Interior Bindings / Child Object Bindings!!!
            {
                return true;
            }
        }
        return false;
    }

    void AddBaseCollider(GameObject G)
    {
        // An existing collider is kept, so calling this again on the same object adds nothing.
        if(G.GetComponent<Collider>() != null)
        {
            return; //Already have one
        }
        if (HasValidMeshRenderers(G))   //Any actual meshes found in the tree
        {
            // With the rotation cleared, the world-space bounds gathered below line up with the
            // object's own axes, so the box fits and can be converted back to local space.
            // Children keep their local rotations, and the original rotation is restored at the
            // end.
            Quaternion OldRotation = G.transform.rotation;  //We need to reset the rotation of this gameobject but the children can keep theirs
            G.transform.rotation = Quaternion.identity;
            List<GameObject> Checking = new List<GameObject>();
            StringBuilder SB = new StringBuilder("Preparing " + G.name + "...\r\n");        //Helps with Diagnostics
            Bounds AABB;
            // The box starts from the root's renderer bounds, or as a zero-size box at the pivot
            // when the root has no renderer.
            MeshRenderer Here = G.GetComponent<MeshRenderer>();
            if(Here != null)
            {
                AABB = new Bounds(Here.bounds.center, Here.bounds.size);        //Copy
            }
            else
            {
                AABB = new Bounds(G.transform.position, Vector3.zero);
            }
            foreach (Transform C in G.transform)    //Immediate Children
            {
                Checking.Add(C.gameObject);         //Check 'em for Mesh Renderers
            }
            int FoundCount = 0;
            while(Checking.Count > 0)               //Normal List Scanning - Encapsulate All Meshes - Minimise Number Of Colliders
            {
                // Descendants are scanned with an explicit stack. Each continue below skips that
                // node's whole subtree, because its children are pushed only at the end of the
                // loop body.
                GameObject HERE = Checking[Checking.Count - 1];     //List is a basic stack
                Checking.RemoveAt(Checking.Count - 1);              //Basic Stack
                Identity ID = HERE.GetComponent<Identity>();        //Sub-objects may be independent
                // A node with an Identity and no Redirect is a separate object and stays out of
                // this box. A node with a Redirect is treated as part of this object.
                if(ID != null && ID.Redirect == null)               //It IS an indepedent object - do not treat as lump here
                {
                    continue;
                }
                if(HERE.layer == UnfadedLayer)                      //Editor Type - Do Not Include!
                {
                    continue;
                }
                MeshRenderer MR = HERE.GetComponent<MeshRenderer>();
                if (MR != null)
                {
                    // Renderers with zero-size bounds are ignored, and so are their descendants.
                    if (MR.bounds.size.sqrMagnitude == 0)
                    {
                       continue;    //Ignore Null Mesh Renderers
                    }
                    // A box with zero width, such as the zero-size start at the pivot, is replaced
                    // instead of extended, so the pivot point does not stretch the box.
                    if (AABB.size.x == 0)
                    {
                        AABB = new Bounds(MR.bounds.center, MR.bounds.size);
                    }
                    else
                    {
                        AABB.Encapsulate(MR.bounds); //Extend Box
                    }
                    SB.Append("  " + "Encapsulating " + HERE.name + " @ " + MR.bounds + "\r\n");
                    FoundCount++;
                }
                foreach(Transform C in HERE.transform)
                {
                    Checking.Add(C.gameObject);         //Check 'em for Mesh Renderers
                }
            }
            BoxCollider BC = G.AddComponent<BoxCollider>();
            // Size and centre are converted from world space to local space, and
            // InverseTransformVector also removes the object's scale. Example: a world size of
            // (2,2,2) on an object scaled by 2 gives a local size of (1,1,1).
            BC.size = G.transform.InverseTransformVector(AABB.size);
            BC.center = G.transform.InverseTransformPoint(AABB.center);
            //Local Forced To Global / Centre Converted From World Position
            Rigidbody RB = G.AddComponent<Rigidbody>();
            RB.isKinematic = true;  //We need the collider active for laser beams to hit, but we don't want anything moving.
            // Restores the rotation. The collider is defined in local space, so it turns with the
            // object.
            G.transform.rotation = OldRotation;
        }
    }
}
