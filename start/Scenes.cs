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

    public static void BuildVirtualEnvironment() {
        GameObject camera = Prepare("Main Camera", "MainCamera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 10, -20);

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
        core.AddComponent<InSceneCameras>();   // the registry that RegisterCamera fills (static Instance)
        core.AddComponent<IndicatorVis>();
        core.AddComponent<AlertOverlayCamera>();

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

        camera.SetActive(true);
        core.SetActive(true);
        events.SetActive(true);
        igloo.SetActive(true);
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
