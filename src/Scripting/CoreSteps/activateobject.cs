/*
 * Finds an asset by name and activates it. A missing asset raises a minor alarm instead, and the
 * step finishes either way.
 */
using UnityEngine;

public class activate:ScriptStep {
    public string Target = "";
    public override void Begin() {
        GameObject GO = VEAssetHierarchy.Find(Target, null);
        if (GO == null) {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Finished();
            return;
        }
        GO.SetActive(true);
        Finished();
    }
}
