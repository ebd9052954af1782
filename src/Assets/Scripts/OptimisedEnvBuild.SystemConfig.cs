/*
 * Reads a system configuration XML string and turns each property definition into display modes,
 * property-panel gauges, colour and icon lookups, playback profiles and relationship records, then
 * starts loading the environment. LoadSysConfig does all of the parsing. It first gets the
 * DisplayModeBase and TextureHub from the core object and makes sure a PropertyDisplay exists. It
 * then builds one DisplayModeInfo per recognised property type and adds a fixed "Dynamic" mode. It
 * rewrites computed expressions from property IDs to names using Srv.ARDIProperties, and publishes
 * the sorted list to DMode.DisplayModes. Gradient textures and icons are only requested here:
 * coroutines and LoadingIcons entries carry that work on later. PropertyList, Relationships,
 * LoadingIcons and PDisp's analogues and digitals are only appended to here, while the
 * display-mode array and the time profiles are replaced.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class OptimisedEnvBuild : MonoBehaviour {

    /// <summary>
    /// S is the whole XML text. Everything inside the outer try is abandoned at the first uncaught
    /// exception, which is then logged. Properties processed before that point stay in PropertyList
    /// and PDisp. The code after the catch still runs, so ConfigLoaded becomes true and environment
    /// loading starts even when parsing stopped early.
    /// </summary>
    private void LoadSysConfig(string S) {

        // Unity's GetComponent returns null when the component is absent. Both components are only
        // dereferenced inside the try, so a missing one ends up as a logged exception instead of
        // leaving the method.
        DisplayModeBase DMode = DataCore.GetCore().GetComponent<DisplayModeBase>();
        TextureHub Thub = DataCore.GetCore().GetComponent<TextureHub>();

        XmlDocument Doc = new XmlDocument();
        // With no resolver, the parser does not fetch external resources such as DTDs or entities
        // that the document refers to.
        Doc.XmlResolver = null;
        try {
            // Text that is not well-formed XML throws here, and the outer catch then skips
            // straight to the environment request.
            Doc.LoadXml(S);
            // Collects only the modes built in this call. It replaces DMode.DisplayModes as a
            // whole at the end, so modes from an earlier load are not kept.
            List<DisplayModeInfo> DisplayModeList = new List<DisplayModeInfo>();

            // PDisp is a field and is reused when the component already exists. Gauges added by
            // earlier loads therefore remain, which is what the duplicate check on digitals below
            // relies on.
            PDisp = DataCore.GetCore().GetComponent<PropertyDisplay>();
            if (PDisp == null) {
                PDisp = DataCore.GetCore().AddComponent<PropertyDisplay>();
            }

            // Matches every <property> element at any depth. The name, type and id attributes are
            // required. The attribute indexer gives null for a missing one, so .Value throws, and
            // a non-integer id makes int.Parse throw; either case ends the whole load.
            foreach (XmlNode PropDef in Doc.GetElementsByTagName("property")) {
                PropertyInfo PInfo = new PropertyInfo();
                PInfo.Name = PropDef.Attributes["name"].Value;
                PInfo.TypeName = PropDef.Attributes["type"].Value;
                PInfo.ID = int.Parse(PropDef.Attributes["id"].Value);
                // Recorded for every property, even when its type matches none of the branches
                // below.
                PropertyList.Add(PInfo);

                // Only the MEASUREMENT branch uses style. An absent attribute falls through to the
                // normal analogue style.
                string style = "default";
                var StyleAttr = PropDef.Attributes.GetNamedItem("style");
                if (StyleAttr != null) {
                    style = StyleAttr.Value;
                }

                // The type branches are separate if statements with exact, case-sensitive
                // comparisons. A type such as "measurement" in lower case therefore gets only its
                // PropertyList entry.
                if (PropDef.Attributes["type"].Value == "MEASUREMENT") {
                    //  This is a variable scaled numeric value, which will be mapped to a material
                    DisplayModeInfo DMI = new DisplayModeInfo();
                    DMI.Name = PropDef.Attributes["name"].Value;
                    DMI.Title = PropDef.Attributes["name"].Value;
                    DMI.ReplaceOthers = true;
                    DMI.DefaultRange = new Vector2(0.0f, 100.0f);
                    DMI.ScaleImage = ScaleZeroBased;
                    DMI.DifferentialScaleImage = ScaleDifferential;
                    DMI.Style = DisplayModeInfo.ViewStyle.plain;
                    DMI.Overlay = DisplayModeInfo.OverlayMode.scale;
                    DMI.RangeStyle = DisplayModeInfo.RangeType.floating;
                    // Instantiate clones the shared default material, so renaming it or setting
                    // textures on this mode leaves DMode.DefaultVariableMaterial untouched.
                    DMI.VariableMaterial = Object.Instantiate(DMode.DefaultVariableMaterial);
                    DMI.VariableMaterial.name = DMI.Name + " Material";
                    DMI.Hotkey = KeyCode.None;

                    // Overwrites the 0–100 set above with 0–0. A <range> child or the level branch
                    // below may replace it.
                    DMI.DefaultRange = new Vector2(0.0F, 0.0F);

                    try {
                        // A missing "menu" attribute makes .Value throw, and the empty catch
                        // treats that as shown in the menu. Only the exact text "false" marks the
                        // mode LowPriority.
                        if (PropDef.Attributes["menu"].Value == "false") {
                            DMI.LowPriority = true;
                        }
                    }
                    catch { }

                    // Case-insensitive substring test. For example, "Tank Level" lower-cases to
                    // "tank level", IndexOf returns 5, and the branch runs. Such modes use the
                    // shared LevelMaterial pair (not clones) and its _Response texture as the
                    // scale image. They also get a locked 0–100 range, and style is forced to
                    // "level", overriding any style attribute.
                    if (DMI.Name.ToLower().IndexOf("level") != -1) {
                        DMI.DifferentialMaterial = Object.Instantiate(DMode.DefaultVariableMaterial);
                        DMI.VariableMaterial = LevelMaterial;
                        DMI.VariableMaterialUV2 = LevelMaterialUV2;
                        DMI.ScaleImage = ((Texture2D)LevelMaterial.GetTexture("_Response"));
                        // Because of lockedrange, the range check further down skips every <range>
                        // child of this property, so the 0–100 range set here is the one that
                        // remains.
                        DMI.RangeStyle = DisplayModeInfo.RangeType.lockedrange;
                        DMI.DefaultRange = new Vector2(0.0f, 100.0f);
                        style = "level";
                    }

                    // Every MEASUREMENT property gets exactly one analogue, appended with no check
                    // for an existing ID. Loading a second config into the same PropertyDisplay
                    // therefore adds a second entry for a repeated ID.
                    PropertyDisplay.Analogue A = new PropertyDisplay.Analogue();
                    A.ID = PInfo.ID;
                    A.Colour = Color.cyan;
                    A.Name = PropDef.Attributes["name"].Value;
                    // Only "level" and "flow" select special styles; any other text, including the
                    // "default" fallback, gives normal.
                    switch (style) {
                        case "level":
                            A.Style = PropertyDisplay.Analogue.AStyle.level;
                            break;
                        case "flow":
                            A.Style = PropertyDisplay.Analogue.AStyle.flow;
                            break;
                        default:
                            A.Style = PropertyDisplay.Analogue.AStyle.normal;
                            break;
                    }

                    PDisp.Analogues.Add(A);

                    // Only children of <display> elements are read, and every other child element
                    // of the property is ignored. The feature tests below are independent if
                    // statements, so each child is matched against every name.
                    foreach (XmlNode PropMode in PropDef.ChildNodes) {
                        if (PropMode.Name == "display") {
                            foreach (XmlNode Feature in PropMode.ChildNodes) {
                                if (Feature.Name == "option") {
                                    string Key = Feature.Attributes["name"].Value;
                                    // Only an option named "fadeother" with value "false" has an
                                    // effect, and other option names are ignored. A missing value
                                    // attribute on such an option throws and ends the load.
                                    if ((Key == "fadeother") && (Feature.Attributes["value"].Value == "false")) {
                                        DMI.ReplaceOthers = false;
                                    }
                                }

                                // The gradient texture is produced by a coroutine that runs after
                                // this method. It gets only the mode name and the raw stops
                                // string, so the coroutine has to match the texture to the mode by
                                // that name.
                                if (Feature.Name == "gradient") {
                                    object[] Args = new object[2];
                                    Args[0] = DMI.Name;
                                    Args[1] = Feature.Attributes["stops"].Value;
                                    try {
                                        StartCoroutine(RequestScaleTexture(Args));
                                    }
                                    catch (System.Exception e) {
                                        Debug.Log(e.Message);
                                    }
                                }

                                // Same as the gradient case, but the stops feed the differential
                                // scale texture coroutine.
                                if (Feature.Name == "diffgradient") {
                                    object[] Args = new object[2];
                                    Args[0] = DMI.Name;
                                    Args[1] = Feature.Attributes["stops"].Value;
                                    try {
                                        StartCoroutine(RequestDiffScaleTexture(Args));
                                    }
                                    catch (System.Exception e) {
                                        Debug.Log(e.Message);
                                    }
                                }

                                if (Feature.Name == "minrange") {
                                    try {
                                        // Empty or non-numeric text does not end the load; it sets
                                        // MinRange to 0 instead.
                                        DMI.MinRange = float.Parse(Feature.InnerText);
                                    }
                                    catch {
                                        DMI.MinRange = 0.0F;
                                    }

                                }

                                // Only the exact text "0" clears InvertNegative. Any other text
                                // leaves DisplayModeInfo's own default in place.
                                if ((Feature.Name == "invert") && (Feature.InnerText == "0")) {
                                    DMI.InvertNegative = false;
                                }

                                // The type attribute chooses how min and max are read. For
                                // example, type="fixed" min="10" max="50" gives DefaultRange (10,
                                // 50) with fixedrange. A fixed range with min or max missing
                                // throws and ends the load, while the zerobased, zerocenter and
                                // floating parses are wrapped so that a failure keeps the previous
                                // range.
                                if ((Feature.Name == "range") && (DMI.RangeStyle != DisplayModeInfo.RangeType.lockedrange)) {
                                    string Type = Feature.Attributes["type"].Value;
                                    if (Type == "fixed") {
                                        DMI.DefaultRange = new Vector2(float.Parse(Feature.Attributes["min"].Value), float.Parse(Feature.Attributes["max"].Value));
                                        DMI.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                                    }

                                    if (Type == "locked") {
                                        DMI.DefaultRange = new Vector2(float.Parse(Feature.Attributes["min"].Value), float.Parse(Feature.Attributes["max"].Value));
                                        DMI.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                                    }

                                    if (Type == "zerobased") {
                                        // The style switches to zeroup before the parse, so it
                                        // applies even when min or max cannot be read.
                                        DMI.RangeStyle = DisplayModeInfo.RangeType.zeroup;
                                        try {
                                            DMI.DefaultRange = new Vector2(float.Parse(Feature.Attributes["min"].Value), float.Parse(Feature.Attributes["max"].Value));
                                        }
                                        catch { }
                                    }

                                    if (Type == "zerocenter") {
                                        DMI.RangeStyle = DisplayModeInfo.RangeType.zerocenter;
                                        try {
                                            // Only max is read, mirrored around zero; for example,
                                            // max="20" gives (-20, 20). Any min attribute is
                                            // ignored.
                                            DMI.DefaultRange = new Vector2(-float.Parse(Feature.Attributes["max"].Value), float.Parse(Feature.Attributes["max"].Value));
                                        }
                                        catch { }
                                    }

                                    // The style stays floating from the defaults above, and only
                                    // the numbers change when both parse.
                                    if (Type == "floating") {
                                        try {
                                            DMI.DefaultRange = new Vector2(float.Parse(Feature.Attributes["min"].Value), float.Parse(Feature.Attributes["max"].Value));
                                        }
                                        catch { }
                                    }
                                }

                            }
                        }
                    }

                    // Added after every child has been applied, so the list holds the final
                    // settings. Texture coroutines started above still refer to the mode only by
                    // name.
                    DisplayModeList.Add(DMI);
                }

                if (PropDef.Attributes["type"].Value == "ENUM") {
                    //  This is an enumerated-value display
                    //  Build a DMI for the system, and Draw the texture over the top
                    DisplayModeInfo DMI = new DisplayModeInfo();
                    // ENUM modes start with a discrete material and a fixed 0–10 range. The enum
                    // attribute below can replace that range, and colours come either from <value>
                    // children or from generated defaults.
                    DMI.Name = PropDef.Attributes["name"].Value;
                    DMI.Title = PropDef.Attributes["name"].Value;
                    DMI.ReplaceOthers = true;
                    DMI.DefaultRange = new Vector2(0.0f, 100.0f);
                    DMI.ScaleImage = ScaleZeroBased;
                    DMI.DifferentialScaleImage = ScaleDifferential;
                    DMI.Style = DisplayModeInfo.ViewStyle.plain;
                    DMI.Overlay = DisplayModeInfo.OverlayMode.scale;
                    DMI.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                    DMI.VariableMaterial = Object.Instantiate(DMode.DefaultDiscreteMaterial);
                    DMI.Hotkey = KeyCode.None;

                    DMI.DefaultRange = new Vector2(0.0F, 10.0F);

                    try {
                        if (PropDef.Attributes["menu"].Value == "false") {
                            DMI.LowPriority = true;
                        }
                    }
                    catch { }

                    foreach (XmlNode PropMode in PropDef.ChildNodes) {
                        if (PropMode.Name == "display") {

                            foreach (XmlNode Feature in PropMode.ChildNodes) {
                                if (Feature.Name == "option") {
                                    string Key = Feature.Attributes["name"].Value;
                                    if ((Key == "fadeother") && (Feature.Attributes["value"].Value == "false")) {
                                        DMI.ReplaceOthers = false;
                                    }
                                }

                                // Each <value> child gives one colour, and optionally an icon, to
                                // a set of enum IDs. LabelMap is rebuilt from the property's enum
                                // attribute for every such child. That attribute is split on '^'
                                // into "ids=label" entries, and entries without '=' are skipped.
                                if (Feature.Name == "value") {
                                    Dictionary<int, string> LabelMap = new Dictionary<int, string>();
                                    string[] Family = PropDef.Attributes["enum"].Value.Split('^');
                                    foreach (string Member in Family) {
                                        string[] P = Member.Split('=');
                                        if (P.Length > 1) {
                                            // When EnumRange yields one element it is a single ID;
                                            // otherwise the first two elements are inclusive
                                            // bounds. For example, bounds 3 and 5 map IDs 3, 4 and
                                            // 5 to the same label.
                                            string[] el = EnumRange(P[0]);
                                            int ID = 0;
                                            int maxID = 0;
                                            if (el.Length == 1) {
                                                ID = int.Parse(el[0]);
                                                maxID = ID;
                                            }
                                            else {
                                                ID = int.Parse(el[0]);
                                                maxID = int.Parse(el[1]);
                                            }

                                            for (int q = ID; q <= maxID; q++) {
                                                // Dictionary.Add throws on an ID that is already
                                                // present, so overlapping enum entries end the whole
                                                // load. Only the text between the first and second
                                                // '=' is used as the label.
                                                LabelMap.Add(q, P[1]);
                                            }
                                        }
                                    }

                                    //  Collect the current colour for this value
                                    if (DMI.ColourLookup == null) {
                                        DMI.ColourLookup = new ColourLookupTable();
                                    }
                                    // The value and colour attributes are required. Value is a
                                    // comma-separated list of IDs or ranges, and colour is
                                    // upper-cased and passed whole to HexToRGB, whereas the STATUS
                                    // and relationship colours drop their first character first.
                                    string LabelValue = Feature.Attributes["value"].Value;
                                    string LabelColour = Feature.Attributes["colour"].Value;
                                    Color MFC = HexToRGB(LabelColour.ToUpper());
                                    string[] V = LabelValue.Split(',');
                                    // The icon attribute is optional, and IconLookup is created
                                    // only when it is present. The icons are not set here; each ID
                                    // is queued in LoadingIcons together with its texture request.
                                    var Icon = Feature.Attributes.GetNamedItem("icon");
                                    if (Icon != null) {
                                        if(DMI.IconLookup == null) {
                                            DMI.IconLookup = new IconLookupTable();
                                        }
                                    }
                                    foreach (string Value in V) {
                                        Family = EnumRange(Value);
                                        // Single-ID path: a non-integer or an ID missing from
                                        // LabelMap throws inside this try, and only that one value
                                        // is silently skipped. The continue stops it reaching the
                                        // range code.
                                        if (Family.Length == 1) {
                                            try {
                                                int ID = 0;
                                                ID = int.Parse(Family[Family.Length - 1]);
                                                DMI.ColourLookup.Set(ID, LabelMap[ID], MFC);
                                                if (Icon != null) {
                                                    TextureHub.Request Tex = Thub.GetTexture(Icon.Value);
                                                    LoadingIcons.Add(new LoadingIcon(ref DMI, ID, ref Tex));
                                                }
                                            }
                                            catch { }

                                            continue;
                                        }

                                        // Range path, with no inner try: a bound that does not
                                        // parse, or any ID in the span that is missing from
                                        // LabelMap, throws and ends the whole load.
                                        int from = int.Parse(Family[0]);
                                        int to = int.Parse(Family[1]);
                                        for (int ID = from; ID <= to; ID++) {
                                            DMI.ColourLookup.Set(ID, LabelMap[ID], MFC);
                                        }
                                        if (Icon != null) {
                                            // One texture request is shared by every ID in the
                                            // range, while the single-ID path makes its own
                                            // request per ID.
                                            TextureHub.Request Tex = Thub.GetTexture(Icon.Value);
                                            for (int ID = from; ID <= to; ID++) {
                                                LoadingIcons.Add(new LoadingIcon(ref DMI, ID, ref Tex));
                                            }
                                        }
                                    }

                                }

                                // This block sits inside the feature loop, so it runs again for
                                // every child of <display>, whatever its name, and recomputes the
                                // same result from the enum attribute. It never runs for a
                                // property with no children under <display>.
                                if (PropDef.Attributes.GetNamedItem("enum") != null) {
                                // The sentinels stay in place when no entry contains '=', which
                                // leaves DefaultRange at (99999, -99999).
                                float MinID = 99999;
                                float MaxID = -99999;
                                foreach (string SubValue in PropDef.Attributes["enum"].Value.Split('^')) {
                                    string[] SubValueParts = SubValue.Split('=');
                                    if (SubValueParts.Length > 1) {
                                        string[] el = EnumRange(SubValueParts[0]);
                                        float idval = 0.0f;
                                        if (el.Length > 1) {
                                            // Each entry counts only the last element EnumRange
                                            // returns. For example, entries giving 0, 3 and 7
                                            // produce DefaultRange (0, 7).
                                            idval = float.Parse(el[el.Length - 1]);
                                        }
                                        else {
                                            idval = float.Parse(el[el.Length - 1]);
                                        }

                                        if (idval < MinID) {
                                            MinID = idval;
                                        }

                                        if (idval > MaxID) {
                                            MaxID = idval;
                                        }
                                    }
                                }

                                DMI.DefaultRange = new Vector2(MinID, MaxID);
                                }

                            }
                        }

                    }

                    //  If this is a discrete scaled property, and there are no colours defined
                    //  then we create some defaults based on the position of the value with the 
                    //  numeric range
                    if (DMI.ColourLookup == null) {
                        // p advances for every enum entry, including ones without '=', so the
                        // default colour follows entry position. The third entry, for example,
                        // gets GetDefaultColor(2). Labels come straight from the entry text, with
                        // no LabelMap.
                        DMI.ColourLookup = new ColourLookupTable();
                        int p = 0;
                        if (PropDef.Attributes.GetNamedItem("enum") != null) {
                            foreach (string SubValue in PropDef.Attributes["enum"].Value.Split('^')) {
                                Color32 DC = ColourLookupTable.GetDefaultColor(p);
                                p++;
                                string[] SubValueParts = SubValue.Split('=');
                                if (SubValueParts.Length > 1) {
                                    string[] el = EnumRange(SubValueParts[0]);

                                    if (el.Length > 1) {
                                        int from = int.Parse(el[0]);
                                        int to = int.Parse(el[1]);
                                        for (int idval = from; idval <= to; idval++) {
                                            DMI.ColourLookup.Set(idval, SubValueParts[1], DC);
                                        }
                                    }
                                    else {
                                        int idval = 0;
                                        idval = int.Parse(el[el.Length - 1]);
                                        DMI.ColourLookup.Set(idval, SubValueParts[1], DC);
                                    }
                                }
                            }
                        }
                    }

                    // Both paths above leave ColourLookup non-null, so every ENUM mode ends with
                    // no scale image and no overlay.
                    if (DMI.ColourLookup != null) {
                        DMI.ScaleImage = null;
                        DMI.Overlay = DisplayModeInfo.OverlayMode.none;
                    }

                    DisplayModeList.Add(DMI);
                }

                if (PropDef.Attributes["type"].Value == "LOOKUP") {
                    // LOOKUP and TEXT modes are built the same way: a discrete material, the text
                    // range style and a 0–1 range. No child elements are read for either type;
                    // only the menu attribute is.
                    DisplayModeInfo DMI = new DisplayModeInfo();
                    DMI.Name = PropDef.Attributes["name"].Value;
                    DMI.Title = PropDef.Attributes["name"].Value;
                    DMI.ReplaceOthers = true;
                    DMI.DefaultRange = new Vector2(0.0f, 1.0f);
                    DMI.ScaleImage = ScaleZeroBased;
                    DMI.DifferentialScaleImage = ScaleDifferential;
                    DMI.Style = DisplayModeInfo.ViewStyle.plain;
                    DMI.Overlay = DisplayModeInfo.OverlayMode.none;
                    DMI.RangeStyle = DisplayModeInfo.RangeType.text;
                    DMI.VariableMaterial = Object.Instantiate(DMode.DefaultDiscreteMaterial);
                    DMI.Hotkey = KeyCode.None;

                    DMI.DefaultRange = new Vector2(0.0F, 1.0F);
                    try {
                        if (PropDef.Attributes["menu"].Value == "false") {
                            DMI.LowPriority = true;
                        }
                    }
                    catch { }

                    DisplayModeList.Add(DMI);
                }

                if (PropDef.Attributes["type"].Value == "TEXT") {
                    // Set up exactly like LOOKUP, with the text range style and no child parsing.
                    DisplayModeInfo DMI = new DisplayModeInfo();
                    DMI.Name = PropDef.Attributes["name"].Value;
                    DMI.Title = PropDef.Attributes["name"].Value;
                    DMI.ReplaceOthers = true;
                    DMI.DefaultRange = new Vector2(0.0f, 1.0f);
                    DMI.ScaleImage = ScaleZeroBased;
                    DMI.DifferentialScaleImage = ScaleDifferential;
                    DMI.Style = DisplayModeInfo.ViewStyle.plain;
                    DMI.Overlay = DisplayModeInfo.OverlayMode.none;
                    DMI.RangeStyle = DisplayModeInfo.RangeType.text;
                    DMI.VariableMaterial = Object.Instantiate(DMode.DefaultDiscreteMaterial);
                    DMI.Hotkey = KeyCode.None;

                    DMI.DefaultRange = new Vector2(0.0F, 1.0F);
                    try {
                        if (PropDef.Attributes["menu"].Value == "false") {
                            DMI.LowPriority = true;
                        }
                    }
                    catch { }

                    DisplayModeList.Add(DMI);
                }

                if (PropDef.Attributes["type"].Value == "COMP") {
                    //  This is a computed value
                    DisplayModeInfo DMI = new DisplayModeInfo();
                    DMI.Name = PropDef.Attributes["name"].Value;
                    DMI.Title = PropDef.Attributes["name"].Value;
                    DMI.ReplaceOthers = true;
                    DMI.DefaultRange = new Vector2(0.0f, 1.0f);
                    DMI.ScaleImage = ScaleZeroBased;
                    DMI.DifferentialScaleImage = ScaleDifferential;
                    DMI.Style = DisplayModeInfo.ViewStyle.plain;
                    DMI.Overlay = DisplayModeInfo.OverlayMode.scale;
                    DMI.RangeStyle = DisplayModeInfo.RangeType.floating;
                    DMI.VariableMaterial = Object.Instantiate(DMode.DefaultVariableMaterial);
                    DMI.VariableMaterial.name = PropDef.Attributes["name"].Value + " Vision Material";
                    DMI.DifferentialMaterial = Object.Instantiate(DMode.DefaultVariableMaterial);
                    DMI.DifferentialMaterial.SetTexture("_Response", DMode.DefaultDiffScale);
                    DMI.DifferentialMaterial.name = PropDef.Attributes["name"].Value + " Diff Material";
                    DMI.Hotkey = KeyCode.None;

                    DMI.DefaultRange = new Vector2(0.0F, 100.0F);
                    DMI.LowPriority = false;


                    try {
                        // A missing function attribute is ignored and leaves Expression as
                        // DisplayModeInfo initialised it. The rewrite loop further down only
                        // touches modes whose Expression is not null.
                        DMI.Expression = PropDef.Attributes["function"].Value;
                    }
                    catch { }


                    foreach (XmlNode PropMode in PropDef.ChildNodes) {
                        if (PropMode.Name == "display") {
                            foreach (XmlNode Feature in PropMode.ChildNodes) {
                                if (Feature.Name == "option") {
                                    string Key = Feature.Attributes["name"].Value;
                                    if ((Key == "fadeother") && (Feature.Attributes["value"].Value == "false")) {
                                        DMI.ReplaceOthers = false;
                                    }
                                }

                                if (Feature.Name == "gradient") {
                                    object[] Args = new object[2];
                                    Args[0] = DMI.Name;
                                    Args[1] = Feature.Attributes["stops"].Value;
                                    try {
                                        StartCoroutine(RequestScaleTexture(Args));
                                    }
                                    catch (System.Exception e) {
                                        Debug.Log(e.Message);
                                    }
                                }

                                if (Feature.Name == "diffgradient") {
                                    object[] Args = new object[2];
                                    Args[0] = DMI.Name;
                                    Args[1] = Feature.Attributes["stops"].Value;
                                    try {
                                        StartCoroutine(RequestDiffScaleTexture(Args));
                                    }
                                    catch (System.Exception e) {
                                        Debug.Log(e.Message);
                                    }
                                }

                                if (Feature.Name == "minrange") {
                                    try {
                                        DMI.MinRange = float.Parse(Feature.InnerText);
                                    }
                                    catch {
                                        DMI.MinRange = 0.0F;
                                    }

                                }

                                if ((Feature.Name == "invert") && (Feature.InnerText == "0")) {
                                    DMI.InvertNegative = false;
                                }

                                // Same range rules as MEASUREMENT, except that no "locked" type is
                                // handled here, so such a range child leaves the floating defaults
                                // unchanged.
                                if ((Feature.Name == "range") && (DMI.RangeStyle != DisplayModeInfo.RangeType.lockedrange)) {
                                    string Type = Feature.Attributes["type"].Value;
                                    if (Type == "fixed") {
                                        DMI.DefaultRange = new Vector2(float.Parse(Feature.Attributes["min"].Value), float.Parse(Feature.Attributes["max"].Value));
                                        DMI.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                                    }

                                    if (Type == "zerobased") {
                                        DMI.RangeStyle = DisplayModeInfo.RangeType.zeroup;
                                        try {
                                            DMI.DefaultRange = new Vector2(float.Parse(Feature.Attributes["min"].Value), float.Parse(Feature.Attributes["max"].Value));
                                        }
                                        catch { }
                                    }

                                    if (Type == "zerocenter") {
                                        DMI.RangeStyle = DisplayModeInfo.RangeType.zerocenter;
                                        try {
                                            DMI.DefaultRange = new Vector2(-float.Parse(Feature.Attributes["max"].Value), float.Parse(Feature.Attributes["max"].Value));
                                        }
                                        catch { }
                                    }

                                    if (Type == "floating") {
                                        try {
                                            DMI.DefaultRange = new Vector2(float.Parse(Feature.Attributes["min"].Value), float.Parse(Feature.Attributes["max"].Value));
                                        }
                                        catch { }
                                    }

                                }

                                
                            }
                        }

                    }
                    try {
                        // Read after the children are processed. The children never set
                        // LowPriority, so this yields the same result as reading it first.
                        if (PropDef.Attributes["menu"].Value == "false") {
                            DMI.LowPriority = true;
                        }
                    }
                    catch { }

                    DisplayModeList.Add(DMI);
                }

                if (PropDef.Attributes["type"].Value == "STATUS") {
                    // STATUS is a two-state property, with 0 and 1 as its values. Everything from
                    // building the digital to adding the mode sits in one try with an empty catch.
                    // A failure there, such as a missing zero or one attribute on <colours> or
                    // <icons>, drops this mode without a log entry, while loading continues.
                    DisplayModeInfo DMI = new DisplayModeInfo();
                    DMI.Name = PropDef.Attributes["name"].Value;
                    DMI.Title = PropDef.Attributes["name"].Value;
                    DMI.ReplaceOthers = true;
                    DMI.DefaultRange = new Vector2(0.0f, 1.0f);
                    DMI.ScaleImage = ScaleZeroBased;
                    DMI.DifferentialScaleImage = ScaleDifferential;
                    DMI.Style = DisplayModeInfo.ViewStyle.plain;
                    DMI.Overlay = DisplayModeInfo.OverlayMode.scale;
                    DMI.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                    DMI.VariableMaterial = Object.Instantiate(DMode.DefaultDiscreteMaterial);
                    DMI.Hotkey = KeyCode.None;

                    DMI.DefaultRange = new Vector2(0.0F, 1.0F);
                    try {
                        if (PropDef.Attributes["menu"].Value == "false") {
                            DMI.LowPriority = true;
                        }
                    }
                    catch { }

                    //  Generate a digital in the property display for this, so it shows up as a
                    //  status
                    

                    try {
                        PropertyDisplay.Digital Dg = new PropertyDisplay.Digital();
                        Dg.ID = int.Parse(PropDef.Attributes["id"].Value);
                        // Matches against digitals already in PDisp, which can come from an
                        // earlier load. When the ID is found, the display children are not read at
                        // all, so the mode falls back to the blue and cyan defaults and queues no
                        // icons.
                        bool found = false;
                        foreach (var item in PDisp.Digitals) {
                            if (item.ID == Dg.ID) {
                                found = true;
                                break;
                            }
                        }

                        if (found == false) {
                            foreach (XmlNode PropMode in PropDef.ChildNodes) {
                                if (PropMode.Name == "display") {
                                    foreach (XmlNode Feature in PropMode.ChildNodes) {
                                        if (Feature.Name == "colours") {
                                            // Substring(1) drops the first character before the
                                            // hex digits are upper-cased. An empty attribute makes
                                            // Substring throw, which drops the mode.
                                            Dg.Zero = HexToRGB(Feature.Attributes["zero"].Value.Substring(1).ToUpper());
                                            Dg.One = HexToRGB(Feature.Attributes["one"].Value.Substring(1).ToUpper());

                                            DMI.ColourLookup = new ColourLookupTable();
                                            // The labels for 0 and 1 come from the property's own
                                            // zero and one attributes, falling back to the text
                                            // "0" and "1".
                                            string ZV = "0";
                                            var ZVI = PropDef.Attributes.GetNamedItem("zero");
                                            if (ZVI != null) {
                                                ZV = ZVI.Value;
                                            }
                                            
                                            DMI.ColourLookup.Set(0, ZV, Dg.Zero);
                                            
                                            ZV = "1";
                                            ZVI = PropDef.Attributes.GetNamedItem("one");
                                            if (ZVI != null) {
                                                ZV = ZVI.Value;
                                            }
                                            
                                            DMI.ColourLookup.Set(1, ZV, Dg.One);
                                            
                                        }

                                        if (Feature.Name == "icons") {
                                            if (DMI.IconLookup == null) {
                                                DMI.IconLookup = new IconLookupTable();
                                            }

                                            // An empty icon attribute skips the request for that
                                            // state. A missing attribute throws instead and drops
                                            // the mode.
                                            if (Feature.Attributes["zero"].Value != "") {
                                                TextureHub.Request ZeroTex = Thub.GetTexture(Feature.Attributes["zero"].Value);
                                                LoadingIcons.Add(new LoadingIcon(ref DMI, 0, ref ZeroTex));
                                            }

                                            if (Feature.Attributes["one"].Value != "") {
                                                TextureHub.Request OneTex = Thub.GetTexture(Feature.Attributes["one"].Value);
                                                LoadingIcons.Add(new LoadingIcon(ref DMI, 1, ref OneTex));
                                            }
                                        }

                                        if (Feature.Name == "verings") {
                                            // The when attribute must be an integer, or the mode
                                            // is dropped.
                                            Dg.RingMode = int.Parse(Feature.Attributes["when"].Value);
                                        }
                                        
                                    }
                                }
                            }
                            PDisp.Digitals.Add(Dg);
                        }
                        // Fallback for a STATUS property with no <colours> child, or whose digital
                        // already existed: blue for 0 and cyan for 1.
                        if (DMI.ColourLookup == null) {
                            DMI.ColourLookup = new ColourLookupTable();
                            string ZV = "0";
                            var ZVI = PropDef.Attributes.GetNamedItem("zero");
                            if (ZVI != null) {
                                ZV = ZVI.Value;
                            }

                            DMI.ColourLookup.Set(0, ZV, Color.blue);

                            ZV = "1";
                            ZVI = PropDef.Attributes.GetNamedItem("one");
                            if (ZVI != null) {
                                ZV = ZVI.Value;
                            }

                            DMI.ColourLookup.Set(1, ZV, Color.cyan);
                            
                        }
                        // As with ENUM, the colour lookup replaces the scale image and overlay.
                        DMI.ScaleImage = null;
                        DMI.Overlay = DisplayModeInfo.OverlayMode.none;
                        DisplayModeList.Add(DMI);
                    }
                    catch { }

                }

            }

            //  Extras
            //  The dynamic node gives a submode to Direct and Centric so we can invert polarity safely
            DisplayModeInfo DynMode = new DisplayModeInfo();
            // Added on every load, whatever the document holds, and registered as a sub-mode of
            // its own name.
            DynMode.Name = "Dynamic";
            DynMode.Title = "Dynamic";
            DynMode.ReplaceOthers = true;
            DynMode.DefaultRange = new Vector2(0.0f, 1.0f);
            DynMode.ScaleImage = ScaleZeroBased;
            DynMode.DifferentialScaleImage = ScaleDifferential;
            DynMode.Style = DisplayModeInfo.ViewStyle.plain;
            DynMode.Overlay = DisplayModeInfo.OverlayMode.scale;
            DynMode.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
            DynMode.VariableMaterial = Object.Instantiate(DMode.DefaultDiscreteMaterial);
            DynMode.Hotkey = KeyCode.None;

            DynMode.DefaultRange = new Vector2(0.0F, 1.0F);
            DynMode.SubModeOf = "Dynamic";
            DisplayModeList.Add(DynMode);

            // Expression is read as "id1|id2|rest". The two numeric IDs are swapped for the names
            // of matching server properties, and an unmatched ID keeps its number. For example,
            // with 12 named "Flow In" and 15 unmatched, "12|15|+" becomes "Flow In|15|+". Fewer
            // than three parts throw at P[2] and end the load, and any parts after the third are
            // dropped.
            foreach (DisplayModeInfo DMI in DisplayModeList) {
                if (DMI.Expression != null) {
                    string[] P = DMI.Expression.Split('|');
                    int ID1 = int.Parse(P[0]);
                    int ID2 = int.Parse(P[1]);
                    // Srv.ARDIProperties has to be filled before this runs, or every expression
                    // keeps its numeric IDs.
                    foreach (ARDIServer.Prop item in Srv.ARDIProperties) {
                        if(item.ID == ID1) {
                            P[0] = item.Name;
                        }

                        if (item.ID == ID2) {
                            P[1] = item.Name;
                        }
                    }

                    DMI.Expression = P[0] + "|" + P[1] + "|" + P[2];
                }
            }

            // List.Sort with no comparer uses DisplayModeInfo's own comparison, so its ordering
            // decides the order of the published DisplayModes array.
            DisplayModeList.Sort();
            DMode.DisplayModes = DisplayModeList.ToArray();
            try {
                // Init failures are swallowed so that profiles and relationships still load.
                PDisp.Init();
            }
            catch { }

            // Profiles are cleared and rebuilt, unlike PropertyList and Relationships, which only
            // grow. ProfilesLoaded is called only after every profile has been added.
            TimeControl.ClearProfiles();
            foreach (XmlNode Prof in Doc.GetElementsByTagName("profile")) {
                // The name, id and port attributes are required. GetNamedItem returns null for a
                // missing one, which throws and ends the rest of the load.
                TimeControl.AddProfile(Prof.Attributes.GetNamedItem("name").Value, int.Parse(Prof.Attributes.GetNamedItem("id").Value), int.Parse(Prof.Attributes.GetNamedItem("port").Value));
            }
            TimeControl.ProfilesLoaded();

            foreach (XmlNode PropDef in Doc.GetElementsByTagName("relationship")) {
                RelationInfo RInfo = new RelationInfo();
                // The id, name, upname, downname, passes and type attributes are required, and a
                // missing one ends the load.
                RInfo.ID = int.Parse(PropDef.Attributes["id"].Value);
                RInfo.Name = PropDef.Attributes["name"].Value;
                RInfo.UpName = PropDef.Attributes["upname"].Value;
                RInfo.DownName = PropDef.Attributes["downname"].Value;
                RInfo.Passes = PropDef.Attributes["passes"].Value;
                RInfo.TypeName = PropDef.Attributes["type"].Value;
                RInfo.Energy = false;
                try {
                    // The first character is dropped as in STATUS. A missing, empty or unusable
                    // colour falls back to white.
                    RInfo.Colour = HexToRGB(PropDef.Attributes["colour"].Value.Substring(1).ToUpper());
                }
                catch {
                    RInfo.Colour = Color.white;
                }

                try {
                    // Energy depends only on whether the attribute exists, so energy="false" still
                    // sets it to true.
                    if (PropDef.Attributes.GetNamedItem("energy") != null) {
                        RInfo.Energy = true;
                    }
                }
                catch {
                    Debug.LogError("Something Here Didn't Work");
                }


                Relationships.Add(RInfo);

            }

        }
        catch(System.Exception E) {
            Debug.Log("Exception - " + E.Message + " / " + E.StackTrace);
        }

        // Set after the try/catch, so it is true even when parsing stopped part-way.
        ConfigLoaded = true;

        ConnectionDetails.SetMessage("Loading Environment");
        VEText.text = "Loading Environment";
        object[] args = new object[1];
        args[0] = AroundAsset;
        // Environment loading starts only after the configuration pass, so it sees whatever modes
        // and relationships were loaded before any failure.
        StartCoroutine(RequestEnvironmentDetails());
    }

    /// <summary>
    /// Maps 0–15 to one upper-case hex digit; for example, 11 gives "B". Values outside 0–15 make
    /// the string indexer throw IndexOutOfRangeException.
    /// </summary>
    private string GetHex(int val) {
        string HD = "0123456789ABCDEF";
        return HD[val].ToString();
    }

    /// <summary>
    /// Accepts only '0'–'9' and upper-case 'A'–'F'. Lower-case letters and any other character
    /// return 0, the same as '0', which is why the colour strings above are upper-cased before
    /// conversion.
    /// </summary>
    private int HexToInt(char hex) {
        switch (hex) {
            case '0':
                return 0;
            case '1':
                return 1;
            case '2':
                return 2;
            case '3':
                return 3;
            case '4':
                return 4;
            case '5':
                return 5;
            case '6':
                return 6;
            case '7':
                return 7;
            case '8':
                return 8;
            case '9':
                return 9;
            case 'A':
                return 10;
            case 'B':
                return 11;
            case 'C':
                return 12;
            case 'D':
                return 13;
            case 'E':
                return 14;
            case 'F':
                return 15;

            default:
                return 0;
        }
    }


}
