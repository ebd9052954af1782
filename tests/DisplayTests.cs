using System.Linq;
using UnityEngine;
using Xunit;

public partial class DisplayTests {
    // A vision effect scales its object while applied and puts it back; a texture slide scrolls over the frames.
    [Fact]
    public void VisionEffectsApplyRevertAndSlide() {
        // Each frame advances 0.25 s.
        Engine.Fresh(0.25f);
        var pump = new GameObject("Pump");
        // The non-uniform scale shows that every axis is multiplied: 3 × (1, 2, 1) = (3, 6, 3).
        pump.transform.localScale = new Vector3(1, 2, 1);
        var mag = pump.AddComponent<Magnification>();
        mag.Value = 3;
        // The effect is applied through its base type, the way a mode calls it.
        VisionModeEffect effect = mag;
        effect.Apply();
        Assert.Equal(new Vector3(3, 6, 3), pump.transform.localScale);
        effect.Unapply();
        Assert.Equal(new Vector3(1, 2, 1), pump.transform.localScale);

        var belt = new GameObject("Belt");
        belt.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
        belt.AddComponent<XTextureSlide>();
        EngineLoop.RunFrames(3);
        Vector2 offset = belt.GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
        Assert.InRange(offset.x, -0.76f, -0.49f);
        // The slide moves the offset along x only.
        Assert.Equal(0f, offset.y);
    }

    /// <summary>
    /// An object carries a property by holding a SharedVariable with that name.
    /// </summary>
    static SharedVariable Var(GameObject g, string name, string value) {
        var v = g.AddComponent<SharedVariable>(); v.Name = name; v.Value = value; return v;
    }

    // A custom expression "A+B&C" gives two channels (A+B, C), one value, and Max/Avg aggregates.
    [Fact]
    public void SamplerExpressionComputesChannelsAndAggregates() {
        Engine.Fresh();
        var g = new GameObject("Tank");
        var props = new System.Collections.Generic.List<SharedVariable> { Var(g, "A", "2"), Var(g, "B", "3"), Var(g, "C", "10") };
        var s = new Sampler { Elements = new System.Collections.Generic.List<Sampler.CalcElement> {
            new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "A"), new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "+"),
            new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "B"), new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "&"),
            new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "C") } };
        // Prepare must run before channels are counted or expressions are built.
        s.Prepare();
        Assert.False(s.Elements[0].Required);
        // "&" separates channels, so A+B and C make two.
        Assert.Equal(2, s.GetExpressionChannels());
        SamplerExpression e = s.BuildExpression(ref props);
        Assert.Equal(new[] { true, true, true }, e.GetMatchedChannelSet());
        // The array is sized to the channel count.
        var answers = new float[2];
        e.GetValues(ref answers);
        // A+B = 2 + 3 = 5 and C = 10. Their average is (5 + 10) / 2 = 7.5.
        Assert.Equal(new[] { 5f, 10f }, answers);
        Assert.Equal(10f, e.GetAggregated(Sampler.AggregatorType.Max));
        Assert.Equal(5f, e.GetAggregated(Sampler.AggregatorType.Min));
        Assert.Equal(7.5f, e.GetAggregated(Sampler.AggregatorType.Avg));
        // Dropping "&" and "C" leaves the single channel A+B = 5.
        s.Elements.RemoveRange(3, 2);
        Assert.Equal(5f, s.BuildExpression(ref props).GetValue());
        Assert.Equal(5f, s.GetSingleValue(props.ToArray()));
        // With no elements, the aggregator runs over the given properties: Max of 2, 3 and 10 is
        // 10, and Total is 15.
        var max = new Sampler { Elements = new System.Collections.Generic.List<Sampler.CalcElement>(), Aggregator = Sampler.AggregatorType.Max };
        Assert.Equal(10f, max.GetSingleValue(props.ToArray()));
        max.Aggregator = Sampler.AggregatorType.Total;
        Assert.Equal(15f, max.GetSingleValue(props.ToArray()));
    }
    /// <summary>The scene's display modes with one "Temperature" mode, a tank at 20 and a pump at 70 carrying it, and a wall
    /// carrying none; frames run so the scene has started.</summary>
    static DisplayModeBase TwoAssets(out SharedVariable tank, out SharedVariable pump, out GameObject wall) {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        DisplayModeBase dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
        dmb.DisplayModes = new[] { new DisplayModeInfo { Name = "Temperature", Title = "Temperature", ReplaceOthers = true,
            DefaultRange = new Vector2(0, 100), VariableMaterial = new Material(Shader.Find("Standard")) { name = "Temp" } } };
        // The cubes stand 3 apart at x 0, 3 and 6. The wall has no Temperature.
        tank = Var(Cube("Tank", 0), "Temperature", "20");
        pump = Var(Cube("Pump", 3), "Temperature", "70");
        wall = Cube("Wall", 6);
        EngineLoop.RunFrames(2);
        return dmb;
    }

    static GameObject Cube(string name, float x) {
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = name;
        g.transform.position = new Vector3(x, 0, 0);
        return g;
    }

    /// <summary>
    /// _Level holds an asset's place on the mode's scale. With the range 20 to 70, the tank at 20
    /// reads 0 and the pump at 70 reads 1.
    /// </summary>
    static float Level(Component c) {
        var block = new MaterialPropertyBlock();
        c.GetComponent<Renderer>().GetPropertyBlock(block);
        return block.GetFloat("_Level");
    }

    // The visionmode step colours the mode's assets along its scale, fades the rest, and the mode UI shows the name
    // and the range; switching the mode off puts every object back.
    [Fact]
    public void VisionModeColoursAssetsFadesOthersAndReverts() {
        DisplayModeBase dmb = TwoAssets(out SharedVariable tank, out SharedVariable pump, out GameObject wall);
        // Kept so the restore can be checked by identity, not by look.
        Material wallLook = wall.GetComponent<Renderer>().sharedMaterial;
        DisplayModeUI ui = Object.FindObjectOfType<DisplayModeUI>();   // the scene's mode panel

        StandaloneScriptPoint.RunScriptStep(new visionmode { Name = "Temperature" });
        EngineLoop.RunFrames(3);
        Assert.Equal(0f, Level(tank));
        Assert.Equal(1f, Level(pump));
        Assert.StartsWith("Temp", tank.GetComponent<Renderer>().sharedMaterial.name);
        Assert.Equal(dmb.DefaultOtherAlpha, wall.GetComponent<Renderer>().sharedMaterial.color.a);
        Assert.Equal("Temperature", ui.ModeName.text);
        // The range shown follows the values met, 20 to 70, not the DefaultRange of 0 to 100.
        Assert.Equal("20 - 70", ui.ModeRange.text);

        // An empty name switches the mode off.
        StandaloneScriptPoint.RunScriptStep(new visionmode { Name = "" });
        EngineLoop.RunFrames(2);
        Assert.Same(wallLook, wall.GetComponent<Renderer>().sharedMaterial);
        // Both cubes come from CreatePrimitive and share one default material, so the tank must
        // return to that same material as well.
        Assert.Same(wallLook, tank.GetComponent<Renderer>().sharedMaterial);
    }

    // A text mode lists the values it meets on its assets in the mode panel.
    [Fact]
    public void TextModeListsTheValuesItMeets() {
        DisplayModeBase dmb = TwoAssets(out SharedVariable tank, out SharedVariable pump, out GameObject wall);
        // With a text range, values are listed as strings instead of placed on a scale.
        dmb.DisplayModes[0].RangeStyle = DisplayModeInfo.RangeType.text;
        tank.Value = "Open";
        pump.Value = "Shut";
        StandaloneScriptPoint.RunScriptStep(new visionmode { Name = "Temperature" });
        EngineLoop.RunFrames(5);
        Transform rows = dmb.WalkerUI.transform.Find("Region");
        Assert.Equal(new[] { "Open", "Shut" }, rows.GetComponentsInChildren<StringListButton>().Select(b => b.Text));
    }

    // The side panels' "Display Mode" chooser lists the site's modes; a mode's button switches to it and colours its
    // assets; key T toggles "Thermal" on and off.
    [Fact]
    public void ChooserButtonAndKeyTSwitchTheMode() {
        DisplayModeBase dmb = TwoAssets(out SharedVariable tank, out SharedVariable pump, out _);
        dmb.DisplayModes = dmb.DisplayModes.Append(new DisplayModeInfo { Name = "Thermal", DefaultRange = new Vector2(0, 100) }).ToArray();
        // The chooser lists only modes whose property the builder recorded as present.
        GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>().PropertiesPresent.AddRange(new[] { "Temperature", "Thermal" });   // as the builder records the site's properties
        ToggleSet.SetScreen("Display Mode");
        VisionModeUI chooser = ToggleSet.Instance.GetComponentInChildren<VisionModeUI>();
        UIVMButton row = chooser.GetComponentsInChildren<UIVMButton>().Single(b => b.VMName == "Temperature");
        Assert.Equal("Temperature", row.transform.Find("Name").GetComponent<UnityEngine.UI.Text>().text);
        // Post runs the click inside the next frame.
        EngineLoop.Post(() => row.GetComponent<UnityEngine.UI.Button>().onClick.Invoke());   // clicks happen inside a frame
        EngineLoop.RunFrames(3);
        Assert.Equal("Temperature", dmb.ModeName);
        Assert.Equal(1f, Level(pump));
        Assert.True(chooser.IsOpen);
        // the other mode's row offers the comparisons: "Sum" shows the two added
        UIVMButton compare = chooser.GetComponentsInChildren<UIVMButton>().Single(b => b.Compare == "?" && b.VMName == "Thermal");
        EngineLoop.Post(() => compare.GetComponent<UnityEngine.UI.Button>().onClick.Invoke());
        EngineLoop.RunFrames(1);
        // The popup exists after one frame, so this click is invoked directly.
        chooser.PopupUI.GetComponentsInChildren<PopupMenuButton>().Single(b => b.Code == "Sum").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        // A comparison mode's name starts with "*" and joins the two modes with " + ".
        Assert.Equal("*Temperature + Thermal", dmb.ModeName);

        // T toggles on the press: press and release switch to Thermal, and the next press switches
        // it off.
        Input.SetKey(KeyCode.T, true);
        EngineLoop.RunFrames(1);
        Input.SetKey(KeyCode.T, false);
        EngineLoop.RunFrames(1);
        Assert.Equal("Thermal", dmb.ModeName);
        Input.SetKey(KeyCode.T, true);
        EngineLoop.RunFrames(1);
        Assert.Equal("None", dmb.ModeName);
    }

    // Lockrange holds the scale while values change, unlockrange lets it follow them, the scene range mode only widens.
    [Fact]
    public void RangeStepsLockUnlockAndWiden() {
        DisplayModeBase dmb = TwoAssets(out SharedVariable tank, out SharedVariable pump, out _);
        dmb.ModeName = "Temperature";
        EngineLoop.RunFrames(2);
        // With the range locked to 0 to 100, the pump at 90 reads 90 / 100 = 0.9.
        StandaloneScriptPoint.RunScriptStep(new lockrange { minimum = "0", maximum = "100" });
        pump.Set("90");
        EngineLoop.RunFrames(2);
        Assert.Equal("0 - 100", dmb.Range);
        Assert.Equal(0.9f, Level(pump), 3);

        StandaloneScriptPoint.RunScriptStep(new unlockrange());
        EngineLoop.RunFrames(2);
        // Once unlocked, the range follows the values again: tank 20, pump 90.
        Assert.Equal("20 - 90", dmb.Range);

        dmb.SetRangeMode(DisplayModeBase.RangeMode.scene);
        EngineLoop.RunFrames(1);
        // In scene mode the range only widens, so the pump falling to 50 keeps 90 as the top.
        pump.Set("50");
        EngineLoop.RunFrames(2);
        Assert.Equal("20 - 90", dmb.Range);
    }

    // Ring markers with their values sit on the highest and lowest assets; the values follow the data.
    [Fact]
    public void IndicatorsMarkHighestAndLowest() {
        DisplayModeBase dmb = TwoAssets(out SharedVariable tank, out SharedVariable pump, out _);
        PointerOverlayUI pointers = Camera.main.GetComponent<PointerOverlayUI>();
        dmb.ModeName = "Temperature";
        EngineLoop.RunFrames(3);
        Assert.Same(pump.gameObject, pointers.HighValue.G);
        Assert.Equal("70", pointers.HighValue.ValueText.text);
        Assert.Same(tank.gameObject, pointers.LowValue.G);
        Assert.Equal("Lowest: ", pointers.LowValue.Item.Find("Heading").GetComponent<UnityEngine.UI.Text>().text);

        // At 35 the tank is still below the pump's 70, so it stays the lowest.
        tank.Set("35");
        EngineLoop.RunFrames(3);
        Assert.Equal("35", pointers.LowValue.ValueText.text);
        Assert.Same(tank.gameObject, dmb.GetLowestValue());
        int count = pointers.Overlay.childCount;     // an asset keeps one value pointer: a ring gets no second
        PointerOverlayUI.RegisterValue(pump.gameObject, "Temperature", pump);
        Assert.Equal(count, pointers.Overlay.childCount);
    }
    /// <summary>A legend panel as the scene holds one: panel / group / entry template (image with a text).</summary>
    static GameObject LegendTemplate() {
        // Returns the entry, which lies below the group and the panel. The label is the entry's
        // own text.
        var panel = new GameObject("Legend Panel").AddComponent<RectTransform>();
        var group = new GameObject("Group").AddComponent<RectTransform>();
        group.SetParent(panel, false);
        var entry = new GameObject("Entry");
        entry.AddComponent<RectTransform>().SetParent(group, false);
        entry.AddComponent<UnityEngine.UI.Image>();
        new GameObject("Label").AddComponent<UnityEngine.UI.Text>().transform.SetParent(entry.transform, false);
        return entry;
    }

    /// <summary>
    /// Leaves out the template's own label, so only generated entries are counted.
    /// </summary>
    static UnityEngine.UI.Text[] Entries(GameObject template) {
        return template.transform.parent.GetComponentsInChildren<UnityEngine.UI.Text>().Where(t => t.transform.parent.gameObject != template).ToArray();
    }

    // A legend lists its table's colours by name; a summary entry click makes and selects that mode; a relationship
    // legend entry selects an existing mode.
    [Fact]
    public void LegendsListColoursAndClicksSelectModes() {
        DisplayModeBase dmb = TwoAssets(out _, out _, out _);
        var table = new ColourLookupTable();
        table.Set(0, "Stopped", Color.red);
        table.Set(1, "Running", Color.green);
        DisplayModeLegend legend = dmb.Legends.Single();   // the scene's legend
        GameObject template = legend.LegendBase;
        legend.Tables = new[] { table };
        var entries = Entries(template);
        Assert.Equal(new[] { "Stopped", "Running" }, entries.Select(t => t.text));
        // Entry images take the table colour with alpha 0.65.
        Assert.Equal(new Color(1, 0, 0, 0.65f), entries[0].transform.parent.GetComponent<UnityEngine.UI.Image>().color);

        legend.SummaryFields = new[] { "Run Hours" };
        EngineLoop.Post(() => legend.SummaryMode = true);   // in a frame, as the additional-data load sets it
        EngineLoop.RunFrames(1);
        // The only entry is the summary field "Run Hours". Clicking it creates a discretefocus
        // mode of that name and selects it.
        Entries(template).Single().transform.parent.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal("Run Hours", dmb.ModeName);
        Assert.Contains(dmb.DisplayModes, m => m.Name == "Run Hours" && m.Special == DisplayModeInfo.SpecialMode.discretefocus);

        GameObject relTemplate = LegendTemplate();
        // The relationship legend sits on the panel, two levels above the entry.
        var rels = relTemplate.transform.parent.parent.gameObject.AddComponent<RelationshipLegend>();
        rels.LegendBase = relTemplate;
        rels.CreateRelationship("Temperature", Color.blue);
        Assert.True(rels.RelationshipExists("Temperature"));
        rels.LegendClick("Temperature");
        Assert.Equal("Temperature", dmb.ModeName);
        // Temperature plus Run Hours: the relationship click selected a mode without adding one.
        Assert.Equal(2, dmb.DisplayModes.Length);
    }

    // A mode with a colour table tints each asset with its value's colour; a DisplayMode marked for vision modes
    // only keeps its object hidden in the normal view.
    [Fact]
    public void ColourTablesTintPerValueAndModeOnlyObjectsStayHidden() {
        DisplayModeBase dmb = TwoAssets(out SharedVariable tank, out SharedVariable pump, out GameObject wall);
        var table = new ColourLookupTable();
        table.Set(0, "Stopped", Color.red);
        table.Set(1, "Running", Color.green);
        // This replaces the modes. Value 0 gives red and 1 gives green, so the tank at 0 is red
        // and the pump at 1 is green.
        dmb.DisplayModes = new[] { new DisplayModeInfo { Name = "Running", ColourLookup = table, DefaultRange = new Vector2(0, 1) } };
        Var(tank.gameObject, "Running", "0");
        Var(pump.gameObject, "Running", "1");
        GameObject marker = Cube("Flow Marker", 9);
        marker.AddComponent<DisplayMode>().Visible = DisplayMode.Visibility.vmodeonly;
        dmb.ModeName = "Running";
        EngineLoop.RunFrames(3);
        var block = new MaterialPropertyBlock();
        tank.GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.Equal(Color.red, block.GetColor("_Color"));
        pump.GetComponent<Renderer>().GetPropertyBlock(block);
        Assert.Equal(Color.green, block.GetColor("_Color"));
        Assert.False(marker.GetComponent<Renderer>().enabled);
    }
    // The mode registers the regions its assets sit in; switching a region off (as the region menus do) leaves its
    // assets out, so the scale spans only the regions still shown.
    [Fact]
    public void RegionsAreFoundAndASwitchedOffRegionDropsOutOfTheScale() {
        DisplayModeBase dmb = TwoAssets(out SharedVariable tank, out SharedVariable pump, out _);
        // The boiler sits under the tank, so it falls in North through the tank's parent.
        Var(Cube("Boiler", -3), "Temperature", "40").transform.SetParent(tank.transform);
        GameObject north = new GameObject("North"), south = new GameObject("South");
        north.AddComponent<DisplayRegion>().Name = "North Plant";
        south.AddComponent<DisplayRegion>().Name = "South Plant";
        tank.transform.SetParent(north.transform);
        pump.transform.SetParent(south.transform);
        dmb.ModeName = "Temperature";
        EngineLoop.RunFrames(3);
        Assert.Equal(new[] { "North Plant", "South Plant" }, dmb.Regions.Select(r => r.Region.Name).OrderBy(n => n));
        Assert.Equal("20 - 70", dmb.Range);

        dmb.Activate(south, false);
        EngineLoop.RunFrames(2);
        // With South off the pump's 70 drops out, leaving the tank at 20 and the boiler at 40.
        Assert.Equal("20 - 40", dmb.Range);
    }
    // The chart option of the visual toolbar stands a bar on each asset of the mode, its height following the value
    // within the property's range; turning it off removes the bars.
    [Fact]
    public void ChartOptionStandsBarsSizedByValue() {
        DisplayModeBase dmb = TwoAssets(out SharedVariable tank, out SharedVariable pump, out _);
        tank.Maximum = pump.Maximum = 100;
        IconToolbar toolbar = Object.FindObjectOfType<IconToolbar>();   // the scene's visual options
        // The toolbar needs an image for its chart toggle.
        toolbar.ToggleBarChart = toolbar.gameObject.AddComponent<UnityEngine.UI.Image>();
        dmb.ModeName = "Temperature";
        EngineLoop.RunFrames(3);
        IconToolbar.SetOption("chart", true);
        EngineLoop.RunFrames(3);
        Transform bar = tank.transform.Find("Voxel0");
        // The bar heights are 0.08 per unit of value: 20 × 0.08 = 1.6 and 70 × 0.08 = 5.6.
        Assert.Equal(1.6f, bar.localScale.y, 3);
        Assert.Equal(5.6f, pump.transform.Find("Voxel0").localScale.y, 3);
        Assert.True(IconToolbar.GetOption("chart"));
        // a custom mode with the chart on lists its variables in the legend; with the mode off (the legend hidden), the
        // next mode still comes on
        dmb.CustomDisplayMode("Twice", new[] { new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "Temperature") });
        EngineLoop.RunFrames(3);
        dmb.ModeName = "";
        EngineLoop.RunFrames(3);
        dmb.ModeName = "Temperature";
        EngineLoop.RunFrames(3);
        Assert.Equal("20 - 70", dmb.Range);

        IconToolbar.SetOption("chart", false);
        EngineLoop.RunFrames(1);
        Assert.Null(tank.transform.Find("Voxel0"));
    }
    // A gradient behaviour colours its mesh in bands along the axis from its properties' values and reports their
    // range (the static mesh display is run from the start in its own test).
    [Fact]
    public void ComplexDisplaysColourBandsAndVertexValues() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.RunFrames(1);
        // 11 × 11 vertices, with x and z from −5 to 5.
        GameObject slab = GameObject.CreatePrimitive(PrimitiveType.Plane);   // an 11 x 11 vertex grid, x and z from -5 to 5
        Var(slab, "Inlet", "20");
        Var(slab, "Outlet", "70");
        // Inlet is at the low-x end of the axis and Outlet toward the high end.
        new DynamicGradient { gameObject = slab, Axis = "1,0,0", Properties = "Inlet,Outlet" }.Apply();   // as the builder applies a "gradient" behaviour
        DisplayGradient bands = slab.GetComponent<DisplayGradient>();
        Assert.Equal(new Vector2(20, 70), bands.GetRange());
        Mesh mesh = slab.GetComponent<MeshFilter>().mesh;
        // The first vertex with x < −4 lies at the Inlet end, which must be black. The high value
        // colours white.
        int inlet = System.Array.FindIndex(mesh.vertices, v => v.x < -4), outlet = System.Array.FindIndex(mesh.vertices, v => v.x > 1 && v.x < 4);
        Assert.Equal(Color.black, mesh.colors[inlet]);
        Assert.Equal(Color.white, mesh.colors[outlet]);
    }
    static AreaOfEffect Effect(string name, Vector3 at, float size, float value) {
        var e = new GameObject(name).AddComponent<AreaOfEffect>();
        e.transform.position = at;
        e.Size = size;
        e.Value = value;
        return e;
    }

    // Enabling the area-of-effect renderer clusters nearby effects: a lone one becomes a sphere of its size, three
    // close ones a hull whose vertices carry their values; disabling it removes what it drew.
    [Fact]
    public void AreasOfEffectBecomeSpheresAndHulls() {
        Engine.Fresh(0.25f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.RunFrames(1);
        // The leak stands 50 away and alone, so it becomes a sphere. The three gases lie within 2
        // of each other and form one hull.
        Effect("Leak", new Vector3(50, 0, 0), 2, 0.5f);
        Effect("Gas A", Vector3.zero, 3, 0.2f);
        Effect("Gas B", new Vector3(2, 0, 0), 3, 0.4f);
        Effect("Gas C", new Vector3(0, 2, 0), 3, 0.9f);
        GameObject host = GameObject.Find("Areas Of Effect");   // the scene's renderer, drawing the sources present when enabled
        Assert.Same(host.GetComponent<AOEEngine>(), DataCore.GetCore().GetComponent<DisplayModeBase>().AOERenderer);
        // Re-enabling makes the renderer draw the sources present now.
        host.SetActive(false);
        host.SetActive(true);
        EngineLoop.RunFrames(2);

        // The index depends on cluster order, so either number is accepted.
        GameObject sphere = GameObject.Find("AOE Radius Sphere #0") ?? GameObject.Find("AOE Radius Sphere #1");
        Assert.Equal(new Vector3(50, 0, 0), sphere.transform.position);
        // The sphere's scale equals the effect's size of 2.
        Assert.Equal(Vector3.one * 2, sphere.transform.localScale);
        Assert.Equal(0.5f, sphere.GetComponent<Renderer>().material.GetFloat("_Measurement"));
        GameObject hull = GameObject.Find("AOE Cluster Hull #0") ?? GameObject.Find("AOE Cluster Hull #1");
        Mesh shape = hull.GetComponent<MeshFilter>().sharedMesh;
        // The hull must have at least four triangles, which is 12 indices.
        Assert.True(shape.triangles.Length >= 3 * 4);
        // Gas C's value of 0.9 is carried in a vertex colour's red channel.
        Assert.Contains(shape.colors, c => System.Math.Abs(c.r - 0.9f) < 1e-4);

        host.SetActive(false);
        EngineLoop.RunFrames(1);
        Assert.Null(GameObject.Find(sphere.name));
        Assert.Null(GameObject.Find(hull.name));
    }
    // A mode marked for additional data asks the server for it on switching; the per-vertex values it sends for an
    // asset colour that asset's PLY mesh through a static mesh display.
    [Fact]
    public void AdditionalDataColoursAMeshPerVertex() {
        string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ardi-" + System.IO.Path.GetRandomFileName());
        System.IO.Directory.CreateDirectory(folder);
        // Asset 2 gets three values, one for each vertex of the scan below.
        System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "vertexvalues.csv"), "property,asset,values\nTemperature,2,5,9,7\n");
        var server = new ArdiServer.ArdiStandIn(folder, ArdiServer.ArdiStandIn.FreePort());
        server.Start();
        try {
            Engine.SceneLink(server);   // pointed at the stand-in, never connected
            DisplayModeBase dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
            dmb.DisplayModes = new[] { new DisplayModeInfo { Name = "Temperature", AdditionalData = true, DefaultRange = new Vector2(0, 10) } };
            // An ASCII PLY with three vertices and one triangular face.
            GameObject scan = PLYImport.ImportPLYFile("ply\nformat ascii 1.0\nelement vertex 3\nproperty float x\nproperty float y\nproperty float z\n" +
                "element face 1\nproperty list uchar int vertex_indices\nend_header\n0 0 0\n1 0 0\n0 1 0\n3 0 1 2\n");
            scan.GetComponentInChildren<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));   // as the builder dresses a level
            var id = scan.AddComponent<Identity>();
            id.ARDIID = 2;
            id.Name = "Kiln Scan";
            // Refreshed so the new Identity with id 2 can be found.
            SearchIndex.Refresh();

            dmb.ModeName = "Temperature";
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return scan.GetComponent<StaticMeshDataDisplay>() != null; }, 5000));
            var display = scan.GetComponent<StaticMeshDataDisplay>();
            // The range is the lowest and highest of 5, 9 and 7.
            Assert.Equal(new Vector2(5, 9), display.GetRange());
            // Values travel in uv2.x. They are sorted because which vertex gets which value is not
            // checked.
            Assert.Equal(new[] { 5f, 7f, 9f }, scan.GetComponentInChildren<MeshFilter>().mesh.uv2.Select(uv => uv.x).OrderBy(x => x));
            Assert.Same(dmb.VertexValueMaterial, scan.GetComponentInChildren<MeshRenderer>().sharedMaterial);
        }
        finally { server.Stop(); }
    }
    // A value ribbon on a moving asset fetches the asset's track with a property's values from the server and draws
    // it as a ribbon mesh, four corners a sample, reporting the values' range.
    [Fact]
    public void ValueRibbonDrawsTheServersTrack() {
        string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ardi-" + System.IO.Path.GetRandomFileName());
        System.IO.Directory.CreateDirectory(folder);
        // Times are set relative to now in UTC, so the samples stay recent whenever the test runs.
        System.Func<int, string> ago = m => System.DateTime.UtcNow.AddMinutes(-m).ToString("yyyy-MM-dd HH:mm:ss");
        // Three positions and two measurements, 12 and 30, give three track points and a range of
        // 12 to 30.
        System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "history.csv"), "code,time,value\n" +
            "4:13:position," + ago(30) + ",0,0,0\n4:13:position," + ago(20) + ",10,0,0\n4:13:position," + ago(10) + ",10,10,0\n" +
            "4:3:measurement," + ago(31) + ",12\n4:3:measurement," + ago(15) + ",30\n");
        var server = new ArdiServer.ArdiStandIn(folder, ArdiServer.ArdiStandIn.FreePort());
        server.Start();
        try {
            Engine.SceneLink(server);   // pointed at the stand-in, never connected

            GameObject forklift = new GameObject("Forklift");
            // Kept inactive until AssetID, ExtraProperty and the material are set, so the ribbon
            // starts with them.
            forklift.SetActive(false);
            var ribbon = forklift.AddComponent<ValueRibbon>();
            ribbon.AssetID = 4;
            ribbon.ExtraProperty = 3;   // Temperature along the track
            ribbon.TrailMaterial = new Material(Shader.Find("Standard"));
            forklift.SetActive(true);
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return ribbon.DataPoints.Count == 3; }, 5000));
            EngineLoop.RunFrames(2);
            Mesh track = GameObject.Find("Forklift Value Ribbon").GetComponent<MeshFilter>().mesh;
            // Three samples of four corners make 12 vertices. The two segments of eight triangles
            // make 2 × 8 × 3 indices.
            Assert.Equal(3 * 4, track.vertexCount);
            Assert.Equal(2 * 8 * 3, track.triangles.Length);
            Assert.Equal(new Vector2(12, 30), ribbon.GetRange());
        }
        finally { server.Stop(); }
    }

    // A voxel system over a scanned surface builds its voxel mesh from its data source's layers in the background
    // (coloured by its mode's table, values along the mesh for the shader) and offers the source's other channels in the
    // chooser; the editor's resolution slider rebuilds it from fewer cells.
    [Fact]
    public void VoxelSystemBuildsFromItsSourceAndTheEditorRescalesIt() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        var layers = new ColourLookupTable();
        layers.Set(1, "Clay", Color.red);
        layers.Set(2, "Rock", Color.grey);
        DataCore.GetCore().GetComponent<DisplayModeBase>().DisplayModes = new[] { new DisplayModeInfo { Name = "Material", ColourLookup = layers } };
        GameObject scan = GameObject.CreatePrimitive(PrimitiveType.Plane);
        // Kept inactive until the source and the system are attached and linked.
        scan.SetActive(false);
        var source = scan.AddComponent<VoxelDataSource>();
        // An 8 × 8 grid with two layers: layer 0 holds 1 (Clay) and layer 1 holds 2 (Rock).
        var raw = new float[8, 8, 2];
        for (int x = 0; x < 8; x++) for (int y = 0; y < 8; y++) { raw[x, y, 0] = 1; raw[x, y, 1] = 2; }
        // Material matches a site mode, so only Density is offered as another mode.
        source.RawData["Material"] = source.RawData["Density"] = raw;
        var voxels = scan.AddComponent<SurfaceGuidedVoxelSystem>();
        voxels.Src = source;
        voxels.WaitForSourceMesh = true;
        scan.SetActive(true);
        // Runs a frame, then waits for the background rebuild to finish before reading the mesh.
        System.Func<Mesh> built = () => {
            EngineLoop.RunFrames(1);
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return voxels.Reloaded; }, 3000));
            return scan.GetComponent<MeshFilter>().sharedMesh;
        };
        Mesh fine = built();
        // Voxel values are carried in uv.y.
        Assert.Equal(new[] { 1f, 2f }, fine.uv.Select(uv => uv.y).Distinct().OrderBy(v => v));
        Assert.Contains(Color.red, fine.colors);
        Assert.Contains(Color.grey, fine.colors);
        Assert.Equal("Voxels/Density", DataCore.GetCore().GetComponent<DisplayModeBase>().UI.OtherModes.Select(m => m.Folder + "/" + m.Name).Single());   // the site's modes already hold Material

        scan.AddComponent<AddAssetToLevel>().AddToLevel("Scan", LevelUI.Instance.gameObject);
        LevelUI.Instance.PanelButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();   // the level list, opened by its panel button
        Input.SetKey(KeyCode.LeftShift, true);   // a shift-click on the scan's level opens the scene's voxel editor on it
        LevelUI.Instance.LevelDict.Single(l => l.Name == "Scan").SoloButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Input.SetKey(KeyCode.LeftShift, false);
        VoxelVisEditor editor = LevelUI.Instance.VVE;
        Assert.True(editor.gameObject.activeInHierarchy);
        Assert.Same(voxels, editor.Sys);
        // The trim slider spans the grid's width of 8.
        Assert.Equal(8f, editor.TrimMax.maxValue);
        // Half the X resolution turns 8 cells into 4.
        editor.XAxis.value = 0.5f;
        Mesh coarse = built();
        Assert.Equal(4, voxels.DataWidth);
        Assert.InRange(coarse.vertexCount, 1, fine.vertexCount - 1);
    }
}
