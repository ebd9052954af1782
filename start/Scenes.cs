// The scenes that the code loads by name, built in code as the scene holds them: the "DataCore" object carrying the
// managers that the code fetches through DataCore.GetCore().GetComponent<...>(), and the main camera.
using UnityEngine;

public static class Scenes {
    public const string VirtualEnvironment = "Virtual Environment";

    public static void Register() {
        EngineLoop.RegisterScene(VirtualEnvironment, BuildVirtualEnvironment);
    }

    /// <summary>Creates an inactive object, so that its components' fields are set before Awake, as a scene loads them.</summary>
    static GameObject Prepare(string name, string tag = "Untagged") {
        var g = new GameObject(name);
        g.SetActive(false);
        g.tag = tag;
        return g;
    }

    static RectTransform Pointer(string name, RectTransform overlay) {
        GameObject g = new GameObject(name);
        g.SetActive(false);
        RectTransform rt = g.AddComponent<RectTransform>();
        rt.SetParent(overlay, false);
        g.AddComponent<UnityEngine.UI.Image>();
        new GameObject("Heading").AddComponent<UnityEngine.UI.Text>().transform.SetParent(rt, false);
        new GameObject("Value").AddComponent<UnityEngine.UI.Text>().transform.SetParent(rt, false);
        return rt;
    }

    public static void BuildVirtualEnvironment() {
        GameObject camera = Prepare("Main Camera", "MainCamera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 10, -20);
        // The camera sits in its orbit rig: VEMouseUI reads OrbitalCamera on the active camera's parent.
        GameObject rig = Prepare("Camera Rig");
        OrbitalCamera orbit = rig.AddComponent<OrbitalCamera>();
        orbit.FlightReticle = Prepare("Flight Reticle").AddComponent<UnityEngine.UI.Image>();
        orbit.FocusUI = Prepare("Focus UI");
        camera.transform.SetParent(rig.transform);

        // VRCameraState picks the rig: with no headset both VR rigs stay off and the main camera renders.
        VRCameraState vr = camera.AddComponent<VRCameraState>();
        vr.mainCam = camera;
        vr.SteamVRRig = Prepare("SteamVR Rig");
        vr.OculusVRRig = Prepare("Oculus Rig");

        GameObject core = Prepare("DataCore");
        core.AddComponent<DataCore>();
        core.AddComponent<FaderSystem>();
        core.AddComponent<SearchIndex>();
        core.AddComponent<EnvironmentConstraints>();
        core.AddComponent<ControlSystem>();
        core.AddComponent<SceneReloader>();
        core.AddComponent<ShowTagged>();
        core.AddComponent<InteractionSystem>();
        // The alarm tones are art of the scene: blank one-second clips stand in for them.
        AlarmManager alarms = core.AddComponent<AlarmManager>();
        alarms.AlarmClip = AudioClip.Create("Alarm", 44100, 1, 44100, false);
        alarms.WarnClip = AudioClip.Create("Warn", 44100, 1, 44100, false);
        alarms.NoticeClip = AudioClip.Create("Notice", 44100, 1, 44100, false);
        core.AddComponent<PinSet>();
        // DisplayModeBase: most code fetches it from DataCore; a few menus (MenuSubsystem, SideSlideMenu, MenuView,
        // NewUIMode, ShowConnected) read it off Camera.main, which is the same object only where DataCore is the camera.
        DisplayModeBase modes = core.AddComponent<DisplayModeBase>();
        modes.ScreenTransition = Prepare("Screen Transition").AddComponent<Animator>();
        modes.CameraModeList = Prepare("Camera Mode List").AddComponent<UnityEngine.UI.Image>();
        modes.CameraOptionList = Prepare("Camera Option List").AddComponent<UnityEngine.UI.Image>();
        modes.LockScaleImage = Prepare("Lock Scale").AddComponent<UnityEngine.UI.Image>();
        modes.Legends = new DisplayModeLegend[0];
        modes.DefaultVariableMaterial = new Material(Shader.Find("Standard"));
        modes.DefaultDiscreteMaterial = new Material(Shader.Find("Standard"));
        modes.OtherMaterial = new Material(Shader.Find("Standard"));   // faded look of the objects a mode leaves out (scene art)
        modes.CutLights = new GameObject[0];   // lights a faded scene turns off: none here
        modes.Differential = false;   // the live view; a review comparison (DateRangeUI) turns it on
        modes.VertexValueMaterial = new Material(Shader.Find("Standard"));   // looks of meshes coloured per vertex by historical data (scene art)
        modes.TranslucentVertexValueMaterial = new Material(Shader.Find("Standard"));
        modes.OnlyVoxelAssetsOn = ~0;   // bar charts and voxels may stand on assets of every layer
        GameObject barShape = GameObject.CreatePrimitive(PrimitiveType.Cube);   // the bar (and voxel) mesh is a unit cube (scene art)
        modes.BargraphMesh = barShape.GetComponent<MeshFilter>().sharedMesh;
        Object.DestroyImmediate(barShape);

        camera.AddComponent<VEMouseUI>();
        camera.AddComponent<ActivityDisplay>();   // the activity tour: ActivityPoint and MenuOverview fetch it off Camera.main
        // The camera views panel: the orbit camera (PerspUI), FocusOn (ControlledBy on the camera), scriptperspective and
        // movecamera lock the view to an asset and unlock it through it.
        GameObject perspective = Prepare("Perspective");
        PerspectiveUI views = perspective.AddComponent<PerspectiveUI>();
        views.CameraPivot = rig;
        views.LockedHalo = Prepare("Locked Halo");
        views.LockedHalo.AddComponent<Animator>();
        views.SelectedObject = Prepare("Selected Object").AddComponent<UnityEngine.UI.Button>();
        views.LockButton = Prepare("Lock Button").AddComponent<UnityEngine.UI.Button>();
        new GameObject("Text").AddComponent<UnityEngine.UI.Text>().transform.SetParent(views.LockButton.transform);
        orbit.PerspUI = views;
        camera.AddComponent<ControlledBy>().Obj = perspective;
        // Picture-in-picture sub-cameras (static Instance) on the main camera: each gets the camera's sky and a clone
        // of the sort-buttons canvas (up, down, attach to a nearby object).
        camera.AddComponent<Skybox>();
        RoamingCameras roaming = camera.AddComponent<RoamingCameras>();
        roaming.FirstCam = rig;
        roaming.UpDownCanvas = Prepare("Sub Camera Buttons");
        roaming.UpDownCanvas.AddComponent<Canvas>();
        roaming.UpDownCanvas.AddComponent<SimpleFaceCamera>();
        SortButtons sorter = roaming.UpDownCanvas.AddComponent<SortButtons>();
        sorter.Roaming = roaming;
        GameObject sortPanel = new GameObject("Panel");
        sortPanel.AddComponent<RectTransform>().SetParent(roaming.UpDownCanvas.transform, false);
        sorter.UpButton = SortButton("Up", sortPanel);
        sorter.DownButton = SortButton("Down", sortPanel);
        sorter.BindButton = SortButton("Follow", sortPanel);
        sorter.FollowText = sorter.BindButton.transform.Find("Text").GetComponent<UnityEngine.UI.Text>();
        views.Roaming = roaming;
        camera.AddComponent<AlarmPointDisplay>().Icon = new Texture2D(20, 20);
        GameObject canvas = Prepare("Overlay Canvas");
        canvas.AddComponent<Canvas>();
        RectTransform overlay = canvas.AddComponent<RectTransform>();
        overlay.sizeDelta = new Vector2(Screen.width, Screen.height);
        PointerOverlayUI pointers = camera.AddComponent<PointerOverlayUI>();
        pointers.Overlay = overlay;
        pointers.AlertPointer = Pointer("Alert Pointer", overlay);
        pointers.ValuePointer = Pointer("Value Pointer", overlay);
        pointers.RingPointer = Pointer("Ring Pointer", overlay);
        new GameObject("Indicator").transform.SetParent(pointers.RingPointer, false);   // RegisterRingData shows/hides the ring's "Indicator" part
        pointers.ChangePointer = Pointer("Change Pointer", overlay);
        ChangePopup popup = pointers.ChangePointer.gameObject.AddComponent<ChangePopup>();
        popup.Title = pointers.ChangePointer.Find("Heading").GetComponent<UnityEngine.UI.Text>();
        popup.Event = new GameObject("Event");
        popup.Event.AddComponent<RectTransform>().SetParent(pointers.ChangePointer, false);
        new GameObject("Icon").AddComponent<UnityEngine.UI.Image>().transform.SetParent(popup.Event.transform, false);
        new GameObject("Text").AddComponent<UnityEngine.UI.Text>().transform.SetParent(popup.Event.transform, false);
        popup.Event.SetActive(false);
        canvas.SetActive(true);
        core.AddComponent<InSceneCameras>();   // the registry that RegisterCamera fills (static Instance)
        core.AddComponent<IndicatorVis>();
        core.AddComponent<AlertOverlayCamera>();
        ARDIServer server = core.AddComponent<ARDIServer>();
        server.UnlicensedIndicator = Prepare("Unlicensed Indicator");
        server.ButtonAnimator = Prepare("Server Button").AddComponent<Animator>();
        server.AccessDenied = Prepare("Access Denied").AddComponent<ADeniedUI>();
        DynamicServerSource dss = core.AddComponent<DynamicServerSource>();
        dss.ARDI = server;
        dss.Heartbeat = Prepare("Heartbeat").AddComponent<UnityEngine.UI.Image>();
        TimeControlUI timeControl = Prepare("Time Control").AddComponent<TimeControlUI>();
        timeControl.ProfileButton = Prepare("Profile Button");
        ARDIHistoryPlayback history = core.AddComponent<ARDIHistoryPlayback>();
        history.TimeControl = timeControl;
        TimePanel(timeControl, history);
        // The recorder and the data sources know each other: the sources hand it their values, it snapshots them.
        DataChangeRecorder recorder = core.AddComponent<DataChangeRecorder>();
        recorder.LiveSource = dss; recorder.HistorySource = history;
        dss.Recorder = recorder; history.Recorder = recorder;
        // The older historian and its date-range panel, which MapUI and each other look for on DataCore; it plays the range back.
        core.AddComponent<HistoryPlayback>().HType = HistoryPlayback.HistoryType.playback;
        core.AddComponent<DateRangeUI>();
        core.AddComponent<RelationshipDetails>();
        RelationshipVis relationships = core.AddComponent<RelationshipVis>();
        relationships.Links = new System.Collections.Generic.List<GameObject>();   // an empty serialized list, as the scene holds it
        relationships.LineMaterial = new Material(Shader.Find("Standard"));   // the link materials are scene art
        relationships.PointMaterial = new Material(Shader.Find("Standard"));
        core.AddComponent<PropertyFlowManager>();
        core.AddComponent<PropertyDisplay>().Overlay = pointers;
        core.AddComponent<ScriptSystemNewUI>();
        core.AddComponent<ScriptQueue>();   // scripts queued from other threads, the tutorial and shares run here (static Instance)
        core.AddComponent<CameraSystem>().ConnectString = "";
        core.AddComponent<AdvancedLOD>();
        core.AddComponent<ShaderHistory>();   // static Instance, read by the builder and the display modes
        core.AddComponent<LocalIPCServer>();   // the builder hands it the base of the dynamic objects (static Instance)

        // The builder sits on "Environment", where VWFUtils finds it by name (RevertBehaviours looks on DataCore and finds none).
        GameObject environment = Prepare("Environment");
        OptimisedEnvBuild builder = environment.AddComponent<OptimisedEnvBuild>();
        builder.BGLoadingIndicator = Prepare("Loading Indicator").AddComponent<Animator>();
        builder.VRBGLoadingIndicator = Prepare("VR Loading Indicator");
        builder.UIPlayList = Prepare("Play List").AddComponent<PlayUI>();
        builder.VEText = Prepare("VE Text").AddComponent<UnityEngine.UI.Text>();
        builder.DrawnIn = new Material(Shader.Find("Standard"));   // the environment's materials are scene art
        builder.HoloBuildingMaterial = new Material(Shader.Find("Standard"));
        builder.Asset = new Material(Shader.Find("Standard"));
        builder.EnableWhenDone = new GameObject[0];
        builder.ThreeSixtyBuilder = environment.AddComponent<View360.SceneBuilder360>();
        builder.TimeControl = timeControl;
        builder.LevelControl = Prepare("Level Control");
        LevelUI levels = builder.LevelControl.AddComponent<LevelUI>();
        levels.PanelButton = Prepare("Level Panel Button");
        Prepare("Level Panel").transform.SetParent(builder.LevelControl.transform);
        builder.NameBar = Prepare("Name Bar");
        builder.NameBar.AddComponent<UINameBar>();
        builder.NameBar.AddComponent<UIToggleDisplay>();
        new GameObject("Site Name").AddComponent<UnityEngine.UI.Text>().transform.SetParent(builder.NameBar.transform);

        // The display-mode chooser: its mode list is cloned from VMButton into the button's scroll view.
        GameObject visionPanel = Prepare("Vision Mode UI");
        VisionModeUI vision = visionPanel.AddComponent<VisionModeUI>();
        vision.DMB = modes;
        vision.Builder = builder;
        vision.Search = Prepare("Search").AddComponent<UnityEngine.UI.InputField>();
        vision.NormalToggle = Prepare("Normal Toggle").AddComponent<UnityEngine.UI.Image>();
        vision.StyleSegment = Prepare("Style Segment");
        GameObject modeView = Prepare("Mode View");
        modeView.AddComponent<UnityEngine.UI.ScrollRect>();
        GameObject modeContent = new GameObject("Mode List");
        modeContent.AddComponent<RectTransform>().SetParent(modeView.transform, false);
        vision.VMButton = Prepare("VM Button");
        vision.VMButton.AddComponent<RectTransform>().SetParent(modeContent.transform, false);
        vision.VMButton.AddComponent<UIVMButton>().VMUI = vision;
        // The icon toolbar (static Instance) switches the data-change monitor on DataCore, which is off until asked.
        ChangeOverlay changes = core.AddComponent<ChangeOverlay>();
        changes.enabled = false;
        changes.LiveSource = dss;
        changes.ToggleButton = Prepare("Change Toggle").AddComponent<UnityEngine.UI.Image>();
        GameObject toolbar = Prepare("Icon Toolbar");
        IconToolbar icons = toolbar.AddComponent<IconToolbar>();
        icons.DMB = modes;
        icons.Perspective = views;
        icons.Pointers = pointers;
        icons.Changes = changes;
        icons.ToggleChanceNotice = changes.ToggleButton;

        GameObject events = Prepare("EventSystem");
        events.AddComponent<UnityEngine.EventSystems.EventSystem>();
        events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();

        GameObject igloo = Prepare("Igloo");
        igloo.AddComponent<IglooOSC>();
        IglooCameraCreator creator = igloo.AddComponent<IglooCameraCreator>();
        creator.defaultCamera = IglooCameraCreator.CameraType.None;
        creator.followTransform = camera.transform;
        creator.iglooCameras = new[] {
            IglooRig<IglooSpoutCamera3D>("Cylinder", 4), IglooRig<IglooCubeCameraBasic>("Cube", 4), IglooRig<IglooUnwrapCamera>("Unwrap", 4),
            IglooRig<IglooSpoutCamera3D>("Cylinder6", 6), IglooRig<IglooCubeCameraBasic>("Cube3", 3) };
        igloo.AddComponent<IglooInputController>();

        core.SetActive(true);
        camera.SetActive(true);
        rig.SetActive(true);
        perspective.SetActive(true);
        toolbar.SetActive(true);
        events.SetActive(true);
        igloo.SetActive(true);
        environment.SetActive(true);
        timeControl.gameObject.SetActive(true);
        builder.LevelControl.SetActive(true);   // the level list is on screen from the start (LevelUI.Instance, where AOE volumes join a level)

        // Idle attract mode on DataCore (--kiosk and the attract button start it at once). Added once the camera rig
        // is live, so that its Start, which reads VRCameraState.Current, comes after VRCameraState's Start.
        OrbitalAttract attract = core.AddComponent<OrbitalAttract>();
        attract.VMUI = vision;
        attract.Builder = builder;
    }

    /// <summary>The time-travel panel as the scene holds it: its link to the historian, the texts, buttons and
    /// overlays that TimeControlUI drives, the calendar (Row1..Row6 of CAL1..CAL7 day texts), the range scroller
    /// and the pop-up list it offers choices in.</summary>
    static void TimePanel(TimeControlUI t, ARDIHistoryPlayback history) {
        t.ARDIPlaybackEngine = history;
        t.gameObject.AddComponent<Animator>();
        System.Func<string, GameObject> part = n => { var g = new GameObject(n); g.transform.SetParent(t.transform, false); return g; };
        System.Func<string, UnityEngine.UI.Text> text = n => part(n).AddComponent<UnityEngine.UI.Text>();
        System.Func<string, UnityEngine.UI.Button> button = n => part(n).AddComponent<UnityEngine.UI.Button>();
        t.TimeText = text("Time"); t.StateText = text("State"); t.SubStateText = text("Sub State");
        t.SpanTextA = text("Span A"); t.SpanTextB = text("Span B"); t.SpeedIndicator = text("Speed");
        t.ComparisonTimeText = text("Comparison Time"); t.ComparisonTimeSubtitle = text("Comparison Subtitle");
        t.Hours = text("Hours"); t.Minutes = text("Minutes"); t.Seconds = text("Seconds");
        t.SpeedUpButton = button("Speed Up"); t.SlowDownButton = button("Slow Down"); t.StopButton = button("Stop");
        t.PlayButton = part("Play").AddComponent<UnityEngine.UI.Image>();
        t.SpeedDisplay = part("Speed Display"); t.PlaybackControl = part("Playback Control"); t.RangeControl = part("Range Control");
        t.Aggregator = part("Aggregator"); text("Aggregation").transform.SetParent(t.Aggregator.transform, false);
        t.CompareControl = part("Compare Control"); text("Compare").transform.SetParent(t.CompareControl.transform, false);
        t.BufferOverlay = part("Buffer Overlay"); t.BufferOverlay.AddComponent<Animator>(); t.BufferOverlay.SetActive(false);
        t.Keypad = part("Keypad"); t.Keypad.SetActive(false);
        t.TimeEditor = part("Time Editor"); t.TimeEditorPanel = part("Time Editor Panel"); t.TimeEditor.SetActive(false);
        t.SpanEditor = part("Span Editor"); t.SpanEditor.SetActive(false); t.SpanTotalLength = text("Span Length");
        t.YearButton = text("Year").gameObject; t.MonthButton = text("Month").gameObject;
        t.TimeSlider = part("Time Slider").AddComponent<UnityEngine.UI.Slider>();
        t.CalendarBase = part("Calendar");
        for (int r = 1; r <= 6; r++) {
            var row = new GameObject("Row" + r); row.AddComponent<RectTransform>().SetParent(t.CalendarBase.transform, false);
            for (int c = 1; c <= 7; c++) new GameObject("CAL" + c).AddComponent<UnityEngine.UI.Text>().transform.SetParent(row.transform, false);
        }
        t.TimeScroller = part("Time Scroller").AddComponent<TimeshiftUI>();
        t.TimeScroller.Scroller = part("Scroller").AddComponent<UnityEngine.UI.Slider>();
        t.PopupUI = t.PopupList = Prepare("Popup List").AddComponent<PopupListMenu>();
    }

    static GameObject SortButton(string name, GameObject panel) {
        GameObject g = new GameObject(name);
        g.AddComponent<RectTransform>().SetParent(panel.transform, false);
        g.AddComponent<UnityEngine.UI.Button>();
        new GameObject("Text").AddComponent<UnityEngine.UI.Text>().transform.SetParent(g.transform, false);
        return g;
    }

    /// <summary>The Igloo camera rig prefabs that IglooCameraCreator instantiates by type: the rig with its stereo
    /// control, the OSC camera controller and the follower of the player's camera.</summary>
    static GameObject IglooRig<T>(string type, int walls) where T : IglooSpoutCamera3D {
        string path = "Igloo/" + type + "Camera";
        Resources.RegisterPrefab(path, () => {
            var rig = new GameObject(type);
            rig.AddComponent<CameraControl3D>();
            T cam = rig.AddComponent<T>();
            cam.numberOfCameras = walls;
            if (cam is IglooCubeCameraBasic cube) cube.numWalls = walls;
            if (cam is IglooUnwrapCamera unwrap) {
                unwrap.numWalls = walls;
                unwrap.spoutSenderLeft = new GameObject("Spout Left").AddComponent<Igloo.SpoutSenderShaderPass>();
                unwrap.spoutSenderRight = new GameObject("Spout Right").AddComponent<Igloo.SpoutSenderShaderPass>();
                unwrap.spoutSenderLeft.transform.SetParent(rig.transform);
                unwrap.spoutSenderRight.transform.SetParent(rig.transform);
            }
            rig.AddComponent<IglooCameraController>();
            rig.AddComponent<FollowObjectTransform>();
            return rig;
        });
        return (GameObject)Resources.Load(path);
    }
}
