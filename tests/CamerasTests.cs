// Cameras, navigation, VR and immersive room.
using System.Linq;
using System.Net.Sockets;
using OscSimpl;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public partial class CamerasTests {
    /// <summary>
    /// Every test begins here: the engine is reset, the environment scene is loaded at once, and
    /// the main camera the scene provides is returned.
    /// </summary>
    static GameObject Start() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        return Camera.main.gameObject;
    }

    /// <summary>The scene's walk camera, swapped in by its button (CamTransition), flying (no gravity).</summary>
    static CameraAndMovement Walker(out GameObject camera) {
        // Clicking the scene's Walk Button starts the camera swap. SecondCamera turns true only
        // when the transition ends, hence the wait of up to 300 frames.
        GameObject.Find("Walk Button").GetComponent<Button>().onClick.Invoke();
        CamTransition swap = GameObject.Find("Walk Button").GetComponent<CamTransition>();
        Assert.True(EngineLoop.RunUntil(() => swap.SecondCamera, 300));
        camera = swap.Camera2;
        // The walker's movement component sits on the parent of the swapped-in camera, not on the
        // camera itself.
        return camera.transform.parent.GetComponent<CameraAndMovement>();
    }

    [Fact]
    public void WalkModeMovesAndTurnsTheMainCameraFromTheAxes() {
        Start();
        CameraAndMovement walk = Walker(out GameObject camera);
        Assert.Same(walk, ControlSystem.GetActiveControlMethod());
        Vector3 from = camera.transform.position;

        // The forward axis is held for 60 frames and then released. The assertions expect 5 to 10
        // m along z and almost no sideways or vertical drift, since flying has no gravity.
        Input.SetAxis("Vertical", 1f);
        EngineLoop.RunFrames(60);
        Input.SetAxis("Vertical", 0f);
        Vector3 moved = camera.transform.position - from;
        Assert.InRange(moved.z, 5f, 10f);
        Assert.InRange(Mathf.Abs(moved.x) + Mathf.Abs(moved.y), 0f, 0.01f);

        // Mouse X stays at 1 across both frames. The camera's absolute yaw is compared, so the
        // walker's starting heading is part of this check.
        Input.SetAxis("Mouse X", 1f);
        EngineLoop.RunFrames(2);
        Assert.Equal(8f, camera.transform.eulerAngles.y, 3);
    }

    [Fact]
    public void MoveToLocksWalkingUntilTheTargetPoseIsReached() {
        Start();
        Walker(out GameObject camera);
        Transform target = new GameObject("Start Pose").transform;
        target.position = camera.transform.position + new Vector3(6f, 0f, 8f);
        target.rotation = Quaternion.Euler(0f, 90f, 0f);

        // MoveTo is added with its target already set. One frame later it has locked the control
        // system and walking is off.
        MoveTo move = camera.AddComponent<MoveTo>();
        move.Target = target;
        EngineLoop.RunFrames(1);
        Assert.True(ControlSystem.isLocked);
        Assert.False(CameraAndMovement.Active);

        // MoveTo turns itself off when done. The target is sqrt(6² + 8²) = 10 m away, so stopping
        // at 98% leaves 0.2 m, the tolerance used below.
        Assert.True(EngineLoop.RunUntil(() => !move.enabled, 600));
        Assert.InRange(Vector3.Distance(target.position, camera.transform.position), 0f, 0.2f);   // it stops at 98% of the way
        Assert.Equal(90f, camera.transform.eulerAngles.y, 2);
        Assert.False(ControlSystem.isLocked);
        Assert.True(CameraAndMovement.Active);
        // The reached target is moved 5 m and MoveTo is re-enabled, which locks control again
        // within one frame.
        target.position += new Vector3(5f, 0f, 0f);   // a second move whose target is unset midway gives control back
        move.enabled = true;
        EngineLoop.RunFrames(1);
        Assert.True(ControlSystem.isLocked);
        // Clearing the target mid-move must release the lock within two frames.
        move.Target = null;
        EngineLoop.RunFrames(2);
        Assert.False(ControlSystem.isLocked);
    }

    [Fact]
    public void WithNoHeadsetTheDesktopCameraStaysAndVrOnlyObjectsHide() {
        GameObject camera = Start();
        // With Not set, this object stays active only when SteamVR is in use, so it is expected to
        // hide here.
        GameObject steamOnly = new GameObject("SteamVR only");
        VRDisableWhen hide = steamOnly.AddComponent<VRDisableWhen>();
        hide.Mode = VRDisableWhen.VRDisableMode.steamvr;
        hide.Not = true;
        GameObject desktopOnly = new GameObject("Hidden in SteamVR");
        // Without Not, the same mode hides the object only in SteamVR, so with no headset it stays
        // active.
        desktopOnly.AddComponent<VRDisableWhen>().Mode = VRDisableWhen.VRDisableMode.steamvr;
        // One frame lets each VRDisableWhen act.
        EngineLoop.RunFrames(1);

        // With no headset, the VR style is none. The scene's own camera stays current and enabled,
        // there is no rig, and both the SteamVR and Oculus rigs are inactive.
        Assert.Equal(VRCameraState.VRStyle.none, VRCameraState.Style);
        Assert.False(VRCameraState.VREnabled);
        Assert.Same(camera.GetComponent<Camera>(), VRCameraState.Current);
        Assert.True(VRCameraState.ActiveCam.enabled);
        Assert.Null(VRCameraState.CurrentRig);
        Assert.False(VRCameraState.Instance.SteamVRRig.activeSelf || VRCameraState.Instance.OculusVRRig.activeSelf);
        Assert.False(steamOnly.activeSelf);
        Assert.True(desktopOnly.activeSelf);
    }

    [Fact]
    public void BillboardFacesTheCameraTurnedByItsOffset() {
        GameObject camera = Start();
        GameObject board = new GameObject("Billboard");
        board.transform.position = new Vector3(5f, 0f, 10f);
        // A 180° yaw offset turns the board away from the camera, so its forward is expected to
        // point exactly away (dot -1).
        board.AddComponent<WatchCamera>().Offset = new Vector3(0f, 180f, 0f);
        EngineLoop.RunFrames(1);
        Vector3 toCamera = (camera.transform.position - board.transform.position).normalized;
        Assert.Equal(-1f, Vector3.Dot(board.transform.forward, toCamera), 3);
    }

    [Fact]
    public void IglooRigComesFromTheCommandLineAndTurnsStereoOnByOsc() {
        // The command-line args select the cube rig. They are cleared in finally even if Start
        // throws, so later tests load without them.
        ReadCommandLineArgs.Args = new[] { "ve", "-iglooCameraType", "Cube" };
        try { Start(); EngineLoop.RunFrames(2); }
        finally { ReadCommandLineArgs.Args = null; }
        IglooCubeCameraBasic rig = Object.FindObjectOfType<IglooCubeCameraBasic>();
        // The cube rig has 8 cameras, each sending its image through Spout.
        Assert.Equal(8, rig.cameras.Count);
        Assert.All(rig.cameras, c => Assert.NotNull(c.GetComponent<Spout.SpoutSender>()));
        CameraControl3D stereo = rig.CameraControl3D;
        // Four stereo pairs face 0, 90, 180 and 270° once rounded. Their right eyes stay off until
        // stereo is switched on.
        Assert.Equal(new[] { 0f, 90f, 180f, 270f }, stereo.cameras3D.Select(p => Mathf.Round(p.leftEye.transform.eulerAngles.y)));
        Assert.False(stereo.cameras3D[0].rightEye.enabled);

        OscIn osc = IglooOSC.Instance.oscIn;
        // The port is opened with 0. The packet is then sent to whatever osc.port reports, not to
        // a fixed number.
        osc.Open(0);
        byte[] packet = new OscMessage("/gameEngine/3D/enabled", 1f).ToBytes();
        using (var udp = new UdpClient()) udp.Send(packet, packet.Length, "127.0.0.1", osc.port);
        // The UDP packet arrives asynchronously, so the frame limit is generous. One more frame
        // lets the rig enable the right eyes.
        Assert.True(EngineLoop.RunUntil(() => stereo.is3dEnabled, 100000));
        EngineLoop.RunFrames(1);
        Assert.True(stereo.cameras3D.All(p => p.rightEye.enabled));
    }

    [Fact]
    public void WalkToAndGoToPutThePlayerBesideTheAssetFacingIt() {
        Start();
        Walker(out GameObject camera);
        GameObject pump = new GameObject("Pump");
        pump.transform.position = new Vector3(20f, 0f, 10f);
        // FlyRoute is given the pump as both target and destination at 20 m/s. It locks control
        // while moving and destroys itself on arrival, which the null check waits for.
        FlyRoute walk = new GameObject("Navigation").AddComponent<FlyRoute>();
        walk.Target = walk.Destination = pump;
        walk.Speed = 20f;
        EngineLoop.RunFrames(1);
        Assert.True(ControlSystem.isLocked);
        Assert.True(EngineLoop.RunUntil(() => walk == null, 600));
        Assert.False(ControlSystem.isLocked);
        AssertBeside(camera.transform, pump);

        GameObject valve = new GameObject("Valve");
        valve.transform.position = new Vector3(-30f, 0f, 5f);
        // The teleport needs a texture set before it runs. It also destroys itself once the player
        // has been placed at the valve.
        Teleport go = new GameObject("Teleporter").AddComponent<Teleport>();
        go.Tex = new Texture2D(1, 1);
        go.Dest = valve;
        Assert.True(EngineLoop.RunUntil(() => go == null, 600));
        AssertBeside(camera.transform, valve);
    }

    /// <summary>
    /// Beside means 2.5 m away horizontally and 2 m above, looking at the asset's centre. For
    /// example, d = (0, 2, -2.5) needs forward along (0, -2, 2.5) normalized.
    /// </summary>
    static void AssertBeside(Transform player, GameObject asset) {
        Vector3 d = player.position - asset.transform.position;
        Assert.Equal(2.5f, new Vector2(d.x, d.z).magnitude, 2);
        Assert.Equal(2f, d.y, 2);
        Assert.Equal(1f, Vector3.Dot(player.forward, -d.normalized), 3);
    }

    [Fact]
    public void InSceneCamerasTakeRegistrationsMadeBeforeTheFirstFrame() {
        Start();
        GameObject panel = new GameObject("Gate camera");
        // Registering the same panel twice keeps one entry, and unregistering it empties the list.
        // No frames run in between.
        InSceneCameras.RegisterCamera(panel, InSceneCameras.Type.CameraVideo);
        InSceneCameras.RegisterCamera(panel, InSceneCameras.Type.CameraVideo);
        Assert.Single(InSceneCameras.Instance.Cameras);
        InSceneCameras.UnRegisterCamera(panel);
        Assert.Empty(InSceneCameras.Instance.Cameras);
    }
    /// <summary>
    /// The pivot stays inactive while the camera is parented 20 m behind it and the rig's reticle
    /// and focus UI are set. This way the OrbitalCamera only wakes once its fields are filled.
    /// </summary>
    static OrbitalCamera Orbit(GameObject camera) {
        GameObject pivot = new GameObject("Orbit");
        pivot.SetActive(false);
        camera.transform.SetParent(pivot.transform, false);
        camera.transform.localPosition = new Vector3(0f, 0f, -20f);
        OrbitalCamera orbit = pivot.AddComponent<OrbitalCamera>();
        orbit.Mode = OrbitalCamera.OrbitMode.AlwaysMoving;
        orbit.FlightReticle = new GameObject("Reticle").AddComponent<Image>();
        orbit.FocusUI = new GameObject("Focus");
        pivot.SetActive(true);
        EngineLoop.RunFrames(1);
        return orbit;
    }

    [Fact]
    public void OrbitCameraTurnsAndZoomsTheMainCameraAroundItsPivot() {
        GameObject camera = Start();
        OrbitalCamera orbit = Orbit(camera);
        Assert.Same(orbit, ControlSystem.GetActiveControlMethod());

        // Both mouse axes are held at 1 through three frames, yet the rig is expected to turn only
        // once: 2° of yaw, and 359°, which is -1° of pitch.
        Input.SetAxis("Mouse X", 1f);     // the mouse's movement in one frame: the rig turns once
        Input.SetAxis("Mouse Y", 1f);
        EngineLoop.RunFrames(3);
        Assert.Equal(2f, orbit.transform.eulerAngles.y, 3);     // MouseSensitivityX
        Assert.Equal(359f, orbit.transform.eulerAngles.x, 3);   // pitches up by MouseSensitivityY

        // The wheel is left at 1 for three frames but zooms once. From a distance of 20: 0.2 × (20
        // / 2) = 2, so the camera moves from z -20 to -18.
        Input.SetAxis("Mouse ScrollWheel", 1f);     // one notch zooms once (a wheel value kept zoomed on every frame)
        EngineLoop.RunFrames(3);
        Assert.Equal(-18f, camera.transform.localPosition.z, 3); // wheel 0.2 of half the distance
    }

    [Fact]
    public void CamTransitionHandsControlToTheWalkerAndEscapeReturnsToOrbit() {
        GameObject camera = Start();
        // The scene's orbit rig is the main camera's parent. The walker starts inactive, and one
        // frame lets the orbit register as the active control.
        OrbitalCamera orbit = camera.transform.parent.GetComponent<OrbitalCamera>();   // the scene's orbit rig, its walker and the button between them
        CamTransition swap = GameObject.Find("Walk Button").GetComponent<CamTransition>();
        GameObject eyes = swap.Camera2, walker = eyes.transform.parent.gameObject;
        Assert.Same(camera, swap.Camera1);
        Assert.False(walker.activeSelf);
        EngineLoop.RunFrames(1);
        Assert.Same(orbit, ControlSystem.GetActiveControlMethod());

        GameObject.Find("Walk Button").GetComponent<Button>().onClick.Invoke();
        // After 60 frames the swap is still under way: the main camera has moved but has not yet
        // reached the walker's eyes.
        EngineLoop.RunFrames(60);
        Assert.False(swap.SecondCamera);
        Assert.InRange(Vector3.Distance(camera.transform.position, eyes.transform.position), 0.01f, 30f);   // on its way
        Assert.True(EngineLoop.RunUntil(() => swap.SecondCamera, 200));
        Assert.Same(walker.GetComponent<CameraAndMovement>(), ControlSystem.GetActiveControlMethod());
        Assert.False(orbit.gameObject.activeSelf);
        Assert.True(walker.activeSelf);

        // Escape swaps which rig is active at once, before any frame runs. SecondCamera clears
        // only as the return transition finishes.
        Engine.Press(KeyCode.Escape);
        Assert.True(orbit.gameObject.activeSelf);
        Assert.False(walker.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => !swap.SecondCamera, 200));
        Assert.Same(orbit, ControlSystem.GetActiveControlMethod());
        Assert.True(orbit.enabled);
    }

    [Fact]
    public void LocalCameraSourceLoopsTheFolderOfJpegsInOrder() {
        Start();
        string folder = System.IO.Path.Combine(Application.RootFolder, "Gate");
        System.IO.Directory.CreateDirectory(folder);
        // Each file holds one byte equal to its index, so the feed callback can record playback
        // order through frame[0].
        for (byte i = 1; i <= 3; i++) System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "f" + i + ".jpg"), new[] { i });
        GameObject host = new GameObject("CCTV");
        // The host stays inactive while the connect string is set, so CameraSystem reads it when
        // the host is activated. The folder's name becomes the only camera, "Gate".
        host.SetActive(false);
        CameraSystem cctv = host.AddComponent<CameraSystem>();
        cctv.ConnectString = "local;" + folder + ";5";
        host.SetActive(true);
        EngineLoop.RunFrames(2);
        Assert.True(cctv.Connected);
        Assert.Equal(new[] { "Gate" }, cctv.Cameras);

        var seen = new System.Collections.Generic.List<byte>();
        CameraFeed feed = cctv.GetFeed("Gate");
        Assert.True(feed.Start(frame => seen.Add(frame[0])));
        Assert.True(feed.IsPlaying());
        // At 60 frames a second, 0.2 s is 12 frames, and strictly more than that means every 13th
        // frame. So 70 frames deliver 5 images: 1, 2, 3, then wrapping to 1, 2.
        EngineLoop.RunFrames(70);   // a frame every 0.2 s (strictly more, so every 13th frame)
        Assert.Equal(new byte[] { 1, 2, 3, 1, 2 }, seen.Take(5));
        // After Stop, 30 more frames must add nothing to the recorded list.
        feed.Stop();
        int n = seen.Count;
        EngineLoop.RunFrames(30);
        Assert.Equal(n, seen.Count);
    }
    [Fact]
    public void ControlSystemTurnsTheActiveOrbitCameraToLookAtAPoint() {
        GameObject camera = Start();
        Orbit(camera);
        Vector3 at = camera.transform.position, target = new Vector3(30f, 0f, 5f);
        // LookAt only turns the view: the position must stay within 1 mm, and forward must face
        // the target.
        ControlSystem.LookAt(target);
        EngineLoop.RunFrames(2);   // no input: the view stays
        Assert.InRange(Vector3.Distance(at, camera.transform.position), 0f, 0.001f);
        Assert.Equal(1f, Vector3.Dot(camera.transform.forward, (target - at).normalized), 3);
        // A yaw of -90° points the camera's forward along -x, again without moving it.
        ControlSystem.SetRotation(Quaternion.Euler(0f, -90f, 0f));
        EngineLoop.RunFrames(1);
        Assert.Equal(-1f, camera.transform.forward.x, 3);
        Assert.InRange(Vector3.Distance(at, camera.transform.position), 0f, 0.001f);
    }
    [Fact]
    public void SavedViewIsFlownToByTheOrbitCamera() {
        GameObject camera = Start();
        OrbitalCamera orbit = Orbit(camera);
        PerspectiveUI views = PerspectiveUI.Instance;   // the scene's views panel, turning this rig
        // The views panel is pointed at this test's orbit rig, so activating a view moves it.
        views.CameraPivot = orbit.gameObject;

        var view = new PerspectiveUI.CameraDetails { Name = "Pump house", Position = new Vector3(5f, 0f, 8f), Direction = Quaternion.Euler(20f, 45f, 0f), Distance = 12f };
        views.AddCamera(view);
        Assert.Same(view, views.GetCameraNamed("Pump house"));
        // AddCamera keeps the same instance, which GetCameraNamed returns. After 150 frames the
        // rig is at the saved position with the saved rotation, and the camera sits 12 m back.
        views.ActivateCamera(view);
        EngineLoop.RunFrames(150);
        Assert.InRange(Vector3.Distance(view.Position, orbit.transform.position), 0f, 0.001f);
        // The absolute value is taken because q and -q describe the same rotation.
        Assert.Equal(1f, Mathf.Abs(Quaternion.Dot(view.Direction, orbit.transform.rotation)), 3);
        Assert.Equal(-12f, camera.transform.localPosition.z, 3);
        Assert.True(orbit.FlightMode);
    }
    [Fact]
    public void MapCameraPansWithTheKeysAndZoomsWithTheWheel() {
        // The main camera gets its own orbit rig first. The map rig is found by name and pans from
        // the keys' axis.
        Orbit(Start());
        GameObject map = GameObject.Find("Map Camera");   // the scene's map rig, its own orbit off
        Camera lens = map.GetComponentInChildren<Camera>();
        float x = map.transform.position.x;
        Input.SetAxis("Horizontal", 1f);
        EngineLoop.RunFrames(60);
        Input.SetAxis("Horizontal", 0f);
        // The Horizontal axis is held for 60 frames, and 4 m is expected.
        Assert.Equal(x + 4f, map.transform.position.x, 2);   // Mult per second
        // One frame of wheel shrinks the map's orthographic size below 50.
        Input.SetAxis("Mouse ScrollWheel", 1f);
        EngineLoop.RunFrames(1);
        Input.SetAxis("Mouse ScrollWheel", 0f);
        Assert.True(lens.orthographicSize < 50f);
    }

    /// <summary>
    /// A cube carrying an Identity with the given name and ARDIID, which the focus and kiosk tests
    /// treat as a site asset.
    /// </summary>
    static GameObject Asset(string name, int id, Vector3 at) {
        GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
        g.name = name;
        g.transform.position = at;
        Identity who = g.AddComponent<Identity>();
        who.Name = name;
        who.ARDIID = id;
        return g;
    }

    [Fact]
    public void FocusFliesTheOrbitRigToFrameTheAssetAndLocksTheViewToIt() {
        GameObject camera = Start();
        GameObject pump = Asset("Pump", 7, new Vector3(10f, 1f, 5f));
        pump.transform.localScale = new Vector3(2f, 2f, 2f);
        FocusOn focus = pump.AddComponent<FocusOn>();
        EngineLoop.RunFrames(1);
        // The focus is triggered with no interacting object. The rig is expected to still be under
        // way after 60 frames and on the pump after 130.
        focus.Interact(null);
        Transform rig = camera.transform.parent;
        EngineLoop.RunFrames(60);
        Assert.InRange(Vector3.Distance(rig.position, pump.transform.position), 0.5f, 10f);   // on its way
        EngineLoop.RunFrames(70);
        Assert.InRange(Vector3.Distance(rig.position, pump.transform.position), 0f, 0.001f);
        // The camera's distance is checked against a range rather than a single value. Facing is
        // checked separately, as a forward vector pointing at the pump.
        Assert.InRange(-camera.transform.localPosition.z, 3f, 8f);   // the 2 m box at 1.75 times the distance that fills the view
        Assert.Equal(1f, Vector3.Dot(camera.transform.forward, (pump.transform.position - camera.transform.position).normalized), 3);
        Assert.Same(pump, PerspectiveUI.Instance.GetLockedObject());

        // Once locked, the rig must keep up with the asset within a single frame.
        pump.transform.position += new Vector3(0f, 0f, 4f);   // the view follows the locked asset
        EngineLoop.RunFrames(1);
        Assert.InRange(Vector3.Distance(rig.position, pump.transform.position), 0f, 0.001f);
    }

    [Fact]
    public void InSceneCameraListMovesTheViewToTheChosenVideoPanel() {
        GameObject camera = Start();
        // The panel is placed under a "Dynamic Object Base" site, as the scene's site objects are.
        // Its sweet spot is 4 m in front of it along -z.
        GameObject site = new GameObject("Dynamic Object Base"), gate = new GameObject("Gatehouse");
        gate.transform.SetParent(site.transform);
        GameObject panel = GameObject.CreatePrimitive(PrimitiveType.Quad);
        panel.name = "Gate Camera";
        panel.transform.SetParent(gate.transform);
        panel.transform.position = new Vector3(12f, 2f, 30f);
        FaderBillboardVideo video = panel.AddComponent<FaderBillboardVideo>();
        video.enabled = false;   // a panel placed by DynamicVideoPanel; its sweet spot in front of it
        video.SweetSpot = new Vector3(12f, 2f, 26f);
        InSceneCameras.RegisterCamera(panel, InSceneCameras.Type.CameraVideo);

        // The page's list is built from the registered cameras: one button per panel, named after
        // it, followed by Cancel.
        GameObject.Find("Scene Cameras Button").GetComponent<Button>().onClick.Invoke();   // the scene's page, opened by its button
        GameObject page = GameObject.Find("Scene Cameras"), list = page.transform.Find("Camera List").gameObject;
        EngineLoop.RunFrames(1);
        Button[] buttons = list.GetComponentsInChildren<Button>();
        Assert.Equal(new[] { "Gate Camera", "Cancel" }, buttons.Select(b => b.GetComponentInChildren<Text>().text));

        // Choosing the panel closes the page, stops the video from snapping, and flies the rig to
        // the sweet spot. The camera ends at the rig's origin, facing +z toward the panel.
        buttons[0].onClick.Invoke();
        Assert.False(page.activeSelf);
        Assert.True(video.IgnoreSnapping);
        Transform rig = camera.transform.parent;
        Assert.True(EngineLoop.RunUntil(() => Vector3.Distance(rig.position, video.SweetSpot) < 0.001f, 200));
        Assert.Equal(Vector3.zero, camera.transform.localPosition);
        Assert.Equal(1f, Vector3.Dot(camera.transform.forward, (panel.transform.position - camera.transform.position).normalized), 3);
    }

    [Fact]
    public void KioskAttractModeOrbitsThenShowsTheNextDisplayModeOnTheAssetsHoldingItUntilTheUserMoves() {
        GameObject camera = Start();
        GameObject core = DataCore.GetCore();
        DisplayModeBase modes = core.GetComponent<DisplayModeBase>();
        // Two display modes. The pump carries a Temperature variable and the tank a Flow variable,
        // so each asset holds exactly one mode.
        modes.DisplayModes = new[] { new DisplayModeInfo { Name = "Flow" }, new DisplayModeInfo { Name = "Temperature" } };
        GameObject pump = Asset("Pump", 7, new Vector3(10f, 1f, 5f));
        pump.AddComponent<SharedVariable>().Name = "Temperature";
        Asset("Tank", 8, new Vector3(-10f, 1f, 5f)).AddComponent<SharedVariable>().Name = "Flow";
        EngineLoop.RunFrames(1);

        OrbitalAttract attract = core.GetComponent<OrbitalAttract>();
        // Within the first 300 frames the attract mode only orbits: the rig turns 5° and no
        // display mode is set.
        attract.StartImmediately();   // as --kiosk does once the site is built
        Assert.True(attract.Active);
        Transform rig = camera.transform.parent;
        Quaternion facing = rig.rotation;
        EngineLoop.RunFrames(300);
        Assert.Equal(5f, Quaternion.Angle(facing, rig.rotation), 1);   // RotateSpeed degrees a second
        Assert.Equal("", modes.ModeName);

        // After 900 frames in total, the mode switches. Only the pump, which holds "Temperature",
        // is left unfaded and framed by the rig.
        EngineLoop.RunFrames(600);   // MaxViewTime on: the next display mode, and the one asset showing it framed
        Assert.Equal("Temperature", modes.ModeName);
        Assert.Equal(new[] { pump }, core.GetComponent<FaderSystem>().Exceptions);
        Assert.InRange(Vector3.Distance(rig.position, pump.transform.position), 0f, 0.001f);

        // Both the key and its axis are set for one frame. That user input ends attract mode, and
        // the Attract Button starts it again.
        Input.SetKey(KeyCode.RightArrow, true);   // the arrow key and the axis it drives
        Input.SetAxis("Horizontal", 1f);
        EngineLoop.RunFrames(1);
        Input.SetAxis("Horizontal", 0f);
        Input.SetKey(KeyCode.RightArrow, false);
        Assert.False(attract.Active);
        GameObject.Find("Attract Button").GetComponent<Button>().onClick.Invoke();   // the attract button starts it again
        Assert.True(attract.Active);

        // Starting attract turns the change option on even though it was off. Cancelling the
        // orbital puts the earlier value back after one frame.
        IconToolbar.SetOption("change", false);   // the change option off, the orbital cancelled (as a teleport does): it stays off
        attract.StartImmediately();
        Assert.True(IconToolbar.GetOption("change"));
        OrbitalAttract.CancelOrbital();
        EngineLoop.RunFrames(1);
        Assert.False(IconToolbar.GetOption("change"));
    }

    [Fact]
    public void SubCamerasAreAddedByScriptTiledSortedAttachedAndRemoved() {
        GameObject camera = Start();
        GameObject site = new GameObject("Dynamic Object Base");
        GameObject pump = Asset("Pump", 7, new Vector3(6f, 0f, 2f));
        pump.transform.SetParent(site.transform);
        EngineLoop.RunFrames(1);
        // A script step adds a named sub-camera at a given pose, and the call adds a second one at
        // the main view's pose. Both show up after two frames, in the order they were added.
        ScriptSystem2.Run(null, "<script><addsubcamera name=\"Gate View\" position=\"5,2,0\" rotation=\"0,90,0\"/></script>");
        GameObject second = RoamingCameras.AddSubCamera();   // at the main view's pose
        EngineLoop.RunFrames(2);

        RoamingCameras roaming = RoamingCameras.Instance;
        Assert.Same(camera.GetComponent<RoamingCameras>(), roaming);
        Assert.Equal(new[] { "Gate View", second.name }, roaming.cameras.Select(c => c.Cam.name));
        Assert.Equal(new Vector3(5f, 2f, 0f), roaming.cameras[0].Cam.transform.position);
        Assert.Equal(camera.transform.position, second.transform.position);
        // Three views, the main view and two sub-cameras, are tiled in a 2 × 2 grid, so each tile
        // is half the screen in both directions.
        Rect tile = second.GetComponent<Camera>().pixelRect;   // the main view and two sub-cameras share a 2 x 2 grid
        Assert.Equal(new Vector2(Screen.width / 2f, Screen.height / 2f), tile.size);
        // After the main rig moves, each sub-camera's sort canvas must turn to face the camera
        // again within one frame.
        camera.transform.parent.position += new Vector3(5f, 3f, -6f);   // Each buttons canvas turns to the moved main camera
        EngineLoop.RunFrames(1);
        Transform canvas = roaming.cameras[1].SortCanvas.transform;
        Assert.True(Vector3.Angle(canvas.forward, camera.transform.position - canvas.position) < 0.1f);

        SortButtons buttons = roaming.cameras[1].SortCanvas.GetComponent<SortButtons>();
        // SortUp moves the second sub-camera to the front of the list. Selecting the pump then
        // parents that camera to the pump and shows what it follows.
        buttons.SortUp();
        Assert.Same(second, roaming.cameras[0].Cam);
        buttons.SelectObject(0, "Pump");
        Assert.Same(pump.transform, second.transform.parent);
        Assert.Equal("Following: Pump", buttons.FollowText.text);

        // After the sort, the one removed is "Gate View", now second in the list, and its object
        // is destroyed.
        RoamingCameras.RemoveSubCamera();
        EngineLoop.RunFrames(1);
        Assert.Same(second, roaming.cameras.Single().Cam);
        Assert.True(GameObject.Find("Gate View") == null);
        // A shared view-mode message of "0" on the collaboration toggle switches the sub-camera UI
        // to view-all.
        GameObject.Find("Overlay Canvas").transform.Find("Collaboration").GetComponent<ShareToggleViewMode>().HandleShare("0");   // a shared switch to view-all
        Assert.True(SubCameraUI.Instance.ViewAll);
    }
}
