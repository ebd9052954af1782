// Display and status parts: the overlay demo scene (a plant view with a name/OK label over each of its listed objects and
// a web-polled gauge), and the Virtual Environment's area-of-effect renderer.
using UnityEngine;

public static partial class Scenes {
    /// <summary>A demo view of a few plant objects: OverlayAlarmDetail labels each listed object on screen with its name
    /// and "OK"; a gauge (WebPollUpdate on a TextMesh) shows the tank's temperature polled from the server every RefreshTime s.</summary>
    public const string OverlayDemo = "Overlay Demo";

    public static void BuildOverlayDemo() {
        GameObject camera = Prepare("Main Camera", "MainCamera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 2, -10);
        GameObject pump = Primitive("Pump 1", null, PrimitiveType.Cube);
        pump.transform.position = new Vector3(-2, 0, 0);
        GameObject tank = Primitive("Tank 1", null, PrimitiveType.Cylinder);
        tank.transform.position = new Vector3(2, 0, 0);
        GameObject overlay = Prepare("Overlay");
        overlay.AddComponent<OverlayAlarmDetail>().Objects = new[] { pump, tank };
        // The gauge polls http://localhost{URL}: the port of the server handed on, and the tank's temperature code.
        GameObject gauge = Prepare("Tank 1 Gauge");
        gauge.transform.position = new Vector3(2, 2, 0);
        gauge.AddComponent<TextMesh>();
        InterScene handedOn = InterScene.Get();
        gauge.AddComponent<WebPollUpdate>().URL = ":" + handedOn.Port + "/api/measurement?code=2:3:measurement";
        camera.SetActive(true);
        overlay.SetActive(true);
        gauge.SetActive(true);
    }

    /// <summary>The area-of-effect renderer, the display modes' AOERenderer (a mode switch hands it the mode's scale):
    /// on enabling, it clusters the scene's AreaOfEffect sources and draws spheres and hulls in its materials (scene art).</summary>
    public static void AreaOfEffectRenderer(DisplayModeBase modes) {
        GameObject host = Prepare("Areas Of Effect");
        AOEEngine engine = host.AddComponent<AOEEngine>();
        engine.AOEMaterial = new Material(Shader.Find("Standard"));
        engine.AOEPointMaterial = new Material(Shader.Find("Standard"));
        modes.AOERenderer = engine;
        host.SetActive(true);
    }
}
