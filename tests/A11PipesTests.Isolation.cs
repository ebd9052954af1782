using System.Linq;
using System.Threading;
using ArdiServer;
using UnityEngine;
using Xunit;

public partial class A11PipesTests {
    /// <summary>As the launcher does: the server goes into InterScene and "Virtual Environment" loads; runs until the
    /// optimised builder is done.</summary>
    static OptimisedEnvBuild BuiltScene(ArdiStandIn server) {
        Program.HandOnServer("127.0.0.1:" + server.WebPort);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        OptimisedEnvBuild builder = GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>();
        Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return builder.LoadingComplete && builder.AllLoadingComplete; }, 3000));
        EngineLoop.RunFrames(2);
        return builder;
    }

    // A11.4: the sample's pipe is an energy type and the pump isolates it: the builder gives the piped assets "Show
    // Isolation Points", which on the tank walks its pipe link (the builder's link from the tank, Forwards off) and marks
    // the pump.
    [Fact]
    public void ShowIsolationOnABuiltAssetMarksTheIsolationPointUpstream() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            BuiltScene(server);
            ShowIsolation[] shows = Object.FindObjectsOfType<ShowIsolation>();
            ShowIsolation tank = shows.Single(s => s.GetComponent<Identity>().ARDIID == 2);
            Assert.Equal("Show Isolation Points", tank.Name);
            GameObject pump = shows.Single(s => s.GetComponent<Identity>().ARDIID == 3).gameObject;
            Assert.Equal("Pipe", pump.GetComponent<IsolationPoint>().Relationship);

            tank.Interact(null);
            Alerter mark = pump.GetComponent<Alerter>();
            Assert.Equal("Pipe Isolation Point", mark.Name);
            Escapable.Escape();
            EngineLoop.RunFrames(1);
            Assert.Null(pump.GetComponent<Alerter>());
        }
        finally { server.Stop(); }
    }
}
