/*
 * Shows Text in the script UI caption and stays persistent until Cleanup hides the panel and
 * finishes the step.
 */
using UnityEngine;

public class comment : ScriptStep {
    public string Text = "";
	ScriptSystemNewUI UI;


	public override void Begin () {
		UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
        UI.Caption.text = Text;
		UI.UI.SetActive(true);
        State = StepStyle.persistent;
	}
	
	public override void Cleanup() {
		UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
		UI.UI.SetActive(false);
        Finished();
		base.Cleanup ();
	}
}
