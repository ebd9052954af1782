// The scenes that the code loads by name, built in code as the scene holds them: the "DataCore" object carrying the
// managers that the code fetches through DataCore.GetCore().GetComponent<...>(), and the main camera. Also the
// scenes a launcher opens instead (Program --scene): the navigator (server, site and environment choice), the
// model tweaker and the model viewer.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
    public const string VirtualEnvironment = "Virtual Environment";

    /// <summary>The navigator's first page: pick a server, a site and an environment (no scene of the code loads it by name).</summary>
    public const string ServerChoice = "Server Choice";

    /// <summary>The model binding editor (ModelTweakClicker), opened on InterScene's server and FocusAsset.</summary>
    public const string ModelTweaker = "Model Tweaker";

    /// <summary>The stand-alone model viewer (ModelPreviewTD): browse a model or texture file, recolour, animate, screenshot.</summary>
    public const string ModelPreview = "Model Preview";

    public static void Register() {
        EngineLoop.RegisterScene(VirtualEnvironment, BuildVirtualEnvironment);
        EngineLoop.RegisterScene(ServerChoice, BuildServerChoice);
        EngineLoop.RegisterScene(ModelTweaker, BuildModelTweaker);
        EngineLoop.RegisterScene(ModelPreview, BuildModelPreview);
        EngineLoop.RegisterScene(OverlayDemo, BuildOverlayDemo);
        EngineLoop.RegisterScene(WalkThrough, BuildWalkThrough);
        EngineLoop.RegisterScene(MapBars, BuildMapBars);
        EngineLoop.RegisterScene(TopBar, BuildTopBar);
        EngineLoop.RegisterScene(DragLook, BuildDragLook);
        EngineLoop.RegisterScene(ScriptEditor, BuildScriptEditor);
        EngineLoop.RegisterScene(LayoutEditor, BuildLayoutEditor);
        EngineLoop.RegisterScene(Behaviours, BuildBehaviours);
        EngineLoop.RegisterScene(Training, BuildTraining);
        EngineLoop.RegisterScene(PipeLayers, BuildPipeLayers);
        RegisterBuilders();
        RegisterExtras();
        Prefabs();
    }

    /// <summary>A property row template of the tweaker's adjustment list: titles, the value control, and the bind buttons.</summary>
    static GameObject AdjustRow(string name, Transform region) {
        Image row = UiPart<Image>(name, region, false);
        row.GetComponent<RectTransform>().sizeDelta = new Vector2(300, 40);
        UiPart<Text>("AssetTitle", row.transform);
        UiPart<Text>("PropertyTitle", row.transform);
        UiPart<Button>("DisplayButton", row.transform);
        UiPart<Button>("AddButton", row.transform);
        return row.gameObject;
    }

    /// <summary>The tweaker's scene: the clicker on DataCore (its test variables are DataCore's, which its bindings read)
    /// with the interaction system, the camera, and the property adjustment list with its row templates.</summary>
    public static void BuildModelTweaker() {
        GameObject camera = Prepare("Main Camera", "MainCamera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -20);
        camera.transform.SetParent(new GameObject("Camera Pivot").transform, true);   // the clicker keeps the camera's base, its parent's parent
        camera.transform.parent.SetParent(new GameObject("Camera Base").transform, true);
        GameObject core = Prepare("DataCore");
        core.AddComponent<DataCore>();
        core.AddComponent<ControlSystem>();
        core.AddComponent<InteractionSystem>();
        ModelTweakClicker clicker = core.AddComponent<ModelTweakClicker>();
        clicker.AssetMaterial = new Material(Shader.Find("Standard"));
        clicker.HolographicMaterial = new Material(Shader.Find("Standard"));
        GameObject canvas = Prepare("Tweaker Canvas");
        canvas.AddComponent<Canvas>();
        RectTransform panel = canvas.AddComponent<RectTransform>();
        clicker.AssetNameDropdown = UiPart<Dropdown>("Asset Name", panel);
        clicker.AssetNameDropdown.itemText = UiPart<Text>("Label", clicker.AssetNameDropdown.transform);
        clicker.PropAdjust_Region = UiPart<RectTransform>("Adjustments", ScenePanels.TweakerLists(clicker, panel)).gameObject;
        clicker.PropAdjust_Analogue = AdjustRow("Analogue", clicker.PropAdjust_Region.transform);
        UiPart<Slider>("Value", clicker.PropAdjust_Analogue.transform);
        clicker.PropAdjust_Digital = AdjustRow("Digital", clicker.PropAdjust_Region.transform);
        UiPart<Text>("ZeroText", clicker.PropAdjust_Digital.transform);
        UiPart<Text>("OneText", clicker.PropAdjust_Digital.transform);
        UiPart<Button>("Zero", clicker.PropAdjust_Digital.transform);
        UiPart<Button>("One", clicker.PropAdjust_Digital.transform);
        clicker.PropAdjust_Enum = AdjustRow("Enum", clicker.PropAdjust_Region.transform);
        UiPart<Dropdown>("Value", clicker.PropAdjust_Enum.transform);

        GameObject events = Prepare("EventSystem");
        events.AddComponent<UnityEngine.EventSystems.EventSystem>();
        events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
        camera.SetActive(true);
        canvas.SetActive(true);
        core.SetActive(true);
        events.SetActive(true);
    }

    /// <summary>The viewer's scene: the camera, the viewer the model is shown under, its colour wheel, and the user
    /// interface (hidden for a screenshot) with the animation slider (0-100) wired to the viewer's AnimationPosChanged.</summary>
    public static void BuildModelPreview() {
        GameObject camera = Prepare("Main Camera", "MainCamera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -20);
        camera.AddComponent<AdvancedLOD>();   // the textures loaded onto the model are handed on to its LOD copies (static Instance)
        GameObject viewer = Prepare("Model Viewer");
        ModelPreviewTD preview = viewer.AddComponent<ModelPreviewTD>();
        preview.AssetMaterial = new Material(Shader.Find("Standard"));
        preview.AssetMaterialBump = new Material(Shader.Find("Bumped Diffuse"));
        GameObject canvas = Prepare("Viewer Canvas");
        canvas.AddComponent<Canvas>();
        RectTransform panel = canvas.AddComponent<RectTransform>();
        preview.CP = UiPart<ColorPicker>("Color Picker", panel);
        preview.UserInterface = UiPart<RectTransform>("User Interface", panel).gameObject;
        preview.AnimSlider = UiPart<Slider>("Animation", preview.UserInterface.transform, false);
        preview.AnimSlider.maxValue = 100;
        preview.AnimSlider.onValueChanged.AddListener(preview.AnimationPosChanged);
        camera.SetActive(true);
        canvas.SetActive(true);
        viewer.SetActive(true);
    }

    /// <summary>A list page: a scrolled list holding a row template (a button with a label) that the page clones per item.</summary>
    static GameObject ListRow<T>(Transform page, out GameObject list) where T : Component {
        list = UiPart<RectTransform>("List", UiPart<ScrollRect>("Scroll", page).transform).gameObject;
        Button row = UiPart<Button>("Row", list.transform);
        row.gameObject.AddComponent<T>();
        UiPart<Text>("Label", row.transform);
        return row.gameObject;
    }

    /// <summary>The list of known servers (each with a delete button), which the server link names the servers in.</summary>
    static ServerBrowser ServerList(RectTransform pages, ARDIServer server) {
        ServerBrowser servers = UiPart<ServerBrowser>("Server List", pages);
        servers.ServerButton = ListRow<UIServerButton>(servers.transform, out servers.ServerList);
        servers.DeleteButton = UiPart<Button>("Delete", servers.ServerList.transform).gameObject;
        servers.DeleteButton.AddComponent<UIServerButton>();
        servers.AddButton = UiPart<Button>("Add", servers.transform).gameObject;
        servers.SubScreens = new System.Collections.Generic.List<GameObject>();
        server.Browser = servers;
        return servers;
    }

    /// <summary>The navigator's pages as its scene holds them: the server list with its add page, the connection status,
    /// the site list and the environment list, around the server link on DataCore. Choosing an environment loads
    /// "Virtual Environment" with the choice handed on through InterScene.</summary>
    public static void BuildServerChoice() {
        GameObject camera = Prepare("Main Camera", "MainCamera");
        camera.AddComponent<Camera>();
        GameObject core = Prepare("DataCore");
        core.AddComponent<DataCore>();
        core.AddComponent<ControlSystem>();
        core.AddComponent<CameraSystem>().ConnectString = "";
        ARDIServer server = core.AddComponent<ARDIServer>();
        server.UnlicensedIndicator = Prepare("Unlicensed Indicator");
        server.ButtonAnimator = Prepare("Server Button").AddComponent<Animator>();
        server.AccessDenied = Prepare("Access Denied").AddComponent<ADeniedUI>();

        GameObject canvas = Prepare("Navigator Canvas");
        canvas.AddComponent<Canvas>();
        RectTransform pages = canvas.AddComponent<RectTransform>();
        ServerBrowser servers = ServerList(pages, server);
        ServerCreator creator = UiPart<ServerCreator>("Add Server", pages, false);
        creator.URL = UiPart<InputField>("Address", creator.transform).textComponent;   // the texts of the page's fields
        creator.Username = UiPart<InputField>("User", creator.transform).textComponent;
        creator.Password = UiPart<InputField>("Password", creator.transform);
        FormTabbing(creator.gameObject);
        servers.AddServerUI = creator.gameObject;
        SiteBrowser sites = UiPart<SiteBrowser>("Site List", pages, false);
        sites.ServerButton = ListRow<UISiteButton>(sites.transform, out sites.ServerList);
        AssetBrowser environments = UiPart<AssetBrowser>("Environment List", pages, false);
        environments.AssetButton = ListRow<UIAssetButton>(environments.transform, out environments.AssetList);
        environments.ServerBrowse = servers;
        ConnectionDetails status = UiPart<ConnectionDetails>("Connection", pages);
        status.Status = UiPart<Text>("Status", status.transform);
        status.BlockoutObject = UiPart<Image>("Blockout", status.transform, false).gameObject;
        status.PercPanel = UiPart<RectTransform>("Progress", status.transform);
        status.ServerList = servers;
        status.SiteList = sites;
        status.ServerButton = UiPart<UITransition>("Servers Button", pages);
        sites.StatusUI = environments.StatusUI = servers.StatusUI = creator.ServerSearch = status;
        // The version corner: this build, and a "new version" link when the server offers a newer one.
        ServerStatus version = UiPart<ServerStatus>("Version", pages);
        UiPart<RectTransform>("Panel", version.transform);
        version.VersionText = UiPart<Text>("Version Text", version.transform);
        version.ClientName = "Navigator";
        version.Version = "1.1";
        version.BuildNo = 110;
        version.NewVersion = UiPart<Button>("New Version", version.transform, false).gameObject;
        version.NewVersion.AddComponent<URLButton>();
        version.ServerList = servers;
        version.ConDetails = status;
        environments.gameObject.SetActive(true);   // it watches the link from the start and opens when a choice is needed

        GameObject events = Prepare("EventSystem");
        events.AddComponent<UnityEngine.EventSystems.EventSystem>();
        events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
        camera.SetActive(true);
        core.SetActive(true);
        canvas.SetActive(true);
        events.SetActive(true);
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
        ScenePanels.FocusHint(orbit);   // the hovered asset's name and the focus hint
        camera.transform.SetParent(rig.transform);
        // The rig stands in a "Player" object, beside the site grid that ShowGrid (an XML behaviour) looks for there.
        GameObject player = Prepare("Player");
        rig.transform.SetParent(player.transform);
        Prepare("Grid").AddComponent<GridCreator>().transform.SetParent(player.transform);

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
        core.AddComponent<EscapeKey>();   // the Esc key pops the Esc-key stack (Escapable), which the scene's menus, marks and cameras push onto
        // The alarm tones are art of the scene: blank one-second clips stand in for them.
        AlarmManager alarms = core.AddComponent<AlarmManager>();
        alarms.AlarmClip = AudioClip.Create("Alarm", 44100, 1, 44100, false);
        alarms.WarnClip = AudioClip.Create("Warn", 44100, 1, 44100, false);
        alarms.NoticeClip = AudioClip.Create("Notice", 44100, 1, 44100, false);
        alarms.Images = new AlarmManager.AlarmImage[0];   // the icons per alarm tag (art): none, as an empty list of the scene
        core.AddComponent<PinSet>();
        core.AddComponent<PlayerGuidance>();   // guides the player to what the top bars (DisplayUI, AugmentedUI) and the map choose
        core.AddComponent<TextureHub>();   // the icon/texture download queue, fetched from DataCore (LoadSysConfig, display modes)
        // DisplayModeBase: the code fetches it from DataCore (DataCore.GetCore() falls back to the main camera only where
        // no DataCore object exists).
        DisplayModeBase modes = core.AddComponent<DisplayModeBase>();
        modes.ScreenTransition = Prepare("Screen Transition").AddComponent<Animator>();
        modes.CameraModeList = Prepare("Camera Mode List").AddComponent<UnityEngine.UI.Image>();
        modes.CameraOptionList = Prepare("Camera Option List").AddComponent<UnityEngine.UI.Image>();
        modes.LockScaleImage = Prepare("Lock Scale").AddComponent<UnityEngine.UI.Image>();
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
        // The voxel displays' art (SurfaceGuidedVoxelSystem loads it untyped): their colour scale and their two shaders.
        Resources.RegisterAsset("Ixvolix/SGVS/virdis", new Texture2D(256, 1) { name = "virdis" });
        Resources.RegisterAsset("Ixvolix/SGVS/SGVSNormal", new Material(Shader.Find("Ixvolix/SGVSNormal")) { name = "SGVSNormal" });
        Resources.RegisterAsset("Ixvolix/SGVS/SGVSValue", new Material(Shader.Find("Ixvolix/SGVSValue")) { name = "SGVSValue" });
        AreaOfEffectRenderer(modes);   // the display modes' area-of-effect renderer (AOERenderer)

        // The light VEMouseUI puts on the point of the asset under the mouse, out while nothing is under it.
        GameObject mouseLight = Prepare("Mouse Light");
        mouseLight.AddComponent<Light>().enabled = false;
        camera.AddComponent<VEMouseUI>().MLight = mouseLight.AddComponent<MouseLight>();
        mouseLight.SetActive(true);
        camera.AddComponent<DisplayModeSwitch>();   // key T toggles the "Thermal" display mode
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
        UiPart<Text>("Text", views.LockButton.transform);
        orbit.PerspUI = views;
        camera.AddComponent<ControlledBy>().Obj = perspective;
        // Picture-in-picture sub-cameras (static Instance) on the main camera: each gets the camera's sky and a clone
        // of the sort-buttons canvas (up, down, attach to a nearby object).
        camera.AddComponent<Skybox>();
        RoamingCameras roaming = camera.AddComponent<RoamingCameras>();
        roaming.FirstCam = rig;
        roaming.UpDownCanvas = Prepare("Sub Camera Buttons");
        roaming.UpDownCanvas.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;   // a world canvas, turned by SimpleFaceCamera
        roaming.UpDownCanvas.AddComponent<SimpleFaceCamera>();
        SortButtons sorter = roaming.UpDownCanvas.AddComponent<SortButtons>();
        sorter.Roaming = roaming;
        GameObject sortPanel = UiPart<RectTransform>("Panel", roaming.UpDownCanvas.transform).gameObject;
        sorter.UpButton = SortButton("Up", sortPanel);
        sorter.DownButton = SortButton("Down", sortPanel);
        sorter.BindButton = SortButton("Follow", sortPanel);
        sorter.FollowText = sorter.BindButton.transform.Find("Text").GetComponent<UnityEngine.UI.Text>();
        views.Roaming = roaming;
        views.PIP = Prepare("Picture In Picture");   // the sub-camera panel, shown by the toolbar's "pip" option (a shared sub-camera opens it)
        // The panel's feed cameras (SubCameraUI.Instance: the "addsubcamera" script step, the camera views and the shares add
        // feeds to it and switch it between the picture-in-picture and view-all layouts).
        SubCameraUI subCameras = Prepare("Sub Camera UI").AddComponent<SubCameraUI>();
        subCameras.Roaming = roaming;
        subCameras.Panel = views.PIP;
        views.SubCamUI = subCameras;
        subCameras.gameObject.SetActive(true);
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
        VEMouseUI mouse = camera.GetComponent<VEMouseUI>();
        mouse.ColliderLayer = ~0;   // the inspector's "Everything": assets on any layer can be picked
        mouse.UI_Mouse_Selection = ScenePanels.SelectionPanel(overlay);   // the selected-asset panel that VEMouseUI clones
        ScenePanels.ModeDisplay(modes, overlay);   // the display mode's name, range and legend
        // The HUD registry (static Instance) where the video panels find their "ReminderPanel": the snap-to-view prompt and its button.
        GameObject reminder = UiPart<Image>("Reminder Panel", overlay, false).gameObject;
        UiPart<Button>("Snap", reminder.transform);
        canvas.AddComponent<HUDManager>().Items = new System.Collections.Generic.List<HUDManager.HUDItem> { new HUDManager.HUDItem { Name = "ReminderPanel", Item = reminder } };
        // The script image panels (addimage/removeimage; static Instance), cloned from a hidden draggable panel with its close button.
        DynamicPanelHandler imagePanels = canvas.AddComponent<DynamicPanelHandler>();
        imagePanels.PanelBase = UiPart<Image>("Image Panel", overlay, false).gameObject;
        imagePanels.PanelBase.AddComponent<DynamicPanel>().CloseButton = UiPart<Button>("Close", imagePanels.PanelBase.transform).gameObject;
        imagePanels.Panels = new System.Collections.Generic.List<GameObject>();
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
        dss.AnimateIncoming = true;   // live values glide to each new reading (and the change monitor checks analogue spikes on them)
        dss.Heartbeat = Prepare("Heartbeat").AddComponent<UnityEngine.UI.Image>();
        server.ButtonAnimator.gameObject.AddComponent<UpdateConnectionButtonProps>();   // the server button shows the live subscription's state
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
        PropertyDisplay display = core.AddComponent<PropertyDisplay>();
        display.Overlay = pointers;
        // The rings button (PropertyDisplay shows the site's choice on it): a click turns the assets' status rings off or on.
        display.RingToggle = UiPart<RectTransform>("Rings", overlay).gameObject.AddComponent<UIToggleVision>();
        display.RingToggle.Option = PropertyDisplay.VisionOption.rings;
        RectTransform ringsAt = display.RingToggle.GetComponent<RectTransform>();
        ringsAt.sizeDelta = new Vector2(40, 40);
        ringsAt.anchoredPosition = new Vector2(25 - Screen.width / 2f, 25 - Screen.height / 2f);   // in the bottom left corner
        display.RingToggle.StateObjects = new[] { UiPart<Image>("Off", display.RingToggle.transform).gameObject, UiPart<Image>("On", display.RingToggle.transform).gameObject };
        ScenePanels.Click(display.RingToggle.gameObject, display.RingToggle, "Toggle");
        ScenePanels.ScriptCaptions(core.AddComponent<ScriptSystemNewUI>(), overlay);
        // The beacon that the scripts' addbeacon step copies (scriptaddbeacon.cs:21: the first child of "LShaft"; its beam's
        // material and light take the step's colour, :58-59).
        GameObject shaft = new GameObject("Shaft");
        shaft.transform.SetParent(new GameObject("LShaft").transform);
        shaft.AddComponent<LightShaft>();
        Shape("Beam", shaft.transform, PrimitiveType.Cylinder).gameObject.AddComponent<Light>();
        shaft.SetActive(false);
        ScenePanels.ScriptButtons(core.GetComponent<ScriptSystemNewUI>(), overlay);   // Next, Cancel and the popup confirming a cancel
        core.AddComponent<ScriptQueue>();   // scripts queued from other threads, the tutorial and shares run here (static Instance)
        core.AddComponent<CameraSystem>().ConnectString = "";
        core.AddComponent<AdvancedLOD>().DMB = modes;   // a swapped-in LOD mesh is queued for the display mode's update
        core.AddComponent<ShaderHistory>();   // static Instance, read by the builder and the display modes
        core.AddComponent<LocalIPCServer>();   // the builder hands it the base of the dynamic objects (static Instance)

        // The builder sits on "Environment", where VWFUtils finds it by name (RevertBehaviours looks on DataCore and finds none).
        GameObject environment = Prepare("Environment");
        OptimisedEnvBuild builder = environment.AddComponent<OptimisedEnvBuild>();
        builder.BGLoadingIndicator = Prepare("Loading Indicator").AddComponent<Animator>();
        builder.VRBGLoadingIndicator = Prepare("VR Loading Indicator");
        builder.VEUI = Prepare("VE UI");   // the cover a headset shows while the site loads (the builder shows it in VR, hides it once faded)
        builder.UIPlayList = Prepare("Play List").AddComponent<PlayUI>();
        builder.VEText = Prepare("VE Text").AddComponent<UnityEngine.UI.Text>();
        builder.DrawnIn = new Material(Shader.Find("Standard"));   // the environment's materials are scene art
        builder.HoloBuildingMaterial = new Material(Shader.Find("Standard"));
        builder.Asset = new Material(Shader.Find("Standard"));
        foreach (var field in typeof(OptimisedEnvBuild).GetFields())   // the scene's other material art (levels, SVG plans, maps, styles): plain
            if (field.FieldType == typeof(Material) && field.GetValue(builder) == null) field.SetValue(builder, new Material(Shader.Find("Standard")));
        builder.EnableWhenDone = new GameObject[0];
        builder.ThreeSixtyBuilder = environment.AddComponent<View360.SceneBuilder360>();
        builder.TimeControl = timeControl;
        builder.UIPersp = views;   // the camera views: the default view once the site is built, the feeds' view when the site announces video feeds
        builder.Mode = OptimisedEnvBuild.BuildMode.Primary;   // the builder's main mode: binds asset values to live codes, loads alerts and starts the live data
        builder.LevelControl = Prepare("Levels");   // ShowGrid adds its level through "Feature Controls/Levels"
        GameObject featureControls = Prepare("Feature Controls");
        builder.LevelControl.transform.SetParent(featureControls.transform);
        LevelUI levels = builder.LevelControl.AddComponent<LevelUI>();
        ScenePanels.LevelPanelButton(levels, overlay);   // the button that opens the level list
        Prepare("Level Panel").transform.SetParent(builder.LevelControl.transform);
        ScenePanels.LevelButtons(levels);   // the solo/mute button templates of the level list
        levels.VVE = ScenePanels.VoxelEditor(overlay);   // the voxel editor a shift-click on a voxel level opens
        builder.NameBar = Prepare("Name Bar");
        builder.NameBar.AddComponent<UINameBar>();
        builder.NameBar.AddComponent<UIToggleDisplay>();
        new GameObject("Site Name").AddComponent<UnityEngine.UI.Text>().transform.SetParent(builder.NameBar.transform);
        modes.DisplayModeScale = Prepare("Display Mode Scale");   // the notice column (static Instance) stacks beside the scale and the name bar
        ScenePanels.Notices(overlay, core.GetComponent<TextureHub>(), builder.NameBar, modes.DisplayModeScale);
        // The builder waits for the environment list: AssetBrowser picks the site's one environment, or the one named
        // in the server address (#id), sets it as the builder's AroundAsset and enables it; with several it lists them.
        builder.enabled = false;
        AssetBrowser environments = UiPart<AssetBrowser>("Environment List", overlay);
        environments.AssetButton = ListRow<UIAssetButton>(environments.transform, out environments.AssetList);
        environments.OptimisedBuilder = builder;
        environments.ServerBrowse = ServerList(overlay, server);   // the server names the chosen environment in the list

        BuildEditor(camera, core, orbit, overlay, builder, server);
        BuildEditRig(core);

        // The display-mode chooser: its mode list is cloned from VMButton into the button's scroll view.
        GameObject visionPanel = Prepare("Vision Mode UI");
        VisionModeUI vision = visionPanel.AddComponent<VisionModeUI>();
        vision.DMB = modes;
        modes.UI = vision;   // the display modes add outside modes (voxels) to the chooser through it
        vision.Builder = builder;
        vision.Search = Prepare("Search").AddComponent<UnityEngine.UI.InputField>();
        vision.NormalToggle = Prepare("Normal Toggle").AddComponent<UnityEngine.UI.Image>();
        vision.StyleSegment = Prepare("Style Segment");
        Transform modeContent = UiPart<RectTransform>("Mode List", UiPart<ScrollRect>("Mode View", visionPanel.transform).transform);   // the panel's scrolled mode list, shown with the panel
        vision.VMButton = Prepare("VM Button");
        vision.VMButton.AddComponent<RectTransform>().SetParent(modeContent, false);
        ScenePanels.ModeButton(vision.VMButton, vision);   // the row's Name and Toggle, a click activating its UIVMButton
        vision.PopupUI = ScenePanels.PopupList("Comparison Menu", overlay);   // the comparisons (and sub-types) a row offers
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
        ScenePanels.ToolbarStrip(icons, overlay);   // its strip of option buttons, shown by its toggle

        GameObject events = Prepare("EventSystem");
        events.AddComponent<UnityEngine.EventSystems.EventSystem>();
        events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
        ScenePanels.Quiz(overlay);   // the questionnaire the question script steps fill, with its choice popup
        ToggleSet sides = ScenePanels.SidePanels(overlay, timeControl, builder, core, orbit);   // side panels (ToggleSet): asset search, filters (FilterSystem on DataCore), settings
        ScenePanels.Relationships(relationships, overlay, sides.gameObject);   // the relationship list shown in place of the side panels
        ScenePanels.SettingsButton(environments.ServerBrowse, sides);   // the server list's button that opens the settings page
        ScenePanels.CameraViews(views, sides, overlay);   // the camera views panel ("Camera") with its saved views list and popups
        ScenePanels.Alarms(sides, overlay);   // the alarm list ("Alarms", AlarmUI.Instance) and its button
        // The chooser is the side panels' "Display Mode": its buttons toggle their parent's set to it, MoreButton finds it there.
        visionPanel.transform.SetParent(sides.transform, false);
        sides.Items.Add(new ToggleSet.ToggleItem { Name = "Display Mode", Screen = vision });
        // The pinned values (PinnedUI.Pinnie, where pin buttons, PinProperty and shares pin) among the side panels; the
        // change monitor records its events there.
        PinnedUI pins = ScenePanels.Pins(sides, timeControl);
        changes.HistoryUI = pins;
        // The collaboration panel (CollabConnection.Instance) with the share handlers, those that point at the scene's parts
        // wired; the user's pins come back when the user's settings load. It names the site's web server (its inspector
        // value) as the start hands it on, and asks it for the collaboration link when switched on; with no server named
        // it stays off (a host switches it on once it has named one).
        CollabConnection collab = ScenePanels.Collaboration("Collaboration", overlay, ScenePanels.ShareHandlers);
        collab.OnUserConfigLoaded.AddListener(pins.LoadConfigurationPins);
        collab.GetComponent<ShareLevels>().Levels = collab.GetComponent<ShareSelectLevel>().Levels = levels;
        collab.GetComponent<ShareAddCamera>().roaming = collab.GetComponent<ShareRemoveCamera>().roaming = roaming;
        collab.GetComponent<ShareSortCamera>().Roaming = collab.GetComponent<ShareAttachSubCamera>().Roaming = roaming;
        collab.GetComponent<ShareSubCamResize>().Roaming = collab.GetComponent<ShareUpdateAllSubCameras>().RC = roaming;
        collab.GetComponent<ShareToggleViewMode>().SCU = collab.GetComponent<ShareAddFeedCamera>().SCU = subCameras;
        collab.GetComponent<ShareSubCamPanelMove>().SubCamPanel = subCameras;
        collab.GetComponent<ShareAddPin>().PUI = collab.GetComponent<ShareSendPinList>().PUI = pins;
        collab.GetComponent<ShareIconToolbar>().ICT = icons;
        collab.GetComponent<ShareAskBroadcast>().PopupList = ScenePanels.PopupList("User List", overlay);
        ScenePanels.CollaborationUser(collab);   // its chat name (stored, or asked for) and its "Stop Broadcast" button
        InterScene handedOn = InterScene.Get();
        if (handedOn.ServerURL != "") {
            collab.ARDIServer = handedOn.ServerURL + (handedOn.Port != 80 && handedOn.ServerURL.IndexOf(':') == -1 ? ":" + handedOn.Port : "");
            collab.gameObject.SetActive(true);
        }
        // The ARCC collaboration link on DataCore, whose fields (WebServerURL, Users, RoomName, ShareRequests) the code
        // reads there. Off: its Start runs a thread that never ends, retrying its server at once or scanning the LAN for
        // one, so a host that has an ARCC server names its Address and switches it on.
        core.AddComponent<ARCCCollaboration>().enabled = false;
        CollaborationLinks(core, camera);   // the broadcast follower, the ARCC share panel, and the ARCC links switched on with --arcc
        // The VR rig's menu panel (VRUIPanel, in the SteamVR rig that a headset switches on) offers the asset search and the visual options.
        SceneVR.SteamRig(vr, SceneVR.Item("Search", overlay, "Side Panels/Search"), SceneVR.Item("Visual Options", overlay, "Options Strip"));
        views.PlayerObject = vr.SteamVRRig;   // in VR the camera views move (and lock) the rig

        GameObject igloo = Prepare("Igloo");
        igloo.AddComponent<IglooOSC>();
        IglooCameraCreator creator = igloo.AddComponent<IglooCameraCreator>();
        creator.defaultCamera = IglooCameraCreator.CameraType.None;
        creator.followTransform = camera.transform;
        creator.iglooCameras = new[] {
            IglooRig<IglooSpoutCamera3D>("Cylinder", 4), IglooRig<IglooCubeCameraBasic>("Cube", 4), IglooRig<IglooUnwrapCamera>("Unwrap", 4),
            IglooRig<IglooSpoutCamera3D>("Cylinder6", 6), IglooRig<IglooCubeCameraBasic>("Cube3", 3) };
        igloo.AddComponent<IglooInputController>();
        Smoother(core);
        MapViewer(overlay);
        MapCamera();
        SceneCameraList(overlay);
        Walking(camera, player, overlay);
        MvxPlayback(core);
        collab.PopupText = collab.GetComponent<ShareURL>().PopupText = views.PopupText;   // the chat user name and the URL share ask in the camera views' text entry popup
        ScenePanels.CollaborationGroups(collab, views.PopupText, views.PopupConf);   // its "New Group" button asks there too
        EditorTabbing(camera);
        Tutorial(overlay);

        core.SetActive(true);
        camera.SetActive(true);
        rig.SetActive(true);
        perspective.SetActive(true);
        toolbar.SetActive(true);
        player.SetActive(true);
        featureControls.SetActive(true);
        events.SetActive(true);
        igloo.SetActive(true);
        environment.SetActive(true);
        timeControl.gameObject.SetActive(true);
        builder.LevelControl.SetActive(true);   // the level list is on screen from the start (LevelUI.Instance, where AOE volumes join a level)
        server.ButtonAnimator.gameObject.SetActive(true);   // the server button is on screen, showing the link and the live subscription

        // Idle attract mode on DataCore (--kiosk and the attract button start it at once). Added once the camera rig
        // is live, so that its Start, which reads VRCameraState.Current, comes after VRCameraState's Start.
        OrbitalAttract attract = core.AddComponent<OrbitalAttract>();
        attract.VMUI = vision;
        attract.Builder = builder;
        Button attractButton = UiPart<Button>("Attract Button", overlay);
        attractButton.onClick.AddListener(attractButton.gameObject.AddComponent<AttractModeButton>().Activate);
        Speech();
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

    static T UiPart<T>(string name, Transform parent, bool active = true) where T : Component {
        var g = new GameObject(name, typeof(RectTransform));
        g.transform.SetParent(parent, false);
        g.SetActive(active);
        T part = g.GetComponent<T>() ?? g.AddComponent<T>();
        if (part is InputField field) field.textComponent = UiPart<Text>("Text", g.transform);   // the label the field types into
        return part;
    }

    /// <summary>The layout editor on the camera (where Administration looks for it) with its panels, and the login popup
    /// that Administration and the server open: the parts of the scene the editor's and the popup's fields point at.</summary>
    static void BuildEditor(GameObject camera, GameObject core, OrbitalCamera orbit, RectTransform overlay, OptimisedEnvBuild builder, ARDIServer server) {
        GameObject login = UiPart<RectTransform>("Login Popup", overlay, false).gameObject;
        PopupLogin popup = login.AddComponent<PopupLogin>();
        popup.Canvas = overlay.gameObject;
        popup.Panel = UiPart<Image>("Panel", login.transform).gameObject;
        UiPart<Text>("Heading", popup.Panel.transform);
        UiPart<Text>("Password", popup.Panel.transform);
        popup.EntryField = UiPart<InputField>("Username", popup.Panel.transform);
        UiPart<Text>("Placeholder", popup.EntryField.transform);
        popup.EntryField2 = UiPart<InputField>("Password Field", popup.Panel.transform);
        popup.EntryField2.onValueChanged.AddListener(_ => popup.MaskPassword());
        popup.WebDisplay = UiPart<Text>("Web Sign In", popup.Panel.transform, false);
        UiPart<Button>("Cancel", popup.Panel.transform);
        server.LoginUI = popup;
        Administration admin = core.AddComponent<Administration>();
        admin.PopupText = popup;
        admin.SpawnPoint = server.ButtonAnimator.gameObject;

        EditorMode editor = camera.AddComponent<EditorMode>();
        editor.UserInterface = camera.GetComponent<VEMouseUI>();
        editor.OrbitalCam = editor.OC = orbit;
        editor.Builder = builder;
        camera.AddComponent<AssetPlacementUI>().enabled = false;   // the Relocate tool: EditorMode hands it the asset and switches it on
        core.AddComponent<DevConsole>();   // the editing tools' error lines (static Instance)
        editor.EditInterface = UiPart<RectTransform>("Edit Interface", overlay, false).gameObject;
        Transform tools = editor.EditInterface.transform;
        editor.MoveButton = UiPart<Button>("Move", tools).gameObject;
        editor.ScaleButton = UiPart<Button>("Scale", tools).gameObject;
        editor.RotButton = UiPart<Button>("Rotate", tools).gameObject;
        editor.LinkButton = UiPart<Button>("Link", tools).gameObject;
        editor.CopyButton = UiPart<Button>("Copy", tools).gameObject;
        editor.RelocButton = UiPart<Button>("Relocate", tools).gameObject;
        editor.PipeButton = UiPart<Button>("Pipes", tools).gameObject;
        editor.EditorPanelTranslate = UiPart<RectTransform>("Translate Panel", tools, false).gameObject;
        editor.TranslatePanelX = UiPart<InputField>("X", editor.EditorPanelTranslate.transform);
        editor.TranslatePanelY = UiPart<InputField>("Y", editor.EditorPanelTranslate.transform);
        editor.TranslatePanelZ = UiPart<InputField>("Z", editor.EditorPanelTranslate.transform);
        editor.EditorPanelScale = UiPart<RectTransform>("Scale Panel", tools, false).gameObject;
        editor.ScalePanelX = UiPart<InputField>("X", editor.EditorPanelScale.transform);
        editor.ScalePanelY = UiPart<InputField>("Y", editor.EditorPanelScale.transform);
        editor.ScalePanelZ = UiPart<InputField>("Z", editor.EditorPanelScale.transform);
        editor.ScalePanelLock = UiPart<Image>("Lock", editor.EditorPanelScale.transform);
        editor.EditorPanelRotate = UiPart<RectTransform>("Rotate Panel", tools, false).gameObject;
        editor.RotatePanelX = UiPart<InputField>("X", editor.EditorPanelRotate.transform);
        editor.RotatePanelY = UiPart<InputField>("Y", editor.EditorPanelRotate.transform);
        editor.RotatePanelZ = UiPart<InputField>("Z", editor.EditorPanelRotate.transform);
        editor.GridScale = UiPart<InputField>("Grid Scale", tools);
        editor.PipeScale = UiPart<InputField>("Pipe Scale", tools);
        editor.UIRelative = UiPart<RectTransform>("Popup Anchor", tools);
        // The key hints the editor queues: one highlight per key group it names.
        GameObject hints = UiPart<RectTransform>("Controls", overlay, false).gameObject;
        Instructionator tips = hints.AddComponent<Instructionator>();
        tips.Texter = UiPart<Text>("Text", hints.transform);
        foreach (string key in new[] { "46", "82", "PM", "4682" }) UiPart<Image>(key, hints.transform);
        editor.ControlDisplay = hints;
        // The grid the selection moves on: a plane as its first child.
        editor.AssetAdjuster = new GameObject("Asset Adjuster");
        editor.AssetAdjuster.SetActive(false);
        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        plane.name = "Grid";
        plane.transform.SetParent(editor.AssetAdjuster.transform, false);
        ConnectorGrid grid = editor.AssetAdjuster.AddComponent<ConnectorGrid>();
        grid.Panel = plane;
        grid.PanelCollider = GameObject.CreatePrimitive(PrimitiveType.Plane);   // the collider that RefreshPosition keeps on the grid
        grid.PanelCollider.name = "Grid Collider";
        grid.PanelCollider.transform.SetParent(editor.AssetAdjuster.transform, false);
        editor.Line = new GameObject("Editor Line").AddComponent<LineRenderer>();
        editor.Line2 = new GameObject("Editor Line 2").AddComponent<LineRenderer>();
        editor.SnapIndicator = new GameObject("Snap Indicator");
        editor.SnapIndicator.SetActive(false);
        editor.Pipes = camera.AddComponent<PipeSystem.PipeEditor>();
        editor.Pipes.enabled = false;
        // The connection editor beside it (GetComponent / ConnectEditor), off until the Connect mode or a pipe connection
        // switches it on: its panel lists relationships or connection points in rows cloned from a template.
        ConnectionEditor connector = editor.ConnectEditor = camera.AddComponent<ConnectionEditor>();
        connector.enabled = false;
        connector.OtherUIs = UiPart<RectTransform>("Other Editor UIs", overlay).gameObject;
        connector.ConnectionUI = UiPart<RectTransform>("Connection Panel", overlay, false).gameObject;
        connector.UIHelpText = UiPart<Text>("Help", connector.ConnectionUI.transform);
        Transform rows = UiPart<RectTransform>("Rows", connector.ConnectionUI.transform);
        connector.UIRelationshipButton = UiPart<RectTransform>("Row", rows, false).gameObject;
        connector.UIRelationshipButton.AddComponent<RelationshipButton>();   // a click on a row picks its entry (CE and index set per row)
        foreach (string cell in new[] { "AssetName", "RelatedBy" }) {
            UiPart<Text>(cell, connector.UIRelationshipButton.transform).gameObject.AddComponent<Button>();
            connector.UIRelationshipButton.transform.Find(cell).gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
        }
        UiPart<Image>("LeftColour", connector.UIRelationshipButton.transform);
        connector.ConnectionPointPrefab = GameObject.CreatePrimitive(PrimitiveType.Sphere);   // the marker on each connection point (scene art)
        connector.ConnectionPointPrefab.SetActive(false);
        PipeTools(editor, overlay);
    }

    /// <summary>The quad-view edit rig that an asset's "Move" interaction (MoveObject) opens through EditMode on DataCore,
    /// off until then: four views (Above, the first, is the one the menu follows), the selection menu (ObjectSelectionUI)
    /// and the placer (DynamicObjectPlacement) that its Move/Scale/Rotate start and that saves the result.</summary>
    static void BuildEditRig(GameObject core) {
        GameObject rig = Prepare("Edit Mode Rig");
        DynamicObjectPlacement placer = rig.AddComponent<DynamicObjectPlacement>();
        placer.EditorCameraParent = rig;
        placer.CollideWith = placer.AdjustWith = ~0;
        placer.ObjectMaterial = placer.AdjustmentScale = placer.AdjustmentRotation = new Material(Shader.Find("Standard"));   // scene art
        string[] views = { "Above", "Perspective", "Front", "Left" };
        Rect[] quarters = { new Rect(0, 0.5f, 0.5f, 0.5f), new Rect(0.5f, 0.5f, 0.5f, 0.5f), new Rect(0.5f, 0, 0.5f, 0.5f), new Rect(0, 0, 0.5f, 0.5f) };
        Vector3[] at = { new Vector3(20, 50, 15), new Vector3(20, 20, -15), new Vector3(20, 5, -40), new Vector3(-30, 5, 15) };
        Vector3[] turn = { new Vector3(90, 0, 0), new Vector3(35, 0, 0), Vector3.zero, new Vector3(0, 90, 0) };
        for (int i = 0; i < 4; i++) {
            Camera view = new GameObject(views[i]).AddComponent<Camera>();
            view.transform.SetParent(rig.transform, false);
            view.transform.localPosition = at[i];
            view.transform.localRotation = Quaternion.Euler(turn[i]);
            view.rect = quarters[i];
            view.orthographic = i != 1;
            view.orthographicSize = 20;
        }
        rig.transform.GetChild(1).tag = "MainCamera";   // the perspective view stands in for the main camera while editing
        ObjectSelectionUI menu = rig.AddComponent<ObjectSelectionUI>();
        menu.ObjectPlacer = placer;
        menu.DefaultCamera = rig.transform.GetChild(1).GetComponent<Camera>();
        menu.Black = Texture2D.blackTexture;
        menu.GUIColor = Color.white;
        menu.LinkMaterial = placer.ObjectMaterial;
        EditRigPickers(rig, menu);
        core.AddComponent<EditMode>().EditModeBase = rig;
    }

    static GameObject SortButton(string name, GameObject panel) {
        Button button = UiPart<Button>(name, panel.transform);
        UiPart<Text>("Text", button.transform);
        return button.gameObject;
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

/// <summary>Turns the Esc key into Escapable.Escape(), once per press. The code's one reader of the key, ShowLocation
/// ("People Location", on DataCore beside this part), pops the stack itself while it is enabled: the key is left to it then.</summary>
public class EscapeKey : MonoBehaviour {
    void Update() {
        ShowLocation location = GetComponent<ShowLocation>();
        if (Input.GetKeyDown(KeyCode.Escape) && (location == null || !location.enabled)) Escapable.Escape();
    }
}
