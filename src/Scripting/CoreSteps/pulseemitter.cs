/*
 * Turns on emission for a named particle system without calling Play, and finishes at once even if
 * there is no system.
 */
using UnityEngine;

public class pulseemitter : ScriptStep {
    public string Target;

	public override void Begin() {
		GameObject Target2 = Parent.GetObjectByName (Target);
		ParticleSystem ps = Target2 != null ? Target2.GetComponent<ParticleSystem>() : null;
		if (ps != null) ps.enableEmission=true;
		Finished();
	}
}
