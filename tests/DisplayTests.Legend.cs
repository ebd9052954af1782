// The display modes drive the scene's legend.
using System.Linq;
using UnityEngine;
using Xunit;

public partial class DisplayTests {
    // With a legend forced for a mode, resetting the display modes (as ShowConnected does) shows that mode's
    // colours in the scene's legend.
    [Fact]
    public void ForcedLegendShowsItsModesColoursInTheScenesLegend() {
        DisplayModeBase dmb = TwoAssets(out _, out _, out _);
        var table = new ColourLookupTable();
        table.Set(0, "Stopped", Color.red);
        table.Set(1, "Running", Color.green);
        // The only mode TwoAssets sets is Temperature.
        dmb.DisplayModes[0].ColourLookup = table;
        // The forced legend is named by its mode, so it must match the mode switched to.
        dmb.ForceLegendFor = "Temperature";
        dmb.ModeName = "Temperature";
        EngineLoop.RunFrames(3);
        dmb.ResetEverything();
        // The legend shows only after a frame has run following the reset.
        EngineLoop.RunFrames(1);

        DisplayModeLegend legend = dmb.Legends.Single();
        Assert.True(legend.gameObject.activeInHierarchy);
        Assert.Equal(new[] { "Stopped", "Running" }, Entries(legend.LegendBase).Select(t => t.text));
    }
}
