// The orbit camera names the asset under the pointer in the scene's focus hint.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public partial class CamerasTests {
    // In the Top Bar variant, where no VEMouseUI casts first: the orbit camera's own casts find the display modes themselves.
    [Fact]
    public void OrbitCameraNamesTheHoveredAssetInTheScenesFocusHint() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.TopBar);
        GameObject camera = Camera.main.gameObject;
        EngineLoop.RunFrames(1);
        // The pointer sits at the screen centre. The asset is placed 10 units along the ray
        // through it, so it lies under the pointer.
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Ray ray = camera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
        Asset("Pump", 7, ray.GetPoint(10f));
        EngineLoop.RunFrames(2);

        OrbitalCamera orbit = camera.transform.parent.GetComponent<OrbitalCamera>();
        Assert.True(orbit.FocusUI.activeSelf);
        Assert.Equal("Pump", orbit.FocusUI.transform.Find("Heading").GetComponent<Text>().text);
        // The hint's content must read exactly this text.
        Assert.Equal("Double Click to focus on this asset.", orbit.FocusUI.transform.Find("Content").GetComponent<Text>().text);
    }

    // The scene's mouse light (VEMouseUI.MLight) stands lit on the hovered asset's point and goes out off it.
    [Fact]
    public void MouseLightLightsTheHoveredPointOfAnAsset() {
        GameObject camera = Start();
        EngineLoop.RunFrames(1);
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        Asset("Pump", 7, camera.GetComponent<Camera>().ScreenPointToRay(Input.mousePosition).GetPoint(10f));
        EngineLoop.RunFrames(2);
        Light light = camera.GetComponent<VEMouseUI>().MLight.GetComponent<Light>();
        Assert.True(light.enabled);
        // The light must stand exactly at the point the interior raycast recorded.
        Assert.Equal(InteriorRaycast.HitDetail.At, light.transform.position);
        // The corner is off the asset, which sits at the centre, so the light should go out.
        Input.mousePosition = Vector3.zero;
        EngineLoop.RunFrames(2);
        Assert.False(light.enabled);
    }
}
