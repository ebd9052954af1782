/*
 * Shows a caption, as big or little text, and blocks the script until Next is pressed. Begin sets
 * up the core's ScriptSystemNewUI and the parent's UI. In VR with a panel present, it copies the
 * UI onto that panel and hides the flat version. OnUpdate watches for the press and also speaks
 * the caption through TrixBehaviour once. OnFinish hides the text and closes the VR panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class waitforclick : ScriptStep {
    public string Caption = "";
    public string AllowNext = "True";
    public string Big = "false";

	private float Timing;
	private bool IEnabledIt = false;
	/// <summary>
	/// Keeps the caption from being spoken again on every frame.
	/// </summary>
	private bool TrixText = false;

	public override void Begin ()
	{ 
		State = ScriptStep.StepStyle.blocking;
		ScriptSystemNewUI UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
		UI.ActiveScript = Parent;
		if (!UI.UI.activeSelf) {
			UI.UI.SetActive(true);
			IEnabledIt = true;
		}
		if (VRCameraState.Style != VRCameraState.VRStyle.none) {
			if (VRUIPanel.Instance != null) {
				Animator Anim = UI.UI.GetComponent<Animator>();
				// In VR the animator is turned off and the background image is forced on, so the
				// panel copy takes a fixed, visible layout.
				if (Anim != null) {
					Anim.enabled = false;
					UI.UI.GetComponent<Image>().enabled = true;
				}
			}
		} else {
			Animator Anim = Parent.UI.GetComponent<Animator>();
			if (Anim != null) {
				Anim.enabled = true;
			}
		}
			
		if (ScriptStep.BoolActive(Big)) {
            UI.ShowBigText(Caption);
		} else {
            UI.ShowLittleText(Caption);
		}
		Parent.UI.ReadyButton(true);

		// AllowNext decides whether the Next button is shown, so leaving it off hides the button.
		if (ScriptStep.BoolActive(AllowNext)) {
			Parent.UI.Next.SetActive(true);
		} else {
			Parent.UI.Next.SetActive(false);
		}
		if (VRCameraState.Style != VRCameraState.VRStyle.none) {
			if (VRUIPanel.Instance != null) {
				if (ScriptStep.BoolActive(AllowNext)) {
					UI.Next.SetActive(true);
					UI.Next.GetComponent<Image>().enabled = true;
				} else {
					UI.Next.SetActive(false);
				}
				// Every text child is turned on, including inactive ones, before the copy, so the
				// VR panel gets all of the text.
				foreach(Text T in UI.UI.GetComponentsInChildren<Text>(true)) {
					T.gameObject.SetActive(true);
					T.enabled = true;
				}
				VRUIPanel.Instance.CopyUIToPanel(UI.UI, true);
				VRUIPanel.Instance.ScriptStepMode = true;
				// The flat UI is hidden after copying, so only the VR panel shows the caption.
				UI.UI.SetActive(false);
			}
				
		}
    }

    public override void OnUpdate () {
        if (Parent.UI.NextPressed)
        {
            Parent.UI.ReadyButton(false);
            Finished();
			// Reports the press to Scenario as the "NextPressed" action, but only when a scenario
			// exists.
			if (Scenario.Instance != null) Scenario.ActionComplete("NextPressed");
		}


        if(!TrixText && TrixBehaviour.Instance != null)
        {
            TrixBehaviour.Instance.Say(Caption);
            TrixText = true;
        }
    }

	public override void OnFinish() {
		ScriptSystemNewUI UI = DataCore.GetCore().GetComponent<ScriptSystemNewUI>();
		
        UI.HideLittleText();
        UI.HideBigText();
		// The panel is closed only under the same VR conditions in which Begin set it up.
		if (VRCameraState.Style != VRCameraState.VRStyle.none && VRUIPanel.Instance != null) {
			VRUIPanel.Close();
			VRUIPanel.Instance.ScriptStepMode = false;
		}
		base.OnFinish ();
	}
}
