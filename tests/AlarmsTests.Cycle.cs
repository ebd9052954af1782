using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The alarm tests that need AlarmManager, the property bus and the screen pointers, through the Virtual Environment scene
// as the start builds it: InteractionSystem, AlarmManager (with its three tone clips), ShaderHistory, PinSet, DisplayModeBase,
// ARDIServer and DynamicServerSource on DataCore; AlarmPointDisplay, PointerOverlayUI (with its overlay canvas and pointer
// templates, the change pointer carrying a ChangePopup) and VEMouseUI on the main camera, under the "Camera Rig" that camera
// flights move, the notice column, the pins panel and the "Alarms" side panel. The tests use those objects.
public partial class AlarmsTests {
    /// <summary>
    /// Resets the engine, loads the scene and runs one frame before returning the AlarmManager on
    /// the DataCore object, so each test starts from a scene it alone has set up.
    /// </summary>
    static AlarmManager Alarms() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);  // the scene carries the alarm objects, the rig and the pointers
        EngineLoop.RunFrames(1);
        return DataCore.GetCore().GetComponent<AlarmManager>();
    }

    /// <summary>An asset with one shared variable, in the interaction system's list as the scene's loading puts it there.</summary>
    static SharedVariable Asset(string name, string prop, string value, Vector3 at) {
        var g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = name;
        g.transform.position = at;
        g.AddComponent<Identity>().Name = name;
        var v = g.AddComponent<SharedVariable>();
        v.Name = prop; v.Value = value;
        // Refreshes the interaction system's list after the Identity and SharedVariable are in
        // place, so the new asset is included in it.
        InteractionSystem.ISys.UpdateList();
        return v;
    }

    [Fact]
    public void RaisedErrorsAreListedByPriorityWithATimeLimit() {
        AlarmManager am = Alarms();
        AlarmManager.AddAlert("Shift change");
        // The error is added after the alert, yet the assertion below expects it first, so the
        // list is ordered by priority rather than by arrival.
        AlarmManager.AddError("Pump fault", Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);

        Assert.Equal(new[] { "Pump fault", "Shift change" }, am.CurrentAlarms.Select(a => a.Name));
        Assert.Equal(Color.red, am.CurrentAlarms[0].AlarmColor);
        Assert.True(am.AlarmListChanged);
        // Raising an alarm plays the manager's NoticeClip on the AudioSource of the current
        // camera.
        AudioSource tone = VRCameraState.Current.GetComponent<AudioSource>();
        Assert.True(tone.isPlaying);
        Assert.Same(am.NoticeClip, tone.clip);
        // AlarmListChanged stays set only until the next frame has run.
        EngineLoop.RunFrames(1);
        Assert.False(am.AlarmListChanged);

        // The test expects both the alert and the error to have expired once game time is past 9
        // seconds.
        EngineLoop.RunUntil(() => Time.time > 9f);
        Assert.Empty(am.CurrentAlarms);
    }

    [Fact]
    public void PropertyResponsesRaiseAlarmsAndClearThemWhenTheValueReturns() {
        AlarmManager am = Alarms();
        SharedVariable pump = Asset("Pump", "Running", "1", Vector3.zero);
        SharedVariable tank = Asset("Tank", "Level", "50", Vector3.right * 3);
        SharedVariable panel = Asset("Panel", "Fault", "", Vector3.left * 3);
        SharedVariable valve = Asset("Valve", "State", "open", Vector3.forward * 3);
        var digital = pump.gameObject.AddComponent<DigitalAlarmResponse>();
        digital.Property = "Running"; digital.AlarmIf = 0; digital.AlarmName = "Stopped";
        var level = tank.gameObject.AddComponent<LevelAlarmResponse>();
        level.Property = "Level"; level.Comparison = LevelAlarmResponse.ComparisonFunction.Outside;
        level.PointA = 10; level.PointB = 90; level.AlarmName = "Level out of range";
        var text = panel.gameObject.AddComponent<TextualAlarmResponse>();
        text.Property = "Fault";
        var state = valve.gameObject.AddComponent<AlarmResponse>();
        state.Property = "State"; state.AlarmValue = "stuck"; state.AlarmName = "Valve stuck";
        // Two frames let each response read its starting value. The pump is 1 against AlarmIf 0,
        // the tank's 50 lies inside 10 to 90, the panel text is empty and the valve is "open", so
        // nothing alarms yet.
        EngineLoop.RunFrames(2);
        Assert.Empty(am.CurrentAlarms);

        // Each value now meets its condition: 0 equals AlarmIf, 95 lies outside 10 to 90, the
        // panel text is no longer empty, and "stuck" equals AlarmValue.
        pump.Set("0"); tank.Set("95"); panel.Set("Overheat"); valve.Set("stuck");
        EngineLoop.RunFrames(1);
        // Each alarm name is the response's name, or the panel's text, followed by " on " and the
        // asset's name. The names are sorted because the list's order is not what is being
        // checked.
        Assert.Equal(new[] { "Level out of range on Tank", "Overheat on Panel", "Stopped on Pump", "Valve stuck on Valve" },
            am.CurrentAlarms.Select(a => a.Name).OrderBy(n => n));
        Assert.All(am.CurrentAlarms, a => Assert.Equal(AlarmDetail.AlarmPriority.Critical, a.Priority));

        tank.Set("^");  // no data: the level alarm neither throws nor clears
        // Putting the other three values back clears their alarms within one frame.
        pump.Set("1"); panel.Set(""); valve.Set("open");
        EngineLoop.RunFrames(1);
        Assert.Equal(new[] { "Level out of range on Tank" }, am.CurrentAlarms.Select(a => a.Name));
        // Only a value back inside the range clears the level alarm.
        tank.Set("50");
        EngineLoop.RunFrames(1);
        Assert.Empty(am.CurrentAlarms);
    }

    [Fact]
    public void AnAlarmedObjectGetsAScreenPointerThatGoesWhenTheAlarmClears() {
        AlarmManager am = Alarms();
        SharedVariable pump = Asset("Pump", "Running", "1", new Vector3(0, 10, 0));
        var digital = pump.gameObject.AddComponent<DigitalAlarmResponse>();
        digital.Property = "Running"; digital.AlarmIf = 0; digital.AlarmName = "Stopped";
        EngineLoop.RunFrames(2);
        PointerOverlayUI pointers = Camera.main.GetComponent<PointerOverlayUI>();
        // The overlay's child count is recorded before the alarm, so the pointer it adds is the
        // child at that index.
        int before = pointers.Overlay.childCount;

        pump.Set("0");
        EngineLoop.RunFrames(1);
        Assert.True(PointerOverlayUI.OverlayExists(pump.gameObject));
        RectTransform pointer = pointers.Overlay.GetChild(before).GetComponent<RectTransform>();
        Assert.True(pointer.gameObject.activeSelf);
        Vector2 first = pointer.anchoredPosition;
        // Moving the pump 5 units to the right must move its pointer to the right on screen, so
        // the pointer follows the object every frame.
        pump.transform.position += Vector3.right * 5;
        EngineLoop.RunFrames(1);
        Assert.True(pointer.anchoredPosition.x > first.x);

        pump.Set("1");
        EngineLoop.RunFrames(1);
        Assert.False(PointerOverlayUI.OverlayExists(pump.gameObject));

        // Adding an OverlayValue puts a new pointer as the overlay's last child. The pointer's two
        // texts are the label and the shown value.
        var level = pump.gameObject.AddComponent<OverlayValue>();
        Transform value = pointers.Overlay.GetChild(pointers.Overlay.childCount - 1);
        Assert.Equal(new[] { "Level", "84%" }, value.GetComponentsInChildren<Text>().Select(t => t.text));
        // Disabling the OverlayValue removes its pointer within a frame.
        level.enabled = false;
        EngineLoop.RunFrames(1);
        Assert.False(PointerOverlayUI.OverlayExists(pump.gameObject));
    }

    // RegisterValue puts a pointer on an asset that shows its variable's live value and goes when its time is up.
    [Fact]
    public void AValuePointerShowsTheLiveValueUntilItsTimeIsUp() {
        Alarms();
        SharedVariable tank = Asset("Tank", "Temperature", "20", new Vector3(0, 0, 10));
        PointerOverlayUI pointers = Camera.main.GetComponent<PointerOverlayUI>();
        // The new value pointer is the overlay's last child right after registration, before any
        // frame runs.
        PointerOverlayUI.RegisterValue(tank.gameObject, "Temperature", tank, 1f);
        Transform value = pointers.Overlay.GetChild(pointers.Overlay.childCount - 1);
        tank.Set("25");
        EngineLoop.RunFrames(1);
        Assert.Equal(new[] { "Temperature", "25" }, value.GetComponentsInChildren<Text>().Select(t => t.text));
        Assert.True(value.gameObject.activeSelf);
        // The test expects the pointer gone after these further frames, which outlast the time of
        // 1 passed to RegisterValue.
        EngineLoop.RunFrames(61);
        Assert.False(PointerOverlayUI.OverlayExists(tank.gameObject));
    }

    [Fact]
    public void ClickingAnAlarmIconFliesTheCameraToItsObject() {
        AlarmManager am = Alarms();
        SharedVariable pump = Asset("Pump", "Running", "1", new Vector3(0, 0, 40));
        var digital = pump.gameObject.AddComponent<DigitalAlarmResponse>();
        digital.Property = "Running"; digital.AlarmIf = 0; digital.AlarmName = "Stopped";
        EngineLoop.RunFrames(2);
        pump.Set("0");
        EngineLoop.RunFrames(1);

        // The mouse is put 20 pixels below the pump's projected screen point, where the test
        // expects the alarm icon to be.
        Vector3 icon = Camera.main.WorldToScreenPoint(pump.transform.position);
        Input.mousePosition = new Vector3(icon.x, icon.y - 20, 0);
        Vector3 from = Camera.main.transform.position;
        // A press held for one frame and then released counts as a click on the icon.
        Input.SetMouseButton(0, true);
        EngineLoop.RunFrames(1);
        Input.SetMouseButton(0, false);
        // After 300 frames of flight the camera must be at least 10 units closer to the pump than
        // where it started.
        EngineLoop.RunFrames(300);
        Assert.True((Camera.main.transform.position - pump.transform.position).magnitude
            < (from - pump.transform.position).magnitude - 10);
    }

    /// <summary>
    /// Makes an empty UI object with a RectTransform. SetParent with false keeps its local values,
    /// and a null parent leaves it at the scene root.
    /// </summary>
    static GameObject Ui(string name, Transform parent) {
        var g = new GameObject(name);
        g.AddComponent<RectTransform>().SetParent(parent, false);
        return g;
    }

    [Fact]
    public void AlarmPanelListsTheAlarmsAndItsWatchersRaiseNotices() {
        AlarmManager am = Alarms();
        AlarmUI ui = AlarmUI.Instance;   // the scene's "Alarms" side panel
        Camera.main.GetComponent<VEMouseUI>().HideControls();  // no asset selection pop-up built here
        SharedVariable boiler = Asset("Boiler", "Temp", "60", new Vector3(0, 0, 30));
        // The watcher is set for Temp at 80, so the boiler's starting value of 60 does not trigger
        // it.
        ui.Watchers.Add(new AlarmUI.ValueWatcher { Name = "Hot Plant", Property = "Temp", Value = 80 });
        AlarmManager.AddError("Pump fault", Color.red);
        var stopped = boiler.gameObject.AddComponent<AlertProperty>();
        // The AlertProperty raises "Overheat" once Temp is greater than 90.
        stopped.Property = "Temp"; stopped.Function = AlertProperty.ValueComparison.greater; stopped.ReferenceValue = 90; stopped.Name = "Overheat";
        EngineLoop.RunFrames(2);

        // A value of 95 trips both the watcher at 80 and the alert at 90.
        boiler.Set("95");
        EngineLoop.RunFrames(1);
        Assert.Contains(am.CurrentAlarms, a => a.Name == "Hot Plant" && a.Priority == AlarmDetail.AlarmPriority.Watcher);
        // A watcher alarm also creates a scene object with the watcher's name.
        Assert.NotNull(GameObject.Find("Hot Plant"));
        ui.AlarmButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();   // the panel's button opens it
        Assert.True(ui.IsOpen);
        Transform content = ui.VMButton.transform.parent;
        // The content holds one row per alarm and also the VMButton template, which is left out of
        // the rows.
        var rows = Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<UIAlarmButton>())
            .Where(b => b.gameObject != ui.VMButton).ToList();
        // The rows must list the alarms in the same order as CurrentAlarms.
        Assert.Equal(am.CurrentAlarms.Select(a => a.Name), rows.Select(b => b.GetComponentInChildren<UnityEngine.UI.Text>().text));
        Assert.Equal(new Color(.8f, 0, 0, .8f), ui.AlarmButton.color);

        Vector3 from = Camera.main.transform.position;
        // A row whose Origin is the boiler flies the camera toward it when clicked.
        rows.Single(b => b.Origin == boiler.gameObject).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        EngineLoop.RunFrames(60);
        Assert.True((Camera.main.transform.position - boiler.transform.position).magnitude < (from - boiler.transform.position).magnitude);
        // Clicking a watcher row switches the display mode to the watched property's name.
        rows.Single(b => b.Style == "Watcher").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.Equal("Temp", DataCore.GetCore().GetComponent<DisplayModeBase>().ModeName);

        // Once the value is back at 60 and 9 seconds have passed, the alarms are gone and the
        // watcher's object is removed.
        boiler.Set("60");
        EngineLoop.RunUntil(() => Time.time > 9f);
        Assert.Empty(am.CurrentAlarms);
        Assert.Null(GameObject.Find("Hot Plant"));
    }

    [Fact]
    public void NoticesStackWithTooltipsAndAClickSwitchesTheVisionMode() {
        Alarms();
        NoticeManager nm = NoticeManager.Instance;   // the scene's notice column
        var icon = new Texture2D(8, 8);
        // A preloaded texture under the same name is used directly; the assertion below checks
        // that the icon carries this very texture.
        nm.PreloadedTextures.Add(new NoticeManager.Prebuilt { Name = "icons/heat.png", Texture = icon });
        int heat = NoticeManager.Add("Heat", "icons/heat.png", "VISIONMODE:Thermal");
        int gas = NoticeManager.Add("Gas", "icons/gas.png", "VISIONMODE:Gas");
        // Adding a notice whose name already exists returns the existing id rather than a second
        // notice.
        Assert.Equal(heat, NoticeManager.Add("Heat", "icons/heat.png", "VISIONMODE:Thermal"));
        EngineLoop.RunFrames(1);

        GameObject heatIcon = GameObject.Find("Heat"), gasIcon = GameObject.Find("Gas");
        Assert.Same(icon, heatIcon.GetComponent<UnityEngine.UI.RawImage>().texture);
        // The gas icon sits one Spacing above the heat icon, to within one decimal place.
        Assert.Equal(nm.Spacing, gasIcon.GetComponent<RectTransform>().anchoredPosition.y - heatIcon.GetComponent<RectTransform>().anchoredPosition.y, 1);
        gasIcon.GetComponent<NoticeItem>().ShowTooltip();
        Assert.True(nm.Tooltip.activeSelf);
        Assert.Equal("Gas", nm.Tooltip.GetComponentInChildren<UnityEngine.UI.Text>().text);
        // Clicking the heat icon runs its "VISIONMODE:Thermal" action, which sets the display mode
        // to Thermal.
        heatIcon.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("Thermal", DataCore.GetCore().GetComponent<DisplayModeBase>().ModeName);

        Vector2 first = heatIcon.GetComponent<RectTransform>().anchoredPosition;
        // After Heat is removed, Gas must take the position Heat had, so the column closes up the
        // gap.
        NoticeManager.Remove("Heat");
        EngineLoop.RunFrames(1);
        Assert.Null(GameObject.Find("Heat"));
        Assert.Equal(first, gasIcon.GetComponent<RectTransform>().anchoredPosition);
        // Gas is found by name alone, so different icon and action strings still return its id.
        Assert.Equal(gas, NoticeManager.Add("Gas", "", ""));
    }

    [Fact]
    public void StatusIconsShowTheAssetsStateAboveItAndPulseOnChange() {
        Engine.Fresh();
        // The pump's StatusIndicator behaviour, and an image per state of "Running" (4 x 4 stopped, 8 x 8 running).
        ArdiServer.ArdiStandIn server = Engine.SampleSite(site => {
            // Adds a behaviour row to the sample site's files, which SampleSite passes in as a
            // folder before the server starts.
            System.IO.File.AppendAllText(System.IO.Path.Combine(site, "behaviours.csv"), "3,StatusIndicator,properties=Running\n");
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(site, "digitaltextures"));
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(site, "digitaltextures", "4_0.png"), new Texture2D(4, 4).EncodeToPNG());
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(site, "digitaltextures", "4_1.png"), new Texture2D(8, 8).EncodeToPNG());
        });
        // The server is stopped in finally, so a failed assertion does not leave it running.
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
            // Reads the texture set through the "Running Status" object's MaterialPropertyBlock,
            // and returns null until that object exists.
            System.Func<Texture> shown = () => {
                GameObject icon = GameObject.Find("Running Status");
                if (icon == null) return null;
                var shownBlock = new MaterialPropertyBlock();
                icon.GetComponent<MeshRenderer>().GetPropertyBlock(shownBlock);
                return shownBlock.GetTexture("_MainTex");
            };
            // Waits until the icon shows the 8-wide image. The Sleep gives the server's threads
            // time between frames.
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return shown() != null && shown().width == 8; }, 3000));
            Transform img = GameObject.Find("Running Status").transform;
            Assert.Equal("Pump 1 Status Icons", img.parent.name);
            // The pump is the asset with ARDIID 3, matching the behaviour row written above.
            Bounds pump = scriptperspective.GetAssetBounds(Object.FindObjectsOfType<Identity>().First(i => i.ARDIID == 3).gameObject);
            Assert.True(img.position.y > pump.max.y, img.position + " over " + pump);
            // Waits 2 seconds so the scale taken as the rest scale has settled.
            float settled = Time.time + 2f;
            EngineLoop.RunUntil(() => Time.time > settled);
            Vector3 rest = img.localScale;

            // Setting the pump's live state to "0" must switch the icon to the 4-wide image.
            server.SetLive("3:4:state", "0");
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return shown().width == 4; }, 3000));
            EngineLoop.RunFrames(5);
            // Five frames after the change the icon is larger than at rest, and within 2 seconds
            // it is back to its rest scale.
            Assert.True(img.localScale.x > rest.x);
            float pulse = Time.time + 2f;
            EngineLoop.RunUntil(() => Time.time > pulse);
            Assert.Equal(rest, img.localScale);
        }
        finally { server.Stop(); }
    }

    [Fact]
    public void ChangeMonitorMarksDigitalFlipsAndAnalogueSpikes() {
        string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ardi-" + System.IO.Path.GetRandomFileName());
        System.IO.Directory.CreateDirectory(folder);
        System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "live.csv"), "code,value\n");
        var server = new ArdiServer.ArdiStandIn(folder, ArdiServer.ArdiStandIn.FreePort());
        server.Start();
        // ChangeMonitor runs inside try, so the server is stopped however the test ends.
        try { ChangeMonitor(server); } finally { server.Stop(); }
    }

    static void ChangeMonitor(ArdiServer.ArdiStandIn server) {
        Alarms();
        GameObject core = DataCore.GetCore();
        var ardi = core.GetComponent<ARDIServer>();  // the live feed subscribes to the site's server
        ardi.WebServerURL = "127.0.0.1:" + server.WebPort;
        ardi.WebPortNumber = server.WebPort;
        ardi.SubscriptionPortNumber = server.DataPort;
        PinnedUI pins = PinnedUI.Pinnie;   // the scene's pins panel, where the monitor records its events
        pins.DropMode.value = 1;
        var monitor = core.GetComponent<ChangeOverlay>();   // the scene's change monitor, switched on
        monitor.ToggleButton = Ui("Record", null).AddComponent<Image>();
        // The monitor is given a toggle image before it is enabled.
        monitor.enabled = true;
        SharedVariable running = Asset("Pump", "Running", "0", new Vector3(0, 0, 20));
        running.Animatable = false;
        SharedVariable flow = Asset("Meter", "Flow", "10", new Vector3(5, 0, 20));
        // Setting Minimum and Maximum gives the meter a range from 0 to 100.
        flow.Minimum = 0; flow.Maximum = 100;
        monitor.LiveSource.AddData(running, "7:1:state");  // their live codes, as the scene's loading adds them
        monitor.LiveSource.AddData(flow, "8:2:measurement");
        Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return monitor.LiveSource.Stat == DynamicServerSource.Status.Processing; }, 5000));
        float connected = Time.time;
        EngineLoop.RunUntil(() => Time.time > connected + 2.5f);  // the monitor waits for the feed to settle
        Assert.Contains(monitor, monitor.LiveSource.Monitoring);

        // A direct DataChange call raises a popup titled with the asset name, with the change
        // given as the property and the new value. The assertion below shows that the variable
        // itself keeps "0".
        monitor.DataChange(new SharedProperty[] { running }, "1");
        ChangePopup flip = Camera.main.GetComponent<PointerOverlayUI>().Overlay.GetComponentsInChildren<ChangePopup>().Last();
        Assert.Equal("Pump", flip.Title.text);
        Assert.Equal("Running 1", flip.Changes.Single().Name);
        Assert.Equal("0", running.Value);
        // Each reading is sent through the server and awaited before the next is sent. The
        // readings stay within 9.5 to 10.5 until the final 60.
        foreach (float v in new[] { 10f, 10.5f, 9.5f, 10f, 10.2f, 9.8f, 60f }) {   // the meter's readings through the live feed, a spike last
            server.SetLive("8:2:measurement", v.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return flow.AsFloat == v; }, 5000));
        }
        ChangePopup spike = Camera.main.GetComponent<PointerOverlayUI>().Overlay.GetComponentsInChildren<ChangePopup>().Last();
        Assert.Equal("Meter", spike.Title.text);
        // The spike's row carries an icon rotated by 270 degrees, the angle the ChangePopup test
        // gives an "up" change.
        Assert.Equal(270f, spike.Changes.Single().Base.transform.Find("Icon").localEulerAngles.z, 1);

        Transform history = pins.HistoryButton.transform.parent;
        // Each popup also records an event named after its asset in the pins panel's history.
        Assert.Equal(new[] { "Event On Pump", "Event On Meter" },
            Enumerable.Range(0, history.childCount).Select(i => history.GetChild(i).name).Where(n => n.StartsWith("Event")));
        // Disabling the monitor removes it from the live source's Monitoring list.
        monitor.enabled = false;
        Assert.DoesNotContain(monitor, monitor.LiveSource.Monitoring);
    }

    /// <summary>A flow meter bound to its live code, as the scene's loading binds it.</summary>
    static SharedVariable Meter() {
        SharedVariable flow = Asset("Meter", "Flow", "12", Vector3.zero);
        // With this format a value of 12 is shown as "12 l/s".
        flow.Format = "{0} l/s";
        DataCore.GetCore().GetComponent<DynamicServerSource>().AddData(flow, "12:1:measurement");
        return flow;
    }

    [Fact]
    public void PinnedValuesShowLiveAreSavedToTheUsersSettingsAndReloadOnTheNextConnection() {
        Alarms();
        // The relay listens on the loopback address with ports of 0, and is disposed when the
        // using block ends.
        using (var relay = new CollabRelay.MumbleRelay(System.Net.IPAddress.Loopback, 0, 0)) {
            ArdiServer.ArdiStandIn web = CollaborationTests.Web(relay);
            try {
                CollaborationTests.SceneLink("ann", web);
                // The connection counts as made once the user's settings, with Theme set to
                // "dark", have arrived.
                Assert.True(CollaborationTests.Wait(() => CollabConnection.GetConfigurationItem("Theme") == "dark"), "connected");
                PinnedUI pins = PinnedUI.Pinnie;
                SharedVariable flow = Meter();
                EngineLoop.RunFrames(1);

                pins.AddTag(flow);   // the selection panel's "Pin"
                // The pinned row is read as the fourth child under the parent of the measurement
                // button.
                Text value = pins.MeasurementButton.transform.parent.GetChild(3).Find("Value").GetComponent<Text>();
                Assert.Equal("12 l/s", value.text);
                flow.Set("15");
                EngineLoop.RunFrames(1);
                Assert.Equal("15 l/s", value.text);
                string saved = System.IO.Path.Combine(web.Folder, "usersettings", "ann.txt");
                // Pinning is saved to the user's settings file as a PinList entry.
                Assert.True(CollaborationTests.Wait(() => System.IO.File.ReadAllText(saved).Contains("PinList=")), "saved");

                // the next start: the scene's new pins panel loads the pins when the user's settings come with its link
                EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
                // The reloaded scene has new objects, so the meter is built and bound again before
                // the link brings the saved pins.
                EngineLoop.RunFrames(1);
                flow = Meter();
                CollabConnection again = CollaborationTests.SceneLink("ann", web);
                PinnedUI reloaded = PinnedUI.Pinnie;
                Assert.True(CollaborationTests.Wait(() => reloaded.GetList().Count == 1), "reloaded");
                Assert.Same(flow, reloaded.GetList()[0].Var);
                reloaded.MeasurementButton.transform.parent.GetChild(3).Find("Name").GetComponent<Button>().onClick.Invoke();   // the row's name unpins it
                Assert.Empty(reloaded.GetList());
                // After unpinning, the settings file must hold a PinList line with nothing after
                // the equals sign.
                Assert.True(CollaborationTests.Wait(() => System.IO.File.ReadAllLines(saved).Contains("PinList=")), "saved unpinned");
                CollaborationTests.Close(again);
            } finally { web.Stop(); }
        }
    }

    [Fact]
    public void NameAndOkAreDrawnOverEachListedObjectOnScreen() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.OverlayDemo);
        GameObject pump = GameObject.Find("Pump 1"), tank = GameObject.Find("Tank 1");
        // The tank is moved 1000 units to the side so it projects off the screen and gets no
        // labels.
        tank.transform.position = Camera.main.transform.position + Camera.main.transform.forward * 10 + Camera.main.transform.right * 1000;  // off the screen
        EngineLoop.RunFrames(1);

        Assert.Equal(new[] { "Pump 1", "OK" }, GUI.DrawnLabels.Select(l => l.Value));
        Vector3 at = Camera.main.WorldToScreenPoint(pump.transform.position);
        // GUI coordinates run from the top of the screen, so the label's y is the screen height
        // minus the projected y.
        Assert.Equal(new Vector2(at.x, Screen.height - at.y), GUI.DrawnLabels[1].Key.position);
        // The name label is drawn 15 pixels above the OK label.
        Assert.Equal(-15f, GUI.DrawnLabels[0].Key.y - GUI.DrawnLabels[1].Key.y, 3);
    }
}
