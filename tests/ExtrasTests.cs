using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public partial class ExtrasTests {
    [Fact]
    public void MapZoomReadsItsSequenceZoomsIntoTheClickedSiteAndLoadsOutdoor() {
        Engine.Fresh(0.1f);
        string oldFolder = Resources.Folder;
        // Resources.Folder is static, so the old value saved on the line above is put back in the
        // finally block, whatever the outcome.
        Resources.Folder = Path.Combine(Application.RootFolder, "resources");
        try {
            // The folder name matches the pin's Name, and the test later expects zoom.Target to be
            // that same name.
            string site = Path.Combine(Resources.Folder, "Map", "Treatment Works");
            Directory.CreateDirectory(site);
            // Three zoom levels with scales 0.5, 0.25 and 0.5 in that order; the check on Zoom
            // Level 2 expects 0.25, the second entry.
            File.WriteAllText(Path.Combine(site, "sequence.xml"), "<sequence><zoomlevel scale=\"0.5\"/><zoomlevel scale=\"0.25\"/><zoomlevel scale=\"0.5\"/></sequence>");
            // One image per level, named 1.png to 3.png to match the three zoomlevel entries; only
            // their presence matters here, not their pixels.
            for (int i = 1; i <= 3; i++) File.WriteAllBytes(Path.Combine(site, i + ".png"), new Texture2D(4, 4).EncodeToPNG());

            EngineLoop.LoadSceneNow(Scenes.MapZoom);
            DynamicMapZoom zoom = Object.FindObjectOfType<DynamicMapZoom>();
            GameObject mapBase = GameObject.Find("MapBase");
            PointChooser chooser = Camera.main.GetComponent<PointChooser>();
            EngineLoop.RunFrames(2);
            // Single throws unless exactly one point carries this name, so a duplicate pin would
            // fail the test here.
            ClickablePoint pin = Object.FindObjectsOfType<ClickablePoint>().Single(p => p.Name == "Treatment Works");   // the scene's stop at 10°21'N 20°39'E
            // A click is a press held for one frame and then a release, at the pin's projected
            // screen position.
            Input.mousePosition = Camera.main.WorldToScreenPoint(pin.transform.position);
            Input.SetMouseButton(0, true);
            EngineLoop.RunFrames(1);
            Input.SetMouseButton(0, false);
            // RunUntil returns false if the condition is still unmet after its bound of 20, so the
            // assertion fails instead of hanging.
            Assert.True(EngineLoop.RunUntil(() => GameObject.Find("Zoom Level 3") != null, 20));

            Assert.Equal("Treatment Works", zoom.Target);
            Assert.False(chooser.enabled);
            // Each new level is parented under the previous one, so Zoom Level 3 sits inside Zoom
            // Level 2.
            Assert.Same(GameObject.Find("Zoom Level 2").transform, GameObject.Find("Zoom Level 3").transform.parent);
            Assert.Equal(0.25f, GameObject.Find("Zoom Level 2").transform.localScale.x);
            // After the zoom levels appear, the DynamicMapZoom object itself keeps growing until
            // its scale passes 50.
            Assert.True(EngineLoop.RunUntil(() => zoom.transform.localScale.x > 50, 40));
            Vector2 offset = mapBase.GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
            Assert.Equal(0.15f, offset.x, 3);
            Assert.Equal(0.15f, offset.y, 3);
            Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Outdoor", 40));
            Assert.NotNull(DataCore.GetCore().GetComponent<ARDIServer>());   // the site's Virtual Environment
        } finally {
            Resources.Folder = oldFolder;
        }
    }

    [Fact]
    public void PipelineStopsSitAtTheirLatLongAndFollowTheirStatus() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.MapZoom);   // the map spans 10-11°N, 20-21°E over 40 x 20
        PipeLine pipe = Object.FindObjectOfType<PipeLine>();
        EngineLoop.RunFrames(2);

        // The pipeline's line renderer holds three points; Parts has at least three entries, since
        // index 2 is read below.
        Assert.Equal(3, pipe.GetComponent<LineRenderer>().positionCount);
        // The x value of -6 fits 21' being 0.35 of a degree on a map 40 wide centred on zero: 0.35
        // × 40 − 20 = −6.
        Assert.True(Vector3.Distance(new Vector3(-6, -3, -2), pipe.Parts[0].Point.transform.position) < 1e-4f);   // Reservoir, 10°39'N 20°21'E
        Assert.Equal("Treatment Works", pipe.Parts[2].Point.GetComponentInChildren<ClickablePoint>().Name);
        // The first child's renderer is the one whose material follows the part's status.
        Renderer works = pipe.Parts[2].Point.transform.GetChild(0).GetComponent<Renderer>();
        // Status 1 swaps that renderer's shared material to BadPoint after a couple of frames;
        // setting 0 restores GoodPoint. Assert.Same compares the material references.
        pipe.Parts[2].Status = 1;
        EngineLoop.RunFrames(2);
        Assert.Same(pipe.BadPoint, works.sharedMaterial);
        pipe.Parts[2].Status = 0;
        EngineLoop.RunFrames(1);
        Assert.Same(pipe.GoodPoint, works.sharedMaterial);
    }

    [Fact]
    public void VoxelDemoMeshesOnlyTheVisibleFacesOfA3ddFile() {
        Engine.Fresh();
        // 4 x 3 x 3 voxels, one int a line (x, then y from the top, then z): two solid voxels side by side in the middle.
        var lines = new System.Collections.Generic.List<string> { "4", "3", "3" };
        // x is the outer loop and z the inner, so the file lists the 36 voxel values in that order
        // after the three size lines; only (1,1,1) and (2,1,1) are solid.
        for (int x = 0; x < 4; x++)
            for (int y = 0; y < 3; y++)
                for (int z = 0; z < 3; z++)
                    lines.Add((x == 1 || x == 2) && y == 1 && z == 1 ? "1" : "0");
        // The viewer scene reads data/output.3dd under Application.dataPath, so the file has to
        // exist before the scene loads.
        Directory.CreateDirectory(Path.Combine(Application.dataPath, "data"));
        File.WriteAllLines(Path.Combine(Application.dataPath, "data", "output.3dd"), lines);

        EngineLoop.LoadSceneNow(Scenes.VoxelViewer);
        GameObject g = GameObject.Find("Voxels");
        EngineLoop.RunFrames(2);

        Mesh mesh = g.transform.Find("Voxel Mesh Segment #1").GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(10 * 4, mesh.vertices.Length); // 2 cubes x 6 faces, less the 2 faces they share
        // Each visible face is a quad of two triangles, or six indices: 10 faces × 6 = 60.
        Assert.Equal(10 * 6, mesh.triangles.Length);
        // Every vertex colour carries a red channel of 120.
        Assert.All(mesh.colors32, c => Assert.Equal(120, c.r));
    }

    [Fact]
    public void FpsDemoReloadsFiresMarksTheWallAndCyclesTheInventory() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.FirstPerson);
        WeaponDelivery delivery = Object.FindObjectOfType<WeaponDelivery>();
        GameObject hand = GameObject.Find("Hand");
        // A unit cube centred at z = 5 with depth 1 has its near face at z = 4.5, which is where
        // the impact mark is expected.
        GameObject wall = GameObject.CreatePrimitive(PrimitiveType.Cube);   // a wall in the line of fire
        wall.transform.position = new Vector3(0, 0, 5);
        wall.transform.localScale = new Vector3(10, 10, 1);

        EngineLoop.RunFrames(1);
        // One frame of G equips the first inventory item: the rifle, parented to Hand, which
        // starts in the reloading state.
        Input.SetKey(KeyCode.G, true); EngineLoop.RunFrames(1); Input.SetKey(KeyCode.G, false);
        GunFire rifle = delivery.Current.GetComponent<GunFire>();
        Assert.Same(hand.transform, rifle.transform.parent);
        Assert.Equal(GunFire.WeaponState.reloading, rifle.State);
        Assert.True(EngineLoop.RunUntil(() => rifle.State == GunFire.WeaponState.loaded, 20), "loaded");
        Assert.Equal(32, rifle.ShotsRemaining);

        // One frame of mouse button 0 fires one shot, taking the count from 32 to 31 and playing
        // the bang clip and muzzle flash.
        Input.SetMouseButton(0, true); EngineLoop.RunFrames(1); Input.SetMouseButton(0, false);
        Assert.Equal(31, rifle.ShotsRemaining);
        Assert.Equal("bang", rifle.Src.clip.name);
        Assert.True(rifle.Src.isPlaying, "playing");
        Assert.True(rifle.Flash.activeSelf, "flash");
        // Single fails unless exactly one impact clone exists, so each shot leaves one mark.
        GameObject mark = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Single(o => o.name == "Impact(Clone)");
        Assert.Equal(4.5f, mark.transform.position.z, 3);

        Input.SetKey(KeyCode.G, true); EngineLoop.RunFrames(1); Input.SetKey(KeyCode.G, false);
        // The extra frame lets Unity finish destroying the rifle, since Object.Destroy takes
        // effect at the end of a frame; Unity's overloaded == then reports it as null.
        EngineLoop.RunFrames(1);
        Assert.Equal("Torch(Clone)", delivery.Current.name);
        Assert.True(rifle == null, "gone");
        // A third G press after the torch leaves no current item.
        Input.SetKey(KeyCode.G, true); EngineLoop.RunFrames(1); Input.SetKey(KeyCode.G, false);
        Assert.Null(delivery.Current);
    }

    [Fact]
    public void MobileHelpersRemoveObjectsAndSwapMaterialsByPlatform() {
        Engine.Fresh();
        // Reloads the scene on each call and hands back the touch controls, their joystick child
        // and the pump renderer, so the same scene can be checked under each platform.
        GameObject MakeScene(out GameObject onlyChild, out Renderer swapped) {
            EngineLoop.LoadSceneNow(Scenes.Mobile);
            GameObject only = GameObject.Find("Touch Controls");
            onlyChild = GameObject.Find("Joystick");
            swapped = GameObject.Find("Pump").GetComponent<Renderer>();
            return only;
        }

        GameObject onDesktop = MakeScene(out GameObject desktopChild, out Renderer desktopPump);
        EngineLoop.RunFrames(2);
        // On the default platform the touch controls and their child are destroyed, which Unity's
        // == reports as null.
        Assert.True(onDesktop == null && desktopChild == null);
        // The " (Instance)" suffix Unity adds to instanced materials is stripped, so the name
        // check holds for a shared or an instanced material.
        Assert.Equal("Desktop", desktopPump.sharedMaterial.name.Replace(" (Instance)", ""));

        // Switching to Android before reloading makes the helpers keep the touch controls and give
        // the pump the Mobile material.
        Application.platform = RuntimePlatform.Android;
        GameObject onPhone = MakeScene(out GameObject phoneChild, out Renderer phonePump);
        EngineLoop.RunFrames(2);
        Assert.True(onPhone != null && phoneChild != null);
        Assert.Equal("Mobile", phonePump.sharedMaterial.name);
    }

    [Fact]
    public void OddsAndEndsMarkTheRoadShowTheLogoAndLogActions() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.OddsAndEnds);
        GameObject road = GameObject.Find("Road Marking"), logo = GameObject.Find("Logo"), forklift = GameObject.Find("Forklift");
        GameObject indicator = GameObject.Find("Light Indicator"), sign = GameObject.Find("Sign");
        string switched = null;
        // The monitor is attached before the first frame so the indicator's log line is not
        // missed; it is detached again before the assertion.
        Application.LogCallback monitor = (message, stack, type) => { if (message.StartsWith("Light Indicator has been")) switched = message; };
        Application.logMessageReceived += monitor;
        EngineLoop.RunFrames(1);

        Mesh ribbon = road.GetComponent<MeshFilter>().sharedMesh;
        // The road ribbon has 8 vertices and 18 indices, or six triangles, running from (-0.1, 0,
        // 0) at the first vertex to (2, 0, 1.9) at the last.
        Assert.Equal(8, ribbon.vertices.Length);
        Assert.Equal(18, ribbon.triangles.Length);
        Assert.True(Vector3.Distance(new Vector3(-0.1f, 0, 0), ribbon.vertices[0]) < 1e-4f);
        Assert.True(Vector3.Distance(new Vector3(2, 0, 1.9f), ribbon.vertices[7]) < 1e-4f);
        Assert.True(logo.GetComponent<MeshRenderer>().enabled);
        // After three more frames the indicator is deactivated, the switch is logged and the
        // logo's renderer is turned off.
        EngineLoop.RunFrames(3);
        Assert.False(indicator.activeSelf);
        Application.logMessageReceived -= monitor;
        Assert.Equal("Light Indicator has been disabled", switched);
        Assert.False(logo.GetComponent<MeshRenderer>().enabled);
        sign.transform.localScale = new Vector3(2, 3, 2);   // the sign grows; its label keeps its size
        EngineLoop.RunFrames(1);
        // The label's world scale stays at one while its parent sign is scaled to (2, 3, 2).
        Assert.Equal(Vector3.one, sign.transform.GetChild(0).lossyScale);
        // Moving the forklift across two frames, then running 70 more, still leaves it with a
        // single trail child.
        forklift.transform.position = new Vector3(1, 0, 0);
        EngineLoop.RunFrames(1);
        forklift.transform.position = new Vector3(2, 0, 0);
        EngineLoop.RunFrames(70);
        Assert.Equal(1, forklift.transform.childCount); // one trail, redrawn

        string logged = null;
        Application.LogCallback capture = (message, stack, type) => { if (message.StartsWith("ACTION")) logged = message; };
        Application.logMessageReceived += capture;
        Actioneer.Action("open", "Valve 3"); // the static call reaches the instance of the scene
        Application.logMessageReceived -= capture;
        Assert.Equal("ACTION: <open Valve 3>", logged);
    }

    /// <summary>Runs frames until the condition holds or 5 s of real time pass (for network replies).</summary>
    static bool WaitFor(System.Func<bool> c) {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        // Each frame sleeps 1 ms so background threads and sockets can make progress; the loop
        // stops on success or after 5 s, and the condition is checked again so a timeout returns
        // false.
        EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return c() || sw.Elapsed.TotalSeconds > 5; });
        return c();
    }

    [Fact]
    public void LocalControlServerAnswersObjectQueriesRunsScriptsAndWebRequests() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        var env = GameObject.Find("Environment");
        // The build component is stored in the static Bob and disabled, so IsLoading is left as it
        // is until the test sets it to false below.
        OptimisedEnvBuild.Bob = env.GetComponent<OptimisedEnvBuild>();
        OptimisedEnvBuild.Bob.enabled = false;
        // The base is created under Environment, and Pump 1 with its Impeller child is later moved
        // under it, so the server lists that hierarchy.
        new GameObject("Dynamic Object Base").transform.SetParent(env.transform);
        GameObject pump = GameObject.CreatePrimitive(PrimitiveType.Cube);
        pump.name = "Pump 1";
        new GameObject("Impeller").transform.SetParent(pump.transform);
        var ipc = DataCore.GetCore().GetComponent<LocalIPCServer>();
        ipc.Port = ArdiServer.ArdiStandIn.FreePort();
        ipc.BaseObject = GameObject.Find("Dynamic Object Base");
        pump.transform.SetParent(ipc.BaseObject.transform);
        // These frames come after Port and BaseObject are set, giving the server time to start
        // before the first query.
        EngineLoop.RunFrames(3);

        // Opens one connection per query and sends each line with CRLF. It reads one line, or for
        // GET the whole stream until the server closes it. The read runs on a Task so WaitFor can
        // keep stepping frames meanwhile.
        string Ask(params string[] lines) {
            using (var c = new System.Net.Sockets.TcpClient("127.0.0.1", ipc.Port)) {
                var w = new StreamWriter(c.GetStream()) { NewLine = "\r\n" };
                var r = new StreamReader(c.GetStream());
                foreach (string l in lines) w.WriteLine(l);
                w.Flush();
                string reply = null;
                var t = System.Threading.Tasks.Task.Run(() => lines[0].StartsWith("GET") ? r.ReadToEnd() : r.ReadLine());
                Assert.True(WaitFor(() => t.IsCompleted), "reply");
                reply = t.Result;
                return reply;
            }
        }
        // Each object name is followed by a number: 0 for Pump 1, directly under the base, and 1
        // for its child Impeller.
        Assert.Equal("Pump 1|0|Impeller|1", Ask("RObjects"));
        // An S line carries an XML script; the server replies OK, and within three frames the
        // hideobject step turns off Pump 1's renderer.
        Assert.Equal("OK", Ask("S<hideobject target=\"Pump 1\"/><delay duration=\"60\"/>"));
        EngineLoop.RunFrames(3);
        Assert.False(pump.GetComponent<Renderer>().enabled);
        // The empty last line ends the HTTP headers; the body after the blank line reads loading
        // while Bob.IsLoading is true and finished once it is false.
        Assert.EndsWith("\r\n\r\nloading", Ask("GET /loadstate HTTP/1.1", "Host: x", ""));
        OptimisedEnvBuild.Bob.IsLoading = false;
        Assert.EndsWith("\r\n\r\nfinished", Ask("GET /loadstate HTTP/1.1", "Host: x", ""));
        // The server component is destroyed and two frames run so the destruction completes inside
        // this test.
        Object.Destroy(ipc);
        EngineLoop.RunFrames(2);
    }

    [Fact]
    public void SpeechQueuesPhrasesWithTheAssetNameAndSpeaksThemOnce() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        var pump = new GameObject("pump-mesh");
        // The Identity on the root supplies Pump 1, which replaces %NAME% for a phrase given the
        // child part.
        pump.AddComponent<Identity>().Name = "Pump 1";
        var part = new GameObject("impeller");
        part.transform.SetParent(pump.transform);
        EngineLoop.RunFrames(1);
        TTS tts = TTS.Speaker;   // the scene's speech queue
        TTS.Speaker.Say("%NAME% is running", part);
        // With no object, %NAME% is replaced by an empty string, leaving "check ".
        TTS.Speaker.Say("check %NAME%");
        EngineLoop.RunFrames(2);
        // Both queued phrases are joined with ", " and spoken once, as a single entry.
        Assert.Equal(new[] { "Pump 1 is running, check " }, tts.TTSPrefab.Spoken);
        // The speaker is parented to the current VR camera.
        Assert.Same(VRCameraState.Current.transform, tts.transform.parent);
    }

    [Fact]
    public void PeopleProbePlacesPeopleNearTheirAccessPoints() {
        Engine.Fresh(0.5f);
        EngineLoop.LoadSceneNow(Scenes.PeopleLocation);
        int port = ArdiServer.ArdiStandIn.FreePort();
        var http = new System.Net.HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + port + "/");
        http.Start();
        // The listener answers a single request with three people; Zed's access point is not in
        // APs, so only Ann and Ben are expected.
        System.Threading.Tasks.Task.Run(() => {
            var ctx = http.GetContext();
            byte[] body = System.Text.Encoding.UTF8.GetBytes("<locations><known name=\"Ann\" closestto=\"ap1\"/><known name=\"Ben\" closestto=\"ap2\"/><known name=\"Zed\" closestto=\"nowhere\"/></locations>");
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        });
        var lobby = new GameObject("Lobby"); lobby.transform.position = new Vector3(100, 0, 0);
        var probe = DataCore.GetCore().GetComponent<WebProbePeopleUnifi>();   // the site's settings: its location page and access points
        probe.URL = "http://127.0.0.1:" + port + "/api.php";
        probe.ProbeTiming = 1000;
        probe.APs = new[] {
            new WebProbePeopleUnifi.AccessPointLocation { Name = "ap1", LocationName = "Lobby", Location = lobby.transform, Radius = 2 },
            new WebProbePeopleUnifi.AccessPointLocation { Name = "ap2", LocationName = "Plant", Location = new GameObject("Plant").transform, Radius = 2 } };
        try {
            // The listener is stopped in finally, even if the probe never connects within
            // WaitFor's 5 s.
            Assert.True(WaitFor(() => probe.Connected));
        } finally { http.Stop(); }
        Assert.Equal(new[] { "Ann", "Ben" }, probe.People.Select(p => p.Name));
        Assert.Equal("Lobby", probe.People[0].LocationName);
        // Ann's access point is at the lobby (x = 100) with radius 2, so she is placed between 98
        // and 102; Ben's Plant object sits at the origin, so his z lies within ±2.
        Assert.InRange(probe.People[0].Location.x, 98f, 102f);
        Assert.InRange(probe.People[1].Location.z, -2f, 2f);
        EngineLoop.RunFrames(1);
        // Each person in the list gets a TrackTarget under People, in the same order.
        Assert.Equal(new[] { "Ann", "Ben" }, GameObject.Find("People").GetComponentsInChildren<TrackTarget>().Select(t => t.name));   // the list's trackers
    }

    /// <summary>
    /// Finds a descendant by a slash-separated path and returns its TextMesh text; a missing path
    /// gives a NullReferenceException.
    /// </summary>
    static string PanelText(Transform content, string path) { return content.Find(path).GetComponent<TextMesh>().text; }

    [Fact]
    public void ArMarkerScanShowsTheAssetsPanelAndATapLocksItInView() {
        string folder = Path.Combine(Path.GetTempPath(), "ardi-" + Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        // Asset 7 is Boiler and asset 8, Burner, names 7 as its parent.
        File.WriteAllText(Path.Combine(folder, "assets.csv"), "id,name,env,model,position,rotation,scale,parent\n7,Boiler,1,1,0 0 0,0 0 0,1 1 1,\n8,Burner,1,1,0 0 0,0 0 0,1 1 1,7\n");
        File.WriteAllText(Path.Combine(folder, "artags.csv"), "tag,asset\n42,7\n");
        File.WriteAllText(Path.Combine(folder, "tags.csv"), "asset,name\n7,B-101\n");
        File.WriteAllText(Path.Combine(folder, "isolation.csv"), "asset,status\n7,Isolated\n");
        File.WriteAllText(Path.Combine(folder, "properties.csv"), "id,name,type,attributes\n3,Temperature,MEASUREMENT,\n");
        File.WriteAllText(Path.Combine(folder, "values.csv"), "asset,property,node,units,min,max\n7,3,measurement,C,0,100\n");
        // The live value's code joins the asset, property and node from values.csv; the panel
        // shows the value followed by the units C, as 21.5C.
        File.WriteAllText(Path.Combine(folder, "live.csv"), "code,value\n7:3:measurement,21.5\n");
        var server = new ArdiServer.ArdiStandIn(folder, ArdiServer.ArdiStandIn.FreePort());
        server.Start();
        try {
            // The engine is reset inside the try, so the server is stopped even if the scene fails
            // to load.
            Engine.Fresh(0.1f);
            EngineLoop.LoadSceneNow(Scenes.ArMarkers);
            Camera cam = Camera.main;
            ARCCCollaboration link = DataCore.GetCore().GetComponent<ARCCCollaboration>();   // as the link does once it finds the server
            link.WebServerURL = "127.0.0.1";
            link.WebPortNumber = server.WebPort;
            var marker = new GameObject("Marker");
            // Placing the marker 10 units in front of the camera keeps it on screen for the tap
            // below.
            marker.transform.position = cam.transform.position + cam.transform.forward * 10;
            EngineLoop.RunFrames(1);

            // Tag 42 maps to asset 7 through artags.csv, so the Boiler panel should appear under
            // the marker.
            UnifiedMarkerTracking.MarkerActive(marker, 42);
            Transform content = null;
            Assert.True(EngineLoop.RunUntil(() => {
                System.Threading.Thread.Sleep(1);
                content = marker.GetComponentsInChildren<MarkerDetail>().Select(m => m.transform).FirstOrDefault();
                return content != null && marker.transform.childCount == 1;
            }, 5000));
            Assert.Equal("Boiler", PanelText(content, "Name"));
            Assert.Equal("B-101", PanelText(content, "Tag"));
            Assert.Equal("21.5C", PanelText(content, "Measure/Value"));
            Assert.Equal("Temperature", PanelText(content, "Measure/Label"));
            Assert.Equal("Isolated", PanelText(content, "IsoStatus/Isolation"));
            // The test also expects the panel to report secondaries as available.
            Assert.True(content.GetComponent<MarkerDetail>().SecondariesAvailable);

            Vector3 at = cam.WorldToScreenPoint(marker.transform.position);   // tap the panel, then the menu's first item
            Input.mousePosition = at;
            Input.SetMouseButton(0, true); EngineLoop.RunFrames(1);
            // The release is 5 pixels right of and below the press.
            Input.mousePosition = at + new Vector3(5, -5, 0);
            Input.SetMouseButton(0, false); EngineLoop.RunFrames(1);
            Transform locked = null;
            Assert.True(EngineLoop.RunUntil(() => {
                System.Threading.Thread.Sleep(1);
                GameObject view = GameObject.Find("False Scan");
                locked = view == null ? null : view.GetComponentsInChildren<MarkerDetail>().Select(m => m.transform).FirstOrDefault();
                return locked != null;
            }, 5000));
            // The locked panel now hangs two levels below the camera.
            Assert.Same(cam.transform, locked.parent.parent);
            Assert.Equal(7, locked.GetComponent<MarkerDetail>().AssetID);

            // Deactivating the marker removes its panel, leaving it with no children.
            UnifiedMarkerTracking.MarkerInactive(marker, 42);
            EngineLoop.RunFrames(1);
            Assert.Equal(0, marker.transform.childCount);
        }
        finally { server.Stop(); }
    }
}
