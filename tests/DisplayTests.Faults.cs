using UnityEngine;
using Xunit;

public partial class DisplayTests {
    // An asset carrying two properties magnifies once per mode switch and returns to its built scale each time.
    [Fact]
    public void MagnifyAppliesOncePerSwitchAndReverts() {
        DisplayModeBase dmb = TwoAssets(out _, out SharedVariable pump, out _);
        // A second property on the pump, beside its Temperature.
        Var(pump.gameObject, "Running", "1");
        pump.gameObject.AddComponent<Magnification>().Value = 2;
        // Two rounds show the scale is not compounded: the second switch must still give 2, not 4.
        for (int i = 0; i < 2; i++) {
            dmb.ModeName = "Temperature";
            EngineLoop.RunFrames(3);
            Assert.Equal(new Vector3(2, 2, 2), pump.transform.localScale);
            dmb.ModeName = "None";
            EngineLoop.RunFrames(3);
            Assert.Equal(Vector3.one, pump.transform.localScale);
        }
    }
}
