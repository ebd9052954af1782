using System.Threading;
using ArdiServer;
using UnityEngine;
using Xunit;

public partial class EditingTests {
    // The rig's picker: with the quad-view rig open on one asset, a click on another asset in the perspective
    // view (ObjectSelection) hands it to the rig's menu, whose Move button then picks that asset up.
    [Fact]
    public void ClickInTheRigsPerspectiveViewSelectsTheAssetForTheMenu() {
        Engine.Fresh();
        ArdiStandIn server = Engine.SampleSite();
        try {
            StartScene(server);
            GameObject pump = Asset(3), tank = Asset(2);
            // The click below has to hit the tank's collider, so the test waits for the tank
            // rather than the pump; the loop sleeps 1 ms per pass and gives up after 8000.
            Assert.True(EngineLoop.RunUntil(() => { Thread.Sleep(1); return tank.GetComponent<Collider>() != null; }, 8000));   // the build ends by giving each asset its box
            pump.AddComponent<MoveObject>().Name = "Move";   // the asset's Move action, as its prefab carries it
            pump.GetComponent<MoveObject>().Interact(null);
            GameObject rig = DataCore.GetCore().GetComponent<EditMode>().EditModeBase;
            Assert.True(rig.activeSelf);

            // The rig's second child carries the perspective camera; its first child is the camera
            // looking from above.
            Camera perspective = rig.transform.GetChild(1).GetComponent<Camera>();
            Vector3 p = perspective.WorldToScreenPoint(tank.GetComponent<Renderer>().bounds.center);
            // The first click selects the tank, which puts the menu beside it for the second
            // click.
            ClickScreen(p);
            ClickScreen(new Vector3(p.x - 100, p.y + 15));   // the menu's Move button, left of the selected asset
            Assert.Same(tank, rig.GetComponent<DynamicObjectPlacement>().ToPosition);
        }
        finally { server.Stop(); }
    }
}
