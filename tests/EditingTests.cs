using System.IO;
using System.Linq;
using System.Threading;
using ArdiServer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public partial class EditingTests {
    /// <summary>The program's scene (or the given one), handed the stand-in's address as the start does; waits until the
    /// sample's assets are built.</summary>
    static ARDIServer StartScene(ArdiStandIn server, string scene = Scenes.VirtualEnvironment) {
        // The address carries no scheme, only host and port, as the start hands it on.
        Program.HandOnServer("127.0.0.1:" + server.WebPort);
        EngineLoop.LoadSceneNow(scene);
        Engine.SampleAssetIds();
        return DataCore.GetCore().GetComponent<ARDIServer>();
    }

    /// <summary>
    /// First throws if no Identity has the id, so a missing asset fails the test here and not later
    /// on a null.
    /// </summary>
    static GameObject Asset(int id) { return Object.FindObjectsOfType<Identity>().First(i => i.ARDIID == id).gameObject; }

    /// <summary>Selects the asset (as a click on it does) and switches the main camera's editor to edit mode.</summary>
    static EditorMode EditAsset(int id) {
        Camera.main.GetComponent<VEMouseUI>().Select(Asset(id), "Values", false);
        EditorMode editor = Camera.main.GetComponent<EditorMode>();
        editor.SwitchToEditMode();
        return editor;
    }

    /// <summary>
    /// The object is made with a RectTransform, and a T that is already on it (such as that
    /// RectTransform) is returned instead of being added again.
    /// </summary>
    static T Ui<T>(string name, Transform parent = null) where T : Component {
        var go = new GameObject(name, typeof(RectTransform));
        // worldPositionStays false keeps the new object's local values under the parent.
        if (parent != null) go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static void Png(string path, int w, int h) {
        // File.WriteAllBytes does not create folders, so the folder is created first.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, new Texture2D(w, h).EncodeToPNG());
    }

    // The map button of an asset opens the floor map viewer, which asks the server for the maps of the asset's
    // environment, shows the floor the asset is on with a marker per asset, and steps to the next floor.
    [Fact]
    public void MapButtonShowsTheFloorOfTheAssetWithMarkersAndStepsDownAFloor() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            // These are two floor images of environment 1: the 40 x 30 one gives the aspect
            // checked below, and the 20 x 20 one is the next floor down.
            Png(Path.Combine(server.Folder, "layouts", "1", "1.png"), 40, 30);
            Png(Path.Combine(server.Folder, "layouts", "1", "2.png"), 20, 20);
            StartScene(server);

            // The viewer starts hidden, and FindObjectsOfType skips inactive objects, so the
            // viewer is found by name through Transform.Find, which also sees inactive children.
            MapLoader loader = Object.FindObjectsOfType<RectTransform>().Select(t => t.Find("Map Viewer")).First(t => t != null).GetComponent<MapLoader>();
            var button = GameObject.Find("Map Button").GetComponent<MapSceneButton>();   // the scene's viewer (hidden) and its button
            Assert.Same(loader, button.ML);
            // Asset 3 is Pump 1.
            button.ARDIID = 3;

            button.ShowMap();
            // Three markers are expected, one per asset of the environment, and each needs its
            // object before positions can be read.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return loader.Assets.Count == 3 && loader.Assets.All(a => a.Ob != null); }, 2000));
            Assert.Equal("Ground", loader.LevelName.text);
            Assert.False(loader.LoadingPanel.activeSelf);
            Rect map = loader.MapPanel.GetComponent<RectTransform>().rect;
            Assert.Equal(40f / 30f, map.width / map.height, 3);   // fitted to the floor image
            MapLoader.MapAsset pump = loader.Assets.Single(a => a.Name == "Pump 1");
            Vector2 at = pump.Ob.GetComponent<RectTransform>().anchoredPosition;
            // Marker x is 16 / 40 of the panel width. For a panel 400 wide that is 160.
            Assert.Equal(16f / 40f * map.width, at.x, 2);         // Pump 1 stands at 16,10 of the 40 x 30 site
            // Marker y counts down from the top edge, so it is negative. With y = 10 on a 30-high
            // site and a panel 300 high, it is -100.
            Assert.Equal(-10f / 30f * map.height, at.y, 2);
            // Ground is the top floor, so only Down can be used.
            Assert.False(loader.UpButton.interactable);
            Assert.True(loader.DownButton.interactable);

            loader.MapDown();
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return loader.LevelName.text == "Survey"; }, 2000));
            // Survey is the lowest floor, so the buttons are reversed.
            Assert.False(loader.DownButton.interactable);
            Assert.True(loader.UpButton.interactable);
        }
        finally { server.Stop(); }
    }

    static void Type(string text) {
        // The text is set for one frame only and then cleared, so it is typed once and not on
        // every frame.
        Input.inputString = text;
        EngineLoop.RunFrames(1);
        Input.inputString = "";
    }

    /// <summary>Keypad "/" on the selected asset: the editor asks a user without edit rights to log in first.</summary>
    static PopupLogin AskToEdit(ARDIServer ardi) {
        Engine.Press(KeyCode.KeypadDivide);
        PopupLogin popup = ardi.LoginUI;
        Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return popup.Panel.activeSelf; }, 2000));   // after GET /api/auth: password sign-in
        return popup;
    }

    // Editing asks for a login; the popup's user name and (masked) password go to the server, which checks them
    // against its users: a wrong password leaves the user without edit rights, a builder's opens the editor on the selection.
    [Fact]
    public void EditingAsksForALoginAndOnlyABuildersPasswordOpensTheEditor() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            ARDIServer ardi = StartScene(server);
            EditorMode editor = Camera.main.GetComponent<EditorMode>();
            Camera.main.GetComponent<VEMouseUI>().Select(Asset(3), "Values", false);   // the asset in the info panel

            PopupLogin popup = AskToEdit(ardi);
            // Typed text goes to the selected field, so the user name field is selected before
            // typing.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(popup.EntryField.gameObject);   // a click into the user name
            Type("builder");
            // Tab moves the focus on to the password field.
            Engine.Press(KeyCode.Tab);
            Type("wrong");
            // Five characters are typed, so five asterisks are shown.
            Assert.Equal("*****", popup.EntryField2.text);
            Engine.Press(KeyCode.Return);
            // The popup closes on Return before the server has answered; the 100 frames that
            // follow give the answer time to arrive.
            Assert.False(popup.gameObject.activeSelf);
            EngineLoop.RunFrames(100);
            Assert.False(ardi.IsEditor);
            Assert.Equal(EditorMode.EditingMode.None, editor.CurrentMode);
            // The entry field is let go, so the next keypad "/" reaches the editor and does not go
            // to the field.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);   // a click back into the scene

            popup = AskToEdit(ardi);
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(popup.EntryField.gameObject);
            Type("builder");
            Engine.Press(KeyCode.Tab);
            Type("build");
            Engine.Press(KeyCode.Return);
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return editor.CurrentMode == EditorMode.EditingMode.Translate; }, 2000));
            // A builder gets edit rights but not admin rights.
            Assert.True(ardi.IsEditor && !ardi.IsAdmin);
            Assert.True(editor.EditInterface.activeSelf);
        }
        finally { server.Stop(); }
    }

    /// <summary>The asset's row in the server's asset table, or null while the table is being rewritten.</summary>
    static string[] SavedRow(ArdiStandIn server, int id) {
        // The prefix id + "," stops id 3 from matching a row for 30. Columns 4, 5 and 6 hold
        // position, rotation and scale as space-separated numbers.
        string[] cols = File.ReadAllLines(Path.Combine(server.Folder, "assets.csv")).FirstOrDefault(l => l.StartsWith(id + ","))?.Split(',');
        // A line cut short while the table is being written has fewer than 8 fields, so null is
        // returned until the line is whole.
        return cols != null && cols.Length == 8 ? cols : null;
    }

    static Transform Base(int id) {
        // The loop climbs to the object just below the top-level one. In Root/Base/Model/Part this
        // is Base; an asset that is at the top, or just below it, is returned unchanged.
        Transform t = Asset(id).transform;
        while (t.parent != null && t.parent.parent != null) t = t.parent;
        return t;
    }

    /// <summary>The asset's position in the server's asset table, or null while the table is being rewritten.</summary>
    static Vector3? SavedPosition(ArdiStandIn server, int id) {
        string[] cols = SavedRow(server, id);
        if (cols == null) return null;
        // The numbers are parsed with InvariantCulture to match the '.' decimal point the table
        // uses.
        float[] p = cols[4].Split(' ').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        return new Vector3(p[0], p[1], p[2]);
    }

    // The Edit button puts the selected asset in move mode; the keypad slides it along the grid, Revert puts it
    // back, and keypad Enter saves its location to the server (which stores it in the site's asset table).
    [Fact]
    public void EditorMovesTheSelectionWithTheKeypadRevertsAndSavesTheLocationToTheServer() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            StartScene(server);
            Transform pump = Base(3);   // the asset's base object, which the editor moves
            EditorMode editor = EditAsset(3);
            Assert.Equal(EditorMode.EditingMode.Translate, editor.CurrentMode);
            Assert.True(editor.EditorPanelTranslate.activeSelf);
            EngineLoop.RunFrames(2);   // the grid turns to face the camera
            Vector3 start = pump.position;

            Input.SetKey(KeyCode.Keypad6, true);
            // Each loop frame is 1/60 s, so 30 frames is half a second.
            EngineLoop.RunFrames(30);
            Input.SetKey(KeyCode.Keypad6, false);
            Assert.Equal(0.5f, Vector3.Distance(start, pump.position), 2);   // 1 unit a second for half a second
            editor.Revert();
            Assert.Equal(start, pump.position);

            Input.SetKey(KeyCode.Keypad8, true);
            EngineLoop.RunFrames(60);
            Input.SetKey(KeyCode.Keypad8, false);
            Vector3 moved = pump.position;
            Assert.Equal(1f, Vector3.Distance(start, moved), 2);
            // The text is compared with float.ToString in the current culture, so the panel must
            // format the number the same way.
            Assert.Equal(EnvironmentConstraints.UnityToARDI(moved).x.ToString(), editor.TranslatePanelX.text);   // the panel shows ARDI coordinates
            Engine.Press(KeyCode.KeypadEnter);
            Vector3? got = null;
            // The sample's saved pump position is 16 10 0, and any other value means the save has
            // arrived.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); got = SavedPosition(server, 3); return got != null && got != new Vector3(16, 10, 0); }, 2000));
            Vector3 saved = got.Value, expected = EnvironmentConstraints.UnityToARDI(moved);
            Assert.Equal(expected.x, saved.x, 3);
            Assert.Equal(expected.y, saved.y, 3);
            Assert.Equal(expected.z, saved.z, 3);
        }
        finally { server.Stop(); }
    }

    static string[] Rows(GameObject list) {
        // Only buttons with a child label count as rows, so a button with no children is skipped.
        return list.GetComponentsInChildren<Button>().Where(b => b.transform.childCount > 0).Select(b => b.GetComponentInChildren<Text>().text).ToArray();
    }

    // In the navigator the user adds a server by address; a server with several sites asks for one, a site with
    // several environments asks for one, and the choice opens "Virtual Environment" on that site and environment. The
    // server is listed by its name for next time.
    [Fact]
    public void NavigatorConnectsToTheAddedServerThenTheChosenSiteAndEnvironment() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            // The second site name makes the server offer a choice of two sites.
            File.AppendAllText(Path.Combine(server.Folder, "site.txt"), "site=North Plant,South Plant\n");
            // Environment 5, Warehouse, is a second environment alongside the sample's.
            File.AppendAllText(Path.Combine(server.Folder, "environments.csv"), "5,Warehouse,20 20 5,up\n");
            // Asset 6, Rack 1, belongs to environment 5, so it appears only when Warehouse is
            // opened.
            File.AppendAllText(Path.Combine(server.Folder, "assets.csv"), "6,Rack 1,5,1,2 2 0,0 0 0,1 1 1,\n");
            Assert.Equal(0, Program.Main(new[] { "--scene", Scenes.ServerChoice, "--frames", "2" }));
            EngineLoop.RealTime = false;
            ServerBrowser servers = Object.FindObjectOfType<ServerBrowser>();
            // No server has been saved yet, so the list starts empty.
            Assert.Empty(Rows(servers.ServerList));

            servers.AddServer();
            ServerCreator add = Object.FindObjectOfType<ServerCreator>();
            add.URL.text = "127.0.0.1:" + server.WebPort;
            add.Connect();
            SiteBrowser sites = null;
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); sites = Object.FindObjectOfType<SiteBrowser>(); return sites != null && Rows(sites.ServerList).Length == 2; }, 6000));
            Assert.Equal(new[] { "North Plant", "South Plant" }, Rows(sites.ServerList));

            sites.ServerList.GetComponentsInChildren<UISiteButton>().Single(b => b.GetComponentInChildren<Text>().text == "South Plant").Connect();
            AssetBrowser environments = null;
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); environments = Object.FindObjectOfType<AssetBrowser>(); return environments != null && Rows(environments.AssetList).Length == 2; }, 6000));
            Assert.Equal(new[] { "Sample Plant", "Warehouse" }, Rows(environments.AssetList));
            // After connecting, the server is listed under its name with its address in brackets.
            Assert.Equal(new[] { "Sample Plant ( 127.0.0.1:" + server.WebPort + " )" }, Rows(servers.ServerList));
            ServerStatus version = Object.FindObjectOfType<ServerStatus>();   // build 110: the server offers 120
            Assert.True(version.NewVersion.activeSelf);
            Assert.Matches("^/downloads/navigator-win(32|64)-120.zip$", version.NewVersion.GetComponent<URLButton>().URL);

            environments.AssetList.GetComponentsInChildren<UIAssetButton>().Single(b => b.Name == "Warehouse").Open();
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return Object.FindObjectsOfType<Identity>().Any(i => i.ARDIID == 6); }, 20000));
            // The chosen site is put into the path lower-cased with '_' for the space, so "South
            // Plant" becomes /s/south_plant.
            Assert.Equal("127.0.0.1:" + server.WebPort + "/s/south_plant", DataCore.GetCore().GetComponent<ARDIServer>().WebServerURL);
            Assert.DoesNotContain(Object.FindObjectsOfType<Identity>(), i => i.ARDIID == 3);   // Pump 1 is in the other environment
            // The entry saved for next time reads address#environment id|environment @ server
            // name.
            Assert.Equal("127.0.0.1:" + server.WebPort + "/s/south_plant#5|Warehouse @ Sample Plant", PlayerPrefs.GetString("AddressList1"));
        }
        finally { server.Stop(); }
    }

    // Sizing: in scale mode Shift + keypad "+" grows the selection by the same amount on each axis; the saved scale
    // is relative to the asset's original scale (the builder's, here 1 x 1 x 1.25 for the table's 1 1 1).
    [Fact]
    public void EditorScaleModeGrowsTheSelectionAndSavesTheScaleRelativeToTheServers() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            StartScene(server);
            EditorMode editor = EditAsset(3);
            editor.SetMode(EditorMode.EditingMode.Scale);
            Assert.True(editor.EditorPanelScale.activeSelf && !editor.EditorPanelTranslate.activeSelf);
            EngineLoop.RunFrames(2);
            Input.SetKey(KeyCode.LeftShift, true);
            Input.SetKey(KeyCode.KeypadPlus, true);
            EngineLoop.RunFrames(60);   // 0.1 a second with Shift, for a second
            Input.SetKey(KeyCode.KeypadPlus, false);
            Input.SetKey(KeyCode.LeftShift, false);
            // With Shift the scale grows 0.1 a second; held for a second from 1, it reads 1.1.
            Assert.Equal("1.1", editor.ScalePanelX.text);
            Engine.Press(KeyCode.KeypadEnter);
            string[] row = null;
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); row = SavedRow(server, 3); return row != null && row[6] != "1 1 1"; }, 2000));
            // The grown scale is divided by the original. For x and y this is 1.1 / 1 = 1.1; for z
            // it is (1.25 + 0.1) / 1.25 = 1.08. Values are rounded to 3 places before comparing.
            Assert.Equal(new[] { 1.1f, 1.1f, 1.08f }, row[6].Split(' ').Select(v => (float)System.Math.Round(float.Parse(v, System.Globalization.CultureInfo.InvariantCulture), 3)).ToArray());
        }
        finally { server.Stop(); }
    }

    static string[] Shown(GameObject content) {
        // Only titles whose row is active count, so rows of a closed branch are left out.
        return content.GetComponentsInChildren<Text>().Where(t => t.name == "Title" && t.transform.parent.gameObject.activeSelf).Select(t => t.text).ToArray();
    }

    // In its scene the behaviour panel opens on the asset the user selects, listing it and its parts; clicking the
    // asset's row highlights it and fetches its properties from the server into the binding tree, whose "Properties"
    // branch opens to list them.
    [Fact]
    public void BehaviourPanelListsTheAssetsPartsAndClickingItFillsTheBindingTreeFromTheServer() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            StartScene(server, Scenes.Behaviours);
            GameObject pump = Asset(3);
            VEMouseUI.Instance.Select(pump);
            EngineLoop.RunFrames(2);
            BehaviourModelList parts = Object.FindObjectOfType<BehaviourModelList>();   // the scene's panel, shown
            GameObject panel = parts.gameObject;
            AssetBindingDetails details = panel.GetComponent<AssetBindingDetails>();
            BehaviourTreeList bindings = panel.GetComponent<BehaviourTreeList>();
            string[] rows = Shown(parts.Content);
            Assert.Equal("Pump 1", rows[0]);
            // The list holds one row for the asset and one row per direct child.
            Assert.Equal(pump.transform.childCount + 1, rows.Length);

            // The asset's own row is the button bound to the pump that sits directly under
            // Content, not a nested part row.
            GameObject pumpRow = parts.Content.GetComponentsInChildren<BehaviourModelButton>().First(b => b.G == pump && b.transform.parent == parts.Content.transform).gameObject;
            pumpRow.GetComponent<Button>().onClick.Invoke();
            // The highlight shows as InteractionBeacon objects under the asset.
            Assert.NotEmpty(pump.GetComponentsInChildren<InteractionBeacon>());
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return details.Properties != null && details.Properties.Count > 0; }, 2000));
            Assert.Equal("3", details.AssetID);
            Assert.Equal(new[] { "Assets", "Properties" }, Shown(bindings.Content));
            Button properties = bindings.Content.GetComponentsInChildren<TreeButton>().First(b => b.name == "Icon" && b.transform.parent.GetComponentInChildren<Text>().text == "Properties").GetComponent<Button>();
            properties.onClick.Invoke();
            Assert.Equal(new[] { "Assets", "Properties", "Running", "Temperature" }, Shown(bindings.Content));
            // A second click on the same icon closes the branch again.
            properties.onClick.Invoke();
            Assert.Equal(new[] { "Assets", "Properties" }, Shown(bindings.Content));
        }
        finally { server.Stop(); }
    }

    // The model tweaker opens on the asset handed on from the environment: it fetches the asset's model details,
    // loads its model from the server, binds the model to the asset's properties and applies its behaviours; a changed
    // behaviour is saved back (the server's asset then has it), and the tweaker returns to the environment.
    [Fact]
    public void ModelTweakerLoadsTheAssetsModelBindingsAndBehavioursAndSavesAChange() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);   // as the start hands on --server
            // The asset is set before the scene loads, so the tweaker opens on asset 3.
            InterScene.Get().FocusAsset = 3;
            EngineLoop.LoadSceneNow(Scenes.ModelTweaker);
            ModelTweakClicker tweaker = DataCore.GetCore().GetComponent<ModelTweakClicker>();
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return tweaker.PartBindings.Count > 0; }, 2000));
            Assert.Equal(3, tweaker.BaseID);
            Assert.Equal(new[] { "Pump 1" }, tweaker.Assets.Select(a => a.Name).ToArray());
            Assert.Equal(new[] { "Running", "Temperature" }, tweaker.Assets[0].Properties.Select(p => p.Name).OrderBy(n => n).ToArray());
            ModelTweakClicker.PartBinding model = tweaker.PartBindings.Single(p => p.First);
            Assert.Same(tweaker.Assets[0], model.BoundTo);
            Assert.Equal(2, model.Properties.Count);   // the test variables of both properties
            ModelTweakClicker.ScriptedBehaviour spin = model.Behavours.Single();
            Assert.Equal("DynamicSpin", spin.XML);
            Assert.Equal("30", spin.Properties.Single(p => p.Node == "speed").Value);
            // Shared variables are named asset name, then '.', then property name.
            Assert.Contains(DataCore.GetCore().GetComponents<SharedVariable>(), v => v.Name == "Pump 1.Running");

            spin.Properties.Single(p => p.Node == "speed").Value = "45";
            tweaker.Save();
            string saved = "", file = Path.Combine(server.Folder, "modeldetails", "3.xml");
            // The check waits for the closing tag, so a file that is only partly written is not
            // read.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); saved = File.Exists(file) ? File.ReadAllText(file) : ""; return saved.EndsWith("</behaviours>"); }, 2000));
            Assert.Contains("boundasset=\"3\"", saved);
            Assert.Contains("<DynamicSpin speed=\"45\" axis=\"0,0,1\"", saved);
            // The server also writes the changed behaviour into behaviours.csv for asset 3.
            Assert.Contains("3,Spin,speed=45;axis=0,0,1", File.ReadAllText(Path.Combine(server.Folder, "behaviours.csv")));
            Assert.True(EngineLoop.RunUntil(() => DataCore.GetCore() != null && DataCore.GetCore().GetComponent<ARDIServer>() != null, 100));
        }
        finally { server.Stop(); }
    }

    // Web sign-in: a server that signs in on its web page sends the user there; the popup shows the web notice
    // and polls the server with its sign-in code until the page has accepted the user, whose rights then apply.
    [Fact]
    public void WebSignInOpensTheServersPageAndPollsUntilTheUserHasSignedIn() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        string page = null;
        // "OpenURL: " is 9 characters long, so Substring(9) keeps just the page address.
        Application.LogCallback opened = (m, st, t) => { if (m.StartsWith("OpenURL: ")) page = m.Substring(9); };
        // The handler is removed in finally, so messages logged by later tests do not set page.
        Application.logMessageReceived += opened;
        try {
            File.AppendAllText(Path.Combine(server.Folder, "site.txt"), "authmethod=web\n");
            ARDIServer ardi = StartScene(server);
            Camera.main.GetComponent<VEMouseUI>().Select(Asset(3), "Values", false);
            PopupLogin popup = AskToEdit(ardi);
            Assert.NotNull(page);
            Assert.True(popup.WebDisplay.gameObject.activeSelf);
            Assert.False(popup.EntryField.gameObject.activeSelf);
            EngineLoop.RunFrames(300);   // polled twice: not signed in yet
            Assert.True(popup.gameObject.activeSelf);
            Assert.False(ardi.IsEditor);

            // The page address already has a query, so the sign-in fields are added with '&'.
            using (var browser = new System.Net.WebClient())
                browser.DownloadString(page + "&username=admin&password=admin123");
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return ardi.IsAdmin; }, 300));
            Assert.False(popup.gameObject.activeSelf);
            // After the web sign-in the client holds a sign-in code.
            Assert.NotEqual("", ardi.AuthCode);
        }
        finally { Application.logMessageReceived -= opened; server.Stop(); }
    }

    // Rotate and copy: in rotate mode Ctrl + keypad 4 turns the selection a 45 degree step about the grid's axis,
    // which is saved; in copy mode a click on another asset gives the edited one that asset's rotation and size, and the
    // server copies that asset's behaviours to it.
    [Fact]
    public void EditorRotatesInStepsAndCopyModeTakesTheOtherAssetsRotationScaleAndBehaviours() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            StartScene(server);
            EditorMode editor = EditAsset(3);
            VEMouseUI mouse = Camera.main.GetComponent<VEMouseUI>();
            editor.SetMode(EditorMode.EditingMode.Rotate);
            Assert.True(editor.EditorPanelRotate.activeSelf);
            EngineLoop.RunFrames(2);   // the grid turns to face the camera: upright, across the view
            Input.SetKey(KeyCode.LeftControl, true);
            // One press with Ctrl held turns the selection by one 45 degree step.
            Engine.Press(KeyCode.Keypad4);
            Input.SetKey(KeyCode.LeftControl, false);
            Assert.Equal("45", editor.RotatePanelZ.text);
            Engine.Press(KeyCode.KeypadEnter);
            string[] row = null;
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); row = SavedRow(server, 3); return row != null && row[5] != "0 0 0"; }, 2000));
            // The turn is about z, so the saved rotation is "0 0 45".
            Assert.Equal("0 0 45", row[5]);

            mouse.Select(Asset(4), "Values", false);   // the forklift is edited now
            EngineLoop.RunFrames(1);
            editor.SetMode(EditorMode.EditingMode.Copy);
            // In copy mode this click picks the asset to copy from; the edited asset stays the
            // forklift.
            mouse.Select(Asset(3), "Values", false);   // copy from the pump
            EngineLoop.RunFrames(1);
            // Once the copy is done, the editor goes back to move mode.
            Assert.Equal(EditorMode.EditingMode.Translate, editor.CurrentMode);
            Assert.Same(Asset(4).GetComponent<Identity>(), mouse.SelectedAsset);
            Assert.True(Quaternion.Angle(Base(3).rotation, Base(4).rotation) < 0.1f);
            Assert.True(Vector3.Distance(Base(3).localScale, Base(4).localScale) < 0.001f);
            string behaviours = Path.Combine(server.Folder, "behaviours.csv");
            // The server copies the pump's Spin behaviour to asset 4.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return File.ReadAllText(behaviours).Contains("4,Spin,speed=30;axis=0,0,1"); }, 2000));
            Engine.Press(KeyCode.KeypadEnter);
            // Enter saves the copied rotation, so the forklift's row shows the pump's "0 0 45".
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); row = SavedRow(server, 4); return row != null && row[5] != "0 0 0"; }, 2000));
            Assert.Equal("0 0 45", row[5]);
        }
        finally { server.Stop(); }
    }

    // Relocate: the Relocate tool hands the selection to the camera's AssetPlacementUI, which moves it to where the
    // mouse points (here the pump) and, on a click, drops it there and saves its location; the editing tools' errors
    // go to the DevConsole.
    [Fact]
    public void RelocateMovesTheSelectionToWhereTheMousePointsAndSavesItOnAClick() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            StartScene(server);
            EditorMode editor = EditAsset(4);
            editor.SetMode(EditorMode.EditingMode.Relocate);
            Assert.True(EngineLoop.RunUntil(() => {   // the forklift follows the mouse, kept on the pump as the view flies
                // The mouse position is set on every pass because the view is moving, which shifts
                // the pump's screen point.
                Input.mousePosition = Camera.main.WorldToScreenPoint(Asset(3).GetComponentInChildren<Renderer>().bounds.center);
                return Vector3.Distance(Base(3).position, Base(4).position) < 2f;
            }, 3000));
            ClickScreen(Input.mousePosition);
            // The drop turns AssetPlacementUI off.
            Assert.False(Camera.main.GetComponent<AssetPlacementUI>().enabled);
            Vector3? saved = null;
            // The sample saves the forklift at 5 20 0, so any other value means the drop was
            // saved.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); saved = SavedPosition(server, 4); return saved != null && saved != new Vector3(5, 20, 0); }, 2000));
            Assert.True(Vector3.Distance(Base(4).localPosition, saved.Value) < 0.1f);   // saved as Vector3.ToString gives it: one decimal
            // A pipe string with too few points gives null and writes its error as the console's
            // last line.
            Assert.Null(editor.GeneratePipeFromString("1,2,3"));
            Assert.Equal("Error Generating Pipe: Not enough defined points", DevConsole.Instance.Lines.Last());
        }
        finally { server.Stop(); }
    }

    static void ClickScreen(Vector3 at) {
        Input.mousePosition = at;
        // The button is held for one step and released in the next, so both a down frame and an up
        // frame happen.
        Input.SetMouseButton(0, true);
        EngineLoop.Step();
        Input.SetMouseButton(0, false);
        EngineLoop.Step();
    }

    // The quad-view rig: an asset's "Move" action opens the edit rig on it in place of the main view; the menu's
    // Move button picks the asset up, a click on the floor in the view from above puts it there, and its location is
    // saved to the server. Going back returns to the main view.
    [Fact]
    public void MoveActionOpensTheQuadViewRigThatPlacesTheAssetWhereClickedAndSavesIt() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite(site => {   // the sample's survey floor faces down: turned up, to be hit from above
            string floor = Path.Combine(site, "models", "env1_2.ply");
            // Each PLY face line starts with its count of 3. Reversing the order of the indices
            // flips the way the face points.
            File.WriteAllText(floor, File.ReadAllText(floor).Replace("3 0 1 2\n3 0 2 3", "3 0 2 1\n3 0 3 2"));
        });
        try {
            StartScene(server);
            GameObject pump = Asset(3);
            pump.AddComponent<MoveObject>().Name = "Move";   // the asset's Move action, as its prefab carries it
            Camera main = Camera.main;
            main.GetComponent<VEMouseUI>().Select(pump);
            NewUIMode panel = VEMouseUI.GetSelectedUI().GetComponent<NewUIMode>();
            panel.ChangeUIMode("Actions");
            // The Move action's button carries the URL "#Move".
            panel.Actions.GetComponentsInChildren<URLButton>().Single(b => b.URL == "#Move").OpenURL();
            GameObject rig = DataCore.GetCore().GetComponent<EditMode>().EditModeBase;
            Assert.True(rig.activeSelf);
            // The rig takes the place of the main view, so the main camera's object is turned off.
            Assert.False(main.gameObject.activeSelf);

            // The rig's first child is the camera that looks from above.
            Camera above = rig.transform.GetChild(0).GetComponent<Camera>();
            Vector3 p = above.WorldToScreenPoint(pump.transform.position);
            ClickScreen(new Vector3(p.x - 100, p.y + 15));   // the menu's Move button, left of the asset
            DynamicObjectPlacement placer = rig.GetComponent<DynamicObjectPlacement>();
            Assert.Same(pump, placer.ToPosition);
            Vector3 to = new Vector3(12, 0, 16);
            ClickScreen(above.WorldToScreenPoint(to));
            // After the drop the placer holds no asset.
            Assert.Null(placer.ToPosition);
            Assert.True(Vector3.Distance(to, pump.transform.position) < 0.01f);
            string[] row = null;
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); row = SavedRow(server, 3); return row != null && row[4] != "16 10 0"; }, 2000));
            Assert.Equal(new[] { pump.transform.localPosition.x, pump.transform.localPosition.y, pump.transform.localPosition.z }, row[4].Split(' ').Select(v => float.Parse(v, System.Globalization.CultureInfo.InvariantCulture)));   // the placer saves the asset's own (local) position, unrounded

            Escapable.Escape();
            // Escape brings back the main view and hides the rig.
            Assert.True(main.gameObject.activeSelf);
            Assert.False(rig.activeSelf);
        }
        finally { server.Stop(); }
    }

    static float Size(Transform model) {
        Bounds b = scriptperspective.GetAssetBounds(model.gameObject);
        // The size is the largest extent of the asset's bounds on any axis.
        return Mathf.Max(b.size.x, Mathf.Max(b.size.y, b.size.z));
    }

    // The model viewer (--scene "Model Preview"): the file picked in its browser (an ASCII FBX with a take, an
    // OBJ, a zip of an OBJ with its diffuse skin, unpacked under %LOCALAPPDATA%) is shown scaled to 10 units, painted
    // green, then in the colour wheel's colour; the slider moves the take; P hides the interface for the screenshot.
    [Fact]
    public void ModelViewerShowsThePickedFbxObjAndZippedModelRecolouredAnimatedAndScreenshot() {
        Engine.Fresh();
        // A new GUID folder stands in for local app data, so unpacked files from other runs do not
        // mix in.
        string folder = Application.RootFolder, local = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString("N"));
        string userLocal = System.Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", local);   // Mono's LocalApplicationData
        int width = Screen.width, height = Screen.height;
        Screen.width = 160; Screen.height = 90;   // a small screenshot
        try {
            Directory.CreateDirectory(Path.Combine(folder, "pack"));
            File.WriteAllText(Path.Combine(folder, "crane.fbx"), Engine.FbxWithTake);
            File.WriteAllText(Path.Combine(folder, "pack", "tank.obj"), Engine.ObjText);
            Png(Path.Combine(folder, "pack", "0_diffuse.png"), 4, 2);
            // The zip is not recursive and has no filter, so it holds tank.obj and its PNG at its
            // top level.
            new ICSharpCode.SharpZipLib.Zip.FastZip().CreateZip(Path.Combine(folder, "tank.zip"), Path.Combine(folder, "pack"), false, null);
            EngineLoop.LoadSceneNow(Scenes.ModelPreview);
            ModelPreviewTD viewer = Object.FindObjectOfType<ModelPreviewTD>();
            FileBrowser.Pick(Path.Combine(folder, "crane.fbx"));   // the browser Start opened
            EngineLoop.RunFrames(1);
            Transform crane = viewer.transform.GetChild(0);
            Assert.Equal(10f, Size(crane), 2);
            // Before the colour wheel is used, every renderer is painted green.
            Assert.All(crane.GetComponentsInChildren<Renderer>(), r => Assert.Equal(Color.green, r.material.GetColor("_Paint")));
            viewer.CP.CurrentColor = Color.red;
            viewer.AnimSlider.value = 50;
            EngineLoop.RunFrames(1);
            Assert.All(crane.GetComponentsInChildren<Renderer>(), r => Assert.Equal(Color.red, r.material.GetColor("_Paint")));
            Assert.Equal(2f, crane.Find("Slide").localPosition.x, 2);   // half way through the take
            Input.SetKey(KeyCode.P, true);
            EngineLoop.RunFrames(1);
            Input.SetKey(KeyCode.P, false);
            Assert.False(viewer.UserInterface.activeSelf);
            // Two frames after the screenshot, the interface and the colour wheel are shown again.
            EngineLoop.RunFrames(2);
            Assert.True(viewer.UserInterface.activeSelf && viewer.CP.gameObject.activeSelf);
            Assert.True(File.Exists(Path.Combine(folder, "crane.png")));   // beside the Data folder

            foreach (string file in new[] { "pack/tank.obj", "tank.zip" }) {
                // The browser is reopened before each pick.
                viewer.LoadModel();
                FileBrowser.Pick(Path.Combine(folder, file));
                EngineLoop.RunFrames(1);
                Transform tank = viewer.transform.GetChild(0);
                Assert.Equal(1, viewer.transform.childCount);   // the last model is gone
                // Three triangles are expected in each tank model.
                Assert.Equal(3, tank.GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.triangles.Length / 3));
                Assert.Equal(10f, Size(tank), 2);
                Assert.False(viewer.AnimSlider.gameObject.activeSelf);
            }
            // Only the zipped tank is left, and it carries the 4 x 2 skin.
            Assert.All(viewer.GetComponentsInChildren<MeshRenderer>(), r => Assert.Equal(4, r.material.GetTexture("_MainTex").width));
            // Directory.GetFiles throws if the folder is missing, so the folder must stay in
            // place, only emptied.
            Assert.Empty(Directory.GetFiles(Path.Combine(local, "IxvolixTemp")));   // the unpacked files are removed
        }
        finally { System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", userLocal); Screen.width = width; Screen.height = height; }
    }

    // ModelConfig (a model holder whose file the scene names): on start it shows the file's model under itself in
    // its material, grey, 10 units across and centred on the origin; an FBX's meshes also get colliders to be clicked.
    [Fact]
    public void ModelConfigShowsItsFileTenUnitsAcrossCentredWithCollidersOnFbxMeshes() {
        Engine.Fresh();
        foreach (string file in new[] { "crane.fbx", "tank.obj" }) {
            string path = Path.Combine(Application.dataPath, file);
            // The OBJ's two faces use the same three vertices in opposite orders.
            File.WriteAllText(path, file.EndsWith(".fbx") ? Engine.FbxWithTake : "v 0 0 0\nv 1 0 0\nv 1 2 0\nf 1 2 3\nf 1 3 2\n");   // one object
            var holder = new GameObject("Holder");
            // The holder is kept inactive so that ModelConfig does not start before its file and
            // material are set.
            holder.SetActive(false);
            ModelConfig config = holder.AddComponent<ModelConfig>();
            config.ModelName = path;
            config.AssetMaterial = new Material(Shader.Find("Standard"));
            // Turning the holder on lets ModelConfig start on the next frame.
            holder.SetActive(true);
            EngineLoop.RunFrames(1);
            Transform model = holder.transform.GetChild(0);
            Bounds shown = model.GetComponent<Renderer>().bounds;
            Assert.Equal(10f, Mathf.Max(shown.size.x, Mathf.Max(shown.size.y, shown.size.z)), 2);
            Assert.Equal(0f, shown.center.magnitude, 2);
            // The material's paint is set to mid grey, 0.5.
            Assert.All(model.GetComponentsInChildren<MeshRenderer>(), r => Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 1), r.material.GetColor("_Paint")));
            // Each FBX mesh gets a MeshCollider with the same mesh, while the OBJ gets none.
            Assert.Equal(file.EndsWith(".fbx") ? model.GetComponentsInChildren<MeshFilter>().Select(f => f.sharedMesh) : new Mesh[0],
                         model.GetComponentsInChildren<MeshCollider>().Select(c => c.sharedMesh));
        }
    }
}
