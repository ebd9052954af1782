// The display mode's name, range and legend, which the display modes drive.
using UnityEngine;
using UnityEngine.UI;

public static partial class ScenePanels {
    /// <summary>The display mode panel (DisplayModeUI) under the overlay, showing the mode's name and range, with the
    /// legend (DisplayModeLegend, which the display modes switch off and on) under it: its group of entries cloned from the template
    /// entry, an image with its text; and the values a text mode meets.</summary>
    public static void ModeDisplay(DisplayModeBase modes, Transform overlay) {
        GameObject panel = Part("Display Mode UI", overlay, 60);
        DisplayModeUI ui = panel.AddComponent<DisplayModeUI>();
        ui.DMB = modes;
        ui.ModeName = Label("Mode Name", panel.transform);
        ui.ModeRange = Label("Mode Range", panel.transform);
        GameObject legendPanel = Part("Legend", panel.transform, 100);
        DisplayModeLegend legend = legendPanel.AddComponent<DisplayModeLegend>();
        legend.LegendBase = Part("Entry", Part("Group", legendPanel.transform, 100).transform, 20);
        legend.LegendBase.AddComponent<Image>();
        Label("Text", legend.LegendBase.transform);
        modes.Legends = new[] { legend };
        // The text modes' list of the values they meet (StringList on WalkerUI): its header, its row template whose
        // PointName shows a value (StringListButton) and the region sized to the rows.
        modes.WalkerUI = Part("Values Met", panel.transform, 100);
        StringList values = modes.WalkerUI.AddComponent<StringList>();
        values.Region = Part("Region", modes.WalkerUI.transform, 100);
        values.Header = Label("Header", values.Region.transform).gameObject;
        values.Item = Part("Item", values.Region.transform, 25, false);
        Label("PointName", values.Item.transform).gameObject.AddComponent<StringListButton>();
    }
}
