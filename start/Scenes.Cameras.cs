// The camera parts of "Virtual Environment" that the code reaches by the objects they sit on: the map camera rig and
// the page listing the in-scene cameras, and the walk camera that CamTransition switches to from the orbit rig.
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes {
    /// <summary>The map camera rig: its own orbit off (MappingCamera stays off while the rig's orbit is on), an
    /// orthographic lens looking down in a corner of the screen, panned with the keys and zoomed with the wheel unless
    /// the main camera's orbit locks the controls.</summary>
    static void MapCamera() {
        GameObject map = Prepare("Map Camera");
        map.transform.position = new Vector3(0, 100, 0);
        map.transform.rotation = Quaternion.Euler(90, 0, 0);
        map.AddComponent<OrbitalCamera>().enabled = false;
        map.AddComponent<MappingCamera>();
        Camera lens = new GameObject("Map Lens").AddComponent<Camera>();
        lens.transform.SetParent(map.transform, false);
        lens.orthographic = true;
        lens.orthographicSize = 50;
        lens.rect = new Rect(0.75f, 0.75f, 0.25f, 0.25f);
        map.SetActive(true);
    }

    /// <summary>The in-scene camera page (hidden) and the button that opens it: its list (InSceneCameraUI) clones the row
    /// template per registered camera and a "Cancel" row, and closes the page (its parent) when a camera is chosen.</summary>
    static void SceneCameraList(RectTransform overlay) {
        GameObject page = UiPart<RectTransform>("Scene Cameras", overlay, false).gameObject;
        RectTransform list = UiPart<RectTransform>("Camera List", page.transform);
        InSceneCameraUI cameras = list.gameObject.AddComponent<InSceneCameraUI>();
        cameras.ButtonToClone = UiPart<Button>("Row", list).gameObject;
        UiPart<Text>("Label", cameras.ButtonToClone.transform);
        UiPart<Button>("Scene Cameras Button", overlay).onClick.AddListener(() => page.SetActive(true));
    }

    /// <summary>The walk camera in the player beside the orbit rig, off until its button's CamTransition swaps the main
    /// camera for it (turning the orbit rig off, the walker on and handing it the controls; Escape or the button again
    /// swaps back): the walker (CameraAndMovement with its CharacterMotor) and its camera as its child, with the
    /// picker (TrainingUI) that, like it, looks for the walker on the camera's parent.</summary>
    static void Walking(GameObject camera, GameObject player, RectTransform overlay) {
        GameObject walker = Prepare("Walker");
        walker.transform.SetParent(player.transform, false);
        walker.transform.position = new Vector3(0, 2, -10);
        walker.AddComponent<CameraAndMovement>().FlightMode = true;   // flying, as its flight mode (Left Ctrl) sets the motor: no floor
        walker.AddComponent<CharacterMotor>().movement.gravity = 0f;   // of the served site need lie under it, so it does not fall away
        GameObject eyes = Prepare("Walk Camera", "MainCamera");
        eyes.AddComponent<Camera>();
        TrainingUI picker = eyes.AddComponent<TrainingUI>();   // names what the mouse rests on, a click opens its actions (TrainingUI.Interact looks on Camera.main)
        picker.Mode = TrainingUI.UsageMode.click;
        picker.ColliderLayer = ~0;
        eyes.transform.SetParent(walker.transform, false);
        eyes.SetActive(true);   // on with the walker
        Button walk = UiPart<Button>("Walk Button", overlay);
        CamTransition swap = walk.gameObject.AddComponent<CamTransition>();
        swap.Camera1 = camera;
        swap.Camera2 = eyes;
        walk.onClick.AddListener(swap.Toggle);
        camera.AddComponent<OrbitalUI>().TransitioningCamera = swap;   // the top bars (AugmentedUI, DisplayUI) walk to a chosen alarm through it
    }

    /// <summary>The drag-look variant: the main camera turns where the mouse drags it (MouseMovement) in place of the orbit
    /// rig's turning, which the same drag would drive.</summary>
    public const string DragLook = "Virtual Environment Drag Look";

    public static void BuildDragLook() {
        BuildVirtualEnvironment();
        GameObject camera = Camera.main.gameObject;
        camera.transform.parent.GetComponent<OrbitalCamera>().enabled = false;
        camera.AddComponent<MouseMovement>();
    }
}
