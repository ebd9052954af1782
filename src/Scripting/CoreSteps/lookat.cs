/*
 * Rotates the object named by Obj toward the object named by Target over Timing seconds. Begin
 * works out the final rotation by calling LookAt and then restoring the start. OnUpdate blends the
 * two rotations with smoothstep easing. Skip snaps to the end rotation and Cleanup snaps back to
 * the start.
 */
using UnityEngine;
using System;

public class lookat : ScriptStep {
    public string Target;
    public string Obj;
    public float Timing = 2;

	Quaternion Start;
	Quaternion End;
	float StartTime;
	GameObject Ob;

	public override void Begin() {
		Ob = Parent.GetObjectByName(Obj);
		Start = Ob.transform.rotation;
		Debug.Log("Looking At " + Target);
		GameObject Target2 = Parent.GetObjectByName (Target);
		if (Target2 == null) {
			Debug.Log("Can't Find The Object!");
			// With no target, End equals Start, so the step just waits Timing seconds and then
			// finishes.
			End = Start;
			StartTime = Time.time;
			return;
		}
		
		Ob.transform.LookAt(Target2.transform);

		End = Ob.transform.rotation;
		Ob.transform.rotation = Start;
		StartTime = Time.time;
	}

	public override void OnUpdate () {
		float Pos;
		Pos = (Time.time - StartTime) / Timing;
		// Finished is called once Pos passes 1, but the rotation is still set below. SmoothStep
		// clamps Pos to 1, so the object lands exactly on End.
		if (Pos > 1) {
			Finished();
		}
		Ob.transform.rotation = Quaternion.Slerp(Start, End, Mathf.SmoothStep(0,1,Pos));
	}

	public override void Cleanup() {
		Ob.transform.rotation = Start;
	}

	public override void Skip() {
		Ob.transform.rotation = End;
	}
}
