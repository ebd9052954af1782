/*
 * Hides a named asset through ShaderHistory at priority 900 for the owning script. With
 * IncludeChildren, each object under the asset that carries a renderer is hidden, including the
 * root if it has one; otherwise only the asset itself is hidden.
 */
using UnityEngine;

public class scripthide : ScriptStep {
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

		bool IncClean = ScriptStep.BoolActive (IncludeChildren);
		if (ScriptStep.BoolActive(IncludeChildren)) {
			foreach(Renderer R in G.GetComponentsInChildren<Renderer>()) {
				ShaderHistory.Hide(R.gameObject, Parent, true, 900);
			}
		} else {
			ShaderHistory.Hide(G,Parent, true, 900);
		}
		Finished();
	}
}
