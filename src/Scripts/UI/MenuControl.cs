/*
 * Menu section that switches the main camera's CameraAndMovement between mouse-click and
 * touchscreen control, marking the current mode with the ActiveButton style; the section only
 * appears when that component reports Convertible.
 */
using UnityEngine;

public class MenuControl : MenuModule
{
    CameraAndMovement CM;

    /// <summary>
    /// Camera.main must already carry CameraAndMovement when this is constructed, because the
    /// reference is looked up once here.
    /// </summary>
    public MenuControl() {
        Name = "Control";
        // The timer starts at full percentage in the high state, so the section is expanded from
        // the first frame.
        Timer = new LinearTimer(0.5f);
        Timer.Percentage = 1;
        Timer.State = global::Timer.TimerState.high;

        Enabled = false;

        CM = Camera.main.GetComponent<CameraAndMovement>();
    }

	public override float Draw(float width)
	{
        GUIStyle Button = GUI.skin.button;
        if (CM.Mode == CameraAndMovement.ControlMethod.MouseClick)
            Button = GUI.skin.GetStyle("ActiveButton");
		if (GUI.Button(new Rect(0, 0, width, 25), "Mouse Control", Button))
		{
			CM.Mode = CameraAndMovement.ControlMethod.MouseClick;
		}

        Button = GUI.skin.button;
		if (CM.Mode == CameraAndMovement.ControlMethod.Touchscreen2)
			Button = GUI.skin.GetStyle("ActiveButton");
		if (GUI.Button(new Rect(0, 30, width, 25), "Touch Control", Button))
		{
			CM.Mode = CameraAndMovement.ControlMethod.Touchscreen2;
		}

		// Two 25-pixel rows at a 30-pixel pitch, the same value GetHeight returns.
		return 60;
	}

	public override float GetHeight()
	{
		return 60;
	}

	public override bool IsActive()
	{
		if (CM.Convertible)
		    return true;
		return false;
	}
}
