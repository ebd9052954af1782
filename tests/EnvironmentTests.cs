using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ArdiServer;
using UnityEngine;
using Xunit;

public partial class EnvironmentTests {
    static int Triangles(GameObject G) {
        return G.GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.triangles.Length / 3);
    }

    // An ASCII FBX (6.1 layout: the mesh inside its Model) becomes a GameObject with the mesh's faces.
    [Fact]
    public void AsciiFbxBecomesAMeshObject() {
        Engine.Fresh();
        string fbx = string.Join("\n", new[] {
            "; FBX 6.1.0 project file",
            "FBXHeaderExtension:  {",
            "\tFBXVersion: 6100",
            "}",
            "Objects:  {",
            "\tModel: \"Model::Box\", \"Mesh\" {",
            "\t\tVertices: 0,0,0,1,0,0,1,1,0,0,1,0",
            "\t\tPolygonVertexIndex: 0,1,-3,0,2,-4",
            "\t\tProperties60:  {",
            "\t\t\tProperty: \"Lcl Scaling\", \"Lcl Scaling\", \"A+\",1,1,1",
            "\t\t}",
            "\t}",
            "}",
            "Connections:  {",
            "\tConnect: \"OO\", \"Model::Box\", \"Model::Scene\"",
            "}",
        });
        GameObject G = FBXCreator.CreateFromText(fbx);
        Assert.NotNull(G);
        Mesh M = G.GetComponentsInChildren<MeshFilter>().Single().sharedMesh;
        Assert.Equal(4, M.vertexCount);
        Assert.Equal(2, M.triangles.Length / 3);
    }

    // OBJ text becomes one GameObject holding its objects' triangles, single-face objects as anchors.
    [Fact]
    public void ObjTextBecomesMeshes() {
        Engine.Fresh();
        // Object A: two triangles; "Tip" has a single face, so it is an anchor (a marker child), not geometry.
        GameObject G = OBJCreator.CreateFromText(Engine.ObjText, "Model");
        Assert.NotNull(G);
        Assert.Equal(3, Triangles(G));
        Assert.Contains(G.GetComponentsInChildren<Transform>(), t => t.name.Contains("Tip"));
        // An object of 135000 vertices loads as three sub-meshes (64000 vertices at most each), every face kept.
        var Big = new StringBuilder("o Big\n");
        for (int i = 0; i < 45000; i++) Big.Append("v 0 0 " + i + "\nv 1 0 " + i + "\nv 0 1 " + i + "\nf " + (3 * i + 1) + " " + (3 * i + 2) + " " + (3 * i + 3) + "\n");
        Assert.Equal(45000, Triangles(OBJCreator.CreateFromText(Big.ToString(), "Big")));
    }

    // An ASCII PLY becomes a mesh with its vertices and faces.
    [Fact]
    public void AsciiPlyBecomesAMesh() {
        Engine.Fresh();
        string ply = "ply\nformat ascii 1.0\nelement vertex 4\nproperty float x\nproperty float y\nproperty float z\nelement face 2\nproperty list uchar int vertex_indices\nend_header\n" +
                     "0 0 0\n1 0 0\n1 1 0\n0 1 0\n3 0 1 2\n3 0 2 3\n";
        GameObject G = PLYImport.ImportPLYFile(ply);
        Assert.NotNull(G);
        Assert.Equal(2, Triangles(G));
        Assert.Equal(4, G.GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.vertexCount));
    }

    // An SVG floor plan becomes one vertex-coloured mesh (polygons triangulated, placed by their transforms) plus TextMesh labels.
    [Fact]
    public void SvgPlanBecomesAColouredMeshWithLabels() {
        Engine.Fresh();
        string svg = "<svg><polygon points=\"0,0 40,0 40,20 0,20\" fill=\"#ff0000\"/>" +
                     "<polygon points=\"50,0 60,0 60,10 55,5 50,10\" fill=\"#0000ff\"/>" +
                     "<text x=\"5\" y=\"5\" font-size=\"3\" fill=\"#000000\">Pump Room</text>" +
                     "<g transform=\"matrix(1,0,0,1,100,0)\"><polygon transform=\"matrix(2,0,0,2,0,0)\" points=\"0,0 10,0 0,10\" fill=\"#00ff00\"/></g></svg>";
        var G = new GameObject("Floor 1");
        Assert.True(new SVGMesh().FromText(G, svg));
        Mesh M = G.GetComponent<MeshFilter>().sharedMesh;
        Assert.Equal(12, M.vertexCount);
        Assert.Equal(2 + 3 + 1, M.triangles.Length / 3);
        Assert.Equal(Color.red, M.colors[0]);
        Assert.Equal(Color.blue, M.colors[8]);
        Assert.Equal(new[] { new Vector3(100, 0, 0), new Vector3(120, 0, 0), new Vector3(100, 0, -20) }, M.vertices.Skip(9));   // scaled, then moved by its group
        Assert.Equal("Pump Room", G.GetComponentInChildren<TextMesh>().text);
    }

    // Binary FBX records: a node is (end offset, property count, property bytes, name, properties, children, null record).
    // From 7.5 (Wide) the offset, count and length are 64-bit, so a null record is 25 bytes.
    static bool Wide;
    static void Node(MemoryStream Out, string Name, byte[][] Props, params System.Action<MemoryStream>[] Children) {
        long Start = Out.Position;
        var W = new BinaryWriter(Out);
        int PropLen = Props.Sum(p => p.Length);
        if (Wide) { W.Write(0L); W.Write((long)Props.Length); W.Write((long)PropLen); } else { W.Write(0); W.Write(Props.Length); W.Write(PropLen); } W.Write((byte)Name.Length); W.Write(Encoding.ASCII.GetBytes(Name));
        foreach (byte[] P in Props) W.Write(P);
        foreach (var C in Children) C(Out);
        if (Children.Length > 0) W.Write(new byte[Wide ? 25 : 13]);
        long End = Out.Position;
        Out.Position = Start; if (Wide) W.Write(End); else W.Write((int)End); Out.Position = End;
    }
    static byte[] Str(string S) { var B = Encoding.ASCII.GetBytes(S); return new byte[] { (byte)'S' }.Concat(System.BitConverter.GetBytes(B.Length)).Concat(B).ToArray(); }
    static byte[] Dbl(double V) { return new byte[] { (byte)'D' }.Concat(System.BitConverter.GetBytes(V)).ToArray(); }
    static byte[] Long(long V) { return new byte[] { (byte)'L' }.Concat(System.BitConverter.GetBytes(V)).ToArray(); }
    static byte[] Ints(int[] V) { return new byte[] { (byte)'i' }.Concat(System.BitConverter.GetBytes(V.Length)).Concat(System.BitConverter.GetBytes(0)).Concat(System.BitConverter.GetBytes(V.Length * 4)).Concat(V.SelectMany(System.BitConverter.GetBytes)).ToArray(); }
    static byte[] ZDoubles(double[] V) {
        var Raw = new MemoryStream();
        using (var D = new System.IO.Compression.DeflateStream(Raw, System.IO.Compression.CompressionMode.Compress, true)) { byte[] B = V.SelectMany(System.BitConverter.GetBytes).ToArray(); D.Write(B, 0, B.Length); }
        byte[] Z = new byte[] { 0x78, 0x9C }.Concat(Raw.ToArray()).Concat(new byte[4]).ToArray();
        return new byte[] { (byte)'d' }.Concat(System.BitConverter.GetBytes(V.Length)).Concat(System.BitConverter.GetBytes(1)).Concat(System.BitConverter.GetBytes(Z.Length)).Concat(Z).ToArray();
    }

    // A binary FBX 7.4 (zlib-compressed vertex array, geometry linked to its model by id, no layer elements: normals
    // are optional) becomes the named mesh; so does the same file as 7.5, with 64-bit record headers.
    [Theory, InlineData(7400), InlineData(7500)]
    public void BinaryFbxBecomesTheNamedMesh(int Version) {
        Engine.Fresh();
        Wide = Version >= 7500;
        var F = new MemoryStream();
        F.Write(Encoding.ASCII.GetBytes("Kaydara FBX Binary  \0\x1a\0"), 0, 23);
        F.Write(System.BitConverter.GetBytes(Version), 0, 4);
        Node(F, "Objects", new byte[0][],
            o => Node(o, "Geometry", new[] { Long(2001), Str("Box\0\x01Geometry"), Str("Mesh") },
                g => Node(g, "Vertices", new[] { ZDoubles(new double[] { 0, 0, 0, 1, 0, 0, 1, 1, 0, 0, 1, 0 }) }),
                g => Node(g, "PolygonVertexIndex", new[] { Ints(new[] { 0, 1, -3, 0, 2, -4 }) })),
            o => Node(o, "Model", new[] { Long(1001), Str("Box\0\x01Model"), Str("Mesh") },
                m => Node(m, "Properties70", new byte[0][], p => Node(p, "P", new[] { Str("Lcl Translation"), Str("Lcl Translation"), Str(""), Str("A"), Dbl(0), Dbl(0), Dbl(0) }))));
        Node(F, "Connections", new byte[0][],
            c => Node(c, "C", new[] { Str("OO"), Long(2001), Long(1001) }),
            c => Node(c, "C", new[] { Str("OO"), Long(1001), Long(0) }));
        F.Write(new byte[Wide ? 25 : 13], 0, Wide ? 25 : 13);
        F.Position = 0;

        GameObject G = FBXCreator.CreateFromBinary(F);
        Assert.NotNull(G);
        MeshFilter MF = G.GetComponentsInChildren<MeshFilter>().Single();
        Assert.Equal("Box", MF.gameObject.name);
        Assert.Equal(4, MF.sharedMesh.vertexCount);
        Assert.Equal(2, MF.sharedMesh.triangles.Length / 3);
    }

    // ---------- builds against the ARDI stand-in ----------

    /// <summary>As the launcher does: the server goes into InterScene and "Virtual Environment" loads; runs until the builder is done.</summary>
    internal static OptimisedEnvBuild Build(ArdiStandIn server) {
        Program.HandOnServer("127.0.0.1:" + server.WebPort);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        OptimisedEnvBuild builder = GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>();
        Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return builder.LoadingComplete && builder.AllLoadingComplete; }, 3000));
        return builder;
    }

    static GameObject Asset(int id) {
        return Object.FindObjectsOfType<Identity>().First(i => i.ARDIID == id && i.GetComponent<SharedVariable>() != null || i.ARDIID == id && i.GetComponentInChildren<MeshFilter>() != null).gameObject;
    }

    // From the program's start the builder fetches the site and fills "Dynamic Object Base" with its assets:
    // Identity, the models (the Forklift from ASCII FBX, not a stand-in cube), colliders and the relationship links.
    [Fact]
    public void TheSiteIsBuiltUnderTheDynamicObjectBase() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            Build(server);
            Transform objectBase = GameObject.Find("Dynamic Object Base").transform;
            var ids = objectBase.GetComponentsInChildren<Identity>().Select(i => i.ARDIID).Distinct().OrderBy(i => i).ToArray();
            Assert.Equal(new[] { 2, 3, 4 }, ids);
            GameObject forklift = Asset(4);
            Assert.Equal("Forklift", forklift.name);
            Assert.Equal(6, forklift.GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.vertexCount));
            Assert.NotNull(forklift.GetComponentInChildren<Collider>());
            RelatedTo link = Asset(2).GetComponent<RelatedTo>();
            Assert.Equal("Pipe", link.Relationship);
            Assert.Same(Asset(3), link.Target);
        }
        finally { server.Stop(); }
    }

    // The system configuration becomes display modes and property displays: an analogue per MEASUREMENT, a digital per STATUS.
    [Fact]
    public void TheConfigurationGivesDisplayModesAndPropertyDisplays() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            Build(server);
            Assert.Contains("Temperature", DataCore.GetCore().GetComponent<DisplayModeBase>().DisplayModes.Select(d => d.Name));
            Assert.Contains("Running", DataCore.GetCore().GetComponent<DisplayModeBase>().DisplayModes.Select(d => d.Name));
            PropertyDisplay display = DataCore.GetCore().GetComponent<PropertyDisplay>();
            Assert.Equal("Temperature", display.Analogues.Single(a => a.ID == 3).Name);
            Assert.Contains(display.Digitals, d => d.ID == 4);
        }
        finally { server.Stop(); }
    }

    // The environment's levels (an SVG floor plan and a PLY survey) become LevelUI levels with meshes; the bounds set EnvironmentConstraints.
    [Fact]
    public void TheEnvironmentLevelsAreLoaded() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            Build(server);
            var levels = LevelUI.Instance.LevelDict;
            Assert.Equal(new[] { "Ground", "Survey" }, levels.Select(l => l.Name).OrderBy(n => n));
            Assert.Equal(LevelUI.LevelDetail.LayerType.vector, levels.Single(l => l.Name == "Ground").Style);
            foreach (var level in levels) Assert.True(level.Objects.Single().Obj.GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.vertexCount) > 0);
            Assert.Equal(40f, EnvironmentConstraints.Width);
            Assert.Equal(30f, EnvironmentConstraints.Height);
        }
        finally { server.Stop(); }
    }

    // A model is fetched once and cloned for another asset sharing it, and cached; the next load sends the cache's md5,
    // gets 304 Not Modified and builds the model from the cache.
    [Fact]
    public void ModelsAreClonedForSharedIdsAndReusedFromTheCache() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite(site => File.AppendAllText(Path.Combine(site, "assets.csv"), "5,Tank 2,1,1,20 10 0,0 0 0,1 1 1,\n"));
        try {
            Build(server);
            Assert.Equal(8, Asset(5).GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.vertexCount));   // the tank's 8-vertex OBJ
            string cached = Path.Combine(Application.persistentDataPath, "127.0.0.1_" + server.WebPort, "getobjectmodel", "1.obj");
            Assert.Equal(File.ReadAllText(Path.Combine(server.Folder, "models", "1.obj")), File.ReadAllText(cached));

            Build(server);
            Assert.Equal(8, Asset(2).GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.vertexCount));
        }
        finally { server.Stop(); }
    }

    // The scene's <value> elements become SharedVariables with their format and range, bound to their live codes.
    [Fact]
    public void AssetValuesBecomeSharedVariablesBoundToLiveCodes() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            Build(server);
            SharedVariable running = Asset(3).GetComponents<SharedVariable>().Single(v => v.Name == "Running");
            Assert.Equal("|0=Stopped|1=Running", running.Format);
            Assert.Equal("1", running.Value);
            SharedVariable temperature = Asset(2).GetComponents<SharedVariable>().Single(v => v.Name == "Temperature");
            Assert.Equal("{0:f2}°C", temperature.Format);
            Assert.Equal(100f, temperature.Maximum);
            var sources = DataCore.GetCore().GetComponent<DynamicServerSource>().DataList;
            Assert.Same(temperature, sources.Single(d => d.Source == "2:3:measurement").Prop.Single());
            Assert.Same(running, sources.Single(d => d.Source == "3:4:state").Prop.Single());
        }
        finally { server.Stop(); }
    }

    // The scene's <behaviours> become Dynamic* behaviours by reflection, their attributes copied to its fields: the
    // sample's Spin turns the pump, a Gradient (added here) puts a DisplayGradient over the tank's listed property.
    [Fact]
    public void XmlBehavioursAddTheirComponents() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite(site => File.AppendAllText(Path.Combine(site, "behaviours.csv"), "2,Gradient,axis=0,0,1;properties=Temperature\n"));
        try {
            Build(server);
            DynamicSpin.Spinner spin = Asset(3).GetComponent<DynamicSpin.Spinner>();
            Assert.Equal(30f, spin.RevsPerMinute);
            Assert.Equal(Vector3.forward, spin.Axis);
            DisplayGradient gradient = Asset(2).GetComponent<DisplayGradient>();
            Assert.Equal(new[] { "Temperature" }, gradient.Properties);
            Assert.Equal(Vector3.forward, gradient.Axis);
        }
        finally { server.Stop(); }
    }

    // An "achange" message on the live link rebuilds that one asset from the server (here moved) without reloading the scene.
    [Fact]
    public void AnAssetChangeMessageRebuildsThatAssetInPlace() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            OptimisedEnvBuild builder = Build(server);
            GameObject before = Asset(2);
            DynamicServerSource dss = DataCore.GetCore().GetComponent<DynamicServerSource>();
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return dss.Subscribed; }, 3000), "subscribed");
            string assets = Path.Combine(server.Folder, "assets.csv");
            File.WriteAllText(assets, File.ReadAllText(assets).Replace("2,Tank 1,1,1,10 10 0", "2,Tank 1,1,1,12 10 0"));
            server.PushMessage("achange", "2");
            int frames = 0;   // (the live link may subscribe afresh meanwhile, losing the message queued for the old subscription: send it again)
            Assert.True(EngineLoop.RunUntil(() => {
                Thread.Sleep(1);
                if (before != null && ++frames % 300 == 0) server.PushMessage("achange", "2");
                return before == null && Object.FindObjectsOfType<Identity>().Any(i => i.ARDIID == 2);
            }, 3000));
            GameObject after = Asset(2);
            Assert.Equal(new Vector3(12, 0, 10), after.transform.position);
            Assert.Equal(new[] { 2, 3, 4 }, Object.FindObjectsOfType<Identity>().Select(i => i.ARDIID).Distinct().OrderBy(i => i));
            Assert.Same(builder, GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>());
        }
        finally { server.Stop(); }
    }

    // Reloading around an asset hands it and the server on through InterScene and loads "Virtual Environment" again,
    // whose server connects to it with the asset ("#3") and whose new builder builds the site again.
    [Fact]
    public void ReloadAroundAnAssetLoadsTheSceneAgainWithIt() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            OptimisedEnvBuild first = Build(server);
            first.ReloadAround("3", "Pump 1");
            InterScene handOn = InterScene.Get();
            Assert.Equal(3, handOn.FocusAsset);
            Assert.Equal(3, handOn.AssetNumber);
            Assert.Equal("127.0.0.1:" + server.WebPort, handOn.ServerURL);
            OptimisedEnvBuild second = null;
            Assert.True(EngineLoop.RunUntil(() => {
                Thread.Sleep(1);
                second = GameObject.Find("Environment")?.GetComponent<OptimisedEnvBuild>();
                return second != null && second != first && second.LoadingComplete && second.AllLoadingComplete;
            }, 3000));
            Assert.Equal("127.0.0.1:" + server.WebPort + "#3", DataCore.GetCore().GetComponent<ARDIServer>().FullServerName);
            Assert.Equal(new[] { 2, 3, 4 }, Object.FindObjectsOfType<Identity>().Select(i => i.ARDIID).Distinct().OrderBy(i => i));
        }
        finally { server.Stop(); }
    }

    // The texture hub takes "/media/..." paths (and full URLs) on the connected server, starts at most SimDownloads
    // at a time and delivers each texture.
    [Fact]
    public void TheTextureHubDownloadsAtMostSimDownloadsAtATime() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite(site => {
            Directory.CreateDirectory(Path.Combine(site, "skins", "diffuse"));
            for (int i = 1; i <= 3; i++) File.WriteAllBytes(Path.Combine(site, "skins", "diffuse", i + ".png"), new Texture2D(i, 2).EncodeToPNG());
        });
        try {
            Build(server);
            TextureHub hub = DataCore.GetCore().GetComponent<TextureHub>();
            var requests = new[] { "/media/models/skins/diffuse/1.png", "/media/models/skins/diffuse/2.png",
                                   "http://127.0.0.1:" + server.WebPort + "/media/models/skins/diffuse/3.png" }.Select(hub.GetTexture).ToArray();
            EngineLoop.Step();
            Assert.Equal(new[] { true, true, false }, requests.Select(r => r.Texture.Loaded != TextureHub.TextureBank.TexStatus.unloaded).ToArray());   // two started
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return requests.All(r => r.Texture.Loaded == TextureHub.TextureBank.TexStatus.loaded); }, 600));
            Assert.Equal(new[] { 1, 2, 3 }, requests.Select(r => r.Texture.Tex.width));
        }
        finally { server.Stop(); }
    }

    // A ShowGrid behaviour draws the site grid as level "Grid" and gives assets their "Grid X/Y" virtual properties.
    [Fact]
    public void ShowGridDrawsTheGridAndLocatesAssetsOnIt() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite(site => File.AppendAllText(Path.Combine(site, "behaviours.csv"), "2,ShowGrid,cx=0;cy=0;xax=10;xay=0;yax=0;yay=10;scale=2;units=m\n"));
        try {
            Build(server);
            GridCreator grid = Object.FindObjectOfType<GridCreator>();
            Assert.True(grid.gameObject.activeInHierarchy);
            Assert.Contains(LevelUI.Instance.LevelDict, l => l.Name == "Grid" && l.Objects.Single().Obj == grid.gameObject);
            EngineLoop.Step();
            Assert.True(grid.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
            VProp[] at = DataCore.GetCore().GetComponent<GridLocation>().GetVProperty(Asset(3), 3);   // the pump at x 16, y 10
            Assert.Equal(new[] { "Grid X", "Grid Y" }, at.Select(p => p.Name));
            Assert.Equal(new[] { "20.0m", "32.0m" }, at.Select(p => p.Value));
        }
        finally { server.Stop(); }
    }

    // XML behaviours for markers, mesh colliders, repeats, shown properties and the flip marker add their parts;
    // a pinned property is in the scene's pins panel.
    [Fact]
    public void MarkerColliderRepeatAndShowPropertyBehavioursAddTheirParts() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite(site => File.AppendAllText(Path.Combine(site, "behaviours.csv"),
            "3,ShowSequenceMarkers,relationship=Pipe;frequency=1\n3,MeshCollider,\n2,RepeatChildren,\n4,ShowProperty,asset=2;property=3\n4,FlipForward,\n4,PinProperty,property=3:Running\n"));
        try {
            Build(server);
            Assert.Equal(new[] { "1", "2" }, new[] { Asset(3), Asset(2) }.Select(a => string.Join(",", a.GetComponentsInChildren<TextMesh>().Select(t => t.text).Distinct())));   // from the pump along the pipe
            GameObject pump = Asset(3);
            Assert.Equal(pump.GetComponentsInChildren<MeshFilter>().Length, pump.GetComponentsInChildren<MeshCollider>().Length);
            Assert.Empty(pump.GetComponentsInChildren<BoxCollider>());
            Assert.NotNull(Asset(2).GetComponent<FillStretched>());
            ShowPropertyInMode shown = Asset(4).GetComponent<ShowPropertyInMode>();
            Assert.Same(Asset(2), shown.Obj);
            Assert.Equal("Temperature", shown.Property.Name);
            Assert.NotNull(Asset(4).GetComponent<FlipFrontVector>());
            Assert.Same(pump.GetComponents<SharedVariable>().Single(v => v.Name == "Running"), PinnedUI.Pinnie.GetList().Single().Var);
        }
        finally { server.Stop(); }
    }

    // The environment-only build (its scene: the builder with the placement tool beside it) waits for the
    // collaboration link on DataCore to name the server, then loads environment 1 and object 1 from the legacy PHP API,
    // places the object in the environment and starts its placement. The start's --arcc names an ARCC server where none
    // answers, so the link falls back to LAN discovery (here on loopback), which names the stand-in's host and web port apart.
    [Fact]
    public void TheEnvironmentOnlyBuildLoadsOneObjectAndStartsPlacingIt() {
        Engine.Fresh();
        int discoveryPort = ArdiStandIn.FreePort();
        ArdiStandIn server = Engine.SampleSite(null, discoveryPort);
        string oldAddress = ARDI.AutoDiscoveryClient.BroadcastAddress;
        int oldPort = ARDI.AutoDiscoveryClient.DiscoveryPort;
        try {
            ARDI.AutoDiscoveryClient.BroadcastAddress = "127.0.0.1";
            ARDI.AutoDiscoveryClient.DiscoveryPort = ArdiStandIn.FreePort();   // nothing answers there
            Scenes.ArccAddress = "127.0.0.2";
            EnvOnlyBuild builder;
            try { builder = InItsScene<EnvOnlyBuild>(server, Scenes.EnvironmentOnly); } finally { Scenes.ArccAddress = ""; }
            DynamicObjectPlacement placement = builder.GetComponent<DynamicObjectPlacement>();
            EngineLoop.RunFrames(3);
            Assert.Null(placement.ToPosition);   // no server yet

            ARDI.AutoDiscoveryClient.DiscoveryPort = discoveryPort;   // the stand-in answers the link's next scan
            // (the two downloads run side by side; frames 200 ms apart let both land before the next frame, which resumes the environment's first)
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(200); return placement.IsPositioning; }, 300));
            GameObject environment = placement.ToPosition.transform.parent.gameObject;
            Assert.Equal(OBJCreator.CreateFromText(File.ReadAllText(Path.Combine(server.Folder, "models", "env1.obj")), "Environment", false).GetComponent<MeshFilter>().sharedMesh.vertexCount,
                         environment.GetComponent<MeshFilter>().sharedMesh.vertexCount);   // env1.obj, the floor
            Assert.Equal(12, placement.ToPosition.GetComponent<MeshFilter>().sharedMesh.triangles.Length / 3);   // object 1, the tank cube
            Assert.NotNull(placement.ToPosition.GetComponent<BoxCollider>());
        }
        finally {
            server.Stop();
            ARDI.AutoDiscoveryClient.BroadcastAddress = oldAddress;
            ARDI.AutoDiscoveryClient.DiscoveryPort = oldPort;
        }
    }

    // The training builder, in its scene in place of the optimised one (the same server hand-on and the same
    // DataCore managers), builds the site's assets with their models; an asset on a model the server lacks gets a cube.
    [Fact]
    public void TheTrainingBuilderBuildsTheSite() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite(site => File.AppendAllText(Path.Combine(site, "assets.csv"), "6,Spare Valve,1,9,30 30 0,0 0 0,1 1 1,\n"));
        try {
            TrainingEnvBuild builder = InItsScene<TrainingEnvBuild>(server, Scenes.TrainingEnvironment);
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return Object.FindObjectsOfType<Identity>().Select(i => i.ARDIID).Distinct().Count() >= 4; }, 3000));
            Assert.Same(builder, Object.FindObjectOfType<TrainingEnvBuild>());   // built in this scene, by this builder
            Assert.Equal(6, Asset(4).GetComponentsInChildren<MeshFilter>().Sum(f => f.sharedMesh.vertexCount));   // the Forklift's ASCII FBX
            Assert.Equal(new[] { 2, 3, 4, 6 }, Object.FindObjectsOfType<Identity>().Select(i => i.ARDIID).Distinct().OrderBy(i => i));
        }
        finally { server.Stop(); }
    }

    // The builder's scene, linked to the stand-in by the program's server hand-on: its builder on "Environment".
    static T InItsScene<T>(ArdiStandIn server, string scene) where T : Component {
        Program.HandOnServer("127.0.0.1:" + server.WebPort);
        EngineLoop.LoadSceneNow(scene);
        return GameObject.Find("Environment").GetComponent<T>();
    }

    // The legacy builders take OBJ models only, so the Forklift gets an OBJ (a copy of the tank's); the full builder asks
    // environment 3's model (hard-coded), here a copy of environment 1's floor. A data-only asset (no model) comes first.
    static ArdiStandIn LegacySite() {
        return Engine.SampleSite(site => {
            File.Copy(Path.Combine(site, "models", "1.obj"), Path.Combine(site, "models", "4.obj"));
            File.Copy(Path.Combine(site, "models", "env1.obj"), Path.Combine(site, "models", "env3.obj"));
            string[] assets = File.ReadAllLines(Path.Combine(site, "assets.csv"));
            File.WriteAllLines(Path.Combine(site, "assets.csv"), assets.Take(1).Concat(new[] { "5,Gauge Board,1,,1 1 0,0 0 0,1 1 1," }).Concat(assets.Skip(1)));
        });
    }

    // Runs the frames until done, telling whether the builder's progress bar ("Downloading Objects ( n / total )") was shown.
    static bool ProgressShownUntil(System.Func<bool> done) {
        bool shown = false;
        Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); shown |= GUI.DrawnLabels.Any(l => l.Value.StartsWith("Downloading Objects")); return done(); }, 3000));
        return shown;
    }

    // The legacy full builder, in its scene in place of the optimised one, builds the OBJ floor and places the environment's assets
    // on it from getall.php: model, position and scale, values, the pipe between tank and pump, the tank's alert.
    [Fact]
    public void TheLegacyFullBuilderBuildsTheSiteFromThePhpApi() {
        Engine.Fresh();
        ArdiStandIn server = LegacySite();
        File.AppendAllText(Path.Combine(server.Folder, "assets.csv"), "6,Tank 2,1,1,20 10 0,0 0 0,1 1 1,\n");   // the tank's model again
        try {
            FullEnvBuild builder = InItsScene<FullEnvBuild>(server, Scenes.FullEnvironment);
            Assert.True(ProgressShownUntil(() => !builder.IsLoading));
            GameObject tank = Asset(2), pump = Asset(3), floor = tank.transform.parent.gameObject;
            Assert.Equal(2, floor.GetComponent<MeshCollider>().sharedMesh.triangles.Length / 3);   // env3.obj, the floor
            Assert.Equal(new[] { 2, 3, 4, 6 }, floor.GetComponentsInChildren<Identity>().Select(i => i.ARDIID).OrderBy(i => i));   // each placeholder cube replaced by its model, a shared model unconfigured
            Assert.Equal(12, Triangles(Asset(6)));
            Assert.Equal(12, Triangles(tank));
            Assert.Equal(new Vector3(10, 10, 0), tank.transform.localPosition);
            Assert.Equal(new Vector3(2, 2, 3), tank.transform.localScale);
            SharedVariable running = pump.GetComponents<SharedVariable>().Single(v => v.Name == "Running");
            Assert.Equal(new[] { "1", "|0=Stopped|1=Running" }, new[] { running.Value, running.Format });
            Assert.Same(pump, tank.GetComponent<RelatedTo>().Target);
            Assert.Equal("High Temperature", tank.GetComponent<DigitalAlarmResponse>().AlarmName);
        }
        finally { server.Stop(); }
    }

    // The legacy dynamic builder (in its scene, with the relationship walker's layout manager on DataCore) builds the
    // environment's assets from getdedetail.php with their OBJ models and live values, then their links, alerts and tags.
    [Fact]
    public void TheLegacyDynamicBuilderBuildsTheSiteFromThePhpApi() {
        Engine.Fresh();
        ArdiStandIn server = LegacySite();
        try {
            DynamicEnvBuild builder = InItsScene<DynamicEnvBuild>(server, Scenes.DynamicEnvironment);
            Assert.True(ProgressShownUntil(() => !builder.IsLoading && Object.FindObjectOfType<Tagged>() != null && Object.FindObjectOfType<DigitalAlarmResponse>() != null));
            GameObject tank = Asset(2), pump = Asset(3);
            Assert.Equal(new[] { 2, 3, 4, 5 }, builder.Created.Select(o => o.ID).OrderBy(i => i));   // the data-only one a marker
            Assert.True(builder.Created.All(o => o.G.activeSelf && o.G.transform.parent.name == "Dynamic Object Base"));
            Assert.Equal(12, Triangles(Asset(4)));   // its OBJ model
            SharedVariable temperature = pump.GetComponents<SharedVariable>().Single(v => v.Name == "Temperature");
            Assert.Equal(new[] { "35.2", "{0:f2}°C" }, new[] { temperature.Value, temperature.Format });
            Assert.Same(pump, tank.GetComponent<RelatedTo>().Target);
            Assert.Equal("High Temperature", tank.GetComponent<DigitalAlarmResponse>().AlarmName);
            Assert.Contains("Storage", tank.GetComponent<Tagged>().Tags);
        }
        finally { server.Stop(); }
    }
}
