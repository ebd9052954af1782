/*
 * Builds the training environment in stages and reports progress on screen. LoadSysConfig turns
 * the configuration XML into display modes, analogue and digital property displays and
 * relationship records, then starts the environment request coroutine. LoadBundleObject makes a
 * GameObject from an AssetBundle, or from a clone, sets its layer, tags and Identity links, then
 * prepares its properties. LoadBoundDetails reads one object's property XML into SharedVariables
 * and removes the head of ObjectsPresent, so each call uses up one queued object. OnGUI draws the
 * bar from the shrinking ObjectsPresent count, and the flags Complete, Loading, PassOne and
 * Reloaded are shared by these methods.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Xml;
using UnityEngine.UI;

/*!
\brief    Creates the 3d environment for Stand Alone help in tasks.
\details  Coroutines load objects from server using non blocking methods to load them in sequence. It creates GameObjects, finds the links for meshes, materials and textures in the asset server, downloads and builds matching GameObjects from the AssetBundles.
As objects are loaded they are combined into the Environment GameObject.
*/
public partial class TrainingEnvBuild : MonoBehaviour
{
    /*!
    \brief    Unity GUI system call, runs in main thread.
    \details  Provides user interface direct into Unity's GUI calls rather than the more usual GameObject oriented way.
    This gives the user a little feedback about progress being made.. Before the asset system is in place, this gives feedback on
    the bulk loading of Object meta data and the building of that metadata into GameObjects as the list is completed. On the second
    pass the AssetBundles are loaded, over subsequent frame iterations, showing progress.
   */
    void OnGUI()
    {
        
        // Established latches to true once the data source is subscribed or holds no data items,
        // and this method never sets it back to false.
        if (!Established && DSS != null)
        {
            if (DSS.Subscribed || DSS.DataList.Count <= 0)
            {
                Established = true;
            }
        }
        // Once Complete is set, after LoadBoundDetails empties the queue, nothing more is drawn.
        if (!Complete)
        {
            // InitialTotal keeps the largest queue length seen so far, so it stays fixed as
            // entries are removed and the bar can fill. If the queue grows to 40, InitialTotal
            // stays 40 while the count falls.
            if (ObjectsPresent.Count > InitialTotal)
            {
                InitialTotal = ObjectsPresent.Count;

            }
            // Until Initialised is set, only the connecting label is shown and the queue is not
            // looked at.
            if (!Initialised)
            {
                GUI.Label(new Rect(40, Screen.height - 30, Screen.width - 40, 60), "Connecting...");
            }
            else
            {
                // An empty queue before Complete means details are still arriving. PassOne chooses
                // which stage message appears.
                if (ObjectsPresent.Count == 0)
                {
                    if (PassOne)
                    {
                        // When Reloaded is set, the ConnectionDetails message is left alone, but
                        // the on-screen VEText is still updated.
                        if (!Reloaded)
                        {
                            ConnectionDetails.SetMessage("Loading Assets");
                        }
                        VEText.text = "Loading Assets";
                    }
                    else
                    {
                        if (!Reloaded)
                        {
                            ConnectionDetails.SetMessage("Building Objects");
                        }
                        VEText.text = "Building Objects";
                    }
                    GUI.Label(new Rect(40, Screen.height - 30, Screen.width - 40, 20), "Downloading Details");
                    // Returning here means the bar is drawn only while objects are queued, so
                    // InitialTotal is never zero when the division below runs.
                    return;
                }
                // After the queue first holds entries, PassOne stays false, so a later empty queue
                // before Complete shows "Building Objects".
                PassOne = false;
                if (!Reloaded)
                {
                    ConnectionDetails.SetMessage("Downloading Assets");
                }
                GUI.Label(new Rect(40, Screen.height - 75, Screen.width - 40, 20), "Downloading Objects ( " + ObjectsPresent.Count + " / " + InitialTotal + " )");
                // Progress is the fraction of the queue already consumed: with InitialTotal 40 and
                // 10 left, 1 - 10/40 = 0.75.
                float progress = 1 - (float)(ObjectsPresent.Count) / (float)(InitialTotal);
                Rect r = new Rect(40, Screen.height - 45, Screen.width - 80, 20);
                // The bar is a white outline, a black inner rectangle 2 pixels in on each side,
                // and a white fill over that inner rectangle scaled by progress.
                GUI.DrawTexture(r, White);
                r = new Rect(r.x + 2, r.y + 2, r.width - 4, r.height - 4);
                GUI.DrawTexture(r, Black);
                // Only the width is scaled, so at 0.75 the fill covers three quarters of the black
                // area, starting from the left.
                r = new Rect(r.x, r.y, r.width * progress, r.height);
                GUI.DrawTexture(r, White);
            }
        }
    }

    /*!
    \brief    Loads the system configuration.
    \details  Reads the property and relationship definitions from the configuration XML, builds the matching display modes,
    analogue and digital displays, then starts requesting the environment details.
*/
    void LoadSysConfig(string S)
    {
        // The display mode base and texture hub both come from the DataCore object. The hub is
        // used below for icon texture requests.
        DisplayModeBase DMB = DataCore.GetCore().GetComponent<DisplayModeBase>();
        TextureHub T = DataCore.GetCore().GetComponent<TextureHub>();
        XmlDocument doc = new XmlDocument();
        // With the resolver set to null, external DTDs and entities named in the configuration are
        // not fetched.
        doc.XmlResolver = null;

        // A single try covers all the parsing. Any uncaught error stops the remaining properties
        // and relationships, but ConfigLoaded and the environment request below still run.
        try
        {
            doc.LoadXml(S);
            List<DisplayModeInfo> newmods = new List<DisplayModeInfo>();
            // The PropertyDisplay is added to the core object if it has none, so analogues and
            // digitals always have a place to go.
            PDisp = DataCore.GetCore().GetComponent<PropertyDisplay>();
            if (PDisp == null)
            {
                PDisp = DataCore.GetCore().AddComponent<PropertyDisplay>();
            }

            // Every property element adds a PropertyInfo, whatever its type. Only MEASUREMENT,
            // ENUM and STATUS also produce a display mode, and the name, type and id attributes
            // are required.
            foreach (XmlNode child in doc.GetElementsByTagName("property"))
            {
                    TrainingEnvBuild.PropertyInfo PI = new TrainingEnvBuild. PropertyInfo();
                    PI.Name = child.Attributes["name"].Value;
                    PI.TypeName = child.Attributes["type"].Value;
                    PI.ID = int.Parse(child.Attributes["id"].Value);
                    PropertyList.Add(PI);
                    // The style starts as "default", can be replaced by the style attribute, and
                    // is forced to "level" for level measurements below.
                    string style = "default";
                    XmlNode S0 = child.Attributes.GetNamedItem("style");
                    if (S0 != null)
                    {
                        style = S0.Value;
                    }
                    // MEASUREMENT properties get a continuous display mode plus an analogue gauge.
                    if (child.Attributes["type"].Value == "MEASUREMENT")
                    {
                        DisplayModeInfo DMI = new DisplayModeInfo();
                        DMI.Name = child.Attributes["name"].Value;
                        DMI.Title = child.Attributes["name"].Value;
                        DMI.ReplaceOthers = true;
                        DMI.DefaultRange = new Vector2(0, 100);
                        DMI.ScaleImage = ScaleZeroBased;
                        DMI.DifferentialScaleImage = ScaleDifferential;
                        DMI.Style = DisplayModeInfo.ViewStyle.plain;
                        DMI.Overlay = DisplayModeInfo.OverlayMode.scale;
                        DMI.RangeStyle = DisplayModeInfo.RangeType.floating;
                        DMI.VariableMaterial = Instantiate(DMB.DefaultVariableMaterial);
                        DMI.Hotkey = KeyCode.None;
                        // This later assignment wins, so the default range is (0,0) unless the
                        // level branch or a range element changes it.
                        DMI.DefaultRange = new Vector2(0, 0);

                        // The match ignores case and looks for a substring, so "Tank Level" uses
                        // the level materials, takes its scale image from the "_Response" texture
                        // and gets a locked 0 to 100 range.
                        if (DMI.Name.ToLower().IndexOf("level") != -1)
                        {
                            DMI.DifferentialMaterial = Instantiate(DMB.DefaultVariableMaterial);
                            DMI.VariableMaterial = LevelMaterial;
                            DMI.VariableMaterialUV2 = LevelMaterialUV2;
                            DMI.ScaleImage = (Texture2D)LevelMaterial.GetTexture("_Response");
                            DMI.RangeStyle = DisplayModeInfo.RangeType.lockedrange;
                            DMI.DefaultRange = new Vector2(0, 100);
                            style = "level";
                        }

                        PropertyDisplay.Analogue AN = new PropertyDisplay.Analogue();
                        AN.ID = PI.ID;
                        AN.Colour = Color.cyan;
                        AN.Name = child.Attributes["name"].Value;
                        // Any style other than level or flow, including "default", maps to the
                        // normal analogue style.
                        switch(style) {
                            case "level":
                                AN.Style = PropertyDisplay.Analogue.AStyle.level;
                                break;
                            case "flow":
                                AN.Style = PropertyDisplay.Analogue.AStyle.flow;
                                break;
                            default:
                                AN.Style = PropertyDisplay.Analogue.AStyle.normal;
                                break;                          
                        }
                        PDisp.Analogues.Add(AN);
                        // fixedlimit records that a gradient was seen, so the range stays locked
                        // after all display children have been read.
                        bool fixedlimit = false;
                        foreach (XmlNode Prop in child.ChildNodes)
                                {
                            if (Prop.Name == "display")
                            {
                                foreach (XmlNode samp in Prop.ChildNodes)
                                {
                                    if (samp.Name == "option")
                                    {
                                        string opt = samp.Attributes["name"].Value;

                                        // Only the value "false" turns off ReplaceOthers. Any
                                        // other value, or no fadeother option, leaves it true.
                                        if (opt == "fadeother")
                                        {
                                            if (samp.Attributes["value"].Value == "false")
                                            {
                                                DMI.ReplaceOthers = false;
                                            }
                                        }
                                    }
                                    // A gradient element starts a coroutine that builds the scale
                                    // texture from the stops string for this mode's name, and it
                                    // locks the range.
                                    if (samp.Name == "gradient")
                                    {
                                        object[] parms = new object[2];
                                        parms[0] = DMI.Name;
                                        parms[1] = samp.Attributes["stops"].Value;
                                        try
                                        {
                                            StartCoroutine(RequestScaleTexture(parms));
                                        }
                                        catch (Exception E)
                                        {
                                            Debug.Log(E.Message);
                                        }
                                        fixedlimit = true;
                                        DMI.RangeStyle = DisplayModeInfo.RangeType.lockedrange;
                                    }
                                    if (samp.Name == "range")
                                    {
                                        // Range elements are ignored once the range is locked,
                                        // whether by the level rule or by an earlier gradient. A
                                        // range that comes before a gradient still sets
                                        // DefaultRange, but the style ends up locked.
                                        if (DMI.RangeStyle != DisplayModeInfo.RangeType.lockedrange)
                                        {
                                            string st = samp.Attributes["type"].Value;
                                            // For fixed ranges, min and max are parsed with no
                                            // local catch, so a missing or non-numeric value ends
                                            // the whole configuration parse at the outer handler.
                                            if (st == "fixed")
                                            {
                                                // fixed vector2
                                                DMI.DefaultRange = new Vector2(float.Parse(samp.Attributes["min"].Value), float.Parse(samp.Attributes["max"].Value));
                                                DMI.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                                            }
                                            // In zero-based ranges, min and max are optional. A
                                            // failed parse is swallowed and the earlier
                                            // DefaultRange is kept.
                                            if (st == "zerobased")
                                            {
                                                DMI.RangeStyle = DisplayModeInfo.RangeType.zeroup;
                                                try
                                                {
                                                    DMI.DefaultRange = new Vector2(float.Parse(samp.Attributes["min"].Value), float.Parse(samp.Attributes["max"].Value));
                                                }
                                                catch
                                                { }
                                            }
                                            if (st == "zerocenter")
                                            {
                                                DMI.RangeStyle = DisplayModeInfo.RangeType.zerocenter;
                                                try
                                                {
                                                    // A zero-centred range mirrors max about zero:
                                                    // max="50" gives (-50, 50). Any min attribute is not
                                                    // read.
                                                    DMI.DefaultRange = new Vector2(-float.Parse(samp.Attributes["max"].Value), float.Parse(samp.Attributes["max"].Value));
                                                }
                                                catch
                                                { }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (fixedlimit)
                            DMI.RangeStyle = DisplayModeInfo.RangeType.lockedrange;
                        newmods.Add(DMI);
                    }

                // ENUM properties get a discrete material and a fixed range, with colours and
                // optional icons for each integer value.
                if (child.Attributes["type"].Value == "ENUM")
                {
                    DisplayModeInfo DMI = new DisplayModeInfo();
                    DMI.Name = child.Attributes["name"].Value;
                    DMI.Title = child.Attributes["name"].Value;
                    DMI.ReplaceOthers = true;
                    DMI.DefaultRange = new Vector2(0, 100);
                    DMI.ScaleImage = ScaleZeroBased;
                    DMI.DifferentialScaleImage = ScaleDifferential;
                    DMI.Style = DisplayModeInfo.ViewStyle.plain;
                    DMI.Overlay = DisplayModeInfo.OverlayMode.scale;
                    DMI.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                    DMI.VariableMaterial = Instantiate(DMB.DefaultDiscreteMaterial);
                    DMI.Hotkey = KeyCode.None;
                    DMI.DefaultRange = new Vector2(0, 10);
                
                    foreach (XmlNode child2 in child.ChildNodes)
                    {
                        if (child2.Name == "display")
                        {

                            foreach (XmlNode child3 in child2.ChildNodes)
                            {
                                // The fadeother option works the same way as in measurement
                                // displays: only "false" turns off ReplaceOthers.
                                if (child3.Name == "option") {
                                    string opt = child3.Attributes["name"].Value;

                                    if (opt == "fadeother")
                                    {
                                        if (child3.Attributes["value"].Value == "false")
                                        {
                                            DMI.ReplaceOthers = false;
                                        }
                                    }
                                }
                                // The value attribute is a comma list of integers or inclusive
                                // ranges. "1,3-5" assigns this element's name and colour to 1, 3,
                                // 4 and 5.
                                if (child3.Name == "value")
                                {
                                    if (DMI.ColourLookup == null)
                                    {
                                        DMI.ColourLookup = new ColourLookupTable();
                                    }
                                    string value = child3.Attributes["value"].Value;
                                    string colour = child3.Attributes["colour"].Value;
                                    // The colour is uppercased because HexToInt only knows
                                    // uppercase digits. Any leading '#' is removed inside
                                    // HexToRGB.
                                    Color clr = HexToRGB(colour.ToUpper());

                                    string[] Splits = value.Split(',');
                                    XmlNode Icon = child3.Attributes.GetNamedItem("icon");
                                    // IconLookup is created only when some value element has an
                                    // icon attribute.
                                    if (Icon != null && DMI.IconLookup == null)
                                    {
                                        DMI.IconLookup = new IconLookupTable();
                                    }
                                    foreach (string Part in Splits)
                                    {
                                        string[] Splits2 = Part.Split('-');
                                        if (Splits2.Length == 1)
                                        {
                                            int val = int.Parse(Splits2[0]);
                                            DMI.ColourLookup.Set(val, child3.Attributes["name"].Value, clr);
                                            if (Icon != null)
                                            {
                                                // Each single value gets its own texture request,
                                                // and the LoadingIcon ties that request to this mode
                                                // and value.
                                                TextureHub.Request TXRQ = T.GetTexture(Icon.Value);
                                                LoadingIcon LI = new LoadingIcon(ref DMI, val, ref TXRQ);
                                                LoadingIcons.Add(LI);
                                            }
                                        }
                                        else
                                        {
                                            int val1 = int.Parse(Splits2[0]);
                                            int val2 = int.Parse(Splits2[1]);
                                            // For a range, one texture request is made and shared
                                            // by a LoadingIcon for every value in the range.
                                            TextureHub.Request TXRQ = default(TextureHub.Request);
                                            if (Icon != null)
                                            {
                                                TXRQ = T.GetTexture(Icon.Value);
                                            }
                                            for (int n = val1; n <= val2; n++)
                                            {
                                                DMI.ColourLookup.Set(n, child3.Attributes["name"].Value, clr);
                                                if (Icon != null)
                                                {
                                                    LoadingIcon LI = new LoadingIcon(ref DMI, n, ref TXRQ);
                                                    LoadingIcons.Add(LI);
                                                }
                                            }
                                        }
                                    }
                                }
                                // The range is worked out again for every child of the display
                                // element, with sentinel bounds each time. With no valid enum
                                // entry it stays (99999, -99999).
                                float mi = 99999;
                                float ma = -99999;
                               if (child.Attributes.GetNamedItem("enum") != null)
                               {
                               // Enum entries are '^'-separated "key=label" pairs. The last number
                               // of the key is used, so "0=Off^1-3=Run" gives the range (0, 3).
                               // Entries without '=' are skipped.
                               foreach (string Entry in child.Attributes["enum"].Value.Split('^'))
                                    {
                                        string[] SS = Entry.Split('=');
                                        if (SS.Length > 1)
                                        {
                                            string[] Para = SS[0].Split('-');
                                            float v = float.Parse(Para[Para.Length - 1]);
                                            if (v < mi)
                                                mi = v;
                                            if (v > ma)
                                                ma = v;
                                        }
                                    }
                                DMI.DefaultRange = new Vector2(mi, ma);
                               }
                                
                            }
                        }
                    }
                    // If no value elements gave colours, default colours are taken from the enum
                    // attribute. There is one palette index per entry, so "0=Off^1-2=On" colours 0
                    // with index 0, and 1 and 2 with index 1.
                    if (DMI.ColourLookup == null)
                    {
                        DMI.ColourLookup = new ColourLookupTable();

                        int index = 0;
                        if (child.Attributes.GetNamedItem("enum") != null)
                        {
                            foreach (string Entry in child.Attributes["enum"].Value.Split('^'))
                            {

                                Color32 C = ColourLookupTable.GetDefaultColor(index);
                                // The index goes up for every entry, including entries without
                                // '=', so the palette position follows where an entry sits in the
                                // attribute.
                                index++;
                                string[] SS = Entry.Split('=');
                                if (SS.Length > 1)
                                {
                                    string[] Para = SS[0].Split('-');
                                    if (Para.Length > 1)
                                    {
                                        int Start = int.Parse(Para[0]);
                                        int End = int.Parse(Para[1]);
                                        for (int n = Start; n <= (End); n++)
                                        {
                                            DMI.ColourLookup.Set(n, SS[1], C);
                                        }
                                    }
                                    else
                                    {
                                        int Val = int.Parse(Para[0]);
                                        DMI.ColourLookup.Set(Val, SS[1], C);
                                    }
                                }
                            }
                        }
                    }
                    // At this point ColourLookup has been created in every case, so ENUM modes
                    // always drop the scale image and the overlay in favour of colour lookup.
                    if (DMI.ColourLookup != null)
                    {
                        DMI.ScaleImage = null;
                        DMI.Overlay = DisplayModeInfo.OverlayMode.none;
                    }

                    newmods.Add(DMI);
                }
                // STATUS properties are two-state: 0 and 1, each with a colour, a name and an
                // optional icon.
                if (child.Attributes["type"].Value == "STATUS")
                {
                    DisplayModeInfo DMI = new DisplayModeInfo();
                    DMI.Name = child.Attributes["name"].Value;
                    DMI.Title = child.Attributes["name"].Value;
                    DMI.ReplaceOthers = true;
                    DMI.DefaultRange = new Vector2(0, 1);
                    DMI.ScaleImage = ScaleZeroBased;
                    DMI.DifferentialScaleImage = ScaleDifferential;
                    DMI.Style = DisplayModeInfo.ViewStyle.plain;
                    DMI.Overlay = DisplayModeInfo.OverlayMode.scale;
                    DMI.RangeStyle = DisplayModeInfo.RangeType.fixedrange;
                    DMI.VariableMaterial = Instantiate(DMB.DefaultDiscreteMaterial);
                    DMI.Hotkey = KeyCode.None;
                    DMI.DefaultRange = new Vector2(0, 1);
                    // Any error inside one STATUS property is swallowed. That property then adds
                    // no display mode, and parsing goes on with the next property.
                    try
                    {
                        PropertyDisplay.Digital DIG = new PropertyDisplay.Digital();
                        DIG.ID = int.Parse(child.Attributes["id"].Value);
                        // A digital with an id already in PDisp.Digitals is not added again and
                        // its display children are not read. Its display mode still gets the
                        // default colours and is still added.
                        bool Already = false;
                        foreach (PropertyDisplay.Digital DD in PDisp.Digitals)
                        {
                            if (DD.ID == DIG.ID)
                            {
                                Already = true;
                                break;
                            }
                        }
                        if (Already == false)
                        {
                            foreach (XmlNode child2 in child.ChildNodes)
                            {
                                if (child2.Name == "display")
                                {
                                    foreach (XmlNode child3 in child2.ChildNodes)
                                    {
                                        if (child3.Name == "colours")
                                        {
                                            // Substring(1) drops the first character, expected to
                                            // be '#', so "#00FF00" becomes "00FF00" before
                                            // conversion.
                                            DIG.Zero = HexToRGB(child3.Attributes["zero"].Value.Substring(1).ToUpper());
                                            DIG.One = HexToRGB(child3.Attributes["one"].Value.Substring(1).ToUpper());
                                            DMI.ColourLookup = new ColourLookupTable();
                                            string name = "0";
                                            // The labels for the 0 and 1 states come from the
                                            // property element's zero and one attributes, not from
                                            // the colours element. They default to "0" and "1".
                                            XmlNode Nm = child.Attributes.GetNamedItem("zero");
                                            if (Nm != null)
                                            {
                                                name = Nm.Value;
                                            }
                                            DMI.ColourLookup.Set(0, name, DIG.Zero);
                                            name = "1";
                                            Nm = child.Attributes.GetNamedItem("one");
                                            if (Nm != null)
                                            {
                                                name = Nm.Value;
                                            }
                                            DMI.ColourLookup.Set(1, name, DIG.One);
                                        }
                                        if (child3.Name == "icons")
                                        {
                                            if (DMI.IconLookup == null)
                                            {
                                                DMI.IconLookup = new IconLookupTable();
                                            }
                                            // An empty zero or one attribute means that state gets
                                            // no icon request. Both attributes must be present, or
                                            // the STATUS catch skips the property.
                                            if (child3.Attributes["zero"].Value != "")
                                            {
                                                TextureHub.Request TXRQ = T.GetTexture(child3.Attributes["zero"].Value);
                                                LoadingIcon LI = new LoadingIcon(ref DMI, 0, ref TXRQ);
                                                LoadingIcons.Add(LI);
                                            }
                                            if (child3.Attributes["one"].Value != "")
                                            {
                                                TextureHub.Request TXRQ = T.GetTexture(child3.Attributes["one"].Value);
                                                LoadingIcon LI = new LoadingIcon(ref DMI, 1, ref TXRQ);
                                                LoadingIcons.Add(LI);
                                            }
                                        }
                                        // The when attribute of a "verings" element is parsed as
                                        // an integer into RingMode.
                                        if (child3.Name == "verings")
                                        {
                                            DIG.RingMode = int.Parse(child3.Attributes["when"].Value);
                                        }
                                    }
                                }
                            }
                            PDisp.Digitals.Add(DIG);
                        }
                        // With no colours element, or with a duplicate id, state 0 is shown blue
                        // and state 1 cyan.
                        if (DMI.ColourLookup == null)
                        {
                            DMI.ColourLookup = new ColourLookupTable();
                            string name = "0";
                            XmlNode Nm = child.Attributes.GetNamedItem("zero");
                            if (Nm != null)
                            {
                                name = Nm.Value;
                            }
                            DMI.ColourLookup.Set(0, name, Color.blue);
                            name = "1";
                            Nm = child.Attributes.GetNamedItem("one");
                            if (Nm != null)
                            {
                                name = Nm.Value;
                            }
                            DMI.ColourLookup.Set(1, name, Color.cyan);
                        }
                        DMI.ScaleImage = null;
                        DMI.Overlay = DisplayModeInfo.OverlayMode.none;
                        newmods.Add(DMI);
                    }
                    catch
                    {
                    }
                }
            }
            // The modes are sorted with the list's default comparer and then replace the whole
            // DisplayModes array, so modes from earlier loads do not remain.
            newmods.Sort();

            DMB.DisplayModes = newmods.ToArray();
            try
            {
                // A failure in Init is swallowed, so relationship parsing still goes ahead.
                PDisp.Init();
            }
            catch
            {
                // well pdisp is in charge of it then.
            }

            // work with relationships for that sweet energy trade off.
            foreach (XmlNode child in doc.GetElementsByTagName("relationship"))
            {
                // The id, name, upname, downname, passes and type attributes are required. A
                // missing one ends the parse at the outer handler.
                RelationInfo RI = new RelationInfo();
                RI.ID = int.Parse(child.Attributes["id"].Value);
                RI.Name = child.Attributes["name"].Value;
                RI.UpName= child.Attributes["upname"].Value;
                RI.DownName = child.Attributes["downname"].Value;
                RI.Passes = child.Attributes["passes"].Value;
                RI.TypeName = child.Attributes["type"].Value;
                RI.Energy = false;
                try
                {
                    // A missing or unreadable colour falls back to white instead of dropping the
                    // relationship.
                    RI.Colour = HexToRGB(child.Attributes["colour"].Value.Substring(1).ToUpper());
                }
                catch
                {
                    RI.Colour = Color.white;
                }
                try
                {
                    // Energy depends only on whether the energy attribute is present. Its value is
                    // never read, so energy="false" still sets it true.
                    if( child.Attributes.GetNamedItem("energy")!=null) 
                        RI.Energy = true;
                }
                catch
                {
                    Debug.LogError("Something Here Didn't Work");
                }
                Relationships.Add(RI);
            }
        }
        catch (Exception E)
        {
            Debug.Log("Exception - " + E.Message + " / " + E.StackTrace);
        }
        // The configuration counts as loaded even after a parse error, and the next stage starts
        // either way.
        ConfigLoaded = true;

        ConnectionDetails.SetMessage("Loading Environment");
        VEText.text = "Loading Environment";
        // RequestEnvironmentDetails is the next stage of the chain, so the environment request
        // waits until display modes exist.
        StartCoroutine(RequestEnvironmentDetails());

    }

    /*!
    \brief    Convert to Hexadecimal.
   */
    string GetHex(int val)
    {
        // Looks the value up by index in the digit string, so 10 gives "A". Values outside 0 to 15
        // throw IndexOutOfRangeException.
        return "0123456789ABCDEF"[val].ToString();
    }

    /*!
    \brief    Convert from Hexadecimal.
    */
    int HexToInt(Char hex)
    {
        // Only uppercase hex digits are recognised. Any other character, including 'a' to 'f',
        // returns 0, which is why callers uppercase first.
        switch (hex)
        {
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
        }
        return 0;
    }

    /*!
    \brief    Generate Unity3d Colour from hex eg: #FFFF00 for yellow.
    */
    Color HexToRGB(string color)
    {
        // An empty string is treated as white.
        if (color == "")
        {
            color = "FFFFFF";
        }
        // A leading '#' is optional. At least six characters must follow, or indexing throws.
        if (color[0] == '#')
            color = color.Substring(1);
        // Each channel is high digit times 16 plus low digit, over 255. For "FF8000", r =
        // (15*16+15)/255 = 1, g = (8*16)/255 ≈ 0.502, and b = 0.
        float r = ((float)HexToInt(color[1])+((float)HexToInt(color[0])*16f)) / 255f;
        float g = ((float)HexToInt(color[3])+((float)HexToInt(color[2])*16f)) / 255f;
        float b = ((float)HexToInt(color[5])+((float)HexToInt(color[4])*16f)) / 255f;

        // Alpha is always 1, and any characters after the first six are ignored.
        return new Color() { r = r, g = g, b = b, a = 1 };
    }
    
    /*!
    \brief    Ensures that non mesh renderer objects are covered by the environment.
    */
    void SetChildLayer(GameObject G)
    {
        // Sets the layer depth-first on the object and on every descendant, not only on direct
        // children.
        G.layer = LayerNumber;
        for (int n = 0; n < G.transform.childCount; n++)
        {
            SetChildLayer(G.transform.GetChild(n).gameObject);
        }
    }

    /*!
    \brief    Converts the AssetBundle into a game Object for potential use as primary or secondary object as part of the 3d Environment \sa ObjectBinderAssetDownload.
    \details  An AssetBundle contains the mesh and material details for the described object with the detailed passed in the XML ObjectDetail.
    Once the GameObject is built its last steps in the loading process are to collect and report properties and establish binding details for the new parts of the environment.
    */
    GameObject LoadBundleObject(AssetBundle Bundle, ObjectDetail OD, GameObject CloneFrom = null)
    {
        GameObject Object = null;
        if (Bundle != null)
        {
            // All assets are loaded before mainAsset is checked.
            Bundle.LoadAllAssets();
            // A bundle without a main asset is fully unloaded and replaced by a sphere
            // placeholder, so the caller still gets an object.
            if (Bundle.mainAsset == null)
            {
                Debug.LogError("Can Not Load: No Main Asset Detected In AssetBundle");
                Bundle.Unload(true);
                Object = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            }
            else
            {
                // Every Identity in the new object is marked Secondary. Unload(false) then frees
                // the bundle but keeps the assets the instance uses.
                Object = (GameObject)Instantiate(Bundle.mainAsset);
                Identity[] iii = Object.GetComponentsInChildren<Identity>();
                foreach (Identity O in iii)
                {
                    O.Secondary = true;
                }
                Bundle.Unload(false);
            }
        }
        else
        {
            // With no bundle and no clone source, null is returned before the properties are
            // prepared, so callers must handle null.
            if (CloneFrom == null)
            {
                Debug.Log("Loading Bundle Object With No Bundle or Clone!");
                return null;
            }
            Object = Instantiate(CloneFrom);
        }
        // Every object holding a SharedProperty is moved to the environment layer, tagged
        // "Visualisation", and given an Identity marked with ARDIID -99 if it has none.
        foreach(SharedProperty SP in Object.GetComponentsInChildren<SharedProperty>())
        {
            SP.gameObject.layer = LayerNumber;
            SP.gameObject.tag="Visualisation";
            if (SP.gameObject.GetComponent<Identity>() == null)
            {
                Identity ID = SP.gameObject.AddComponent<Identity>();
                ID.Secondary = true;
                ID.Name = SP.gameObject.name;
                ID.ARDIID = -99;
            }
        }
        Object.layer = LayerNumber;
        SetChildLayer(Object);

        // Identities whose mesh is on a direct child get a redirecting Identity on that child, so
        // a hit on the renderer leads back to the owner. The list is fetched before the loop, so
        // Identities added here are not visited.
        foreach (Identity I in Object.GetComponentsInChildren<Identity>())
        {
            GameObject T = I.gameObject;
            MeshRenderer MR = GetNextMeshRenderer(T);
            // No redirect is added when the renderer is on the Identity's own object or when the
            // child already has an Identity.
            if (MR != null && MR.gameObject != I.gameObject)
                if (MR.gameObject.GetComponent<Identity>() == null)
                {
                    Identity N = MR.gameObject.AddComponent<Identity>();
                    N.Redirect = I.gameObject;
                    N.Name = I.Name;
                    N.Secondary = true;
                }
        }
        // Original properties are prepared last, after layers and Identities are in place.
        PrepareOriginalProperties(Object, OD);
        return Object;
    }

    /*!
    \brief    Recursively break down GameObjects to find the first available MeshRenderer.
    \details  Objects without immediate child Meshes, cause problems in the visualisation.
    This method finds the renderer that matters on the object itself or its direct children.
    */
    MeshRenderer GetNextMeshRenderer(GameObject G)
    {
        // Checks the object itself first, then its direct children in order. Deeper descendants
        // are not searched.
        MeshRenderer MR = G.GetComponent<MeshRenderer>();
        if (MR == null)
        {
            for (int i=0; i<G.transform.childCount; i++)
            {
                MR = G.transform.GetChild(i).gameObject.GetComponent<MeshRenderer>();
                if (MR != null)
                {
                    return MR;
                }
            }
            // Returns null when neither the object nor any direct child has a MeshRenderer.
            return null;
        }
        return MR;
    }

    /*!
    \brief    Parse a set of properties into an existing building environment object.
    \details  Connects to the live data properties described for the object and places them in a create/replace (more likely create) list of properties.
    As properties are created they are checked against incoming data streams and subscribed, values being updated as and when info comes through the stream.
    \sa TrainingEnvBuild::SubscribeConnections \sa DynamicServerSource::Connect for method calls on this
    */
    void LoadBoundDetails(GameObject G, string S)
    {
        // Every call is logged at error level, whatever the outcome.
        Debug.LogError("Loading Bound Details for " + G.name);

        // must be expected format - if not - do defaults? - Has to be truly xml at least works with simple.
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;

        try
        {
            // The XML must have name, description and properties elements. If one is missing, the
            // outer catch swallows the error silently and the queue still advances below.
            doc.LoadXml(S);

            string Name = doc.GetElementsByTagName("name")[0].InnerText;
            string Description = doc.GetElementsByTagName("description")[0].InnerText;
            Identity ID = G.GetComponent<Identity>();
            if (ID != null)
            {
                ID.Name = Name;
                ID.Description = Description;
            }
            // This local DSS comes from the core object and hides the DSS field that OnGUI reads.
            DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();

            // When binding details exist, no new variable is created. A property is linked only
            // when a binding with its id names an existing SharedProperty by FromName, and the
            // last such match wins.
            AssetBindingDetail ABD = G.GetComponent<AssetBindingDetail>();
            SharedProperty[] Existing = G.GetComponents<SharedProperty>();
            // nothing on first-pass second pass required.
            foreach (XmlNode prop in doc.GetElementsByTagName("properties")[0].ChildNodes)
            {
                SharedVariable SV = null;
                string type = "";
                int id = 0;
                string name = "";
                try
                {
                    type = prop.Attributes["type"].Value;
                    id = int.Parse(prop.Attributes["id"].Value);
                    name = prop.Attributes["name"].Value;
                    if (ABD != null)
                    {
                        foreach (AssetBindingDetail.PropertyBinding PB in ABD.PropBindings)
                        {
                            if (PB.ARDIPropID == id)
                            {
                                foreach (SharedProperty SP in Existing)
                                {
                                    if (SP.Name == PB.FromName)
                                    {
                                        Debug.Log("Reusing existing property " + PB.FromName + " as " + PB.ToName);
                                        SV = (SharedVariable)SP;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("Object Does Not Have Binding Details.");
                    }

                    if ((ABD == null) && (SV == null))
                    {

                        // Without binding details, each property gets a new SharedVariable.
                        // PropertiesPresent keeps each property name once.
                        SV = G.AddComponent<SharedVariable>();
                        SV.Name = name;
                        if (!PropertiesPresent.Contains(name))
                        {
                            PropertiesPresent.Add(name);
                        }
                        G.tag = "Visualisation";
                    }
                    if (type == "MEASUREMENT")
                    {
                        // Decimal places default to 2 and are read in a separate pass first, so a
                        // places element after units still counts. With places 1 and units "°C",
                        // the format is "{0:f1}°C".
                        int DP = 2;
                        foreach (XmlNode dp in prop.ChildNodes)
                        {
                            if (dp.Name == "places")
                            {
                                DP = int.Parse(dp.InnerText);
                            }
                        }
                        foreach (XmlNode Sample in prop.ChildNodes)
                        {
                            if (Sample.Name == "units")
                            {
                                SV.Format = "{0:f" + DP + "}" + Sample.InnerText;
                            }
                            if (Sample.Name == "measurement")
                            {
                                // A value starting with '@' is a live feed "@a:b:c:v": it
                                // subscribes the query "a:b:c" through DSS.AddData and shows v
                                // until data arrives. Fewer than four parts throws, which the
                                // per-property catch logs.
                                if (Sample.InnerText[0] == '@')
                                {
                                    // fix as live
                                    string[] split = Sample.InnerText.Split(':');
                                    Debug.Log("Using Old Live Data Connector");
                                    string SQ = split[0].Substring(1) + ":" + split[1] + ":" + split[2];
                                    SV.Set(split[3],true); // initial. so we can see it before time
                                    DSS.AddData(SV, SQ);
                                }
                                else
                                {
                                    SV.Set(Sample.InnerText,true);
                                }
                            }
                            if ((Sample.Name == "min") || (Sample.Name == "minimum"))
                            {
                                SV.Minimum = float.Parse(Sample.InnerText);

                                // IncomingRange keeps the widest range seen per property name
                                // across all objects. Min 0 and max 10 on one object, then min -5
                                // and max 8 on another, give (-5, 10).
                                if ((IncomingRange.ContainsKey(name)))
                                {
                                    Vector2 Vec = IncomingRange[name];
                                    if (Vec.x > SV.Minimum)
                                    {
                                        Vec.x = SV.Minimum;
                                    }
                                    IncomingRange[name] = Vec;
                                }
                                else
                                {
                                    // A new entry seeded from min alone starts with y at
                                    // float.MinValue, so the first max always replaces it.
                                    IncomingRange.Add(name, new Vector2(SV.Minimum, float.MinValue));
                                }
                            }
                            if ((Sample.Name == "max") || (Sample.Name == "maximum"))
                            {
                                SV.Maximum = float.Parse(Sample.InnerText);

                                if ((IncomingRange.ContainsKey(name)))
                                {
                                    Vector2 Vec = IncomingRange[name];
                                    if (Vec.y < SV.Maximum)
                                    {
                                        Vec.y = SV.Maximum;
                                    }
                                    IncomingRange[name] = Vec;
                                }
                                else
                                {
                                    // A new entry seeded from max alone starts with x at
                                    // float.MaxValue, so the first min always replaces it.
                                    IncomingRange.Add(name, new Vector2(float.MaxValue, SV.Maximum));
                                }
                            }
                        }
                    }
                    if (type == "STATUS")
                    {
                        // The "|key=label" format maps state values to text. Custom text is used
                        // only when both on and off are given, otherwise "Off"/"On".
                        string fmt = "|0=Off|1=On";
                        string on = ""; string off = "";
                        SV.Animatable = false;
                        foreach (XmlNode Sample in prop.ChildNodes)
                        {
                            if (Sample.Name == "on")
                            {
                                on = Sample.InnerText;
                            }
                            if (Sample.Name == "off")
                            {
                                off = Sample.InnerText;
                            }
                            if (Sample.Name == "state")
                            {
                                SV.Set(Sample.InnerText,true);
                            }
                        }
                        if (on != "" && off != "")
                        {
                            fmt = "|0=" + off + "|1=" + on;
                        }
                        SV.Format = fmt;
                        SV.Minimum = 0;
                        SV.Maximum = 0;
                    }
                    // ENUM properties need the enum attribute. "0=Stopped^1-2=Running" becomes
                    // "|0=Stopped|1=Running|2=Running" with Maximum 2.
                    if (type == "ENUM")
                    {
                        string fmt = "";
                        SV.Maximum = 0;
                        SV.Animatable = false;
                        foreach (string S2 in prop.Attributes["enum"].Value.Split('^'))
                        {
                            string[] SS = S2.Split('=');
                            if (SS.Length > 1)
                            {
                                string[] Para = SS[0].Split('-');
                                if (Para.Length == 1)
                                {
                                    fmt += "|" + (Para[0] + "=" + SS[1]);
                                    if (SV.Maximum < int.Parse(Para[0]))
                                        SV.Maximum = int.Parse(Para[0]);
                                }
                                else
                                {
                                    // A range key is expanded to one format entry per integer, and
                                    // Maximum follows the largest of them.
                                    for (int x = int.Parse(Para[0]); x <= int.Parse(Para[1]); x++)
                                    {
                                        fmt += "|" + (x.ToString() + "=" + SS[1]);
                                        if (SV.Maximum < x)
                                            SV.Maximum = x;
                                    }
                                }
                            }

                        }
                        SV.Format = fmt;
                    }

                }
                catch (Exception E)
                {
                    // Errors are caught per property, so one bad property is logged and the rest
                    // of the object's properties are still read.
                    Debug.Log("EXCEPTION - " + E.Message);

                }
            }
        }
        catch
        {
        }

        // The queue head is removed whether or not parsing succeeded. ObjectsPresent must hold at
        // least one entry, or RemoveAt throws ArgumentOutOfRangeException.
        ObjectsPresent.RemoveAt(0);

        // Emptying the queue ends the build: Complete stops the OnGUI progress display and
        // Loadable is cleared.
        if (ObjectsPresent.Count == 0)
        {
            Complete = true;
            Loadable = false;

        }
        // Loading is cleared after every object, whether it succeeded or failed.
        Loading = false;
    }

    /*!
    \brief    Formatting method for properties.
    */
    string FormatPlaces( int n = 0)
    {
        // Zero places gives the plain "{0}" format, and 3 gives "{0:f3}", which shows three
        // decimals.
        if (n == 0)
        {
            return "{0}";
        }
        return "{0:f" + n + "}";
    }

}
