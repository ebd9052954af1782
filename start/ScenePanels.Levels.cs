// The button that opens the level list, shown once the site has a level.
using UnityEngine;
using UnityEngine.UI;

public static partial class ScenePanels {
    /// <summary>The level panel's button (LevelUI.PanelButton) under the overlay, hidden until a level is added: its
    /// image and caption, a click toggling the level list in or out.</summary>
    public static void LevelPanelButton(LevelUI levels, Transform overlay) {
        levels.PanelButton = Part("Level Panel Button", overlay, 40, false);
        levels.PanelButton.AddComponent<Image>();
        Click(levels.PanelButton, levels, "ToggleUI");
    }
}
