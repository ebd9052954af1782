/*
 * Finds an asset by name and deactivates it. A missing asset raises a minor alarm, and the step
 * finishes in both cases.
 */
using UnityEngine;

public class deactivate : ScriptStep {
    public string Target;
    public override void Begin() {
        GameObject GO = VEAssetHierarchy.Find(Target, null);
        if (GO == null) {
			Finished();
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
			return;
        }
		Deactivate (GO);
        Finished();
    }
    void Deactivate(GameObject GO){

       GO.SetActive(false);
    }
}
