using System.IO;
using System.Linq;
using System.Threading;
using ArdiServer;
using UnityEngine;
using Xunit;

public partial class DisplayTests {
    // From the start: the builder asks which properties have server-side data; a configured mode is marked for it
    // and one the configuration lacks joins "Others"; switching to the marked mode fetches the tank's per-vertex values
    // (coloured where the importer mapped the mesh's vertices, as for a PLY scan: AdditionalDataColoursAMeshPerVertex).
    [Fact]
    public void TheBuilderMarksModesWithAdditionalDataAndTheModeFetchesThem() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite(site => {
            // Asset 2 gets eight Temperature values, 1 to 8, which the tank's vertex map must hold
            // in that order.
            File.WriteAllText(Path.Combine(site, "vertexvalues.csv"), "property,asset,values\nTemperature,2,1,2,3,4,5,6,7,8\n");
            // Dust belongs to asset 3 and is not a configured mode, so it must end up under
            // "Others".
            File.WriteAllText(Path.Combine(site, "additional.csv"), "property,asset,propname,value,units\nDust,3,Dust,4,mg\n");
        });
        try {
            Program.HandOnServer("127.0.0.1:" + server.WebPort);
            EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
            OptimisedEnvBuild builder = GameObject.Find("Environment").GetComponent<OptimisedEnvBuild>();
            DisplayModeBase dmb = DataCore.GetCore().GetComponent<DisplayModeBase>();
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return builder.AllLoadingComplete && !builder.Running.Contains("LoadAdditionalData") && dmb.DisplayModes != null && dmb.DisplayModes.Any(d => d.Name == "Dust"); }, 3000));
            Assert.True(dmb.DisplayModes.Single(d => d.Name == "Temperature").AdditionalData);
            Assert.Contains("Dust", dmb.DisplayModes.Single(d => d.Name == "Others").SubModes);

            dmb.ModeName = "Temperature";
            // Only an asset-2 object with a mesh below it can take per-vertex values.
            GameObject tank = Object.FindObjectsOfType<Identity>().First(i => i.ARDIID == 2 && i.GetComponentInChildren<MeshFilter>() != null).gameObject;
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return tank.GetComponent<StaticMeshDataDisplay>() != null; }, 3000));
            Assert.Equal(new[] { 1f, 2f, 3f, 4f, 5f, 6f, 7f, 8f }, tank.GetComponent<DisplayModeVertexMaps>().Maps.Single().Values);
        }
        finally { server.Stop(); }
    }
}
