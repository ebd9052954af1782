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
        // The alarm tones are art of the scene: blank one-second clips stand in for them.
        AlarmManager alarms = core.AddComponent<AlarmManager>();
        alarms.AlarmClip = AudioClip.Create("Alarm", 44100, 1, 44100, false);
        alarms.WarnClip = AudioClip.Create("Warn", 44100, 1, 44100, false);
        alarms.NoticeClip = AudioClip.Create("Notice", 44100, 1, 44100, false);
        core.AddComponent<PinSet>();
        core.AddComponent<TextureHub>();   // the icon/texture download queue, fetched from DataCore (LoadSysConfig, display modes)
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

        camera.AddComponent<VEMouseUI>();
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
        core.AddComponent<ARDIHistoryPlayback>().TimeControl = timeControl;
        core.AddComponent<DataChangeRecorder>();
        core.AddComponent<RelationshipDetails>();
        core.AddComponent<RelationshipVis>();
        core.AddComponent<PropertyFlowManager>();
        core.AddComponent<PropertyDisplay>().Overlay = pointers;
        core.AddComponent<ScriptSystemNewUI>();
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
        builder.Mode = OptimisedEnvBuild.BuildMode.Primary;   // the builder's main mode: binds asset values to live codes, loads alerts and starts the live data
        builder.LevelControl = Prepare("Levels");   // ShowGrid adds its level through "Feature Controls/Levels"
        GameObject featureControls = Prepare("Feature Controls");
        builder.LevelControl.transform.SetParent(featureControls.transform);
        LevelUI levels = builder.LevelControl.AddComponent<LevelUI>();
        levels.PanelButton = Prepare("Level Panel Button");
        Prepare("Level Panel").transform.SetParent(builder.LevelControl.transform);
        builder.NameBar = Prepare("Name Bar");
        builder.NameBar.AddComponent<UINameBar>();
        builder.NameBar.AddComponent<UIToggleDisplay>();
        new GameObject("Site Name").AddComponent<UnityEngine.UI.Text>().transform.SetParent(builder.NameBar.transform);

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
        player.SetActive(true);
        featureControls.SetActive(true);
        events.SetActive(true);
        igloo.SetActive(true);
        environment.SetActive(true);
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
