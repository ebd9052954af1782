/*
 * Menu section that toggles scene indicators and selects the display mode by writing a mode name
 * into the DisplayModeBase on the data core, marking the current mode with the ActiveButton style.
 * Each button writes its name only when it differs from the current one, so clicking the mode that
 * is already active leaves it untouched.
 */
using UnityEngine;

public class MenuView : MenuModule
{
    public MenuView() {
        Name = "View";
        Timer = new LinearTimer(0.5f);
        Timer.Percentage = 1;
        Timer.State = global::Timer.TimerState.high;
    }

	public override float Draw(float width)
	{
        // The indicator button's label follows the current visibility, so one row serves both
        // actions.
        if (IndicatorVis.IsVisible())
        {
            if (GUI.Button(new Rect(0, 0, width, 25), "Hide Indicators"))
            {
                IndicatorVis.Off();
            }
        }
        else
        {
            if (GUI.Button(new Rect(0, 0, width, 25), "Show Indicators"))
            {
                IndicatorVis.On();
            }
        }

        GUIStyle Button = GUI.skin.button;
		DisplayModeBase Base = DataCore.GetCore().GetComponent<DisplayModeBase>();
        // Both "None" and an empty name count as normal view; clicking sets the empty name only
        // when neither is current.
        if (Base.ModeName == "None" || Base.ModeName == "")
            Button = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 30, width, 25), "Normal View", Button))
		{
            if (Base.ModeName != "" && Base.ModeName != "None")
                Base.ModeName = "";
		}

        Button = GUI.skin.button;
        if (Base.ModeName == "Temperature")
            Button = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 60, width, 25), "Thermal View", Button))
		{
            if (Base.ModeName != "Temperature")
                Base.ModeName = "Temperature";
		}

        Button = GUI.skin.button;
        if (Base.ModeName == "Flow Rate")
            Button = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 90, width, 25), "Flow View", Button))
		{
            if (Base.ModeName != "Flow Rate")
                Base.ModeName = "Flow Rate";
		}

        Button = GUI.skin.button;
        if (Base.ModeName == "Valve State")
            Button = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 120, width, 25), "Valve State View", Button))
		{
            if (Base.ModeName != "Valve State")
                Base.ModeName = "Valve State";
		}

        Button = GUI.skin.button;
		if (Base.ModeName == "Alarms")
			Button = GUI.skin.GetStyle("ActiveButton");
		if (GUI.Button(new Rect(0, 150, width, 25), "Alarm View", Button))
		{
			if (Base.ModeName != "Alarms")
                Base.ModeName = "Alarms";
		}

        Button = GUI.skin.button;
		if (Base.ModeName == "Contents")
			Button = GUI.skin.GetStyle("ActiveButton");
        if (GUI.Button(new Rect(0, 180, width, 25), "Pipe Contents", Button))
		{
			if (Base.ModeName != "Contents")
                Base.ModeName = "Contents";
		}

		// Seven rows at a 30-pixel pitch: the indicator row plus six mode rows, the last starting
		// at 180.
		return 210;
	}

	public override float GetHeight()
	{
		// Equals 210, the same height Draw returns; SideSlideMenu uses it to size and animate the
		// section.
		return 30 + 30 + 30 + 30 + 30 + 30 + 30;
	}
}
