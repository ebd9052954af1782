// The second layout editor (EditorTwo) as its scene variant holds it.
using System.Threading;
using ArdiServer;
using UnityEngine;
using Xunit;

public partial class EditingTests {
    // The second editor: a click selects an asset, a second zooms the view onto it; the arrow keys then move it
    // (Move is the first tweak) and its new place is saved to the server.
    [Fact]
    public void SecondEditorSelectsZoomsMovesAndSavesAnAsset() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            StartScene(server, Scenes.LayoutEditor);
            // This scene is given a longer wait (20000) for the build than the main scene.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return Asset(3).GetComponent<Collider>() != null; }, 20000));
            DataCore.GetCore().GetComponent<OrbitalAttract>().ToggleIdleTrigger(true);
            EngineLoop.RunFrames(600);   // the view's opening flight over the site ends
            GameObject pump = Asset(3);
            Vector3 from = pump.transform.position;
            Vector3 at = Camera.main.WorldToScreenPoint(pump.GetComponent<Collider>().bounds.center);
            ClickScreen(at);
            // The second click on the same point zooms onto the asset the first click selected.
            ClickScreen(at);
            Transform rig = Camera.main.transform.parent;
            // The zoom shows as the main camera's parent standing on the asset's position.
            Assert.True(Vector3.Distance(rig.position, from) < 0.01f);   // zoomed onto the asset
            // The axis is held for 10 frames and then released, so the move is more than 0.4
            // units.
            Input.SetAxis("Horizontal", 1f);
            EngineLoop.RunFrames(10);
            Input.SetAxis("Horizontal", 0f);
            Assert.True(Vector3.Distance(from, pump.transform.position) > 0.4f);
            string[] row = null;
            // The sample's table puts the pump at "16 10 0", so any other value in column 4 means
            // the move was saved.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); row = SavedRow(server, 3); return row != null && row[4] != "16 10 0"; }, 2000));
            // The numbers are parsed with InvariantCulture because the row is always written with
            // '.' as the decimal point.
            Assert.Equal(pump.transform.position.x, float.Parse(row[4].Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), 1);   // saved as Vector3.ToString writes it, to one place
        }
        finally { server.Stop(); }
    }
}
