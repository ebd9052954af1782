using UnityEngine;

public class pulseemitter : ScriptStep {
    public string Target;

	public override void Begin() {
		GameObject Target2 = Parent.GetObjectByName (Target);
		Target2.GetComponent<ParticleSystem>().enableEmission=true;
		Finished();
	}
}
