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

        GameObject core = Prepare("DataCore");
        core.AddComponent<DataCore>();
        core.AddComponent<FaderSystem>();
        core.AddComponent<SearchIndex>();
        core.AddComponent<EnvironmentConstraints>();
        core.AddComponent<ControlSystem>();
        core.AddComponent<SceneReloader>();
        core.AddComponent<ShowTagged>();
        core.AddComponent<IndicatorVis>();

        GameObject events = Prepare("EventSystem");
        events.AddComponent<UnityEngine.EventSystems.EventSystem>();
        events.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();

        camera.SetActive(true);
        core.SetActive(true);
        events.SetActive(true);
    }
}
