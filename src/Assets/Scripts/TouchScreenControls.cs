using UnityEngine;

// Whether the touch-screen controls are on: the "TouchControls" setting that OptionsPage keeps.
public static class TouchScreenControls
{
    public static bool Enabled
    {
        get { return PlayerPrefs.GetInt("TouchControls", 0) == 1; }
    }
}
