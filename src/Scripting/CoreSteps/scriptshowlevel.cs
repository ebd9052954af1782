/*
 * Refreshes the level list and applies one level action chosen by SelectAs, matched
 * case-insensitively. An unknown mode or a missing LevelUI instance does nothing, and the step
 * then finishes.
 */
using System;
using UnityEngine;

public class scriptshowlevel : ScriptStep {
    public string Target = "None";
    public string SelectAs = "Solo";

	public override void Begin ()
	{
		base.Begin ();
		LevelUI UI = LevelUI.Instance;
		Debug.Log ("Selecting Level: " + Target);
		if (UI != null) {
			UI.RefreshList ();
			switch (SelectAs.ToLower()) {
			case "solo":
				UI.SoloLevel (Target);
				break;
			case "toggle":
				UI.ToggleLevel(Target);
				break;
			case "all":
				UI.RestoreAll();
				break;
			case "none" :
				UI.DockAll();
				break;
			case "off":
				UI.LevelOff(Target);
				break;
			case "on":
				UI.LevelOn(Target);
				break;
			}
		}

		Finished ();
	}
}
