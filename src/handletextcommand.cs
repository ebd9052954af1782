/*
 * Runs a text command as a script step: "show", "highlight" or "hide" followed by two words makes
 * the third word's tag shown or faded, while "cancel" escapes. Finished is called in every case.
 */
using System;
using System.Net.Sockets;
using UnityEngine;

public class handletextcommand : ScriptStep {

	public string cmd = "show all turbines";

	public override void Begin(){
		string[] Words = cmd.Split (' ');
		// For "show all turbines", the tag "Turbine" is shown, and the second word is not checked.
		if (Words.Length > 2 && (Words [0] == "show" || Words [0] == "highlight" || Words [0] == "hide")) {
			ShowTagged ST = DataCore.GetCore().GetComponent<ShowTagged>();
			TagVis.VisMode VM = TagVis.VisMode.shown;
			if(Words[0]=="hide"){
				VM = TagVis.VisMode.faded;
			}
			if (Words [2] == "turbines") {
				ST.Add("Turbine",VM);
			}
			if (Words [2] == "walls") {
				ST.Add("External",VM);
			}
			if (Words [2] == "exciters") {
				ST.Add("Exciter",VM);
			}
			if (Words [2] == "governors") {
				ST.Add("Governor",VM);
			}
			if (Words [2] == "stairs") {
				ST.Add("Stairs",VM);
			}
		}
		if (Words [0] == "cancel") {
			Escapable.Escape();
		}
		Finished ();
	}


}
