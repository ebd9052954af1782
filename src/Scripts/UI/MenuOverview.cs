/*
 * Menu section that replays the introduction and switches valve alerts, which turns the camera's
 * ActivityDisplay on or off together with the InteractionSystem Preload value (1 on, 0 off).
 */
using UnityEngine;

public class MenuOverview : MenuModule
{
    ActivityDisplay AD;
    InteractionSystem IS;

    public MenuOverview() {
        Name = "Overview";
        Timer = new LinearTimer(0.5f);
        Timer.Percentage = 1;
        Timer.State = global::Timer.TimerState.high;

        AD = Camera.main.GetComponent<ActivityDisplay>();
        IS = DataCore.GetCore().GetComponent<InteractionSystem>();
    }

	public override float Draw(float width)
	{
		if (GUI.Button(new Rect(0, 0, width, 25), "Show Introduction"))
		{
			// StartIt only raises a flag that IntroDisplay.Update picks up. Hide can be called
			// here because Draw only runs while the panel's SlideInTimer exists.
			IntroDisplay.StartIt();
			Parent.Hide();
		}

        GUIStyle Button = GUI.skin.button;
        if (AD.enabled)
            Button = GUI.skin.GetStyle("ActiveButton");
		if (GUI.Button(new Rect(0, 30, width, 25), "Valve Alerts", Button))
		{
			if (AD.enabled)
			{
                IS.Preload = 0;
                AD.enabled = false;
			}
			else
			{
                IS.Preload = 1;
                AD.enabled = true;
			}
		}

		return 60;
	}

	public override float GetHeight()
	{
		return 60;
	}
}
