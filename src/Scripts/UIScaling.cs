/*
 * Computes a GUI scale factor from screen DPI times a zoom level saved in PlayerPrefs, and reports
 * the screen size in scaled units. Scale also sets GUI.matrix to scale around a pivot, while
 * ScaleDetail only computes the numbers.
 */
using UnityEngine;

public class ScaleDetails {
    public float Scaling = 1.0f;
    public float ScreenWidth = Screen.width;
    public float ScreenHeight = Screen.height;

    public float Offset(float Off) {
        return Off / Scaling;
    }
}

public class UIScaling {
    public static float ZoomLevel;

    static UIScaling() {
        ZoomLevel = 1f;

        if (PlayerPrefs.HasKey("ZoomLevel")) {
            ZoomLevel = PlayerPrefs.GetFloat("ZoomLevel");
        }
    }

    public static ScaleDetails Scale(float xbase, float ybase) {
        ScaleDetails Details = new ScaleDetails();
        // At 192 dpi and zoom 1 this gives 2, so a 1920-pixel-wide screen is reported as 960
        // units.
        float Scaling = Screen.dpi / 96.0f;

        // Unity reports 0 when the DPI is unknown, so fall back to no scaling.
        if (Screen.dpi == 0) {
            Scaling = 1.0f;
        }

        Scaling *= ZoomLevel;

        // Translate to the pivot, scale, then translate back, so GUI drawn at (xbase, ybase) stays
        // put while everything else scales around it.
        GUI.matrix = Matrix4x4.TRS(new Vector3(xbase, ybase, 0), Quaternion.identity, new Vector3(1.0f, 1.0f, 1.0f));
        GUI.matrix *= Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(Scaling, Scaling, 1.0f));

        GUI.matrix *= Matrix4x4.TRS(new Vector3(-xbase, -ybase, 0), Quaternion.identity, new Vector3(1.0f, 1.0f, 1.0f));

        Details.Scaling = Scaling;
        Details.ScreenWidth = Screen.width / Scaling;
        Details.ScreenHeight = Screen.height / Scaling;

        return Details;
    }

    public static ScaleDetails ScaleDetail() {
        ScaleDetails Details = new ScaleDetails();
        float Scaling = Screen.dpi / 160.0f;

        if (Screen.dpi == 0) {
            Scaling = 1.0f;
        }

        Scaling *= ZoomLevel;

        Details.Scaling = Scaling;
        Details.ScreenWidth = Screen.width / Scaling;
        Details.ScreenHeight = Screen.height / Scaling;

        return Details;
    }

    public static float SliderBarPercentage(ScaleDetails SD, float xoffset, float width, float pointer) {
        // Turns a pointer x in raw pixels into a fraction of a bar given in scaled units; the
        // result is not clamped to 0–1.
        return (pointer - (xoffset * SD.Scaling)) / (width * SD.Scaling);
    }
}
