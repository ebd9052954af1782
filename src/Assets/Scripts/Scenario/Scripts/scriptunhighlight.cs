/*
 * Undoes highlighting on an asset found by path. Every InteractionBeacon beneath it is destroyed,
 * and objects on the Unfaded layer are moved back to Interactive. A missing asset raises a minor
 * alarm, and the step finishes in either case.
 */
using UnityEngine;
using static ScriptSystem2;

public class scriptunhighlight : ScriptStep {

	public string Target;

  public override void Begin () {
    GameObject GO = null;
    GO = VEAssetHierarchy.Find(Target);
    if (GO!=null) {
      if (GO.layer==LayerMask.NameToLayer("Unfaded")) {
        GO.layer = LayerMask.NameToLayer("Interactive");
      }
      InteractionBeacon[] IBs = GO.GetComponentsInChildren<InteractionBeacon>();
      for (int i=0;i<IBs.Length;i++) {
        Object.Destroy (IBs[i]);
      }
	    // Only the root and descendants that have a MeshFilter are moved back; other Unfaded
	    // descendants keep their layer.
	    MeshFilter[] MFs = GO.GetComponentsInChildren<MeshFilter>();
      int UnfadedID = LayerMask.NameToLayer("Unfaded");
      foreach (MeshFilter MF in MFs) {
        if (MF.gameObject.layer==UnfadedID) {
          MF.gameObject.layer = LayerMask.NameToLayer("Interactive");
        }
      }
    }
    else {
      AlarmManager.AddError ("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
    }
    Finished();
  }
}
