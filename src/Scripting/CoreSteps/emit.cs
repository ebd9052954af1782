/*
 * Starts a named particle system and holds the script until that system has played and then
 * stopped. If there is no particle system, the step finishes at once.
 */
using UnityEngine;

public class emit : ScriptStep {
    public string Target;
	ParticleSystem Sys;
	bool WasRunning;

	public override void Begin() {

		GameObject Target2 = Parent.GetObjectByName(Target);
		Sys = Target2 != null ? Target2.GetComponent<ParticleSystem>() : null;
		if (Sys == null) {
			Debug.LogWarning("emit: no particle system found for target " + Target);
			Finished();
			return;
		}
		Sys.enableEmission = true;
		Sys.Play();
		// The step finishes only after the system has been seen playing, not on a frame where
		// playback has not begun yet.
		WasRunning = false;
	}

	public override void OnUpdate () {
		if (Sys == null) {
			return;
		}
		if (Sys.isPlaying) {
			WasRunning = true;
		}
		if (!Sys.isPlaying && WasRunning) {
			Debug.Log("Emission Complete!");
			Finished();
		}
	}
}
