/*
 * Shows a named asset through ShaderHistory at priority 1. The owning script's own object is shown
 * first, then each renderer's object under the asset, or the asset alone when IncludeChildren is
 * off.
 */
using UnityEngine;

public class scriptunhide : ScriptStep {
	public string Target = "";
	public string IncludeChildren = "yes";

	public override void Begin () {
		GameObject G;
        G = VEAssetHierarchy.Find(Target, null);
        if (G == null) {
            AlarmManager.AddError("Unable to locate asset: " + Target, Color.red, true, AlarmDetail.AlarmPriority.ErrorMinor);
            Finished();
            return;
		}
        
		ShaderHistory.Show(Parent.gameObject, Parent, true, 1);

		if (ScriptStep.BoolActive(IncludeChildren)) {
			foreach(Renderer R in G.GetComponentsInChildren<Renderer>()) {
				ShaderHistory.Show(R.gameObject, Parent, true, 1);
			}
		} else {
			ShaderHistory.Show(G,Parent, true, 1);
		}
		Finished();
	}
}
