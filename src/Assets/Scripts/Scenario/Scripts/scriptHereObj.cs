/*
 * Instant steps that select an asset found through VEAssetHierarchy.Find and optionally reframe
 * the camera outside VR, close the current selection, or set an IconToolbar option.
 */
using UnityEngine;
using static ScriptSystem2;

public class scriptselectasset : ScriptStep {

	public string Target = "";
  public string UpdatePerspective = "False";
  GameObject TargetObject;

  public override void Begin () {
    base.Begin();
    TargetObject = VEAssetHierarchy.Find(Target);
    if (TargetObject!=null) {
      VEMouseUI.Interact (TargetObject);
      if (ScriptStep.BoolActive(UpdatePerspective) && VRCameraState.Style==VRCameraState.VRStyle.none) {
        scriptperspective.Standalone (TargetObject, "auto");
      }
    }
    else {
      Debug.Log("Error: Target Object not found: " + Target);
    }
    // Runs even when the target is missing, so the scenario continues after only the log message.
    Finished();
  }
}

public class scriptcloseselected : ScriptStep {

  public override void Begin () {
    base.Begin();
    VEMouseUI.Instance.Deselect();
    Finished();
  }
}

public class scriptsetoption : ScriptStep {

  public string Option = "Alarm";
  public string Mode = "False";
  public override void Begin () {
    base.Begin();
    IconToolbar.SetOption (Option, ScriptStep.BoolActive(Mode));
    Finished();
  }
}
