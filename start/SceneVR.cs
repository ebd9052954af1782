// The SteamVR rig of the "Virtual Environment" scene, which VRCameraState switches on when it finds a headset (the
// SteamVR stand-in reports one only when the host says so): the rig's origin point, its eye camera, the VR menu panel
// (VRUIPanel) in front of the eyes and the laser hand. The panel is a surface whose texture a UI camera renders the panel's canvas into;
// desktop panels of the scene are cloned onto that canvas, the laser's hit on the surface is turned into a click on the
// canvas, and the world keyboard (VRKeys) types into the input field the laser chose.
using UnityEngine;
using UnityEngine.UI;

public static class SceneVR {
    /// <summary>The layer of the panel's surface, the only thing the panel's laser test hits (Unity's "UI" layer).</summary>
    public const int PanelLayer = 5;
    /// <summary>The layer of the keyboard's keys, which the laser tries before the panel.</summary>
    public const int KeysLayer = 30;

    /// <summary>Fills the (inactive) SteamVR rig: its menu lists the desktop panels by name.</summary>
    public static void SteamRig(VRCameraState vr, params VRUIPanel.VRUIItem[] items) {
        GameObject rig = vr.SteamVRRig;
        rig.transform.position = new Vector3(0, 10, -20);
        rig.AddComponent<VROriginPoint>();   // the panel and the keyboard size themselves by the rig's starting scale
        rig.AddComponent<VRNavigation>();   // moves the rig from the axes; the builders size its speed from the environment
        rig.AddComponent<VRRestoreLost>().enabled = false;   // the builder sizes it to the environment and switches it on
        rig.AddComponent<VRTrackToObject>();   // a camera view locked to an asset (PerspectiveUI.PlayerObject) keeps the rig beside it; the laser's move frees it
        rig.AddComponent<VRInspector>();   // the asset chosen in VR (VEMouseUI.Interact, FocusOn); the panel's Back lets it go
        rig.AddComponent<VRARDISelector>();   // the laser hand (VRControls) and the one canvas raycaster the connection panels hand the laser
        GameObject eye = Part("Camera (eye)", rig.transform, Vector3.zero);
        eye.tag = "MainCamera";   // the headset's camera is the main one while the desktop camera is off
        vr.SteamVRCamera = eye.AddComponent<Camera>();

        // The surface 2 m ahead, 16:9 like the canvas (laid over the screen) that the UI camera renders onto it.
        GameObject surface = GameObject.CreatePrimitive(PrimitiveType.Quad);
        surface.name = "VR UI Panel";
        surface.layer = PanelLayer;
        surface.transform.SetParent(rig.transform, false);
        surface.transform.localPosition = new Vector3(0, 0, 2);
        surface.transform.localScale = new Vector3(1.6f, 0.9f, 1);
        RenderTexture target = new RenderTexture(Screen.width, Screen.height, 24);
        surface.GetComponent<Renderer>().material.mainTexture = target;
        VRUIPanel panel = surface.AddComponent<VRUIPanel>();
        panel.SurfaceLayer = 1 << PanelLayer;
        panel.UICam = Part("UI Camera", rig.transform, new Vector3(0, 100, 0)).AddComponent<Camera>();
        panel.UICam.targetTexture = target;
        panel.VRUICanvas = Part("VR UI Canvas", rig.transform, Vector3.zero);
        panel.VRUICanvas.AddComponent<RectTransform>();
        Canvas canvas = panel.VRUICanvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceCamera;
        canvas.worldCamera = panel.UICam;
        panel.VRUICanvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(Screen.width, Screen.height);
        panel.GraphRay = panel.VRUICanvas.AddComponent<GraphicRaycaster>();
        panel.Items = new System.Collections.Generic.List<VRUIPanel.VRUIItem>(items);

        // The menu shown while the panel is closed (VRUI): the chosen item's name; the display-mode scale beside it.
        GameObject menu = Part("VR Menu", rig.transform, new Vector3(0, -0.5f, 1.5f));
        panel.VRMenuSelector = menu;
        VRUI selector = Part("Selector", menu.transform, Vector3.zero).AddComponent<VRUI>();
        selector.Heading = Part("Heading", menu.transform, Vector3.zero).AddComponent<Text>();
        selector.Content = Part("Content", menu.transform, Vector3.zero).AddComponent<Text>();
        selector.ScalePanel = Part("Scale", menu.transform, Vector3.zero);
        selector.ScaleText = Part("Range", selector.ScalePanel.transform, Vector3.zero).AddComponent<Text>();
        selector.ScalePanel.SetActive(false);
        panel.VRUIController = selector;

        // The world keyboard, off until an input field is chosen: a key per letter and an enter key, each a target
        // for the laser; what it types goes to the panel's last chosen field, enter commits it.
        GameObject board = Part("VRKeys", rig.transform, Vector3.zero);
        VRKeys.Keyboard keyboard = board.AddComponent<VRKeys.Keyboard>();
        keyboard.displayText = Part("Display", board.transform, Vector3.zero).AddComponent<Text>();
        for (char c = 'a'; c <= 'z'; c++) Key<VRKeys.Key>(c.ToString(), board.transform, new Vector3((c - 'm') * 0.06f, 0, 0)).character = c.ToString();
        Key<VRKeys.Key>("Space", board.transform, new Vector3(0, -0.06f, 0)).character = " ";
        Key<VRKeys.EnterKey>("Enter", board.transform, new Vector3(0.3f, -0.06f, 0));
        keyboard.OnUpdate.AddListener(panel.OnKeyVRInput);
        keyboard.OnSubmit.AddListener(panel.OnKeyVRComplete);
        keyboard.OnSubmit.AddListener(s => panel.OnKeyVRDone());
        board.SetActive(false);
        panel.Keyboard = keyboard;

        // The laser hand: its controller's trigger clicks the panel or a key, its touchpad (thumbstick) opens, closes
        // and steps through the panel's menu.
        GameObject hand = Part("Controller (right)", rig.transform, new Vector3(0.2f, -0.3f, 0.3f));
        panel.currentHand = hand.AddComponent<Valve.VR.InteractionSystem.Hand>();
        VRControls laser = hand.AddComponent<VRControls>();
        laser.hand = panel.currentHand;
        laser.line = hand.AddComponent<LineRenderer>();
        laser.VRCamera = eye;
        laser.vruiPanel = panel;
        laser.Keyboard = keyboard;
        laser.VRKeysLayer = 1 << KeysLayer;
        laser.CastToLayer = ~0;   // assets on any layer, as the mouse picks them
        laser.HighlightUI = Part("Highlight", rig.transform, Vector3.zero);   // the name of the asset the laser points at
        Part("Content", laser.HighlightUI.transform, Vector3.zero).AddComponent<Text>();
        laser.HighlightUI.SetActive(false);
        // The Oculus rig's eyes, whose stereo convergence VRCameraState.ScaledTo sets with the others' as the laser scales this rig.
        vr.OculusCameraL = Part("LeftEyeAnchor", vr.OculusVRRig.transform, Vector3.zero).AddComponent<Camera>();
        vr.OculusCameraR = Part("RightEyeAnchor", vr.OculusVRRig.transform, Vector3.zero).AddComponent<Camera>();
        vr.OculusCameraCenter = Part("CenterEyeAnchor", vr.OculusVRRig.transform, Vector3.zero).AddComponent<Camera>();
        vr.OculusVRRig.AddComponent<OculusVRNavigation>();   // as the SteamVR rig's VRNavigation: the builders size its speed from the environment
    }

    static T Key<T>(string name, Transform board, Vector3 at) where T : VRKeys.Key {
        GameObject key = Part(name, board, at);
        key.layer = KeysLayer;
        key.AddComponent<BoxCollider>().size = new Vector3(0.05f, 0.05f, 0.02f);
        return key.AddComponent<T>();
    }

    static GameObject Part(string name, Transform parent, Vector3 local) {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent, false);
        g.transform.localPosition = local;
        return g;
    }

    /// <summary>A menu entry: a desktop panel of the scene, found under the overlay by its path.</summary>
    public static VRUIPanel.VRUIItem Item(string name, Transform overlay, string path) {
        return new VRUIPanel.VRUIItem { Name = name, FocusCanvas = overlay.Find(path).gameObject, OnActivated = new UnityEngine.Events.UnityEvent() };
    }
}
