// The walk camera's crosshair picker and the drag-look variant, as the scenes hold them.
using System.Linq;
using UnityEngine;
using Xunit;

public partial class CamerasTests {
    // Walking, the picker on the walk camera names the asset under the mouse; a click opens its popup, which stays
    // at the asset when the mouse moves off it.
    [Fact]
    public void WalkCamerasPickerNamesTheAssetUnderTheMouseAndAClickKeepsItsPopup() {
        Start();
        Walker(out GameObject camera);
        // The asset is 5 units straight ahead, under the centred pointer set next.
        Asset("Pump 1", 3, camera.transform.position + camera.transform.forward * 5f);
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        EngineLoop.RunFrames(2);
        Assert.Contains(GUI.DrawnLabels, l => l.Value == "Pump 1");
        // A press held for one frame, then a release, makes the click.
        Input.SetMouseButton(0, true);
        EngineLoop.RunFrames(1);
        Input.SetMouseButton(0, false);
        EngineLoop.RunFrames(1);
        Input.mousePosition = new Vector3(10f, 10f, 0f);
        // After 40 frames with the pointer in the corner the name is still drawn, so the popup
        // stayed at the asset.
        EngineLoop.RunFrames(40);
        Assert.Contains(GUI.DrawnLabels, l => l.Value == "Pump 1");
    }

    // In the drag-look variant a drag with the left button turns the main camera by the mouse's travel (10 degrees
    // per pixel), the orbit rig staying put.
    [Fact]
    public void DragLookTurnsTheCameraByTheDrag() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.DragLook);
        Transform camera = Camera.main.transform;
        Quaternion rig = camera.parent.rotation;
        Input.mousePosition = new Vector3(100, 100, 0);
        Input.SetMouseButton(0, true);
        EngineLoop.RunFrames(1);
        // The drag moves 3 pixels right and 1 up. At 10 degrees a pixel that gives -30 of yaw and
        // 10 of pitch.
        Input.mousePosition = new Vector3(103, 101, 0);
        EngineLoop.RunFrames(1);
        Input.SetMouseButton(0, false);
        EngineLoop.RunFrames(1);
        Assert.Equal(Quaternion.Euler(10f, -30f, 0f).eulerAngles, camera.localRotation.eulerAngles);
        // Only the camera's local rotation turns. The rig's rotation must be exactly unchanged.
        Assert.Equal(rig, camera.parent.rotation);
    }
}
