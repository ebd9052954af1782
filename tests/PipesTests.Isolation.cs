using System.Linq;
using ArdiServer;
using UnityEngine;
using Xunit;

public partial class PipesTests {
    /// <summary>As the launcher does (EnvironmentTests' Build): the server goes into InterScene and "Virtual Environment" loads; runs
    /// until the optimised builder is done, and two frames more.</summary>
    static OptimisedEnvBuild BuiltScene(ArdiStandIn server) {
        OptimisedEnvBuild builder = EnvironmentTests.Build(server);
        // Two frames after the build finishes, so that its last setup is in place before the test
        // looks for Show Isolation.
        EngineLoop.RunFrames(2);
        return builder;
    }

    // The sample's pipe is an energy type and the pump isolates it: the builder gives the piped assets "Show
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

            // No frame runs between Interact and the check, so the pump's mark must be placed
            // within Interact itself.
            tank.Interact(null);
            Alerter mark = pump.GetComponent<Alerter>();
            Assert.Equal("Pipe Isolation Point", mark.Name);
            Engine.Press(KeyCode.Escape);
            // One frame after Esc is enough for the pump's Alerter to be removed.
            EngineLoop.RunFrames(1);
            Assert.Null(pump.GetComponent<Alerter>());
        }
        finally { server.Stop(); }
    }
}
