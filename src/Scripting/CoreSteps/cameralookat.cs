/*
 * Turns the main camera toward a named object over Timing seconds. Begin works out the end
 * rotation by aiming the camera and then putting it back, and OnUpdate eases between the two
 * rotations. Skip jumps to the end rotation and Cleanup restores the start.
 */
using UnityEngine;

public class cameralookat : ScriptStep {
    public string Target;
    public float Timing = 2;

	Quaternion Start;
	Quaternion End;
	float StartTime;
	Camera Cam;

	public override void Begin() {
		Start = Camera.main.transform.rotation;
		GameObject Target2 = Parent.Get (Target);
		Cam = Camera.main;
		// If the target is missing, End equals Start, so the step only waits out Timing.
		if (Target2 != null)
			Cam.transform.LookAt(Target2.transform);
		End = Cam.transform.rotation;
		Cam.transform.rotation = Start;
		StartTime = Time.time;
	}

	public override void OnUpdate () {
		float Pos;
		// For example, with Timing 2 and 1 second gone, Pos is 0.5 and SmoothStep gives the
		// halfway rotation.
		Pos = (Time.time - StartTime) / Timing;
		if (Pos > 1) {
			Finished();
		}
		Cam.transform.rotation = Quaternion.Slerp(Start, End, Mathf.SmoothStep(0,1,Pos));
	}

	public override void Cleanup() {
		Cam.transform.rotation = Start;
	}

	public override void Skip() {
		Cam.transform.rotation = End;
	}
}
