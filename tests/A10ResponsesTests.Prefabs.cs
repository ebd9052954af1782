// Area A10: the movement trail (Prefabs/Trail) that a position binding shows while the historian compares two times.
using System.Linq;
using UnityEngine;
using Xunit;

public partial class A10ResponsesTests {
    // A10.1: a position binding's comparison preview hangs the trail prefab on its asset, which draws its trail and puts
    // the motion beacon at its end; cancelling the preview removes the trail.
    [Fact]
    public void APositionBindingsComparisonPreviewDrawsTheTrailPrefab() {
        Engine.Fresh();
        EngineLoop.LoadSceneNow(Scenes.VirtualEnvironment);
        GameObject forklift = GameObject.CreatePrimitive(PrimitiveType.Cube);
        forklift.name = "Forklift";
        PositionBindingCombined binding = forklift.AddComponent<PositionBindingCombined>();
        binding.PropertyName = "Location";
        EngineLoop.RunFrames(1);
        binding.RenderPreview("1,2,3", "5,0,6");
        EngineLoop.RunFrames(3);
        MovementTracking3D trail = forklift.GetComponentInChildren<MovementTracking3D>();
        Assert.Equal("Movement Trail for Forklift", trail.name);
        Assert.Equal(2, trail.DataPoints.Count);
        Assert.Equal("MotionBeaconPrefab(Clone)", trail.Beacon.name);
        binding.RenderCancel();
        EngineLoop.RunFrames(1);
        Assert.True(trail == null);
    }
}
