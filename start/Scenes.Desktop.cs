// The desktop parts of "Virtual Environment" that the code reaches by the fields and statics they hold: the variable
// smoother that the setsmooth step feeds, the floor map viewer with its button, Tab across
// the editor's fields and down the navigator's server form, the tutorial with its translated captions, and the MVX
// playback of a batch file the user names (--mvx). And the
// variants of the scene that hold the legacy IMGUI parts in place of the parts they would fight for the same input:
// the walk-through (the main camera walks, with the side menu), the map bars, the top bar and the second layout editor;
// and the variant that shows the behaviour/binding panel on the selected asset.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
    /// <summary>The smoother on DataCore: VariableSmoother.Smooth (the setsmooth step) queues ramps that its Update runs.</summary>
    static void Smoother(GameObject core) {
        core.AddComponent<VariableSmoother>();
    }

    /// <summary>The floor map viewer (hidden, with the Animator its Load and Close drive) and the button that opens it on
    /// the floor of its asset: the loading notice, the map image with its marker template, the floor buttons and name.</summary>
    static void MapViewer(RectTransform overlay) {
        GameObject viewer = UiPart<RectTransform>("Map Viewer", overlay, false).gameObject;
        viewer.AddComponent<Animator>();
        MapLoader loader = viewer.AddComponent<MapLoader>();
        loader.LoadingPanel = UiPart<RectTransform>("Loading", viewer.transform).gameObject;
        UiPart<Text>("Message", loader.LoadingPanel.transform);
        loader.MapPanel = UiPart<Image>("Map", viewer.transform);
        loader.Pointer = UiPart<Image>("Marker", loader.MapPanel.transform, false).gameObject;
        loader.UpButton = UiPart<Button>("Up", viewer.transform);
        loader.UpButton.onClick.AddListener(loader.MapUp);
        loader.DownButton = UiPart<Button>("Down", viewer.transform);
        loader.DownButton.onClick.AddListener(loader.MapDown);
        loader.LevelName = UiPart<Text>("Level", viewer.transform);
        UiPart<Button>("Close", viewer.transform).onClick.AddListener(loader.Close);
        Button open = UiPart<Button>("Map Button", overlay);
        MapSceneButton button = open.gameObject.AddComponent<MapSceneButton>();
        button.ML = loader;
        open.onClick.AddListener(button.ShowMap);
    }

    /// <summary>A tree row template as the panels clone it: a button with a "Title" label and an "Icon" expander.</summary>
    static GameObject TreeRow<TButton>(Transform content) where TButton : Component {
        Image row = UiPart<Image>("Row", content, false);
        row.GetComponent<RectTransform>().sizeDelta = new Vector2(200, 20);
        row.gameObject.AddComponent<TButton>();
        UiPart<Text>("Title", row.transform);
        UiPart<Image>("Icon", row.transform).gameObject.AddComponent<TButton>();
        return row.gameObject;
    }

    /// <summary>The behaviour panel (hidden): the list of objects (the scene's, or those under its baseObject), the binding
    /// tree that AssetBindingDetails fills from the server for the chosen asset, and the script command page that follows it;
    /// the rows of both lists are clicked (their icons open and close a branch).</summary>
    static BehaviourModelList BehaviourPanel(RectTransform overlay) {
        GameObject panel = UiPart<RectTransform>("Behaviour Panel", overlay, false).gameObject;
        AssetBindingDetails details = panel.AddComponent<AssetBindingDetails>();
        BehaviourTreeList bindings = panel.AddComponent<BehaviourTreeList>();
        bindings.Content = EditorRows<TreeButton>("Binding Rows", panel.transform, out bindings.ToInstance);
        bindings.ABD = details;
        details.ListToUpdate = bindings;
        BehaviourModelList parts = panel.AddComponent<BehaviourModelList>();
        parts.Content = EditorRows<BehaviourModelButton>("Part Rows", panel.transform, out parts.ToInstance);
        parts.ABD = details;
        bindings.ModelLst = parts;
        GameObject commands = UiPart<RectTransform>("Script Commands", panel.transform, false).gameObject;
        parts.Language = commands.AddComponent<LanguageTree>();
        parts.Language.Tree = commands.AddComponent<TreeList>();
        parts.Language.Tree.Content = UiPart<RectTransform>("Command Rows", commands.transform).gameObject;
        parts.Language.Tree.ToInstance = TreeRow<TreeButton>(parts.Language.Tree.Content.transform);
        return parts;
    }

    /// <summary>The behaviour panel shown (no code of the scene opens it): when the user selects an asset (VEMouseUI) it
    /// opens on that asset's tree, and shows the next asset's tree when another is selected.</summary>
    public const string Behaviours = "Virtual Environment Behaviours";

    public static void BuildBehaviours() {
        BuildVirtualEnvironment();
        BehaviourModelList parts = BehaviourPanel(GameObject.Find("Overlay Canvas").GetComponent<RectTransform>());
        DataCore.GetCore().GetComponent<DataCore>().StartCoroutine(ShowSelected(parts));
    }

    static System.Collections.IEnumerator ShowSelected(BehaviourModelList parts) {
        GameObject shown = null;
        while (true) {
            GameObject chosen = VEMouseUI.Instance == null ? null : VEMouseUI.Instance.GetSelection();
            if (chosen != null && chosen != shown) {
                parts.baseObject = shown = chosen;
                if (parts.gameObject.activeSelf) parts.updateButtons();
                else parts.gameObject.SetActive(true);
            }
            yield return null;
        }
    }

    /// <summary>The MVX batch file (view name, data file, granularity, tag mappings) that --mvx names; null: no playback.</summary>
    public static string MvxBatch;

    /// <summary>The MVX playback on DataCore (beside the DisplayModeBase it switches to differential), when a batch is named:
    /// it loads the batch at Start and reads the data file from the batch's folder; R plays it.</summary>
    static void MvxPlayback(GameObject core) {
        if (MvxBatch == null) return;
        PlaybackUI playback = core.AddComponent<PlaybackUI>();
        playback.BatchFile = System.IO.Path.GetFullPath(MvxBatch);
        playback.BaseDirectory = System.IO.Path.GetDirectoryName(playback.BatchFile) + System.IO.Path.DirectorySeparatorChar;
    }

    /// <summary>Tab steps to the field on the right in the editor's panels (the X, Y and Z fields of translate, scale and
    /// rotate), side by side.</summary>
    static void EditorTabbing(GameObject camera) {
        EditorMode editor = camera.GetComponent<EditorMode>();
        editor.EditInterface.AddComponent<TabAcross>();
        foreach (GameObject panel in new[] { editor.EditorPanelTranslate, editor.EditorPanelScale, editor.EditorPanelRotate })
            for (int i = 0; i < 3; i++) panel.transform.GetChild(i).GetComponent<RectTransform>().anchoredPosition = new Vector2(i * 80, 0);
    }

    /// <summary>Tab steps to the field below on a form (TabToNextField), its fields one under the other.</summary>
    static void FormTabbing(GameObject form) {
        InputField[] fields = form.GetComponentsInChildren<InputField>(true);
        for (int i = 0; i < fields.Length; i++) {
            RectTransform field = fields[i].GetComponent<RectTransform>();
            field.sizeDelta = new Vector2(200, 30);
            field.anchoredPosition = new Vector2(0, -40 * i);
        }
        form.AddComponent<TabToNextField>();
    }

    /// <summary>The tutorial (Scenario, off until its Begin button's BeginTutorial starts it) with its steps' captions and
    /// voice-over in the user's language (Translation: StreamingAssets/ARDI/{language}/translation.txt, the default
    /// language's when there is none, and {step}.ogg/.mp3/.wav beside it): its steps (the desktop controls: welcome, move,
    /// look around, end), the caption title, the voice, the key and turn checks its steps switch on, the indicator it
    /// clones and the highlight material (art).</summary>
    static void Tutorial(RectTransform overlay) {
        GameObject host = Prepare("Tutorial");
        Scenario tutorial = host.AddComponent<Scenario>();
        tutorial.enabled = false;
        tutorial.TranslationManager = host.AddComponent<Translation>();
        tutorial.TranslationManager.URLBase = "file://" + Application.streamingAssetsPath + "/ARDI";   // captions and voice-over alike as file URLs
        tutorial.Audio = host.AddComponent<AudioSource>();
        tutorial.KeyCheck = host.AddComponent<KeyPressCheck>();
        tutorial.KeyCheck.enabled = false;
        tutorial.RotCheck = host.AddComponent<RotateCheck>();
        tutorial.RotCheck.enabled = false;
        tutorial.CaptionTitle = UiPart<Text>("Tutorial Title", overlay);
        tutorial.IndicatorPrefab = Prepare("Tutorial Indicator");
        tutorial.IndicatorPrefab.AddComponent<Canvas>();
        tutorial.HighlightMaterial = new Material(Shader.Find("Standard"));
        tutorial.Steps.Add(new Scenario.Step { StepName = "Welcome", Style = Scenario.Step.StepType.description, Action = "NextPressed" });
        tutorial.Steps.Add(new Scenario.Step { StepName = "Move", Style = Scenario.Step.StepType.KeyPress, Action = "Moved", WaitForKey = new System.Collections.Generic.List<KeyCode> { KeyCode.W } });
        tutorial.Steps.Add(new Scenario.Step { StepName = "Look", Style = Scenario.Step.StepType.Rotation, Action = "Looked", value = 30 });
        tutorial.Steps.Add(new Scenario.Step { StepName = "End", Style = Scenario.Step.StepType.EndOfTutorial });
        host.SetActive(true);
        Button begin = UiPart<Button>("Begin Tutorial", overlay);
        BeginTutorial starter = begin.gameObject.AddComponent<BeginTutorial>();
        starter.Tut = tutorial;
        begin.onClick.AddListener(starter.Begin);
    }

    /// <summary>The walk-through: the main camera walks (CameraAndMovement with its CharacterMotor on the camera, where the
    /// side menu's modules look for it; the orbit rig's own turning off), the legacy picker picks, and the side menu
    /// (tours, indicators, views, systems, search, control, options) slides in from its tab.</summary>
    public const string WalkThrough = "Virtual Environment Walk Through";

    /// <summary>The map bar (floors, places of interest, search, time travel) on the main camera with the augmented bar
    /// beside it (display modes, play list, alarms), selecting through the legacy picker.</summary>
    public const string MapBars = "Virtual Environment Map Bars";

    /// <summary>The top bar on DataCore (display modes and systems, play list, alarms), selecting through the legacy picker.</summary>
    public const string TopBar = "Virtual Environment Top Bar";

    /// <summary>The legacy IMGUI picker on the main camera (where IndustrialUI.Interact and the bars look for it) in place
    /// of VEMouseUI, which would pick the same clicks.</summary>
    static void LegacyPicker(GameObject camera) {
        camera.GetComponent<VEMouseUI>().enabled = false;
        IndustrialUI picker = camera.AddComponent<IndustrialUI>();
        picker.Mode = IndustrialUI.UsageMode.click;
        picker.ColliderLayer = ~0;
    }

    public static void BuildWalkThrough() {
        BuildVirtualEnvironment();
        GameObject camera = Camera.main.gameObject;
        camera.transform.parent.GetComponent<OrbitalCamera>().enabled = false;
        camera.AddComponent<CharacterMotor>();
        camera.AddComponent<CameraAndMovement>();
        LegacyPicker(camera);
        SideSlideMenu menu = new GameObject("Side Menu").AddComponent<SideSlideMenu>();
        menu.Skin = new GUISkin();   // the menu's skin and tab (art)
        menu.Tab = new Texture2D(40, 40);
    }

    public static void BuildMapBars() {
        BuildVirtualEnvironment();
        GameObject camera = Camera.main.gameObject;
        LegacyPicker(camera);
        MapUI map = camera.AddComponent<MapUI>();
        map.Maps = new ActiveMap[0];   // the floor maps (art), the places and the plug-in functions: none set in the scene
        map.POI = new PointsOfInterest[0];
        map.Additional = new AdditionalFunction[0];
        map.HistoryEnabled = true;   // the clock pull-down: time travel, summary and comparison on the older historian (HistoryPlayback and DateRangeUI on DataCore)
        camera.AddComponent<AugmentedUI>().Playlist = new AugmentedUI.PlayListItem[0];
    }

    public static void BuildTopBar() {
        BuildVirtualEnvironment();
        LegacyPicker(Camera.main.gameObject);
        DataCore.GetCore().AddComponent<DisplayUI>().Playlist = new DisplayUI.PlayListItem[0];
    }

    /// <summary>The second layout editor (EditorTwo) on the main camera, in place of the first (EditorMode) and of VEMouseUI,
    /// which would take the same clicks, and of the orbit rig's own placing of the rig: a click selects an asset, a second zooms the rig (the camera's parent) onto it,
    /// the arrow keys then move, size or turn it and it is saved; the orthographic camera gives the top, front and right
    /// views, the marker stands for an AR tag (its placement adds ARTagger).</summary>
    public const string LayoutEditor = "Virtual Environment Layout Editor";

    public static void BuildLayoutEditor() {
        BuildVirtualEnvironment();
        GameObject camera = Camera.main.gameObject;
        camera.GetComponent<VEMouseUI>().enabled = false;
        camera.GetComponent<EditorMode>().enabled = false;
        camera.transform.parent.GetComponent<OrbitalCamera>().enabled = false;   // the editor places the rig itself
        EditorTwo editor = camera.AddComponent<EditorTwo>();
        editor.OrthoCam = new GameObject("Ortho Camera").AddComponent<Camera>();
        editor.OrthoCam.orthographic = true;
        editor.OrthoCam.enabled = false;
        editor.ARMarkerPrefab = Primitive("AR Marker", null, PrimitiveType.Quad);   // the AR tag marker (art)
        editor.ARMarkerPrefab.SetActive(false);
        editor.PlacementMaterial = new Material(Shader.Find("Standard"));
        editor.PlacementHitMask = ~0;
    }
}
