/*
 * Finds an asset by name and passes it to ShaderHistory.Show with the owning script, the children
 * flag and a priority parsed from text. The step finishes whether or not the asset is found.
 */
using UnityEngine;
using System;

public class showobject : ScriptStep {
	public string Target;
	public string AndChildren = "yes";
	public string Priority = "500";

	public override void Begin() {
		GameObject G;
        G = VEAssetHierarchy.Find(Target, null);
        if (G == null) {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Debug.LogError("Could Not Find Target Object");
		}
        else {
            ShaderHistory.Show(G, Parent, ParseBool(AndChildren), ParseInt(Priority, 10));
        }
        Finished();

	}
}
