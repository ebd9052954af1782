/*
 * Menu section with buttons to toggle flight, cycle the UI zoom level, toggle fullscreen and quit;
 * the main camera's CameraAndMovement and IndustrialUI are looked up on first draw.
 */
using UnityEngine;

public class MenuOptions : MenuModule
{
    CameraAndMovement Cam;
    IndustrialUI UI;

    public MenuOptions() {
        Name = "Options";
    }

	public override float Draw(float width)
	{
		if (Cam == null)
		{
			Cam = Camera.main.GetComponent<CameraAndMovement>();
		}
		if (UI == null)
		{
			UI = Camera.main.GetComponent<IndustrialUI>();
		}

		if (GUI.Button(new Rect(0, 0, width, 25), "Toggle Flight"))
		{
			Cam.ToggleFlight();
		}

		if (GUI.Button(new Rect(0, 30, width, 25), "UI Zoom: " + UI.ZoomLevel * 100 + "%"))
		{
            // Cycles 1.00, 1.15, 1.25, 1.50 and back to 1.00. The checks run from highest to
            // lowest so one click moves one step; in the opposite order 1.00 would become 1.15,
            // then 1.25, then 1.50 in a single click.
            if (UI.ZoomLevel >= 1.50f)
                UI.ZoomLevel = 1.0f;
            else
            {
                if (UI.ZoomLevel == 1.25f)
                    UI.ZoomLevel = 1.50f;
                if (UI.ZoomLevel == 1.15f)
                    UI.ZoomLevel = 1.25f;
                if (UI.ZoomLevel == 1.00f)
                    UI.ZoomLevel = 1.15f;
            }
		}

		if (GUI.Button(new Rect(0, 60, width, 25), "Toggle Fullscreen"))
		{
			Screen.fullScreen = !Screen.fullScreen;
		}

		if (GUI.Button(new Rect(0, 90, width, 25), "Quit"))
		{
			Application.Quit();
		}

		// Four rows at a 30-pixel pitch.
		return 120;
	}

	public override float GetHeight()
	{
		return 120;
	}
}
