using UnityEngine;
using Xunit;

public partial class A8CamerasTests {
    // The orbit camera names the asset under the mouse in the scene's focus panel (it threw every frame once a camera
    // flight left an asset under the mouse).
    [Fact]
    public void OrbitCameraNamesTheAssetUnderTheMouse() {
        GameObject camera = Start();
        OrbitalCamera orbit = camera.transform.parent.GetComponent<OrbitalCamera>();
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pump.AddComponent<Identity>().Name = "Pump 1";
        pump.transform.position = camera.transform.position + camera.transform.forward * 10f;
        Input.mousePosition = Camera.main.WorldToScreenPoint(pump.transform.position);
        EngineLoop.RunFrames(2);
        Assert.Equal("Pump 1", orbit.ObjectHeading.text);
    }
}
