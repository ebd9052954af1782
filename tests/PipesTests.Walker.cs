using System.IO;
using System.Linq;
using System.Threading;
using ArdiServer;
using UnityEngine;
using Xunit;

public partial class PipesTests {
    // The walker's legacy builder takes OBJ models only: the Forklift gets a copy of the tank's.
    static DynamicEnvBuild Walker(ArdiStandIn server) {
        Program.HandOnServer("127.0.0.1:" + server.WebPort);
        EngineLoop.LoadSceneNow(Scenes.DynamicEnvironment);
        DynamicEnvBuild builder = GameObject.Find("Environment").GetComponent<DynamicEnvBuild>();
        Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return !builder.IsLoading && builder.Created.Count == 3; }, 3000));
        EngineLoop.RunFrames(2);
        return builder;
    }

    // The dynamic environment's builder gives each built asset "Focus"; focusing the tank lays the pump it pipes to
    // out beside it, with the wheel on the tank.
    [Fact]
    public void TheWalkerSceneFocusesABuiltAssetAndLaysItsRelatedAssetsOut() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite(site => File.Copy(Path.Combine(site, "models", "1.obj"), Path.Combine(site, "models", "4.obj")));
        try {
            DynamicEnvBuild builder = Walker(server);
            GameObject tank = builder.Created.Single(o => o.ID == 2).G, pump = builder.Created.Single(o => o.ID == 3).G;
            tank.GetComponent<FocusOnDynamic>().Interact(null);
            GameObject wheel = DataCore.GetCore().GetComponent<DynamicLayoutManager>().Centerpiece;
            // Focusing places the wheel on the focused asset.
            Assert.Equal(tank.transform.position, wheel.transform.position);
            Transform pipe = wheel.transform.Find("Pipe");   // the wheel offers the tank's relationship
            pipe.Find("Name").GetComponent<ChangeRelInteraction>().Interact(null);
            // Once Pipe is chosen, the pump is laid out 6 units along x from the tank.
            Assert.Equal(6f, pump.transform.position.x - tank.transform.position.x, 3);
            Assert.NotEmpty(DataCore.GetCore().GetComponent<RelationshipVis>().Links);
        }
        finally { server.Stop(); }
    }

    // The walker's builder gives the related assets "Show Related Objects", which draws the pipe to the pump and
    // lists the tank's relationships; shown again on the pump, the list (its row template hidden by then) lists the pump's.
    [Fact]
    public void ShowRelatedOnAWalkerBuiltAssetDrawsItsPipe() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite(site => File.Copy(Path.Combine(site, "models", "1.obj"), Path.Combine(site, "models", "4.obj")));
        try {
            DynamicEnvBuild builder = Walker(server);
            GameObject tank = builder.Created.Single(o => o.ID == 2).G, pump = builder.Created.Single(o => o.ID == 3).G;
            RelationshipVis vis = DataCore.GetCore().GetComponent<RelationshipVis>();
            tank.GetComponent<ShowRelated>().Interact(null);
            EngineLoop.RunFrames(2);
            Assert.Equal("Pipe Link", vis.Links.Single().name);
            // The list's rows are siblings of its button template, each named after its
            // relationship.
            Assert.NotNull(vis.RelList.ButtonTemplate.transform.parent.Find("Pipe"));
            // The first show is cleared, so the pump's list is built from empty.
            Escapable.Escape();
            EngineLoop.RunFrames(2);
            pump.GetComponent<ShowRelated>().Interact(null);
            EngineLoop.RunFrames(2);
            Transform row = vis.RelList.ButtonTemplate.transform.parent.Find("Pipe");
            // The row must be active even though the template it came from is hidden by then.
            Assert.True(row.gameObject.activeSelf);
            Assert.Equal("Pipe", row.GetComponentInChildren<UnityEngine.UI.Text>().text);
        }
        finally { server.Stop(); }
    }
}
