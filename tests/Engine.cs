// Shared set-up: the engine stand-in is one static world, so tests run one at a time, each from a fresh loop.
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using ArdiServer;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Engine {
    /// <summary>A fresh world: no objects, time at zero, frames of the given length, files under a new folder.</summary>
    public static void Fresh(float frameTime = 1f / 60f) {
        EngineLoop.Reset();
        EngineLoop.RealTime = false;
        EngineLoop.FrameTime = frameTime;
        // A new random folder per test keeps files written by earlier tests out of this one.
        Application.RootFolder = Path.Combine(Path.GetTempPath(), "ve-tests-" + Path.GetRandomFileName());
        Scenes.Register();
        VRControls.VRPanelHit = false;   // the project's statics as at the program's start (a VR laser's last frame leaves it set)
        var cast = BindingFlags.NonPublic | BindingFlags.Static;
        // These private statics are reached by name through reflection; if a field is renamed,
        // GetField returns null and this line throws.
        typeof(InteriorRaycast).GetField("CastTime", cast).SetValue(null, -1f);
        typeof(InteriorRaycast).GetField("DMB", cast).SetValue(null, null);
    }

    /// <summary>A copy of the stand-in's sample site (stubs/ArdiServer/sample) in a new folder, edited by the test,
    /// served on a free port (answering LAN discovery on discoveryPort, when given).</summary>
    public static ArdiStandIn SampleSite(System.Action<string> edit = null, int discoveryPort = 0) {
        string site = Path.Combine(Path.GetTempPath(), "ardi-site-" + Path.GetRandomFileName());
        string sample = Path.Combine(Path.GetDirectoryName(Here()), "..", "stubs", "ArdiServer", "sample");
        foreach (string f in Directory.GetFiles(sample, "*", SearchOption.AllDirectories)) {
            // Dropping the sample folder's length plus one separator leaves each file's path
            // relative to the sample, so subfolders are rebuilt under the new site.
            string to = Path.Combine(site, f.Substring(sample.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        edit?.Invoke(site);
        var server = new ArdiStandIn(site, ArdiStandIn.FreePort(), 0, discoveryPort);
        server.Start();
        return server;
    }

    /// <summary>A tiny OBJ: object A (two triangles), "Tip" (a single face, so an anchor), B (one triangle).</summary>
    public const string ObjText = "o A\nv 0 0 0\nv 1 0 0\nv 1 1 0\nv 0 1 0\nvn 0 0 1\nf 1//1 2//1 3//1\nf 1//1 3//1 4//1\n" +
                                  "o Tip\nv 0 0 2\nv 1 0 2\nv 0 1 2\nf 5//1 6//1 7//1\no B\nv 0 0 1\nv 1 0 1\nv 1 1 1\nf 8//1 9//1 10//1\n";

    /// <summary>A tiny ASCII FBX (6.1) with a take: part "Slide" (under "Base", one triangle each) is keyed from X 0 to
    /// X 4 over the take's one second of reference time; "Slide" leaves out its default Lcl Rotation.</summary>
    public static readonly string FbxWithTake = string.Join("\n", new[] {
        "; FBX 6.1.0 project file", "FBXHeaderExtension:  {", "\tFBXVersion: 6100", "}", "Objects:  {",
        "\tModel: \"Model::Base\", \"Mesh\" {", "\t\tVertices: 0,0,0,1,0,0,1,1,0", "\t\tPolygonVertexIndex: 0,1,-3", "\t\tProperties60:  {",
        "\t\t\tProperty: \"Lcl Scaling\", \"Lcl Scaling\", \"A+\",1,1,1", "\t\t}", "\t}",
        "\tModel: \"Model::Slide\", \"Mesh\" {", "\t\tVertices: 0,0,0,1,0,0,1,1,0", "\t\tPolygonVertexIndex: 0,1,-3", "\t\tProperties60:  {",
        "\t\t\tProperty: \"Lcl Translation\", \"Lcl Translation\", \"A+\",0,0,0",
        "\t\t\tProperty: \"Lcl Scaling\", \"Lcl Scaling\", \"A+\",1,1,1", "\t\t}", "\t}", "}",
        "Connections:  {", "\tConnect: \"OO\", \"Model::Slide\", \"Model::Base\"", "}",
        "Takes:  {", "\tCurrent: \"Take 001\"", "\tTake: \"Take 001\" {", "\t\tReferenceTime: 0,46186158000",
        "\t\tModel: \"Model::Slide\" {", "\t\t\tChannel: \"Transform\" {", "\t\t\t\tChannel: \"T\" {", "\t\t\t\t\tChannel: \"X\" {",
        "\t\t\t\t\t\tDefault: 0", "\t\t\t\t\t\tKeyCount: 2", "\t\t\t\t\t\tKey: 0,0,L,46186158000,4,L",
        "\t\t\t\t\t}", "\t\t\t\t}", "\t\t\t}", "\t\t}", "\t}", "}" });

    /// <summary>Runs the loop until the scene has built the sample site's three assets; their ARDI ids, in order.</summary>
    public static int[] SampleAssetIds() {
        int[] ids = { };
        Assert.True(EngineLoop.RunUntil(() => {
            Thread.Sleep(1);
            // Distinct is needed because several objects can carry the same ARDI id, and only
            // three different ids count as the three assets.
            ids = Object.FindObjectsOfType<Identity>().Select(i => i.ARDIID).Distinct().OrderBy(i => i).ToArray();
            return ids.Length >= 3;
        }, 20000));
        return ids;
    }

    /// <summary>
    /// The compiler fills in this source file's own path, so the sample is found from the source
    /// tree rather than from the build output folder.
    /// </summary>
    static string Here([CallerFilePath] string path = "") { return path; }

    /// <summary>The Virtual Environment scene (or a variant of it) with its server link on DataCore pointed at the stand-in's web and
    /// live-data ports before it starts (so it never connects, and never asks for the licence).</summary>
    public static ARDIServer SceneLink(ArdiStandIn server, string scene = Scenes.VirtualEnvironment) {
        // Frames of 0.1 s mean ten frames advance one second of engine time.
        Fresh(0.1f);
        EngineLoop.LoadSceneNow(scene);
        var ardi = DataCore.GetCore().GetComponent<ARDIServer>();
        ardi.Passive = true;
        ardi.WebServerURL = "127.0.0.1:" + server.WebPort;
        ardi.WebPortNumber = server.WebPort;
        ardi.SubscriptionPortNumber = server.DataPort;
        // The first frame runs only after all four settings are made, so the link starts with them
        // already in place.
        EngineLoop.RunFrames(1);
        return ardi;
    }

    /// <summary>The user presses the key for one frame and lets it go (a frame).</summary>
    public static void Press(KeyCode key) {
        Input.SetKey(key, true);
        EngineLoop.RunFrames(1);
        // The release frame lets the next step start with the key up.
        Input.SetKey(key, false);
        EngineLoop.RunFrames(1);
    }
}
