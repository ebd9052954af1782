// The settings page's opener: the server list toggles the options window (ServerBrowser.ConfigWindow).

public static partial class ScenePanels {
    /// <summary>The server list's settings button, a click toggling the side panels' settings page (its ConfigWindow).</summary>
    public static void SettingsButton(ServerBrowser servers, ToggleSet sides) {
        servers.ConfigWindow = sides.GetComponentInChildren<OptionsPage>(true);
        Click(Part("Settings", servers.transform), servers, "ToggleConfig");
    }
}
