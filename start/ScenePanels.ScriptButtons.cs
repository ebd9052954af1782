// The script caption panel's buttons: Next moves the script on, Cancel asks to stop it.
using UnityEngine;

public static partial class ScenePanels {
    /// <summary>The caption panel's Next and Cancel as buttons calling the panel's handlers, and the confirm popup
    /// Cancel asks in.</summary>
    public static void ScriptButtons(ScriptSystemNewUI ui, Transform overlay) {
        Click(ui.Next, ui, "NextButtonPressed");
        Click(ui.Cancel, ui, "CancelButtonPressed");
        ui.POC = Confirm("Script Confirm", overlay);
    }
}
