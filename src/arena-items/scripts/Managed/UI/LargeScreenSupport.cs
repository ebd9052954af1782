using UnityEngine;

// How much larger the UI is drawn on this screen: its DPI against the desktop 96 and the user's zoom level, as UIScaling.Scale works it out.
public static class LargeScreenSupport
{
    public static float Factor
    {
        get { return (Screen.dpi == 0 ? 1.0f : Screen.dpi / 96.0f) * UIScaling.ZoomLevel; }
    }
}
