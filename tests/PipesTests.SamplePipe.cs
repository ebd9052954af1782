using System.IO;
using System.Linq;
using System.Threading;
using ArdiServer;
using UnityEngine;
using Xunit;

public partial class PipesTests {
    // Clicks the middle of the asset (pick the point, then fix its size), then the connection panel's Continue.
    static void PickEnd(EditorMode editor, GameObject asset) {
        EngineLoop.RunFrames(130);   // the view has flown to the asset
        Input.mousePosition = Camera.main.WorldToScreenPoint(asset.GetComponentInChildren<Renderer>().bounds.center);
        // The first click picks the point and the second fixes its size. Each press and release is
        // a frame apart.
        for (int click = 0; click < 2; click++) {
            EngineLoop.RunFrames(1);
            Input.SetMouseButton(0, true); EngineLoop.RunFrames(1); Input.SetMouseButton(0, false); EngineLoop.RunFrames(1);
        }
        editor.ConnectEditor.Continue();
        EngineLoop.RunFrames(2);
    }

    // From the start on the sample, the tank's "Pipes" button offers its physical relationship to the pump;
    // the connection editor takes a point on each, the new pipe gets the pipe editor's handles and is saved to the server.
    [Fact]
    public void ThePipesButtonLaysTheSamplesPipeBetweenPickedPointsAndSavesIt() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            BuiltScene(server);
            GameObject tank = Object.FindObjectsOfType<RelatedTo>().First(r => r.GetComponent<Identity>().ARDIID == 2).gameObject;
            GameObject pump = Object.FindObjectsOfType<RelatedTo>().First(r => r.GetComponent<Identity>().ARDIID == 3).gameObject;
            EditorMode editor = Camera.main.GetComponent<EditorMode>();
            VEMouseUI.Instance.Select(tank);
            editor.SetMode(EditorMode.EditingMode.Translate);   // the editor takes the selection
            EngineLoop.RunFrames(1);
            // The tank is selected again now that the editor is in Translate, and the Pipes button
            // acts on that selection.
            VEMouseUI.Instance.Select(tank);
            EngineLoop.RunFrames(1);
            editor.PipeButton.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            // The menu row is matched by its label: the relationship, then the asset's name.
            PopupMenuButton pick = editor.PopupMenu.GetComponentsInChildren<PopupMenuButton>().Single(b => b.GetComponentInChildren<UnityEngine.UI.Text>().text == "Pipe: Pump 1");
            pick.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(editor.ConnectEditor.enabled && editor.ConnectEditor.ConnectionUI.activeSelf);

            PickEnd(editor, tank);
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return editor.ConnectingPipes == EditorMode.ConnectingPipesState.Endpoint; }, 1000));
            PickEnd(editor, pump);
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return editor.ConnectingPipes == EditorMode.ConnectingPipesState.Inactive; }, 1000));
            PipeSystem.PipeSystem_Superpipe pipe = editor.Pipes.Pipe;
            Assert.Equal("Tank 1 Pipe", pipe.name);
            Assert.Equal(4, editor.Pipes.ControlPointLinks.Count);   // a handle on each control point
            Assert.Same(pump.GetComponent<Identity>(), pipe.PipeEnd.GetComponent<PipeSystem.PipeSystem_SuperpipeElement>().ConnectedAssetID);

            editor.SavePipe();
            // The file is named by asset ID and relationship ID. The tank is 2, just as asset 7
            // and relationship 5 give 7_5 below.
            string saved = Path.Combine(server.Folder, "pipes", "2_1.txt");
            // The test waits on all four lines as well as on the file, so it never reads the file
            // half written.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return File.Exists(saved) && File.ReadAllLines(saved).Length == 4; }, 5000));
            // The first line is the asset record: "a", then the tank's ID.
            Assert.StartsWith("a,2,", File.ReadAllLines(saved)[0]);
        }
        finally { server.Stop(); }
    }
}
