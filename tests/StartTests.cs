/*
 * Runs the program's start through Program.Main and the scene loader, then checks what the loaded
 * scene built: the DataCore object, the frame-rate cap, the frame count and the server details.
 * Every test calls Engine.Fresh first, so frame counts and scene state begin anew. A Recorder
 * added on scene load traces the order of Start and Update calls and ends the loop by quitting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ArdiServer;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

public partial class StartTests {
    class Recorder : MonoBehaviour {
        /// <summary>
        /// Static and shared by every Recorder, so a test must clear it before the run.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();
        public int QuitAtFrame = -1;
        void Start() { Calls.Add("Start"); }
        void Update() { Calls.Add("Update"); if (Time.frameCount == QuitAtFrame) Application.Quit(); }
    }

    [Fact]
    public void TenFramesBuildTheSceneFindTheCoreAndApplyTheFpsCap() {
        Engine.Fresh();
        // Set to -1 first so that the 60 asserted later can only come from the program's start.
        Application.targetFrameRate = -1;
        Assert.Equal(0, Program.Main(new[] { "--frames", "10", "--server", "127.0.0.1:8090" }));
        GameObject core = DataCore.GetCore();
        Assert.Equal("DataCore", core.name);
        Assert.Equal(60, Application.targetFrameRate);
        Assert.Equal(10, Time.frameCount);
        Assert.Equal("127.0.0.1:8090", core.GetComponent<ARDIServer>().FullServerName);   // the server took InterScene's details
        Assert.Same(Camera.main.gameObject, GameObject.FindWithTag("MainCamera"));
    }

    [Fact]
    public void StartRunsOnceBeforeTheFirstUpdateAndQuitEndsTheLoop() {
        Engine.Fresh();
        Recorder.Calls.Clear();
        // The recorder is added at scene load because DataCore exists only from then on; quitting
        // at frame 3 gives one Start and three Updates.
        UnityAction<Scene, LoadSceneMode> addRecorder = (scene, mode) => DataCore.GetCore().AddComponent<Recorder>().QuitAtFrame = 3;
        SceneManager.sceneLoaded += addRecorder;
        try { Assert.Equal(0, Program.Main(new string[0])); }
        finally { SceneManager.sceneLoaded -= addRecorder; }
        Assert.True(EngineLoop.QuitRequested);
        Assert.Equal(3, Time.frameCount);
        Assert.Equal(new[] { "Start", "Update", "Update", "Update" }, Recorder.Calls);
    }

    [Fact]
    public void StartWithTheSampleSiteConnectsAndBuildsItsAssets() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
            int[] ids = Engine.SampleAssetIds();
            Assert.True(DataCore.GetCore().GetComponent<ARDIServer>().Connected);
            Assert.Equal(new[] { 2, 3, 4 }, ids);   // Tank 1, Pump 1 and the Forklift of the sample's assets.csv
        }
        finally { server.Stop(); }
    }
}
