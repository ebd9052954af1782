/*
 * Fades a full-screen overlay from opaque to clear over one second, in black unless Colour is
 * "white", and blocks the script until the fade is done. Begin turns on the overlay and its
 * parent. OnUpdate lowers the alpha each frame, then turns both off and finishes.
 */
using UnityEngine;

class scriptfadefrom: ScriptStep {
	 /// <summary>
	 /// Despite its name, this holds the time the fade started, which Begin sets.
	 /// </summary>
	 float Timing = -1;
	Color BaseColor = Color.black;
	public string Colour = "black";

	public override void Begin() {
		State = StepStyle.blocking;
		Timing = Time.time;
		Parent.UI.FadeTo.gameObject.SetActive(true);
		Parent.UI.FadeTo.gameObject.transform.parent.gameObject.SetActive(true);
		if (Colour == "white") {
			BaseColor = Color.white;
		}
	}

	public override void OnUpdate() {
		float Dur;
		Dur = Time.time - Timing;
		Parent.UI.FadeTo.color = new Color(BaseColor.r, 
                                           			BaseColor.g, 
                                           			BaseColor.b, 
                                           			Mathf.Clamp01(1 - Dur));
		if (Dur > 1) {
				Parent.UI.FadeTo.gameObject.SetActive(false);
				Parent.UI.FadeTo.gameObject.transform.parent.gameObject.SetActive(false);
				Finished();
		}
        
	}

	public override void Cleanup() {
		// Only the overlay itself is turned off here, and its parent is left as it is.
		Parent.UI.FadeTo.gameObject.SetActive (false);
		base.Cleanup ();
	}
}
