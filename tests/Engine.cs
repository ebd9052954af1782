// Shared set-up: the engine stand-in is one static world, so tests run one at a time, each from a fresh loop.
using System.IO;
using System.Runtime.CompilerServices;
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
        Application.RootFolder = Path.Combine(Path.GetTempPath(), "ve-tests-" + Path.GetRandomFileName());
        Scenes.Register();
    }

    /// <summary>A copy of the stand-in's sample site (stubs/ArdiServer/sample) in a new folder, edited by the test,
    /// served on a free port.</summary>
    public static ArdiStandIn SampleSite(System.Action<string> edit = null) {
        string site = Path.Combine(Path.GetTempPath(), "ardi-site-" + Path.GetRandomFileName());
        string sample = Path.Combine(Path.GetDirectoryName(Here()), "..", "stubs", "ArdiServer", "sample");
        foreach (string f in Directory.GetFiles(sample, "*", SearchOption.AllDirectories)) {
            string to = Path.Combine(site, f.Substring(sample.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        edit?.Invoke(site);
        var server = new ArdiStandIn(site, ArdiStandIn.FreePort());
        server.Start();
        return server;
    }

    static string Here([CallerFilePath] string path = "") { return path; }

    /// <summary>The Virtual Environment scene with its server link on DataCore pointed at the stand-in's web and
    /// live-data ports before it starts (so it never connects, and never asks for the licence).</summary>
    public static ARDIServer SceneLink(ArdiStandIn server) {
        Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        var ardi = DataCore.GetCore().GetComponent<ARDIServer>();
        ardi.Passive = true;
        ardi.WebServerURL = "127.0.0.1:" + server.WebPort;
        ardi.WebPortNumber = server.WebPort;
        ardi.SubscriptionPortNumber = server.DataPort;
        EngineLoop.RunFrames(1);
        return ardi;
    }
}
