using System.Linq;
using ArdiServer;
using UnityEngine;
using Xunit;

// Relationship parts on the sample site as the program builds it (the launcher hands the server on).
public partial class A11PipesTests {
    /// <summary>The sample site served and built as the program builds it; the caller stops the server.</summary>
    static ArdiStandIn BuiltSampleSite() {
        Engine.Fresh(0.1f);
        ArdiStandIn site = Engine.SampleSite();
        Program.HandOnServer("127.0.0.1:" + site.WebPort);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        OptimisedEnvBuild builder = GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>();
        if (!EngineLoop.RunUntil(() => { System.Threading.Thread.Sleep(1); return builder.LoadingComplete && builder.AllLoadingComplete; }, 3000)) {
            site.Stop();
            Assert.Fail("the site was not built");
        }
        return site;
    }

    static GameObject BuiltAsset(string name) {
        return Object.FindObjectsOfType<Identity>().First(i => i.Name == name).gameObject;
    }

    [Fact]
    public void TheSitesEnergyPipeGivesItsAssetsShowIsolationWhichMarksThePumpThatIsolatesIt() {
        ArdiStandIn site = BuiltSampleSite();
        try {
            GameObject tank = BuiltAsset("Tank 1"), pump = BuiltAsset("Pump 1");
            Assert.Equal("Pipe", pump.GetComponent<IsolationPoint>().Relationship);
            ShowIsolation show = tank.GetComponent<ShowIsolation>();
            Assert.Equal("Show Isolation Points", show.Name);
            show.Interact(null);
            EngineLoop.RunFrames(1);
            Assert.Equal("Pipe Isolation Point", pump.GetComponent<Alerter>().Name);
            Escapable.Escape();
            EngineLoop.RunFrames(1);
            Assert.Null(pump.GetComponent<Alerter>());
        } finally { site.Stop(); }
    }
}
