// The extras' scenes (Program --scene), each with the parts its code reads: the map zoom into a site, the voxel viewer,
// the first-person demo, the mobile helpers and the odds and ends on their own; the people location and the AR marker
// scans in the Virtual Environment. And the extra that lives in the Virtual Environment: the speech queue.
using UnityEngine;

public static partial class Scenes {
    /// <summary>The tiled map that zooms into the clicked site and then loads "Outdoor" (DynamicMapZoom, PointChooser).</summary>
    public const string MapZoom = "Map Zoom";

    /// <summary>The scene the map zoom leads to (DynamicMapZoom loads it by name): the site's Virtual Environment.</summary>
    public const string Outdoor = "Outdoor";

    /// <summary>The voxel viewer (VoxRenderer): the voxel faces of Application.dataPath/data/output.3dd, meshed.</summary>
    public const string VoxelViewer = "Voxel Viewer";

    /// <summary>The first-person demo: the player's hand cycles the inventory (key G, WeaponDelivery); the rifle fires (GunFire).</summary>
    public const string FirstPerson = "First Person";

    static void RegisterExtras() {
        EngineLoop.RegisterScene(MapZoom, BuildMapZoom);
        EngineLoop.RegisterScene(Outdoor, BuildVirtualEnvironment);
        EngineLoop.RegisterScene(VoxelViewer, BuildVoxelViewer);
        EngineLoop.RegisterScene(FirstPerson, BuildFirstPerson);
        EngineLoop.RegisterScene(PeopleLocation, BuildPeopleLocation);
        EngineLoop.RegisterScene(ArMarkers, BuildArMarkers);
        EngineLoop.RegisterScene(Mobile, BuildMobile);
        EngineLoop.RegisterScene(OddsAndEnds, BuildOddsAndEnds);
    }

    /// <summary>The map (its "MapBase" quad, which the zoom textures with the site's tiles) spanning the latitudes and
    /// longitudes its pins (ClickablePoint) are placed by, and the camera whose clicks choose a pin. The pipeline's stops
    /// (PipeLine) are the sites: each gets a pin, a copy of the pipeline point (the marker a click picks, coloured by the
    /// stop's status, and its name). Key Z zooms the map on its target (ScaleZoom).</summary>
    public static void BuildMapZoom() {
        GameObject map = Prepare("Map");
        GameObject mapBase = Primitive("MapBase", map.transform, PrimitiveType.Quad);
        mapBase.transform.localScale = new Vector3(40, 20, 1);
        DynamicMapZoom zoom = map.AddComponent<DynamicMapZoom>();
        zoom.StartLat = "10 0 0"; zoom.EndLat = "11 0 0"; zoom.StartLong = "20 0 0"; zoom.EndLong = "21 0 0";
        zoom.MoveTiming = 0.5f;
        zoom.ZoomTiming = 1f;
        zoom.MapMaterial = new Material(Shader.Find("Standard"));   // the tiles' look (scene art)
        PipeLine line = map.AddComponent<PipeLine>();
        line.GoodPoint = new Material(Shader.Find("Standard"));   // the pins' looks (art)
        line.BadPoint = new Material(Shader.Find("Standard"));
        Resources.RegisterPrefab("MapZoom/PipelinePoint", () => {
            GameObject point = new GameObject("PipelinePoint");
            Primitive("Marker", point.transform, PrimitiveType.Sphere).AddComponent<ClickablePoint>();
            new GameObject("Name").AddComponent<TextMesh>().transform.SetParent(point.transform, false);
            return point;
        });
        line.PipelinePoint = Resources.Load<GameObject>("MapZoom/PipelinePoint");
        line.Parts = new[] {
            new PipelineStop { Name = "Reservoir", Lat = "10 39 0", Long = "20 21 0" },
            new PipelineStop { Name = "Pumpstation", Lat = "10 30 0", Long = "20 30 0" },
            new PipelineStop { Name = "Treatment Works", Lat = "10 21 0", Long = "20 39 0" } };
        GameObject camera = Prepare("Main Camera", "MainCamera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        ScaleZoom keyZoom = map.AddComponent<ScaleZoom>();
        keyZoom.OrthoCamera = camera.GetComponent<Camera>();
        keyZoom.StartLat = 10; keyZoom.EndLat = 11; keyZoom.StartLong = 20; keyZoom.EndLong = 21;
        keyZoom.TargetLat = 10.5f; keyZoom.TargetLong = 20.5f;
        PointChooser chooser = camera.AddComponent<PointChooser>();
        chooser.Map = zoom;
        chooser.Layers = ~0;
        map.SetActive(true);
        camera.SetActive(true);
    }

    /// <summary>The voxel object: its data (VoxData), the display settings per voxel value (one, "Rock") and the renderer.</summary>
    public static void BuildVoxelViewer() {
        GameObject camera = Prepare("Main Camera", "MainCamera");
        camera.AddComponent<Camera>();
        GameObject voxels = Prepare("Voxels");
        VoxelDisplay display = voxels.AddComponent<VoxelDisplay>();
        display.Settings = new[] { new VoxelDisplaySettings { Name = "Rock", Value = 1, Colour = new Color32(120, 90, 60, 255), Visible = true } };
        VoxRenderer renderer = voxels.AddComponent<VoxRenderer>();
        renderer.VoxelData = voxels.AddComponent<VoxData>();
        renderer.Display = display;
        renderer.Mat = new[] { new Material(Shader.Find("Standard")) };
        camera.SetActive(true);
        voxels.SetActive(true);
    }

    /// <summary>The player (the camera, its hand holding the inventory) with the inventory's prefabs: the rifle (its fire
    /// and reload takes, sound, muzzle flash and impact mark) and the torch.</summary>
    public static void BuildFirstPerson() {
        GameObject player = Prepare("Player");
        GameObject camera = Prepare("Main Camera", "MainCamera");
        camera.AddComponent<Camera>();
        camera.transform.SetParent(player.transform);
        GameObject hand = new GameObject("Hand");
        hand.transform.SetParent(camera.transform);
        Resources.RegisterPrefab("FPS/Impact", () => new GameObject("Impact"));
        var fire = new AnimationClip { name = "fire", wrapMode = WrapMode.ClampForever };
        fire.SetCurve("", typeof(Transform), "localPosition.z", AnimationCurve.Linear(0, 0, 0.2f, 1));
        var reload = new AnimationClip { name = "reload", wrapMode = WrapMode.ClampForever };
        reload.SetCurve("", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0, 0, 0.5f, 1));
        AudioClip bang = AudioClip.Create("bang", 44100, 1, 44100, false);
        Resources.RegisterPrefab("FPS/Rifle", () => {
            GameObject gun = new GameObject("Rifle");
            Animation takes = gun.AddComponent<Animation>();
            takes.AddClip(fire, "fire");
            takes.AddClip(reload, "reload");
            GameObject flash = new GameObject("Flash");
            flash.transform.SetParent(gun.transform);
            GunFire rifle = gun.AddComponent<GunFire>();
            rifle.FireAnim = fire;
            rifle.ReloadAnim = reload;
            rifle.FireSound = bang;
            rifle.Flash = flash;
            rifle.Impact = Resources.Load<GameObject>("FPS/Impact");
            rifle.CollisionMask = ~0;
            return gun;
        });
        Resources.RegisterPrefab("FPS/Torch", () => new GameObject("Torch"));
        WeaponDelivery delivery = player.AddComponent<WeaponDelivery>();
        delivery.ConnectionPoint = hand.transform;
        delivery.Items = new[] {
            new InventoryItem { Name = "Rifle", Prefab = Resources.Load<GameObject>("FPS/Rifle") },
            new InventoryItem { Name = "Torch", Prefab = Resources.Load<GameObject>("FPS/Torch") } };
        camera.SetActive(true);
        player.SetActive(true);
    }

    /// <summary>The Virtual Environment's speech queue (TTS, static Speaker): phrases said during a frame are spoken
    /// together through its LiveSpeaker, from the active camera.</summary>
    static void Speech() {
        GameObject speech = Prepare("TTS");
        speech.AddComponent<TTS>().TTSPrefab = speech.AddComponent<Crosstales.RTVoice.LiveSpeaker>();
        speech.SetActive(true);
    }

    /// <summary>The Virtual Environment with the people location: the Wi-Fi probe, the people list and the location marker
    /// on DataCore (where the list, the sign-in board and the collaboration link's LOCATION share fetch them) and the
    /// sign-in board in the site.</summary>
    public const string PeopleLocation = "People Location";

    /// <summary>The probe polls its site's location page (its URL and access points are the site's settings); each person
    /// gets a tracker (a marker with its TrackTarget) under the "People" parent, and the board lists who is present.</summary>
    static void BuildPeopleLocation() {
        BuildVirtualEnvironment();
        GameObject core = DataCore.GetCore();
        GameObject people = new GameObject("People");
        Resources.RegisterPrefab("People/Tracker", () => {   // the person marker (a prefab of the scene), cloned per person
            GameObject marker = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            marker.AddComponent<TrackTarget>();
            return marker;
        });
        GameObject tracker = Resources.Load<GameObject>("People/Tracker");
        Material look = new Material(Shader.Find("Standard"));
        core.AddComponent<WebProbePeopleUnifi>().APs = new WebProbePeopleUnifi.AccessPointLocation[0];
        PeopleList list = core.AddComponent<PeopleList>();
        list.TrackerPrefab = tracker;
        list.TrackerParent = people.transform;
        list.TargetMaterial = list.FloorMaterial = look;
        ShowLocation location = core.AddComponent<ShowLocation>();
        location.TrackerPrefab = tracker;
        location.TrackerParent = people;
        location.TargetMaterial = location.FloorMaterial = look;
        GameObject board = Prepare("Sign In Board");
        GameObject line = new GameObject("Line");
        line.AddComponent<TextMesh>();
        line.transform.SetParent(board.transform);
        board.AddComponent<RealSigninBoard>().TextLine = line;
        board.SetActive(true);
    }

    /// <summary>The Virtual Environment with the AR marker scans: the tracking (UnifiedMarkerTracking, static UMT) whose
    /// scans fill floating info panels, the tap menu raiser (ToucherTwo) beside it and the tap menu on the camera.</summary>
    public const string ArMarkers = "AR Markers";

    /// <summary>The tracking takes its server from the collaboration link on DataCore once that names one; a scan puts the
    /// info panel (tag, name, description, a measurement row and the isolation plaque, with a collider to tap) on the marker.</summary>
    static void BuildArMarkers() {
        BuildVirtualEnvironment();
        Camera.main.gameObject.AddComponent<InteractionMenu>();
        GameObject rig = Prepare("AR Tracking");
        UnifiedMarkerTracking tracking = rig.AddComponent<UnifiedMarkerTracking>();
        tracking.LoadingPrefab = Prepare("Loading");
        tracking.ContentPrefab = MarkerPanel();
        tracking.ImagePrefab = Prepare("Image");
        new GameObject("Picture").AddComponent<MeshRenderer>().transform.SetParent(tracking.ImagePrefab.transform);
        rig.AddComponent<ToucherTwo>();
        rig.SetActive(true);
    }

    static GameObject MarkerPanel() {
        GameObject panel = Prepare("Panel");
        panel.AddComponent<BoxCollider>();
        System.Func<string, Transform, GameObject> text = (name, parent) => {
            GameObject g = new GameObject(name);
            g.transform.SetParent(parent, false);
            g.AddComponent<TextMesh>();
            return g;
        };
        text("Tag", panel.transform);
        text("Name", panel.transform);
        text("Description", panel.transform);
        GameObject measure = new GameObject("Measure");
        measure.transform.SetParent(panel.transform, false);
        text("Value", measure.transform);
        text("Label", measure.transform);
        GameObject plaque = new GameObject("IsoStatus");
        plaque.transform.SetParent(panel.transform, false);
        text("Isolation", plaque.transform);
        return panel;
    }

    /// <summary>The mobile helpers: touch controls kept only on a mobile platform (OnlyOnMobile) and a model whose
    /// desktop material is swapped for its mobile one there (MobileMaterial).</summary>
    public const string Mobile = "Mobile";

    /// <summary>The odds and ends: a road marking ribbon (LineMarking), the laser easter egg (EE_Sequence, its light
    /// indicator's switching logged by EnableMonitor), the action log (Actioneer, static Action), a forklift whose moves are
    /// traced (MotionTracer) and a sign whose label keeps its size when the sign is scaled (LockChildrenScale).</summary>
    public const string OddsAndEnds = "Odds and Ends";

    public static void BuildMobile() {
        GameObject camera = Prepare("Main Camera", "MainCamera");
        camera.AddComponent<Camera>();
        GameObject touch = Prepare("Touch Controls");
        touch.AddComponent<OnlyOnMobile>();
        new GameObject("Joystick").transform.SetParent(touch.transform);
        GameObject model = Primitive("Pump", null, PrimitiveType.Cube);
        model.SetActive(false);
        Material desktop = new Material(Shader.Find("Standard")) { name = "Desktop" };
        model.GetComponent<Renderer>().sharedMaterial = desktop;
        model.AddComponent<MobileMaterial>().Swap = new[] { new SwapMat { Desktop = desktop, Mobile = new Material(Shader.Find("Standard")) { name = "Mobile" } } };
        camera.SetActive(true);
        touch.SetActive(true);
        model.SetActive(true);
    }

    public static void BuildOddsAndEnds() {
        GameObject road = Prepare("Road Marking");
        road.AddComponent<LineMarking>().Points = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 2), new Vector3(2, 0, 2) };
        GameObject logo = Primitive("Logo", null, PrimitiveType.Cube);
        logo.transform.position = new Vector3(0, 5, 10);
        GameObject laser = Prepare("Laser");
        laser.transform.position = new Vector3(0, 5, 0);
        EE_Sequence egg = laser.AddComponent<EE_Sequence>();
        egg.Logo = logo;
        egg.LightIndicator = new GameObject("Light Indicator");
        egg.LightIndicator.AddComponent<EnableMonitor>();
        egg.Delay = 3;
        GameObject actions = Prepare("Actions");
        actions.AddComponent<Actioneer>();
        GameObject forklift = Prepare("Forklift");
        forklift.AddComponent<MotionTracer>();
        GameObject sign = Prepare("Sign");
        new GameObject("Label").transform.SetParent(sign.transform, false);
        sign.AddComponent<LockChildrenScale>();
        road.SetActive(true);
        laser.SetActive(true);
        actions.SetActive(true);
        forklift.SetActive(true);
        sign.SetActive(true);
    }
}
