/*
 * Moves a named object from its current position to another object's position plus an offset over
 * Timing seconds, using smoothstep easing. Cleanup puts the object back at its start, and Skip
 * jumps it to the end.
 */
using UnityEngine;
using System;

public class moveobject : ScriptStep {
    public string Target;
    public string To;
    public string Offset;
    public float Timing = 2;

	Vector3 Start;
	Vector3 End;
	GameObject Ob;
	float StartTime;
	
	public override void Begin() {
		Ob = Parent.GetObjectByName(Target);
		Start = Ob.transform.position;

		GameObject Dest = Parent.GetObjectByName (To);
		// With no Offset, the offset defaults to (1,1,1), not zero. Offset is read as three
		// comma-separated floats; for example, "0,2,0" ends two units above the destination.
		Vector3 T = new Vector3(1,1,1);
		if (Offset != "") {
			string[] Toks = Offset.Split(new char[] {','});
			T = new Vector3(float.Parse(Toks[0]), float.Parse(Toks[1]), float.Parse(Toks[2]));
		}
		End = Dest.transform.position + T;
		Debug.Log ("Moving To " + End);

		StartTime = Time.time;
	}

	public override void OnUpdate () {
		float Pos;
		Pos = (Time.time - StartTime) / Timing;
		if (Pos > 1) {
			Ob.transform.position = End;
			Finished();

		}
		Ob.transform.position = new Vector3(
			Mathf.SmoothStep(Start.x, End.x, Pos),
			Mathf.SmoothStep(Start.y, End.y, Pos),
			Mathf.SmoothStep(Start.z, End.z, Pos));
	}

	public override void Cleanup() {
		Ob.transform.position = Start;
	}

	public override void Skip() {
		Ob.transform.position = End;
	}
}
