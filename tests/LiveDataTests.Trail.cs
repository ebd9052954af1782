using UnityEngine;
using Xunit;

public partial class LiveDataTests {
    // A position-bound asset under a history comparison draws its movement trail from the scene's
    // "Prefabs/Trail" (MovementTracking3D): its recorded points, a tube renderer in the trail material under the trails'
    // base object and the motion beacon at its end; cancelling the preview removes the trail.
    [Fact]
    public void AComparedPositionBoundAssetDrawsItsMovementTrail() {
        Engine.Fresh(0.1f);
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        GameObject forklift = GameObject.CreatePrimitive(PrimitiveType.Cube);
        forklift.name = "Forklift";
        forklift.AddComponent<SharedProperty>().Name = "Position";
        PositionBindingCombined binding = forklift.AddComponent<PositionBindingCombined>();   // as the builder binds a position
        binding.PropertyName = "Position";
        // One frame lets the new components start before the preview hands them positions.
        EngineLoop.RunFrames(1);

        binding.RenderPreview("5,20,0", "8,20,0");   // as the historian's comparison hands it the two positions
        EngineLoop.RunFrames(2);
        MovementTracking3D trail = forklift.transform.Find("Movement Trail for Forklift").GetComponent<MovementTracking3D>();
        // One data point for each of the two positions handed to the preview.
        Assert.Equal(2, trail.DataPoints.Count);
        GameObject tube = GameObject.Find("TrailBaseObject").transform.Find("Movement Trail for ForkliftTrail Renderer").gameObject;
        Assert.Same(trail.TrailMaterial, tube.GetComponent<MeshRenderer>().sharedMaterial);
        Assert.Equal("MotionBeaconPrefab(Clone)", trail.Beacon.name);
        binding.RenderCancel();
        EngineLoop.RunFrames(1);
        // Unity's == reports a destroyed object as null, so this checks that cancelling destroyed
        // the trail.
        Assert.True(trail == null);
    }
}
