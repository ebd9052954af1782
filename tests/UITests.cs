using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ArdiServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public partial class UITests {
    /// <summary>
    /// Rows are 200 wide, and their height is what the vertical manager stacks by. The row is
    /// parented before SetActive, so an inactive row still belongs to the canvas.
    /// </summary>
    static RectTransform Row(Transform parent, string name, float height, bool active) {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent);
        var rt = go.GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(200, height);
        go.SetActive(active);
        return rt;
    }

    [Fact]
    public void CollapsibleSetShowsItsRowsThroughTheVerticalManagerAndShufflesTheRestDown() {
        Engine.Fresh(0.1f);
        var canvas = new GameObject("Panel", typeof(RectTransform));
        var manager = canvas.AddComponent<UIVerticalManager>();
        manager.ExpandMax = 100; manager.ExpandPadding = 20;
        manager.ExpandScroller = new GameObject("Scroller", typeof(RectTransform));
        manager.ExpandBackground = new GameObject("Background", typeof(RectTransform));
        RectTransform header = Row(canvas.transform, "Header", 30, true);
        RectTransform a = Row(canvas.transform, "A", 20, false), b = Row(canvas.transform, "B", 20, false);
        RectTransform footer = Row(canvas.transform, "Footer", 40, true);
        // All four rows are added before Initialise, in order from top to bottom.
        foreach (var rt in new[] { header, a, b, footer }) manager.AddElement(rt);
        manager.Initialise();
        var set = header.gameObject.AddComponent<CollapsibleSet>();
        set.Manager = manager;
        // The icon is a child of the header row, so it turns with the set while the row keeps its
        // place.
        set.ToggleIcon = Row(header, "Icon", 10, true);
        set.AddChild(a.gameObject); set.AddChild(b.gameObject);
        // A and B start inactive and take no room, so the footer's place does not count their 40
        // of height.
        Assert.Equal(-35, footer.anchoredPosition.y, 3);

        set.Toggle();
        // The asserts come ten frames after the toggle, so the layout has frames to follow it.
        EngineLoop.RunFrames(10);
        Assert.True(a.gameObject.activeSelf && b.gameObject.activeSelf);
        // Showing the two 20-high rows moves the footer down by 50, from -35 to -85.
        Assert.Equal(-85, footer.anchoredPosition.y, 3);
        Assert.Equal(130, manager.ExpandScroller.GetComponent<RectTransform>().sizeDelta.y, 3);
        float f = LargeScreenSupport.Factor;
        // The background's height is ExpandMax plus ExpandPadding, each scaled by the large-screen
        // factor: 120 at a factor of 1. The scroller's 130 is not scaled.
        Assert.Equal(100 * f + 20 * f, manager.ExpandBackground.GetComponent<RectTransform>().sizeDelta.y, 3);
        // An open set turns its icon to 270 degrees.
        Assert.Equal(270, set.ToggleIcon.eulerAngles.z, 1);

        set.Toggle();
        EngineLoop.RunFrames(10);
        Assert.False(a.gameObject.activeSelf || b.gameObject.activeSelf);
        // Hiding the rows again puts the footer back at -35, where it started.
        Assert.Equal(-35, footer.anchoredPosition.y, 3);
    }

    [Fact]
    public void TranslationReadsCaptionsOfTheUsersLanguageWithVoiceOverAndFallsBackToTheDefault() {
        // SceneTranslation sets the thread's culture. The old culture is restored in finally so
        // later tests do not run as German or French users.
        CultureInfo old = Thread.CurrentThread.CurrentCulture;
        try {
            Translation t = SceneTranslation("de-DE");
            Assert.Equal("Pumpe starten", t.Get("Step2").Title);
            Assert.Equal("Drehen Sie das Ventil zu.", t.Get("Step1").Description);
            Translation.ClipLoad withVoice = t.Get("Step1").GetAudioClip(), silent = t.Get("Step2").GetAudioClip();
            // Clip loads run over frames. The wait ends only once neither load is still
            // downloading, whichever way each one ends.
            Assert.True(EngineLoop.RunUntil(() => withVoice.State != Translation.ClipLoad.ClipState.downloading && silent.State != Translation.ClipLoad.ClipState.downloading));
            Assert.Equal(Translation.ClipLoad.ClipState.complete, withVoice.State);
            Assert.Equal("Step1.wav", withVoice.Clip.name);
            // Only Step1 has a wav beside the German captions, so Step2's load ends failed rather
            // than hanging.
            Assert.Equal(Translation.ClipLoad.ClipState.failed, silent.State);

            Translation f = SceneTranslation("fr-FR");
            // There is no fr folder, so a French user gets the default English captions, and
            // CountryCode reports en.
            Assert.Equal("en", f.CountryCode);
            Assert.Equal("Close the valve", f.Get("Step1").Title);
            // Step2 exists only in the German file, so the English fallback has no entry for it
            // and Get returns null.
            Assert.Null(f.Get("Step2"));
        } finally {
            Thread.CurrentThread.CurrentCulture = old;
        }
    }

    /// <summary>The scene's tutorial captions (Translation), loaded for a user of the culture from StreamingAssets/ARDI:
    /// German with a voice-over for its first step, and English, the default.</summary>
    static Translation SceneTranslation(string culture) {
        Engine.Fresh(0.1f);
        string ardi = Path.Combine(Application.streamingAssetsPath, "ARDI");
        Directory.CreateDirectory(Path.Combine(ardi, "de"));
        Directory.CreateDirectory(Path.Combine(ardi, "en"));
        string nl = System.Environment.NewLine;
        // Each caption is a ":Key" line, then a title line, then a description line. A blank line
        // separates entries, so Step1 here reads "Ventil schliessen" / "Drehen Sie das Ventil
        // zu.".
        File.WriteAllText(Path.Combine(ardi, "de", "translation.txt"), ":Step1" + nl + "Ventil schliessen" + nl + "Drehen Sie das Ventil zu." + nl + nl + ":Step2" + nl + "Pumpe starten" + nl + "Druecken Sie Start." + nl);
        File.WriteAllText(Path.Combine(ardi, "en", "translation.txt"), ":Step1" + nl + "Close the valve" + nl + "Turn the valve shut." + nl);
        // The voice-over is found by the step key beside the captions of its language: Step1.wav
        // in the de folder.
        File.WriteAllBytes(Path.Combine(ardi, "de", "Step1.wav"), new byte[64]);
        // The culture is set before the scene loads, because the captions loaded with the scene
        // follow the culture in force then.
        Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        Translation t = GameObject.Find("Tutorial").GetComponent<Scenario>().TranslationManager;
        // Captions load over frames; nothing may be read before LoadingComplete.
        Assert.True(EngineLoop.RunUntil(() => t.LoadingComplete));
        return t;
    }

    static T Child<T>(GameObject parent, string name) where T : Component {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform);
        // A child with a RectTransform, so the UI component added to it has the layout it needs.
        return go.AddComponent<T>();
    }

    [Fact]
    public void PopupTextEntryHandsBackWhatWasTypedAnEmptyEntryToo() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.Step();
        PopupTextEntry popup = PerspectiveUI.Instance.PopupText;   // the scene's popup, which the camera views ask a name through
        GameObject popupGo = popup.gameObject;
        Assert.False(popupGo.activeSelf);
        // The popup is placed beside an anchor, so a button on its own canvas serves as one.
        var anchor = Child<Button>(popup.Canvas, "Rename");
        var got = new List<string>();
        popup.TextHandler = s => got.Add(s);

        popup.PopupAt(10, 0, PopupTextEntry.AppearOnSide.left, anchor.gameObject, "Rename asset", "New name");
        Assert.True(popupGo.activeSelf);
        Assert.Equal("Rename asset", PopupTextEntry.FindAssetNamed("Heading", popupGo).GetComponent<Text>().text);
        // Opening the popup selects its entry field, so typing goes there at once.
        Assert.Same(popup.EntryField.gameObject, EventSystem.current.currentSelectedGameObject);
        popup.EntryField.text = "Pump 7";
        popup.Commit();
        Assert.False(popupGo.activeSelf);

        popup.PopupAt(10, 0, PopupTextEntry.AppearOnSide.right, anchor.gameObject, "Rename asset", "New name");
        // A reopened popup starts with an empty field, not the last entry.
        Assert.Equal("", popup.EntryField.text);
        // Committing an empty field still hands "" to the handler.
        popup.Commit();
        popup.PopupAt(10, 0, PopupTextEntry.AppearOnSide.right, anchor.gameObject, "Rename asset", "New name");
        popup.EntryField.text = "ignored";
        // Cancel hands nothing back, so "ignored" never reaches the list and the list holds just
        // two entries.
        popup.Cancel();
        Assert.Equal(new[] { "Pump 7", "" }, got.ToArray());
    }

    [Fact]
    public void InstructionatorCyclesItsTipsAndStartsOverWhenShownAgain() {
        Engine.Fresh(0.1f);
        var panel = new GameObject("Tips", typeof(RectTransform));
        var tips = panel.AddComponent<Instructionator>();
        tips.Texter = Child<Text>(panel, "Text");
        // Highlight names an image by its GameObject name. The queued tip highlights the image
        // named "17".
        Image zoom = Child<Image>(panel, "17"), move = Child<Image>(panel, "4682");
        tips.InactiveColor = Color.grey; tips.ActiveColor = Color.yellow; tips.LingerTime = 0.5f;
        tips.Queue.Add(new Instructionator.QueueItem { Name = "Zoom", Highlight = "17" });

        EngineLoop.RunFrames(8);
        Assert.Equal("Zoom", tips.Texter.text);
        Assert.True(zoom.color == Color.yellow);
        Assert.True(move.color == Color.grey);
        // After the linger time the tips move on from Zoom to Move, and the wait allows up to 30
        // frames for it.
        Assert.True(EngineLoop.RunUntil(() => tips.Texter.text == "Move", 30));
        Assert.True(EngineLoop.RunUntil(() => move.color == Color.yellow, 10));

        panel.SetActive(false);
        // Showing the panel again starts the tips over. Zoom is back without a frame run.
        panel.SetActive(true);
        Assert.Equal("Zoom", tips.Texter.text);
    }

    /// <summary>The program's start against the stand-in serving a copy of the sample site, run until its assets are
    /// built with their colliders and tags (Tank 1, Pump 1, Forklift).</summary>
    static ArdiStandIn StartWithSampleSite(string moreAssets = "", string moreLinks = "", string scene = Scenes.VirtualEnvironment) {
        ArdiStandIn server = Engine.SampleSite(site => {
            // The extra CSV lines are appended to a copy of the sample site. The defaults of ""
            // add nothing.
            File.AppendAllText(Path.Combine(site, "assets.csv"), moreAssets);
            File.AppendAllText(Path.Combine(site, "links.csv"), moreLinks);
        });
        // The server's address is handed on before the scene loads, which starts the site's
        // download.
        Program.HandOnServer("127.0.0.1:" + server.WebPort);
        EngineLoop.LoadSceneNow(scene);
        DataCore.GetCore().GetComponent<OrbitalAttract>().ToggleIdleTrigger(true);   // no attract mode moving the view however long the site takes
        // Each poll sleeps 1 ms so the server's thread gets time. The tank's collider, Tagged and
        // FocusOn are awaited because the click and filter tests need them.
        Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return Asset(2) != null && Asset(3) != null && Asset(4) != null && Asset(2).GetComponent<Collider>() != null && Asset(2).GetComponent<Tagged>() != null && Asset(2).GetComponent<FocusOn>() != null; }, 20000));
        return server;
    }

    static Identity Asset(int id) {
        // Null until an asset with that id is built, which the start-up wait relies on.
        return Object.FindObjectsOfType<Identity>().FirstOrDefault(i => i.ARDIID == id);
    }

    /// <summary>Logs of the loop while it runs (Application.OpenURL logs the address it opens).</summary>
    sealed class Log : System.IDisposable {
        public readonly List<string> Lines = new List<string>();
        public Log() { Application.logMessageReceived += Add; }
        /// <summary>
        /// An exception's stack trace is kept with its message, so a failed Contains shows it.
        /// Lines is locked here and wherever the tests read it while the loop runs.
        /// </summary>
        void Add(string text, string trace, LogType type) { lock (Lines) Lines.Add(text + (type == LogType.Exception ? trace : "")); }
        /// <summary>
        /// Unsubscribing stops later logs from reaching a list that is no longer read.
        /// </summary>
        public void Dispose() { Application.logMessageReceived -= Add; }
    }

    static void ClickAt(Vector3 world) {
        // A click takes two frames: the button down in one step, up in the next.
        Input.mousePosition = Camera.main.WorldToScreenPoint(world);
        Input.SetMouseButton(0, true);
        EngineLoop.Step();
        Input.SetMouseButton(0, false);
        EngineLoop.Step();
    }

    static Text Named(GameObject root, string name) {
        return NewUIMode.FindAssetNamed(name, root).GetComponent<Text>();
    }

    static URLButton Link(string url, GameObject origin, bool sso = false) {
        var b = new GameObject("Link").AddComponent<URLButton>();
        // With UseSSO the opened address is the server-signed one (ARDIServer.Sign), as the click
        // test checks.
        b.URL = url; b.Origin = origin; b.UseSSO = sso;
        return b;
    }

    // A click on an asset selects it and opens the selected-asset panel with its name, a double click focuses
    // the view on it (locks the camera to it); context links run an
    // interaction of their asset ('#'), a script ('%'), select their asset ('Origin') or open a signed web address.
    [Fact]
    public void ClickingAnAssetSelectsItAndContextLinksAct() {
        Engine.Fresh(0.1f);
        ArdiStandIn server = StartWithSampleSite();
        try {
            VEMouseUI mouse = Camera.main.GetComponent<VEMouseUI>();
            Identity tank = Asset(2), pump = Asset(3);
            ClickAt(tank.GetComponent<Collider>().bounds.center);
            Assert.Same(tank, mouse.SelectedAsset);
            GameObject panel = VEMouseUI.GetSelectedUI();
            Assert.Equal("Tank 1", Named(panel, "AssetName").text);
            Assert.Same(tank, panel.GetComponent<NewUIMode>().Ident);
            Text lockLabel = Camera.main.GetComponent<ControlledBy>().Obj.GetComponent<PerspectiveUI>().LockButton.GetComponentInChildren<Text>(true);
            ClickAt(tank.GetComponent<Collider>().bounds.center);   // again at once: a double click runs its first interaction (Focus)
            // Up to three more double clicks, each given 100 polls to show the label.
            for (int i = 0; i < 3 && !EngineLoop.RunUntil(() => { Thread.Sleep(1); return lockLabel.text == "Following Asset"; }, 100); i++) {
                ClickAt(tank.GetComponent<Collider>().bounds.center);   // the pair now and then misses in the full suite (cause not found): double-click again
                ClickAt(tank.GetComponent<Collider>().bounds.center);
            }
            Assert.Equal("Following Asset", lockLabel.text);

            ARDIServer ardi = DataCore.GetCore().GetComponent<ARDIServer>();
            using (var log = new Log()) {
                // '#' runs the named interaction of the link's own asset. On the tank, asset 2,
                // that opens its dashboard at /dashboard/2.
                Link("#Show Dashboard", tank.gameObject).OpenURL();
                // '%' runs the rest as a script. selectasset with target #3 selects the pump.
                Link("%<selectasset target=\"#3\"/>", null).OpenURL();
                Assert.True(EngineLoop.RunUntil(() => mouse.SelectedAsset == pump, 50));
                // "Origin" selects the asset the link came from, so the tank is selected again
                // without a frame run.
                Link("Origin", tank.gameObject).OpenURL();
                Assert.Same(tank, mouse.SelectedAsset);
                // A signed link opens the address as signed by the server, not the bare one.
                Link("http://127.0.0.1/detail/2", null, true).OpenURL();
                Assert.Contains("OpenURL: " + ardi.FullURL + "/dashboard/2", log.Lines);
                Assert.Contains("OpenURL: " + ardi.Sign("http://127.0.0.1/detail/2"), log.Lines);
            }
            // The last selection was the tank, so the panel shows Tank 1 again.
            Assert.Equal("Tank 1", Named(VEMouseUI.GetSelectedUI(), "AssetName").text);
        }
        finally { server.Stop(); }
    }

    // The selected-asset panel lists the asset's values with units, its actions and opens its dashboard;
    // stepping along its one relationship selects the related asset; the row's "more" menu offers its choices.
    [Fact]
    public void SelectedAssetPanelShowsValuesActionsAndWalksRelationships() {
        Engine.Fresh(0.1f);
        ArdiStandIn server = StartWithSampleSite();
        try {
            VEMouseUI mouse = Camera.main.GetComponent<VEMouseUI>();
            Identity tank = Asset(2), pump = Asset(3), forklift = Asset(4);
            var temperature = forklift.gameObject.AddComponent<SharedVariable>();   // the sample binds no value to the forklift
            // "21.5" through the format "{0:f1}°C" gives "21.5°C", the text the value row must
            // show.
            temperature.Name = "Temperature"; temperature.Value = "21.5"; temperature.Format = "{0:f1}°C";
            mouse.Select(forklift.gameObject);
            MoreButton more = VEMouseUI.GetSelectedUI().GetComponentsInChildren<MoreButton>().Single();   // the one value row
            Assert.Equal("Temperature", Named(more.transform.parent.gameObject, "FieldName").text);
            Assert.Equal("21.5°C", Named(more.transform.parent.gameObject, "Value").text);
            more.PopupChoices();
            Assert.True(more.Popup.gameObject.activeSelf);
            Assert.Equal(new[] { "Vision Mode", "Cancel" }, more.Popup.Items);   // a display mode of its name; no live address to trend or pin

            mouse.Select(tank.gameObject);
            NewUIMode ui = VEMouseUI.GetSelectedUI().GetComponent<NewUIMode>();
            // The Actions mode hides the values.
            ui.ChangeUIMode("Actions");
            Assert.False(ui.Values.activeSelf);
            string[] actions = ui.Actions.GetComponentsInChildren<Text>().Where(t => t.name == "PointName").Select(t => t.text).ToArray();
            Assert.Equal(new[] { "Focus", "Show Dashboard", "Show Isolation Points", "Filter By Type", "Connected Via...", "Upstream Via..." }, actions);   // its Pipe is an energy type
            using (var log = new Log()) {
                ui.ChangeUIMode("Dashboard");
                Assert.Contains("OpenURL: " + DataCore.GetCore().GetComponent<ARDIServer>().FullURL + "/dashboard/2", log.Lines);
            }
            // The tank has one relationship, so stepping up selects the pump at once, with no
            // menu. Two related assets pop up a list instead, as a later test shows.
            ui.UpRelationship();
            Assert.Same(pump, mouse.SelectedAsset);
        }
        finally { server.Stop(); }
    }

    // Typing in the search panel asks the server (/api/search) and lists the hits and the matching types; a hit
    // in the scene is selected, one that is not offers to open its detail page on the web.
    [Fact]
    public void SearchListsHitsAndOffersTheWebPageOfAnAssetNotInTheScene() {
        Engine.Fresh(0.1f);
        ArdiStandIn server = StartWithSampleSite("9,Pump 9,5,,,,,\n");   // another site's pump, with no place
        try {
            ToggleSet.SetScreen("Search");
            SearchUI search = ToggleSet.Instance.GetComponentInChildren<SearchUI>();
            Assert.True(search.IsOpen);
            search.SearchIn.text = "pump";
            UISearchButton[] rows = null;
            // Rows can stand before the server's answer arrives. The wait is for a row with an ID,
            // polling with a 1 ms sleep.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); rows = search.GetComponentsInChildren<UISearchButton>(); return rows.Any(r => r.ID != null); }, 200));
            Assert.Equal(new[] { "3", "9", "Pumps", "Pumps" }, rows.Select(r => r.ID).ToArray());   // the type hit, then its search
            Assert.Equal("Pump 9", Named(rows[1].gameObject, "FullName").text);
            Assert.Equal("Pumps (Type)", Named(rows[3].gameObject, "FullName").text);
            Assert.Equal(UISearchButton.HitType.type, rows[3].Style);

            PopupConfirm confirm = search.POC;
            EngineLoop.Step();   // the rows' buttons are wired as they start
            rows[0].GetComponent<Button>().onClick.Invoke();   // a hit in the scene: selected and framed
            Assert.Same(Asset(3), Camera.main.GetComponent<VEMouseUI>().SelectedAsset);
            Assert.True(search.IsOpen);
            // Pump 9 is not in the scene, so instead of a selection the click offers the web
            // interface.
            rows[1].GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return confirm.gameObject.activeSelf; }, 200));
            Assert.Equal("Would you like to set the location via the ARDI web interface?", Named(confirm.gameObject, "Heading").text);
            using (var log = new Log()) {
                // Yes opens the hit's detail page, /detail/9.
                NewUIMode.FindAssetNamed("Yes", confirm.gameObject).GetComponent<Button>().onClick.Invoke();
                Assert.Contains("OpenURL: " + DataCore.GetCore().GetComponent<ARDIServer>().FullURL + "/detail/9", log.Lines);
            }
        }
        finally { server.Stop(); }
    }

    // The legacy IMGUI picker shows an asset's popup with its interactions; a click on one runs it. Its skin (art of the scene that used it) gives the rows fixed heights, so the rows' places are known:
    // name and description 10 each, gaps 3 + 10 + 10, then buttons 20 high, drawn at the asset's screen point.
    [Fact]
    public void LegacyPickerPopupRunsTheChosenInteraction() {
        Engine.Fresh(0.1f);
        ArdiStandIn server = StartWithSampleSite(scene: Scenes.TopBar);
        try {
            var picker = Camera.main.GetComponent<IndustrialUI>();   // the scene's legacy picker, on the camera where IndustrialUI.Interact looks
            picker.ColliderLayer = 0;   // clicks pick nothing behind the popup: it is opened through Interact
            // Each style is found by name. Their fixed heights fix where the popup's rows fall.
            picker.Skin = new GUISkin();
            picker.Skin.customStyles = new[] {
                new GUIStyle { name = "PopupTag", fixedHeight = 10 }, new GUIStyle { name = "PopupLabel", fixedHeight = 10 },
                new GUIStyle { name = "BubbleButton", fixedHeight = 20 }, new GUIStyle { name = "Popup" } };
            // One frame with the skin in place before the popup opens.
            EngineLoop.Step();
            Identity tank = Asset(2);
            IndustrialUI.Interact(tank.gameObject);
            Assert.Same(tank.gameObject, picker.GetSelection());
            Vector3 at = Camera.main.WorldToScreenPoint(tank.transform.position);
            float guiY = Screen.height - at.y;   // GUI space: from the top
            using (var log = new Log()) {
                // Buttons "Focus", "Show Dashboard", "Cancel / Close": the second one's middle.
                Input.mousePosition = new Vector3(at.x + 10, Screen.height - (guiY + 43 + 20 + 10), 0);
                // One frame with the pointer there before the press.
                EngineLoop.Step();
                Input.SetMouseButton(0, true); EngineLoop.Step();
                Input.SetMouseButton(0, false); EngineLoop.Step();
                Assert.Contains("OpenURL: " + DataCore.GetCore().GetComponent<ARDIServer>().FullURL + "/dashboard/2", log.Lines);
            }
        }
        finally { server.Stop(); }
    }

    // The walk camera's picker (TrainingUI) names the asset clicked from where the scene puts the walk camera.
    [Fact]
    public void WalkCamerasPickerNamesTheClickedAsset() {
        Engine.Fresh(0.1f);
        ArdiStandIn server = StartWithSampleSite();
        try {
            CamTransition swap = GameObject.Find("Walk Button").GetComponent<CamTransition>();
            swap.GetComponent<Button>().onClick.Invoke();
            // The walk button's swap runs over frames; SecondCamera marks its end.
            Assert.True(EngineLoop.RunUntil(() => swap.SecondCamera, 300));
            EngineLoop.RunFrames(5);
            ClickAt(Asset(3).GetComponent<Collider>().bounds.center);
            // One more step after the click, so the name is drawn.
            EngineLoop.Step();
            Assert.Contains(GUI.DrawnLabels, l => l.Value == "Pump 1");
        }
        finally { server.Stop(); }
    }

    // A tag filter fades every asset without the tag and lists itself; Esc takes the last filter off again.
    [Fact]
    public void TagFilterFadesTheRestListsItselfAndEscRemovesIt() {
        Engine.Fresh(0.1f);
        ArdiStandIn server = StartWithSampleSite();
        try {
            FilterSystem filters = DataCore.GetCore().GetComponent<FilterSystem>();
            FaderSystem fader = DataCore.GetCore().GetComponent<FaderSystem>();
            Identity tank = Asset(2), pump = Asset(3);
            // Only the tank carries the storage tag, so it alone stays among the fader's
            // exceptions.
            filters.AddTagFilter("storage", true, false);
            // The fade runs over frames. After 20 frames the pump is fully faded to alpha 0.
            EngineLoop.RunFrames(20);
            Assert.Contains(tank.gameObject, fader.Exceptions);
            Assert.DoesNotContain(pump.gameObject, fader.Exceptions);
            Assert.Equal(0f, pump.GetComponent<Renderer>().material.color.a);
            Assert.Equal(1f, tank.GetComponent<Renderer>().material.color.a);
            FilterUI list = filters.FilterUIControl.GetComponent<FilterUI>();
            Assert.Equal(new[] { "Tag: storage" }, list.GetComponentsInChildren<UIFilterButton>().Select(b => Named(b.gameObject, "FullName").text).ToArray());

            // Esc takes off the last filter added, here the only one, at once. The fade back takes
            // frames.
            Escapable.Escape();
            Assert.Empty(filters.Filters);
            EngineLoop.RunFrames(20);
            Assert.Equal(1f, pump.GetComponent<Renderer>().material.color.a);
        }
        finally { server.Stop(); }
    }

    // An asset put on a level of its own joins the site's levels; a script solos it (the others slide out below)
    // and the level list's mute button of that level docks it too.
    [Fact]
    public void LevelsSoloByScriptAndMuteByButton() {
        Engine.Fresh(0.1f);
        ArdiStandIn server = StartWithSampleSite();
        try {
            LevelUI levels = LevelUI.Instance;
            Identity forklift = Asset(4);
            forklift.gameObject.AddComponent<AddAssetToLevel>().AddToLevel("Vehicles", levels.gameObject);
            LevelUI.LevelDetail survey = levels.LevelDict.Single(l => l.Name == "Survey"), vehicles = levels.LevelDict.Single(l => l.Name == "Vehicles");
            // The Survey level's first object's position before the solo, to measure its travel.
            Vector3 surveyAt = survey.Objects[0].Obj.transform.localPosition;

            ScriptSystem2 script = ScriptSystem2.Run(DataCore.GetCore(), "<script><showlevel target=\"Vehicles\" selectas=\"solo\"/></script>", "");
            EngineLoop.RunFrames(15);
            // The local is never reassigned, so == null means the script's object was destroyed
            // (Unity's == on a destroyed object), that is, the script ended.
            Assert.True(script == null);   // the script ran to its end
            Assert.Equal(LevelUI.LevelDetail.StateName.movingout, survey.State);   // every other level slid out below
            // The moved-out level has travelled exactly TotalTravel along MovementDir.
            Assert.Equal(surveyAt + levels.MovementDir * levels.TotalTravel, survey.Objects[0].Obj.transform.localPosition);
            Assert.Equal(LevelUI.LevelDetail.StateName.inpos, vehicles.State);
            Assert.Equal("Vehicles", vehicles.SoloButton.GetComponentInChildren<Text>().text);

            vehicles.MuteButton.GetComponent<Button>().onClick.Invoke();
            Assert.Equal(LevelUI.LevelDetail.StateName.movingout, vehicles.State);
            // A muted level moves out, and its mute button then shows ">".
            Assert.Equal(">", vehicles.MuteButton.GetComponentInChildren<Text>().text);
        }
        finally { server.Stop(); }
    }

    // Stepping along a relationship with two assets on it pops the panel's list menu up (sorted, with Cancel
    // added); a click on a row hands its index and text to the handler, which selects that asset.
    [Fact]
    public void PopupListMenuHandsTheChosenRowToItsHandler() {
        Engine.Fresh(0.1f);
        ArdiStandIn server = StartWithSampleSite("", "2,4,1\n");   // the tank also feeds the forklift
        try {
            VEMouseUI mouse = Camera.main.GetComponent<VEMouseUI>();
            mouse.Select(Asset(2).gameObject);
            NewUIMode ui = VEMouseUI.GetSelectedUI().GetComponent<NewUIMode>();
            // Posted, so the click runs inside the next step, and the asserts follow that step.
            EngineLoop.Post(() => ui.UpDownPopup.GetComponent<Button>().onClick.Invoke());   // a click on the panel's up button
            EngineLoop.Step();
            PopupListMenu menu = ui.ListMenu;
            Assert.True(menu.gameObject.activeSelf);
            Assert.Equal("Change To", Named(menu.gameObject, "Heading").text);
            PopupMenuButton[] rows = menu.GetComponentsInChildren<PopupMenuButton>();
            // The two related assets are sorted by name, and Cancel comes last.
            Assert.Equal(new[] { "Forklift", "Pump 1", "Cancel" }, rows.Select(r => Named(r.gameObject, "Name").text).ToArray());
            // Row 1 is Pump 1, so the handler selects asset 3 and the menu closes.
            EngineLoop.Post(() => rows[1].GetComponent<Button>().onClick.Invoke());
            EngineLoop.Step();
            Assert.False(menu.gameObject.activeSelf);
            Assert.Same(Asset(3), mouse.SelectedAsset);
        }
        finally { server.Stop(); }
    }

    // The settings page shows the current resolution; changed settings apply to the camera, level of detail,
    // live data and reload timer (a time, then Never) and are stored in PlayerPrefs.
    [Fact]
    public void SettingsApplyAndAreStored() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.Step();
        ServerBrowser servers = DataCore.GetCore().GetComponent<ARDIServer>().Browser;
        servers.transform.Find("Settings").GetComponent<Button>().onClick.Invoke();   // the settings page opened by its button
        OptionsPage page = servers.ConfigWindow;
        Assert.True(page.gameObject.activeInHierarchy);
        EngineLoop.Step();
        // The current resolution is listed with its aspect. The test screen is 16:9.
        Assert.Equal(Screen.width + "x" + Screen.height + " (16:9)", page.ResolutionList.options[page.ResolutionList.value].text);

        // Each change applies when it is set, so the asserts below follow without a step.
        page.HWCursor.isOn = true;
        page.InvertY.isOn = true;
        // At 40 the thresholds are 4, 20 and 40: a tenth, half and the whole of the slider's
        // value.
        page.DetailSlide.value = 40;
        // Flipped rather than set, because setting a Toggle's isOn to its current value fires no
        // change. The asserts below read back whichever way it went.
        page.NeverDisableAnim.isOn = !page.NeverDisableAnim.isOn;
        // The slider's 2 is stored as a scale of 0.25.
        page.VoxelMin.value = 2;
        Assert.Equal("23:30", page.ReloadList.options.Last().text);   // the reload times: every half hour of the day
        // Index 0 of the reload list is Never, and the half-hour times follow it.
        page.ReloadList.value = page.ReloadList.options.FindIndex(o => o.text == "04:00");
        OrbitalCamera orbit = Camera.main.transform.parent.GetComponent<OrbitalCamera>();
        Assert.True(orbit.RemoteEnabled && orbit.InvertYAxis);
        Assert.Equal(new Vector3(4, 20, 40), DataCore.GetCore().GetComponent<AdvancedLOD>().Thresholds);
        Assert.Equal("04:00", DataCore.GetCore().GetComponent<SceneReloader>().GetReloadInterval());
        int smoothing = DataCore.GetCore().GetComponent<DynamicServerSource>().SmoothingThreshold;
        // Keeping animations on gives a smoothing threshold of 0, otherwise 20. Either way the
        // value is stored.
        Assert.Equal(page.NeverDisableAnim.isOn ? 0 : 20, smoothing);
        Assert.Equal(1, PlayerPrefs.GetInt("UseHardwareCursor"));
        Assert.Equal(1, PlayerPrefs.GetInt("InvertControllerY"));
        Assert.Equal(40, PlayerPrefs.GetInt("LODDistance"));
        Assert.Equal(smoothing, PlayerPrefs.GetInt("SmoothingThreshold"));
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("VoxelMinScale"));
        // Never is stored as well, so the newly loaded scene reads it back.
        page.ReloadList.value = 0;   // then Never: the scene loaded again starts never reloading
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.Step();
        Assert.True(DataCore.GetCore().GetComponent<SceneReloader>().Never);
    }

    // A questionnaire's choice popup lists the answers; the clicked row's index reaches the handler, which scores
    // it and hands the answer to the script that asked.
    [Fact]
    public void ChoicePopupHandsTheChosenAnswerToTheQuestionnaire() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.Step();
        ScriptSystem2 script = null;
        // correctanswer '1' counts from 0, so V2, the second row, is the correct one. Posted, so
        // the script starts inside the loop.
        EngineLoop.Post(() => script = ScriptSystem2.Run(DataCore.GetCore(), "<script><addquestion question='Which valve feeds the tank?' answers='V1,V2,V3' correctanswer='1' index='q1'/><startquestionnaire/></script>", ""));
        EngineLoop.RunFrames(3);
        PopupChoice popup = Questionnaire.Instance.Popup;
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("Which valve feeds the tank?", Named(popup.gameObject, "Heading").text);
        PopupChoiceButton[] rows = popup.GetComponentsInChildren<PopupChoiceButton>();
        Assert.Equal(new[] { "V1", "V2", "V3" }, rows.Select(r => Named(r.gameObject, "Name").text).ToArray());
        EngineLoop.Post(() => rows[1].GetComponent<Button>().onClick.Invoke());
        EngineLoop.Step();
        Assert.False(popup.gameObject.activeSelf);
        Assert.Equal(1, Questionnaire.Instance.CorrectAnswers);
        // The chosen answer's text is stored in the script's properties under the question's
        // index, q1.
        Assert.Equal("V2", script.Properties["q1"]);
        Assert.False(Questionnaire.Running);
        // The questionnaire step ends, and the script object is destroyed with it.
        Assert.True(EngineLoop.RunUntil(() => script == null, 50));   // the questionnaire step ends and the script with it
    }

    // The play list panel lists the playlist and the server's recent events; a web link plays by opening it, an
    // event offers to change or compare to its time, and a search asks the server for matching events.
    [Fact]
    public void PlayListPlaysItemsAndListsAndSearchesEvents() {
        Engine.Fresh(0.1f);
        ArdiStandIn server = StartWithSampleSite();
        try {
            PlayUI play = ToggleSet.Instance.GetComponentInChildren<PlayUI>(true);
            play.Playlist.Add(new PlayUI.PlayListItem { Name = "Pump manual", File = "http://127.0.0.1/manual.pdf", ItemType = PlayUI.PlayListItem.PlayListItemType.WebLink });
            ToggleSet.SetScreen("Play List");
            EngineLoop.RunFrames(2);   // the rows start, wiring their buttons
            UIPlayButton[] rows = play.GetComponentsInChildren<UIPlayButton>();
            Assert.Equal(new[] { "Pump manual" }, rows.Select(r => Named(r.gameObject, "FullName").text).ToArray());
            using (var log = new Log()) {
                Assert.True(EngineLoop.RunUntil(() => {   // pressed once the row's Start has wired it
                    rows[0].GetComponent<Button>().onClick.Invoke();
                    // The log is read under its lock while the loop still adds to it.
                    lock (log.Lines) return log.Lines.Contains("OpenURL: http://127.0.0.1/manual.pdf");
                }, 5));
            }

            // Event mode asks the server for its recent events, which arrive over frames; two are
            // expected.
            play.ChangeMode("Event");
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return play.GetComponentsInChildren<UIPlayButton>().Length == 2; }, 200));
            EngineLoop.RunFrames(2);
            rows = play.GetComponentsInChildren<UIPlayButton>();
            Assert.Equal(new[] { "Pump trip", "Shift change" }, rows.Select(r => Named(r.gameObject, "FullName").text).ToArray());
            // The server's event time is UTC. The row shows it in local time as dd MMM HH:mm:ss.
            Assert.Equal(new System.DateTime(2026, 1, 5, 10, 0, 0, System.DateTimeKind.Utc).ToLocalTime().ToString("dd MMM HH:mm:ss"), Named(rows[0].gameObject, "Timespan").text);
            EngineLoop.Post(() => rows[0].GetComponent<Button>().onClick.Invoke());
            EngineLoop.Step();
            Assert.True(play.PopupUI.gameObject.activeSelf);
            Assert.Equal(new[] { "Change To...", "Compare To...", "Cancel" }, play.PopupUI.Items);

            // The typed text is searched on the server. The list shrinks to the one match when the
            // answer arrives.
            play.SearchIn.text = "shift";
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); rows = play.GetComponentsInChildren<UIPlayButton>(); return rows.Length == 1; }, 200));
            Assert.Equal("Shift change", Named(rows[0].gameObject, "FullName").text);
        }
        finally { server.Stop(); }
    }

    // The visual options toolbar: a script sets an option through it; its toggle shows the strip, whose buttons
    // toggle the alarm pointers and the value indicators.
    [Fact]
    public void VisualOptionsToolbarSetsAndTogglesOptions() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.Step();
        IconToolbar toolbar = IconToolbar.Instance;
        ScriptSystem2 script = ScriptSystem2.Run(DataCore.GetCore(), "<script><setoption option='voxel' mode='true'/></script>", "");
        // The script's object is destroyed when it ends, so the option is set by then.
        Assert.True(EngineLoop.RunUntil(() => script == null, 50));
        Assert.True(toolbar.DMB.Voxelise && IconToolbar.GetOption("voxel"));
        // A green icon marks the voxel option on.
        Assert.Equal(Color.green, toolbar.ToggleVoxel.color);

        toolbar.GetComponent<Button>().onClick.Invoke();   // the toolbar's toggle shows its strip of option buttons
        Assert.True(toolbar.ToggleVoxel.transform.parent.gameObject.activeSelf);
        // The current state is read first, because the button flips whatever it was.
        bool alarms = IconToolbar.GetOption("alarm");
        toolbar.ToggleAlarms.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(!alarms, IconToolbar.GetOption("alarm"));
        DisplayModeBase.ValueMode bars = toolbar.DMB.MinMaxMode;
        toolbar.ToggleBarChart.GetComponent<Button>().onClick.Invoke();
        Assert.NotEqual(bars, toolbar.DMB.MinMaxMode);
    }

    /// <summary>A click of the IMGUI stand-in at a point of GUI space (from the top left): down one frame, up the next.</summary>
    internal static void GuiClick(float x, float y) {
        // GUI y counts from the top, mouse y from the bottom.
        Input.mousePosition = new Vector3(x, Screen.height - y, 0);
        Input.SetMouseButton(0, true); EngineLoop.Step();
        Input.SetMouseButton(0, false); EngineLoop.Step();
    }

    /// <summary>A region of the plant (DisplayRegion) holding one cube that carries a temperature.</summary>
    static GameObject Region(string name, float x) {
        var region = new GameObject(name);
        // The region is named as its GameObject, which is how the systems list shows it.
        region.AddComponent<DisplayRegion>().Name = name;
        GameObject cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cube.transform.SetParent(region.transform);
        cube.transform.position = new Vector3(x, 0, 0);
        // 40 lies inside the Temperature mode's default range of 0 to 100.
        var t = cube.AddComponent<SharedVariable>(); t.Name = "Temperature"; t.Value = "40";
        return region;
    }

    // The walk camera's side menu slides in from its tab; its modules' buttons toggle the valve-alert tour and the
    // indicators, switch to the thermal view, hide and show a plant system (listed once the view has found its regions),
    // set touch control, zoom the popups, and search an asset and take the player to it. Buttons sit at the menu's fixed places: modules
    // 35 apart, their open contents rows 30 apart; the hits and the find menu beside the search module.
    [Fact]
    public void SideMenuTogglesToursIndicatorsViewsSystemsAndControl() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.WalkThrough);
        DisplayModeBase dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
        dmb.DisplayModes = new[] { new DisplayModeInfo { Name = "Temperature", DefaultRange = new Vector2(0, 100), VariableMaterial = new Material(Shader.Find("Standard")) } };
        GameObject north = Region("North", 0), south = Region("South", 4);
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pump.transform.position = new Vector3(20, 0, 5);
        pump.AddComponent<Identity>().Name = "Pump 1";
        SearchIndex.Refresh();
        GameObject camera = Camera.main.gameObject;
        CameraAndMovement walk = camera.GetComponent<CameraAndMovement>();   // the side menu's home: the walk camera, with the legacy picker beside it
        walk.Convertible = true;
        var menu = Object.FindObjectOfType<SideSlideMenu>();
        EngineLoop.Step();
        ActivityDisplay tour = camera.GetComponent<ActivityDisplay>();
        // The tour's state is read first, because the button flips it.
        bool touring = tour.enabled;

        GuiClick(Screen.width - 20, 20);   // the tab
        EngineLoop.RunFrames(10);
        // 100 in from the menu's left edge, where its buttons lie.
        float x = Screen.width - menu.Width + 100;
        GuiClick(x, 87);    // Overview: Valve Alerts
        Assert.Equal(!touring, tour.enabled);
        // Turning the tour on sets Preload to 1; turning it off sets 0.
        Assert.Equal(touring ? 0 : 1, DataCore.GetCore().GetComponent<InteractionSystem>().Preload);
        GuiClick(x, 162);   // View: Show Indicators
        Assert.True(IndicatorVis.IsVisible());
        GuiClick(x, 222);   // View: Thermal View
        EngineLoop.RunFrames(2);
        Assert.Equal("Temperature", dmb.ModeName);
        Assert.Equal(2, dmb.Regions.Count);
        GuiClick(x, 384);   // Systems, now listed
        EngineLoop.RunFrames(6);
        GameObject first = dmb.Regions[0].Region.gameObject;
        // The order of the regions is not fixed, so the first listed is whichever of North and
        // South the view found first. The other one is checked to stay shown.
        GuiClick(x, 417);   // its first system
        Assert.False(first.activeSelf);
        Assert.True((first == north ? south : north).activeSelf);
        // A second click on the same row shows the system again.
        GuiClick(x, 417);   // and back
        Assert.True(first.activeSelf);
        GuiClick(x, 587);   // Control: Touch Control
        Assert.Equal(CameraAndMovement.ControlMethod.Touchscreen2, walk.Mode);
        GuiClick(x, 627);   // Options
        EngineLoop.RunFrames(6);
        GuiClick(x, 692);   // its UI zoom steps up
        Assert.Equal(1.15f, camera.GetComponent<IndustrialUI>().ZoomLevel);

        GuiClick(x, 487);   // Search
        EngineLoop.RunFrames(6);
        GuiClick(x, 522);   // into its field
        // The text is typed into the focused field during the next step.
        Input.inputString = "pump";
        EngineLoop.Step();
        float list = Screen.width - menu.Width - 120;   // the hits and the find menu, left of the menu
        GuiClick(list, 530);   // the one hit
        GuiClick(x, 557);      // Find
        GuiClick(list, 622);   // Go To
        // A dot product above 0.999 means the camera faces the pump to within about 2.6 degrees.
        Assert.True(EngineLoop.RunUntil(() => Vector3.Dot(camera.transform.forward, (pump.transform.position - camera.transform.position).normalized) > 0.999f, 20));
    }

    // The top bar: its modes button pulls down the display modes (a click applies one) with the plant
    // systems beside them (a click hides one); its play list button lists the play list (a web link opens); its alarm
    // button lists the alarms, and a click on one selects the alarm's asset. The bar sits 10 in, its buttons at its right
    // end; a pull-down opens in a second, rows 28 (modes, systems), 35 (play list) and 30 (alarms) apart from 10.
    [Fact]
    public void TopBarPullsDownModesSystemsPlayListAndAlarms() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.TopBar);
        DisplayModeBase dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
        dmb.DisplayModes = new[] { new DisplayModeInfo { Name = "Temperature", DefaultRange = new Vector2(0, 100), VariableMaterial = new Material(Shader.Find("Standard")) } };
        Region("North", 0); Region("South", 4);
        DisplayUI bar = DataCore.GetCore().GetComponent<DisplayUI>();   // the scene's top bar, on DataCore where the builder looks for it
        bar.Playlist = new[] { new DisplayUI.PlayListItem { Name = "Pump manual", File = "http://127.0.0.1/manual.pdf", ItemType = DisplayUI.PlayListItem.PlayListItemType.WebLink } };
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pump.AddComponent<Identity>().Name = "Pump";
        var picker = Camera.main.GetComponent<IndustrialUI>();   // the legacy picker, on the camera where the bar selects
        EngineLoop.Step();
        AlarmManager.Alarm(new AlarmDetail { Name = "High Temperature", Origin = pump, State = AlarmDetail.AlarmState.Alarm });
        // The bar is 10 in from the left and 40 narrower than the screen, so its right end is at
        // width - 30.
        float right = 10 + Screen.width - 40;   // the bar's right end

        GuiClick(right - 68, 12);   // modes
        EngineLoop.RunFrames(12);
        // Rows are 28 apart from 10, so None spans 10 to 38 and y 50 falls on Temperature.
        GuiClick(100, 50);          // Temperature, below None
        EngineLoop.RunFrames(2);
        Assert.Equal("Temperature", dmb.ModeName);
        Assert.Equal(2, dmb.Regions.Count);
        GameObject first = dmb.Regions[0].Region.gameObject;
        GuiClick(Screen.width / 2 + 100, 22);   // the first system, right of the modes
        Assert.False(first.activeSelf);

        // The modes pull-down stays open with its two rows of 28. The bar then sits 2 × 28 + 20
        // down, and 12 more is inside it.
        GuiClick(right - 43, 2 * 28 + 20 + 12);   // play list, on the bar below the modes
        EngineLoop.RunFrames(22);
        using (var log = new Log()) {
            // The first play list row spans 10 to 45, so y 22 is on it.
            GuiClick(100, 22);
            Assert.Contains("OpenURL: http://127.0.0.1/manual.pdf", log.Lines);
        }
        // The play list's one row of 35 pushes the bar down: 35 + 20 + 12.
        GuiClick(right - 18, 35 + 20 + 12);   // alarms
        EngineLoop.RunFrames(22);
        // The one alarm row; choosing it selects the alarm's Origin in the legacy picker.
        GuiClick(200, 22);
        Assert.Same(pump, picker.GetSelection());
    }

    // The map bar on the camera shows the floor under the player, lists the places of interest (a click moves the
    // view there), searches names and tags (a tag found fades all else) and starts the time travel; the augmented bar
    // beside it plays a script of its play list and walks the player to an alarm chosen in its alarm list (OrbitalUI on the
    // camera hands it the walk camera). The map bar's buttons sit 32 apart, 160 left of its right end (250 wide;
    // 200 with places or history, 206 with maps, listed below it); its pull-downs open in a second.
    [Fact]
    public void MapBarShowsFloorsPlacesAndSearchesAndTheBarBesideItPlaysScripts() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.MapBars);
        GameObject place = new GameObject("Control Room");
        place.AddComponent<PointOfInterest>();
        GameObject tank = GameObject.CreatePrimitive(PrimitiveType.Cube), pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        tank.AddComponent<Identity>().Name = "Tank 1";
        tank.AddComponent<Tagged>().Add("storage");
        pump.AddComponent<Identity>().Name = "Pump 1";
        SearchIndex.Refresh();
        string script = Path.Combine(Application.RootFolder, "monitor.xml");
        Directory.CreateDirectory(Application.RootFolder);
        File.WriteAllText(script, "<script><setoption option='change' mode='true'/></script>");
        GameObject camera = Camera.main.gameObject;
        MapUI map = camera.GetComponent<MapUI>();   // the scene's bars, given the site's floors and places before they start
        // The player is at height 0, so the active layer is index 1, at depth -1, the highest
        // below the player.
        map.Maps = new[] { new ActiveMap { Width = 100, Layers = new[] { new ActiveMap.Layer { LayerDepth = -10 }, new ActiveMap.Layer { LayerDepth = -1 }, new ActiveMap.Layer { LayerDepth = 5 } } } };
        map.POI = new[] { new PointsOfInterest { Name = "Control Room", Location = new[] { place.transform } } };
        map.Additional = new AdditionalFunction[0];
        AugmentedUI beside = camera.GetComponent<AugmentedUI>();
        beside.Playlist = new[] { new AugmentedUI.PlayListItem { Name = "Watch changes", File = script, ItemType = AugmentedUI.PlayListItem.PlayListItemType.Script } };
        EngineLoop.Step();

        // Buttons sit 32 apart, starting 160 left of the bar's right end: 160 maps, 128 places, 96
        // history, 64 search. 12 more is inside the button.
        GuiClick(250 - 160 + 12, 12);   // maps
        EngineLoop.RunFrames(12);
        Assert.Equal(1, map.Maps[0].ActiveLayer);   // the floor below the player's height (0)
        // With maps listed the bar is 206 wide and sits 200 down, so places is at 206 - 128.
        GuiClick(206 - 128 + 12, 200 + 12);   // places, on the bar below the map
        EngineLoop.RunFrames(22);
        GuiClick(100, 22);
        // Moving the view puts the camera's rig under the place's transform.
        Assert.Same(place.transform, camera.transform.parent.parent);
        // With places listed the bar is 200 wide; search, the fourth button, is 64 left of its
        // end.
        GuiClick(200 - 64 + 12, 40 + 12);   // search, on the bar below the one place
        EngineLoop.RunFrames(22);
        GuiClick(100, 42);   // into the field
        Input.inputString = "stor";
        EngineLoop.Step();
        // "stor" matches only the tag, so the one hit is the tag, and choosing it fades every
        // asset without it.
        GuiClick(100, 72);   // the one hit, the tag
        EngineLoop.RunFrames(2);
        FaderSystem fader = DataCore.GetCore().GetComponent<FaderSystem>();
        Assert.Contains(tank, fader.Exceptions);
        Assert.DoesNotContain(pump, fader.Exceptions);
        EngineLoop.RunFrames(12);   // the search pull-down closes
        // With the pull-downs closed the bar is 250 wide again; history is the third button.
        GuiClick(250 - 96 + 12, 12);   // history
        EngineLoop.RunFrames(22);
        GuiClick(100, 22);   // Time Travel
        // Time Travel leaves DateRangeUI live but takes HistoryPlayback out of offline.
        Assert.Equal(DateRangeUI.HistorianMode.live, DataCore.GetCore().GetComponent<DateRangeUI>().Mode);
        Assert.NotEqual(HistoryPlayback.HistorianMode.offline, DataCore.GetCore().GetComponent<HistoryPlayback>().Mode);

        float x = map.Width + 10;   // the augmented bar starts right of the map bar
        Assert.False(IconToolbar.GetOption("change"));   // the data-change monitor: off until the script turns it on
        // The augmented bar's buttons sit 43 and 18 left of width - 30: first the play list, then
        // the alarms.
        GuiClick(Screen.width - 30 - 43, 12);   // its play list
        EngineLoop.RunFrames(12);
        GuiClick(x + 100, 22);
        // The script runs over frames. Each poll sleeps 1 ms while the option is awaited.
        Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return IconToolbar.GetOption("change"); }, 200));
        EngineLoop.RunFrames(12);
        DataCore.GetCore().GetComponent<AlarmManager>().RegisterAlarm(new AlarmDetail { Name = "Tank 1 High", Origin = tank });
        GuiClick(Screen.width - 30 - 18, 12);   // its alarm list: the alarm chosen walks the player to it
        EngineLoop.RunFrames(12);
        GuiClick(x + 100, 22);
        CamTransition walk = GameObject.Find("Walk Button").GetComponent<CamTransition>();
        Assert.True(EngineLoop.RunUntil(() => walk.SecondCamera, 300));
        // The alarm's walk puts the player's rig 1 beside the tank on x and z.
        Assert.Equal(tank.transform.position + new Vector3(1, 0, 1), walk.Camera2.transform.parent.position);
    }

    // A video panel finds its snap-to-view prompt in the HUD registry by name; the prompt shows once the view
    // comes near the panel's sweet spot, and its button snaps the view there.
    [Fact]
    public void VideoPanelFindsItsPromptInTheHudAndItsButtonSnapsTheView() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.Step();
        GameObject panel = Object.Instantiate(Resources.Load<GameObject>("Prefabs/VideoOverlay"));   // a video panel as DynamicVideoPanel places it
        panel.transform.position = new Vector3(0, 2, 10);
        FaderBillboardVideo video = panel.GetComponent<FaderBillboardVideo>();
        EngineLoop.Step();
        GameObject prompt = HUDManager.GetHUDItem("ReminderPanel");
        // The prompt is looked up in the HUD registry by the name "ReminderPanel".
        Assert.Same(prompt, video.NotificationText);
        Assert.False(prompt.activeSelf);

        // 0.5 from the sweet spot counts as near, so the prompt shows after one step.
        Camera.main.transform.position = video.SweetSpot + new Vector3(0.5f, 0, 0);
        EngineLoop.Step();
        Assert.True(prompt.activeSelf);
        prompt.GetComponentInChildren<Button>().onClick.Invoke();
        Assert.False(prompt.activeSelf);
        // The snap puts the camera exactly on the sweet spot, and the prompt hides.
        Assert.Equal(video.SweetSpot, Camera.main.transform.position);
    }

    // Helpers as the UI joins them: the legacy popup wraps an asset's long description at word ends to a quarter of
    // the screen (TextSplitter); a documents interaction lists its documents, then opens the chosen one (Documentation,
    // through the pickers' Interactor).
    [Fact]
    public void HelpersWrapPopupTextAndListDocuments() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.WalkThrough);
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        // 10 in front of the camera, so the popup is drawn on screen.
        pump.transform.position = Camera.main.transform.position + Camera.main.transform.forward * 10;
        Identity id = pump.AddComponent<Identity>();
        id.Name = "Pump 1";
        // Four sentences joined by spaces make a description too long for a quarter of the screen.
        id.Description = string.Join(" ", Enumerable.Repeat("Feeds the cooling loop of the north tank farm.", 4));
        var docs = pump.AddComponent<Documentation>();
        docs.Name = "Documents";
        docs.Documents = new[] { new DocumentationDoc { Name = "Manual", URL = "http://127.0.0.1/manual.pdf" }, new DocumentationDoc { Name = "Drawing", URL = "http://127.0.0.1/drawing.pdf" } };
        EngineLoop.Step();
        IndustrialUI.Interact(pump);
        EngineLoop.Step();
        string wrapped = GUI.DrawnLabels.Select(l => l.Value).Single(t => t.StartsWith("Feeds"));
        // Wrapping only turns spaces into newlines; no word is lost or split.
        Assert.Equal(id.Description, wrapped.Replace("\n", " "));
        string[] lines = wrapped.Split('\n');
        Assert.True(lines.Length > 1);
        // Every line, measured with a default style, fits a quarter of the screen width.
        Assert.All(lines, l => Assert.InRange(new GUIStyle().CalcSize(new GUIContent(l)).x, 0, Screen.width / 4f));

        var interactor = new Interactor(pump);
        interactor.Interact("Documents");
        // The first call on a documents interaction lists its documents and opens none.
        Assert.Equal(new[] { "Manual", "Drawing" }, interactor.Subs.Select(s => s.Name));
        using (var log = new Log()) {
            // With sub-item 1 chosen, the same call opens the second document, Drawing.
            interactor.ActiveSubItem = 1;
            interactor.Interact("Documents");
            Assert.Contains("OpenURL: http://127.0.0.1/drawing.pdf", log.Lines);
        }
    }

    // A script's image panel: addimage shows the image in a panel cloned from the scene's draggable panel, sized as
    // asked; dragging puts the panel at the mouse; removeimage takes it away again.
    [Fact]
    public void ScriptImagePanelShowsFollowsTheDragAndGoes() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.Step();
        string folder = Path.Combine(Application.RootFolder, "plans");
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, "plan.png"), new Texture2D(8, 4).EncodeToPNG());
        // The image name is relative: plan.png sits beside show.xml.
        File.WriteAllText(Path.Combine(folder, "show.xml"), "<script><addimage name='Plan' image='plan.png' width='200' height='100'/></script>");
        ScriptSystem2.RunFile(DataCore.GetCore(), Path.Combine(folder, "show.xml"));
        Image image = null;
        // The panel can hold images with no sprite; the wait is for the one showing the loaded
        // image.
        Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); image = DynamicPanelHandler.FindPanelByName("Plan")?.GetComponentsInChildren<Image>().FirstOrDefault(i => i.sprite != null); return image != null; }, 200));
        GameObject panel = DynamicPanelHandler.FindPanelByName("Plan");
        // The loaded sprite keeps the image's 8 pixel width.
        Assert.Equal(8, image.sprite.texture.width);
        Assert.Equal(new Vector2(200, 100), panel.GetComponent<RectTransform>().sizeDelta);

        DynamicPanel drag = panel.GetComponent<DynamicPanel>();
        drag.OnClickUI();   // as its pointer-down and drag events call it
        Input.mousePosition = new Vector3(500, 300, 0);
        drag.OnDragUI();
        Assert.Equal(new Vector2(500, 300), panel.GetComponent<RectTransform>().anchoredPosition);

        ScriptSystem2.Run(DataCore.GetCore(), "<script><removeimage name='Plan'/></script>", "");
        EngineLoop.RunFrames(2);
        // A destroyed GameObject is equal to null only through Unity's ==, so Assert.Null would
        // not see it.
        Assert.True(panel == null);
        Assert.Null(DynamicPanelHandler.FindPanelByName("Plan"));

        // an image that is not there: the step gives up, so a later block goes on and the script ends
        ScriptSystem2 missing = ScriptSystem2.Run(DataCore.GetCore(), "<script><addimage name='Gone' image='gone.png'/><block/></script>", "file://" + folder);
        // The script's object is destroyed when it ends, which happens only if the missing image's
        // step gives up.
        Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return missing == null; }, 200));
    }

    // With a SteamVR headset connected the rig's VR panel clones the desktop search panel onto its canvas,
    // which the touchpad opens; the laser on the clone's field brings up the world keyboard, whose keys fill that field
    // and enter commits it; back, down and open again show the visual options, whose voxel button the laser reaches.
    [Fact]
    public void VrPanelClonesDesktopPanelsTakesLaserClicksAndTypesWithTheKeyboard() {
        Engine.Fresh(0.1f);
        SteamVR.active = true;   // the SteamVR stand-in's headset, connected by the host
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        EngineLoop.RunFrames(2);
        try { VrPanel(); }
        finally { SteamVR.active = false; VRCameraState.Style = VRCameraState.VRStyle.none; }   // static: later tests without the scene are on the desktop
    }

    static void VrPanel() {
        // A connected headset selects the steam style when the scene loads.
        Assert.Equal(VRCameraState.VRStyle.steam, VRCameraState.Style);
        VRUIPanel panel = VRUIPanel.Instance;
        // The VR canvas stays hidden until the touchpad opens the menu.
        Assert.False(panel.VRUICanvas.activeSelf);
        Touchpad(panel, Vector2.right);   // open the menu's item
        Assert.Equal(VRUIPanel.PanelState.Open, VRUIPanel.GetPanelState());
        // The current item is a clone of the desktop search panel, not the panel itself.
        GameObject desktop = ToggleSet.Instance.GetComponentInChildren<SearchUI>(true).gameObject, clone = VRUIPanel.GetCurrentUIItem();
        Assert.NotSame(desktop, clone);
        Assert.Same(panel.VRUICanvas.transform, clone.transform.parent);
        InputField field = clone.GetComponent<SearchUI>().SearchIn;
        Assert.Same(clone.transform, field.transform.parent);

        // The laser aims at the field's point on the panel's surface, and that click brings up the
        // keyboard.
        Laser(panel, OnSurface(panel, field.transform));
        VRKeys.Keyboard keys = panel.Keyboard;
        Assert.True(keys.gameObject.activeSelf && !keys.disabled);
        // Keys are found by their child names; Enter commits the text and closes the keyboard.
        foreach (string key in new[] { "p", "u", "m", "p", "Enter" }) Laser(panel, keys.transform.Find(key).position);
        Assert.False(keys.gameObject.activeSelf);
        Assert.Equal("pump", field.text);

        // Left goes back, down moves to the next item, right opens it.
        Touchpad(panel, Vector2.left);   // back to the menu, down to its next item, open it
        Touchpad(panel, Vector2.down);
        Touchpad(panel, Vector2.right);
        Transform voxel = VRUIPanel.GetCurrentUIItem().transform.Find("Voxel");
        bool before = IconToolbar.GetOption("voxel");
        Laser(panel, OnSurface(panel, voxel));
        // The laser's click flips the voxel option, whatever it was.
        Assert.Equal(!before, IconToolbar.GetOption("voxel"));
    }

    /// <summary>The point of the panel's surface showing a canvas element: its canvas point in UI camera pixels is a texture point.</summary>
    static Vector3 OnSurface(VRUIPanel panel, Transform element) {
        Vector3 p = element.position;
        // Dividing by the UI camera's pixel size and subtracting 0.5 gives the panel's local -0.5
        // to 0.5. With a camera 800 wide, x 600 lands at 0.25, a quarter of the panel right of its
        // centre.
        return panel.transform.TransformPoint(new Vector3(p.x / panel.UICam.pixelWidth - 0.5f, p.y / panel.UICam.pixelHeight - 0.5f, 0));
    }

    /// <summary>Points the laser hand at a point and pulls and lets go of its trigger.</summary>
    static void Laser(VRUIPanel panel, Vector3 at) {
        // The hand is turned to face the point, so the laser runs from it to there.
        panel.currentHand.transform.LookAt(at);
        SteamVR_Controller.Device trigger = panel.currentHand.controller;
        // The trigger is held for one step and let go in the next.
        trigger.SetPress(Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger, true);
        EngineLoop.Step();
        trigger.SetPress(Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger, false);
        EngineLoop.Step();
    }

    /// <summary>A press on the edge of the laser hand's touchpad.</summary>
    static void Touchpad(VRUIPanel panel, Vector2 edge) {
        SteamVR_Controller.Device pad = panel.currentHand.controller;
        pad.SetAxis(Valve.VR.EVRButtonId.k_EButton_Axis0, edge);
        pad.SetPress(Valve.VR.EVRButtonId.k_EButton_Axis0, true);
        EngineLoop.Step();
        pad.SetPress(Valve.VR.EVRButtonId.k_EButton_Axis0, false);
        // The axis goes back to zero, so a later press does not read this edge.
        pad.SetAxis(Valve.VR.EVRButtonId.k_EButton_Axis0, Vector2.zero);
        EngineLoop.Step();
    }
}
