// The orbit camera's hover panel: the name of the asset under the pointer and the hint how to focus on it.

public static partial class ScenePanels {
    /// <summary>The focus hint (OrbitalCamera.FocusUI, shown while an asset is under the pointer) with its heading
    /// (the asset's name) and its content (how to focus on it).</summary>
    public static void FocusHint(OrbitalCamera orbit) {
        orbit.ObjectHeading = Label("Heading", orbit.FocusUI.transform);
        orbit.ObjectContent = Label("Content", orbit.FocusUI.transform);
    }
}
