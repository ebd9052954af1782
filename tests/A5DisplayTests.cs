using UnityEngine;
using Xunit;

public class A5DisplayTests {
    // A5.10: a vision effect scales its object while applied and puts it back; a texture slide scrolls over the frames.
    [Fact]
    public void VisionEffectsApplyRevertAndSlide() {
        Engine.Fresh(0.25f);
        var pump = new GameObject("Pump");
        pump.transform.localScale = new Vector3(1, 2, 1);
        var mag = pump.AddComponent<Magnification>();
        mag.Value = 3;
        VisionModeEffect effect = mag;
        effect.Apply();
        Assert.Equal(new Vector3(3, 6, 3), pump.transform.localScale);
        effect.Unapply();
        Assert.Equal(new Vector3(1, 2, 1), pump.transform.localScale);

        var belt = new GameObject("Belt");
        belt.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Standard"));
        belt.AddComponent<XTextureSlide>();
        EngineLoop.RunFrames(3);
        Vector2 offset = belt.GetComponent<Renderer>().material.GetTextureOffset("_MainTex");
        Assert.InRange(offset.x, -0.76f, -0.49f);
        Assert.Equal(0f, offset.y);
    }
}
