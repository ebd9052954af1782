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

    static SharedVariable Var(GameObject g, string name, string value) {
        var v = g.AddComponent<SharedVariable>(); v.Name = name; v.Value = value; return v;
    }

    // A5.6: a custom expression "A+B&C" gives two channels (A+B, C), one value, and Max/Avg aggregates.
    [Fact]
    public void SamplerExpressionComputesChannelsAndAggregates() {
        Engine.Fresh();
        var g = new GameObject("Tank");
        var props = new System.Collections.Generic.List<SharedVariable> { Var(g, "A", "2"), Var(g, "B", "3"), Var(g, "C", "10") };
        var s = new Sampler { Elements = new System.Collections.Generic.List<Sampler.CalcElement> {
            new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "A"), new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "+"),
            new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "B"), new Sampler.CalcElement(Sampler.CalcElement.Action.operation, "&"),
            new Sampler.CalcElement(Sampler.CalcElement.Action.variable, "C") } };
        s.Prepare();
        Assert.False(s.Elements[0].Required);
        Assert.Equal(2, s.GetExpressionChannels());
        SamplerExpression e = s.BuildExpression(ref props);
        Assert.Equal(new[] { true, true, true }, e.GetMatchedChannelSet());
        var answers = new float[2];
        e.GetValues(ref answers);
        Assert.Equal(new[] { 5f, 10f }, answers);
        Assert.Equal(10f, e.GetAggregated(Sampler.AggregatorType.Max));
        Assert.Equal(5f, e.GetAggregated(Sampler.AggregatorType.Min));
        Assert.Equal(7.5f, e.GetAggregated(Sampler.AggregatorType.Avg));
        s.Elements.RemoveRange(3, 2);
        Assert.Equal(5f, s.BuildExpression(ref props).GetValue());
        Assert.Equal(5f, s.GetSingleValue(props.ToArray()));
        var max = new Sampler { Elements = new System.Collections.Generic.List<Sampler.CalcElement>(), Aggregator = Sampler.AggregatorType.Max };
        Assert.Equal(10f, max.GetSingleValue(props.ToArray()));
        max.Aggregator = Sampler.AggregatorType.Total;
        Assert.Equal(15f, max.GetSingleValue(props.ToArray()));
    }
}
