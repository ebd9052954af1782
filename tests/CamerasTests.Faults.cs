using UnityEngine;
using Xunit;

public partial class CamerasTests {
    // With the SteamVR headset on from the start, the site builds and the laser held on an asset highlights it
    // and shows its name.
    [Fact]
    public void VrLaserHighlightsAndNamesTheAssetItPointsAt() {
        Engine.Fresh(0.1f);
        ArdiServer.ArdiStandIn server = Engine.SampleSite();
        // This is static state. The finally block turns it off again so later tests run without a
        // headset.
        SteamVR.active = true;   // the SteamVR stand-in's headset, connected by the host
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
            // The 1 ms sleep gives the build's other threads time to run while the loop polls for
            // Pump 1 and the end of loading.
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return GameObject.Find("Pump 1") != null && !OptimisedEnvBuild.Bob.IsLoading; }, 20000));
            VRControls laser = VRControls.Instance;
            GameObject pump = GameObject.Find("Pump 1");
            // Aim at the centre of the pump's rendered bounds so the laser's ray meets the asset.
            laser.transform.LookAt(pump.GetComponentInChildren<Renderer>().bounds.center);
            // Hold the trigger for three frames, then release it. The highlight is checked after
            // the release.
            laser.hand.controller.SetPress(Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger, true);
            EngineLoop.RunFrames(3);
            laser.hand.controller.SetPress(Valve.VR.EVRButtonId.k_EButton_SteamVR_Trigger, false);
            Assert.Equal("Pump 1", laser.HighlightUI.GetComponentInChildren<UnityEngine.UI.Text>().text);
            Assert.True(laser.HighlightUI.activeSelf && pump.GetComponentInChildren<InteractionBeacon>() != null);
            EngineLoop.RunFrames(12);   // the release carries the rig to the asset in ten steps, scaling it down
            Assert.False(laser.Moving);
            Assert.True(VRARDISelector.Instance.LaserHandSet);   // the laser hand is known to the VR selection
            VEMouseUI.Interact(pump);   // in VR the chosen asset goes to the VR inspector, not the desktop panel
            Assert.Same(pump, VRInspector.Instance.SelectedObject);
            // A camera view locked to the pump carries the rig with it.
            PerspectiveUI.Instance.ActivateCamera(new PerspectiveUI.CameraDetails { LockedTo = pump.GetComponent<Identity>().ARDIID, Position = Vector3.up });
            pump.transform.position += Vector3.right;
            EngineLoop.RunFrames(2);
            // The locked view keeps the rig at the asset plus the view's Position, here one unit
            // up, after the asset moves.
            Assert.Equal(pump.transform.position + Vector3.up, VRCameraState.Instance.SteamVRRig.transform.position);
        }
        finally { server.Stop(); SteamVR.active = false; VRCameraState.Style = VRCameraState.VRStyle.none; }
    }

    // The Oculus rig's navigation is sized from the environment by the builder, as the SteamVR rig's is. The stand-in
    // reports no Oculus headset (its XRDevice.model is empty), so the test sets the style VRCameraState would set with one.
    [Fact]
    public void OculusRigsNavigationIsSizedToTheEnvironment() {
        Engine.Fresh(0.1f);
        ArdiServer.ArdiStandIn server = Engine.SampleSite();
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
            EngineLoop.RunFrames(1);
            // The rig is active and the style is set before waiting on the build, so the build
            // runs with the Oculus rig in place.
            VRCameraState.Instance.OculusVRRig.SetActive(true);
            VRCameraState.Style = VRCameraState.VRStyle.oculus;
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return GameObject.Find("Pump 1") != null && !OptimisedEnvBuild.Bob.IsLoading; }, 20000));
            OculusVRNavigation walk = VRCameraState.Instance.OculusVRRig.GetComponent<OculusVRNavigation>();
            // A MaxSpeed still equal to 1 fails the test. The acceleration must be 1.5 times
            // whatever speed was set, to 4 places.
            Assert.NotEqual(1f, walk.MaxSpeed);
            Assert.Equal(walk.MaxSpeed * 1.5f, walk.MaxAcc, 4);
        }
        finally { server.Stop(); VRCameraState.Style = VRCameraState.VRStyle.none; }
    }

    // The site's video feed, announced by the server, connects the scene's CameraSystem to its cameras, and the
    // build goes on to its end (the camera views are told of the feeds).
    [Fact]
    public void TheServersVideoFeedConnectsTheScenesCameraSystem() {
        Engine.Fresh(0.1f);
        // The folder's name becomes the camera's name, Gate. One file holding one byte is enough
        // for a feed.
        string folder = System.IO.Path.Combine(Application.RootFolder, "Gate");
        System.IO.Directory.CreateDirectory(folder);
        System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "f1.jpg"), new byte[] { 1 });
        // This appended line announces the feed: its source, its folder and a 5.
        ArdiServer.ArdiStandIn server = Engine.SampleSite(site => System.IO.File.AppendAllText(System.IO.Path.Combine(site, "site.txt"), "videofeed=local;" + folder + ";5\n"));
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
            CameraSystem cctv = DataCore.GetCore().GetComponent<CameraSystem>();
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return cctv.enabled && cctv.Cameras.Contains("Gate"); }, 20000));
            Assert.NotNull(cctv.GetFeed("Gate"));
            OptimisedEnvBuild builder = GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>();
            // A connected feed is not the end of the build. Both of the builder's loading flags
            // must also turn true.
            Assert.True(EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return builder.LoadingComplete && builder.AllLoadingComplete; }, 20000));
        }
        finally { server.Stop(); }
    }
}
